using System.Collections;
using System.Collections.Generic;

namespace game
{
	/// <summary>
	/// The elements of a sequence with their positions, made by Range.array.
	/// </summary>
	public class ArrayRange<T> : IEnumerable<ArrayRange<T>.Pair<T>>
	{
		/// <summary>
		/// One element and its position from 0.
		/// </summary>
		public class Pair<U>
		{
			public int index;
			public U value;

			public Pair(int index, U value)
			{
				this.index = index;
				this.value = value;
			}
		}

		private IEnumerable<T> source_;

		public ArrayRange(IEnumerable<T> source)
		{
			source_ = source;
		}

		public IEnumerator<Pair<T>> GetEnumerator()
		{
			int index = 0;
			foreach (T value in source_) {
				yield return new Pair<T>(index++, value);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
