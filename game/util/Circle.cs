using UnityEngine;

namespace game.util
{
	/// <summary>
	/// A circle in the plane for hit tests; a Vector3 center gives up its z.
	/// </summary>
	public class Circle
	{
		private Vector2 center_;
		private float radius_;

		public Circle(Vector2 center, float radius)
		{
			center_ = center;
			radius_ = radius;
		}

		public Circle(Vector3 center, float radius)
			: this(new Vector2(center.x, center.y), radius)
		{
		}

		/// <summary>
		/// Whether the point lies inside the circle or on its edge.
		/// </summary>
		public bool isCross(Vector2 point)
		{
			return (point - center_).sqrMagnitude <= radius_ * radius_;
		}

		/// <summary>
		/// Whether the segment from begin to end touches the circle: its nearest point to the
		/// center is inside.
		/// </summary>
		public bool isCross(Vector2 begin, Vector2 end)
		{
			Vector2 line = end - begin;
			float length = line.sqrMagnitude;
			if (length == 0.0f) {
				return isCross(begin);
			}
			float t = Mathf.Clamp01(Vector2.Dot(center_ - begin, line) / length);
			return isCross(begin + line * t);
		}
	}
}
