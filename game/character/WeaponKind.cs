namespace game.character
{
	/// <summary>
	/// Weapon kind, cast from the record's 0-based weapon category (Weapon.kind).
	/// </summary>
	public enum WeaponKind
	{
		kSlash = 0,
		kHit = 1,
		kPierce = 2,
		kMax,
	}
}
