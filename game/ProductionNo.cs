namespace game
{
	/// <summary>
	/// Index of a power-up effect in the upgrade scene's sprite list, in the order it is created.
	/// </summary>
	public enum ProductionNo
	{
		ExpUpGauge,
		LevelExpUp,
	}
}
