namespace game.util
{
	/// <summary>
	/// Easing for the animations that count a time down to zero: time() turns the time left into
	/// progress from 0 to 1, and ease() bends that progress into a curve.
	/// </summary>
	public static class Easing
	{
		/// <summary>
		/// Progress of a countdown: 0 when all of duration is left, 1 when none is. Not clamped,
		/// so a time above duration gives less than 0 and a time below 0 more than 1.
		/// </summary>
		public static float time(float left, float duration)
		{
			return 1.0f - left / duration;
		}

		/// <summary>
		/// Quadratic ease-in-out: slow at both ends, 0.5 at 0.5, 0 and 1 at the ends.
		/// </summary>
		public static float ease(float t)
		{
			if (t < 0.5f) {
				return 2.0f * t * t;
			}
			float u = 1.0f - t;
			return 1.0f - 2.0f * u * u;
		}

		/// <summary>
		/// The eased value between begin (t = 0) and end (t = 1).
		/// </summary>
		public static float ease(float t, float begin, float end)
		{
			return begin + (end - begin) * ease(t);
		}
	}
}
