namespace game.character
{
	/// <summary>
	/// What a skill's element-type column refers to. ELEMENT matches the weapon category; any
	/// other value matches the weapon type.
	/// </summary>
	public enum eMasterTextType
	{
		ELEMENT = 0,
	}
}
