using UnityEngine;
using game.common.ngui;

namespace game
{
	/// <summary>
	/// A band over part of a bar, from rate begin to rate end of the full length, such as the
	/// hit points a chosen attack would take. The sprite is moved to begin and sized to the band
	/// through its UI2DSpriteModifier (size, position and texture region), or through its width
	/// and position when it has none. begin equal to end shows nothing.
	/// </summary>
	public class RangeGauge
	{
		private UI2DSprite sprite_;
		private UI2DSpriteModifier modifier_;
		private int length_;
		private bool isVertical_;
		private Vector3 origin_;
		private Rect region_;
		private float begin_;
		private float end_;
		private float limit_ = 1.0f;
		private bool isDead_;

		/// <param name="length">full length of the bar in pixels</param>
		/// <param name="isVertical">the band runs along the height instead of the width</param>
		public RangeGauge(UI2DSprite sprite, int length, bool isVertical)
		{
			sprite_ = sprite;
			modifier_ = sprite.GetComponent<UI2DSpriteModifier>();
			length_ = length;
			isVertical_ = isVertical;
			// Rate 0 is where the sprite stands when the band is made.
			origin_ = sprite.transform.localPosition;
			if (modifier_ != null) {
				region_ = sprite.sprite2D != null ? sprite.sprite2D.rect : modifier_.uv;
			}
		}

		/// <summary>
		/// The band from begin to end, drawn no higher than limit (the rate the bar stands at).
		/// </summary>
		public void setRate(float begin, float end, float limit)
		{
			limit_ = limit;
			setRate(begin, end);
		}

		/// <summary>
		/// The band from begin to end, under the last limit given.
		/// </summary>
		public void setRate(float begin, float end)
		{
			begin_ = begin;
			end_ = end;
			isDead_ = false;
			apply();
		}

		/// <summary>
		/// Called each frame after the bar's own update with its state. A dead enemy's band is
		/// closed until the next setRate.
		/// </summary>
		public void update(bool isAnimating, bool isUp, bool isDead)
		{
			isDead_ = isDead;
			apply();
		}

		private void apply()
		{
			float end = Mathf.Min(end_, limit_);
			float size = isDead_ ? 0.0f : Mathf.Max(0.0f, end - begin_);
			float offset = length_ * begin_;
			Vector3 position = origin_;
			if (isVertical_) {
				position.y += offset;
			} else {
				position.x += offset;
			}
			if (modifier_ == null) {
				sprite_.transform.localPosition = position;
				if (isVertical_) {
					sprite_.height = (int)(length_ * size);
				} else {
					sprite_.width = (int)(length_ * size);
				}
				return;
			}
			modifier_.position = position;
			Rect region = region_;
			if (isVertical_) {
				modifier_.dimensions = new Vector2(sprite_.width, length_ * size);
				region.y = region_.y + region_.height * begin_;
				region.height = region_.height * size;
			} else {
				modifier_.dimensions = new Vector2(length_ * size, sprite_.height);
				region.x = region_.x + region_.width * begin_;
				region.width = region_.width * size;
			}
			modifier_.uv = region;
		}
	}
}
