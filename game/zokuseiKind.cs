namespace game
{
	/// <summary>
	/// Attribute of an enemy, as the index of its mark in BattleUnityParameters.panelSpriteParts.
	/// </summary>
	public enum zokuseiKind
	{
		SLASH,
		BLOW,
		STAB,
	}
}
