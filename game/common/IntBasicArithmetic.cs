/*
 * Int arithmetic for ParameterValue, which keeps its value between zero() and the maximum through
 * compare.
 */
namespace game.common
{
	/// <summary>
	/// ParameterValue's arithmetic on int.
	/// </summary>
	public class IntBasicArithmetic : IBasicArithmetic<int>
	{
		public int zero()
		{
			return 0;
		}

		public int add(int a, int b)
		{
			return a + b;
		}

		public int subtract(int a, int b)
		{
			return a - b;
		}

		public int compare(int a, int b)
		{
			return a.CompareTo(b);
		}

		/// <summary>
		/// Both sides become float, so 1 / 4 gives 0.25, not 0.
		/// </summary>
		public float divide(int a, int b)
		{
			return (float)a / (float)b;
		}
	}
}
