namespace game
{
	public static class budget
	{
		// Devices with at least this many cores get the high budget.
		private const int kHighProcessorCount = 4;

		private static readonly BudgetSetup setup_ =
			(System.Environment.ProcessorCount >= kHighProcessorCount) ? BudgetSetup.High : BudgetSetup.Low;

		public static BudgetSetup get()
		{
			return setup_;
		}
	}
}
