using System.Collections;
using System.Collections.Generic;

namespace game
{
	/// <summary>
	/// A run of whole numbers from begin up to end, end not included, for foreach.
	/// </summary>
	public class Range : IEnumerable<int>
	{
		private int begin_;
		private int end_;

		public Range(int begin, int end)
		{
			begin_ = begin;
			end_ = end;
		}

		/// <summary>
		/// 0, 1, ... count - 1.
		/// </summary>
		public static IEnumerable<int> each(int count)
		{
			return new Range(0, count);
		}

		/// <summary>
		/// begin, begin + 1, ... end - 1; nothing when end is not above begin.
		/// </summary>
		public static IEnumerable<int> each(int begin, int end)
		{
			return new Range(begin, end);
		}

		/// <summary>
		/// Each element with its position. With copy the elements are taken first, so the source
		/// may be written to during the loop.
		/// </summary>
		public static ArrayRange<T> array<T>(IEnumerable<T> source, bool copy = false)
		{
			return new ArrayRange<T>(copy ? new List<T>(source) : source);
		}

		public IEnumerator<int> GetEnumerator()
		{
			for (int i = begin_; i < end_; ++i) {
				yield return i;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
