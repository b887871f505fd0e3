namespace game.character
{
	/// <summary>
	/// 武器カテゴリー, also the kind of a battle panel. Values follow UnitData.weaponCategoryId_
	/// (0 slash, 1 hit, 2 pierce) and index inspector.panelSpriteParts (4 is the special panel).
	/// </summary>
	public enum WeaponCategory
	{
		kSlash = 0,
		kHit = 1,
		kPierce = 2,
		kHeal = 3,
		kPerfect = 4,
		kChain = 5,

		// Other names of the slash (zan) category.
		kCut = kSlash,
		kSword = kSlash,
		kWave = kSlash,
	}
}
