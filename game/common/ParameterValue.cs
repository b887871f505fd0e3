namespace game.common
{
	/// <summary>
	/// The arithmetic that ParameterValue needs on its value type.
	/// </summary>
	public interface IBasicArithmetic<T>
	{
		T zero();
		T add(T a, T b);
		T subtract(T a, T b);
		/// <summary>
		/// Less than 0, 0 or more than 0 as a is below, equal to or above b.
		/// </summary>
		int compare(T a, T b);
		float divide(T a, T b);
	}

	/// <summary>
	/// A value between 0 and a maximum, such as hit points or cost: it starts full, and every
	/// change stays within 0 and the maximum.
	/// </summary>
	public class ParameterValue<T, TArith> where TArith : IBasicArithmetic<T>, new()
	{
		private static readonly TArith arith_ = new TArith();
		private T current_;
		private T max_;

		public ParameterValue(T max)
		{
			max_ = max;
			current_ = max;
		}

		public T current
		{
			get { return current_; }
		}

		public T max
		{
			get { return max_; }
		}

		/// <summary>
		/// current / max, 0 to 1.
		/// </summary>
		public float rate
		{
			get { return arith_.divide(current_, max_); }
		}

		public void set(T value)
		{
			current_ = clamp(value);
		}

		public void heal(T value)
		{
			current_ = clamp(arith_.add(current_, value));
		}

		/// <summary>
		/// True when the value is 0 afterwards.
		/// </summary>
		public bool damage(T value)
		{
			current_ = clamp(arith_.subtract(current_, value));
			return arith_.compare(current_, arith_.zero()) == 0;
		}

		private T clamp(T value)
		{
			if (arith_.compare(value, arith_.zero()) < 0) {
				return arith_.zero();
			}
			if (arith_.compare(value, max_) > 0) {
				return max_;
			}
			return value;
		}
	}
}
