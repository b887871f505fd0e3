using UnityEngine;
using game.common.ngui;

namespace game.common
{
	/// <summary>
	/// A bar drawn by a UI2DSprite whose length shows a rate, 1 being the full length. setRate
	/// sets a target that update() moves the rate toward, each frame by upSpeed or downSpeed
	/// times the frame time; setRateInstantly jumps there. Rates are not clamped, so a rate above
	/// 1 draws past the full length. The sprite is sized through its UI2DSpriteModifier (size
	/// and texture region cut to the rate), or through its width when it has none.
	/// </summary>
	public class Gauge
	{
		private UI2DSprite sprite_;
		private UI2DSpriteModifier modifier_;
		private int length_;
		private float upSpeed_;
		private float downSpeed_;
		private bool isVertical_;
		private bool isReverse_;
		private Rect region_;
		private float rate_;
		private float target_;
		private System.Action<Gauge, float> hook_;

		/// <param name="length">full length in pixels</param>
		/// <param name="upSpeed">rate per second while rising</param>
		/// <param name="downSpeed">rate per second while falling</param>
		/// <param name="isVertical">the bar grows in height instead of width</param>
		/// <param name="isReverse">the texture is cut from its far end, for a bar whose pivot is
		/// at its far end</param>
		public Gauge(UI2DSprite sprite, int length, float upSpeed, float downSpeed, bool isVertical, bool isReverse = false)
		{
			sprite_ = sprite;
			modifier_ = sprite.GetComponent<UI2DSpriteModifier>();
			length_ = length;
			upSpeed_ = upSpeed;
			downSpeed_ = downSpeed;
			isVertical_ = isVertical;
			isReverse_ = isReverse;
			// The full texture region, taken before callers cut the modifier's region.
			if (modifier_ != null) {
				region_ = sprite.sprite2D != null ? sprite.sprite2D.rect : modifier_.uv;
			}
		}

		/// <summary>
		/// The rate shown now.
		/// </summary>
		public float rate
		{
			get { return rate_; }
		}

		/// <summary>
		/// Called by update() and UpdateCurrent() with the rate shown.
		/// </summary>
		public System.Action<Gauge, float> hook
		{
			get { return hook_; }
			set { hook_ = value; }
		}

		public void setRate(float rate)
		{
			target_ = rate;
		}

		public void setRateInstantly(float rate)
		{
			target_ = rate;
			rate_ = rate;
			apply();
		}

		/// <summary>
		/// Shows the rate at once but keeps the target, so update() moves back toward it.
		/// </summary>
		public void setProgress(float rate)
		{
			rate_ = rate;
			apply();
		}

		public bool isAnimating()
		{
			return rate_ != target_;
		}

		/// <summary>
		/// Whether the rate shown is rising toward the target.
		/// </summary>
		public bool isUp()
		{
			return target_ > rate_;
		}

		/// <summary>
		/// Moves one frame toward the target, without passing it, then draws.
		/// </summary>
		public void update()
		{
			if (rate_ < target_) {
				rate_ = Mathf.Min(target_, rate_ + upSpeed_ * Time.deltaTime);
			} else if (rate_ > target_) {
				rate_ = Mathf.Max(target_, rate_ - downSpeed_ * Time.deltaTime);
			}
			UpdateCurrent();
		}

		/// <summary>
		/// Draws the rate shown and calls the hook.
		/// </summary>
		public void UpdateCurrent()
		{
			apply();
			if (hook_ != null) {
				hook_(this, rate_);
			}
		}

		private void apply()
		{
			float length = length_ * rate_;
			if (modifier_ == null) {
				if (isVertical_) {
					sprite_.height = (int)length;
				} else {
					sprite_.width = (int)length;
				}
				return;
			}
			Rect region = region_;
			if (isVertical_) {
				modifier_.dimensions = new Vector2(sprite_.width, length);
				region.height = region_.height * rate_;
				if (isReverse_) {
					region.y = region_.yMax - region.height;
				}
			} else {
				modifier_.dimensions = new Vector2(length, sprite_.height);
				region.width = region_.width * rate_;
				if (isReverse_) {
					region.x = region_.xMax - region.width;
				}
			}
			modifier_.uv = region;
		}
	}
}
