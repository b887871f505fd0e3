using System;
using UnityEngine;

namespace game
{
	/// <summary>
	/// A 64-bit whole number that can stand as a serialized field.
	/// </summary>
	[Serializable]
	public struct LargeInteger
	{
		[SerializeField]
		private long value_;

		public static explicit operator LargeInteger(long value)
		{
			LargeInteger result = new LargeInteger();
			result.value_ = value;
			return result;
		}

		public static explicit operator long(LargeInteger value)
		{
			return value.value_;
		}
	}
}
