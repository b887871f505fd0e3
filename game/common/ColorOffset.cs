using UnityEngine;

namespace game.common
{
	/// <summary>
	/// An amount added to a sprite's red, green and blue; (0, 0, 0) leaves it as it is.
	/// </summary>
	public class ColorOffset
	{
		private float r_;
		private float g_;
		private float b_;

		public ColorOffset(float r, float g, float b)
		{
			r_ = r;
			g_ = g;
			b_ = b;
		}

		/// <summary>
		/// The offset as an opaque color.
		/// </summary>
		public Color toColor()
		{
			return new Color(r_, g_, b_, 1.0f);
		}
	}
}
