namespace game
{
	/// <summary>
	/// How much drawing work the device is given.
	/// </summary>
	public enum BudgetSetup
	{
		Low,
		High,
	}
}
