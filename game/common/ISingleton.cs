namespace game.common
{
	/// <summary>
	/// Base of a class that has one instance, made on the first call to instance().
	/// </summary>
	public class ISingleton<T> where T : class, new()
	{
		/// <summary>
		/// One past the highest layer number; LayerReserver compares its rental result with it.
		/// </summary>
		public const int kMax = 32;

		public static T instance()
		{
			// The worker thread of Title reads the saves too, so the first creation is locked.
			if (instance_ == null) {
				lock (lock_) {
					if (instance_ == null) {
						instance_ = new T();
					}
				}
			}

			return instance_;
		}

		private static T instance_;
		private static readonly object lock_ = new object();
	}
}
