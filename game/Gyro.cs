using UnityEngine;
using game.common;

namespace game
{
	/// <summary>
	/// Tilt of the device read from the gyroscope, relative to the tilt at the last calibration.
	/// Without a gyroscope it is not valid and reads zero.
	/// </summary>
	public class Gyro : ISingleton<Gyro>
	{
		private Vector2 base_ = Vector2.zero;

		public Gyro()
		{
			Input.gyro.enabled = true;
		}

		/// <summary>True when the device has a gyroscope running.</summary>
		public bool validGyro
		{
			get { return Input.gyro.enabled; }
		}

		/// <summary>Tilt since the last calibration, about -1 to 1 on each axis.</summary>
		public Vector2 value
		{
			get
			{
				if (!validGyro) {
					return Vector2.zero;
				}
				return current() - base_;
			}
		}

		/// <summary>Takes the present tilt as the level one.</summary>
		public void caliblate()
		{
			base_ = validGyro ? current() : Vector2.zero;
		}

		// Gravity in device axes, in units of g.
		private Vector2 current()
		{
			Vector3 gravity = Input.gyro.gravity;
			return new Vector2(gravity.x, gravity.y);
		}
	}
}
