/*
 * Scrolls a GameObject by moving its local position by an offset, driven by touches from a
 * TouchGesture. Update captures the start position once, and again after reflesh, then tracks a
 * finger. A drag past a small dead zone sets the offset from a base captured at touch-down. On
 * release the last frame delta becomes a velocity that onAfterEffect decays by a fixed step.
 * setHorizontal and setVertical clamp each axis to 0 through content size minus area size, and
 * onSetScroll applies the offset multiplied by the local scale.
 */
using UnityEngine;
using System.CodeDom;
using System.Linq;
using lib.input;
using lib.math;

namespace lib.ui
{
	public class Scrollable : MonoBehaviour
	{
		protected Vector2 oldDelta
		{
			get { return oldDelta_; }
		}

		protected Vector2 velocity
		{
			get { return velocity_; }
		}

		protected Vector3 startPosition
		{
			get { return startPosition_; }
		}

		protected Vector2 basePosition
		{
			get { return basePosition_; }
		}

		public Vector2 offset
		{
			get { return offsetPosition_; }
		}

		public Vector2 contentSize
		{
			get { return new Vector2(width_, height_); }
		}

		protected virtual void onUpdate()
		{
		}

		protected virtual void onUp()
		{
		}

		/// <summary>
		/// play_ is a dead zone that starts at 16, and each frame the whole drag delta from
		/// touch-down is subtracted. Totals of 5 then 10 leave 11 then 1; a third frame at 12 goes
		/// below zero and scrolling starts. Any velocity is cleared while the finger is down.
		/// </summary>
		protected virtual bool onTouching(Finger finger, Vector2 delta, Vector2 frameDelta)
		{
			Finger.Position		p	= finger.getPosition();

			velocity_			= Vector2.zero;

			play_				-= delta.magnitude;
			if(play_ > 0)
			{
				return false;
			}

			setHorizontal(basePosition_.x + delta.x);
			setVertical(basePosition_.y + delta.y);

			return true;
		}

		protected virtual bool onAfterEffect(ref Vector2 result)
		{
			bool	done	= false;
			Vector2	v		= velocity_;
			if(v.sqrMagnitude > 0)
			{
				// Each axis moves a fixed 200 units per second, not in proportion to velocity. At
				// 60 fps the range is about 3.33, so an x velocity of 10 moves 3.33 and leaves
				// 6.67. Once an axis is at or below the range it is zeroed without a final move. x
				// moves against the velocity's sign, while y moves with it.
				float	range	= 200 * Time.deltaTime;

				if(Mathf.Abs(v.x) > range)
				{
					if(v.x > 0)
					{
						addHorizontal(-range);
						v.x = v.x - range;
					}
					else if(v.x < 0)
					{
						addHorizontal(+range);
						v.x = v.x + range;
					}
					done = true;
				}
				else
				{
					v.x = 0;
				}

				if(Mathf.Abs(v.y) > range)
				{
					if(v.y > 0)
					{
						addVertical(+range);
						v.y = v.y - range;
					}
					else if(v.y < 0)
					{
						addVertical(-range);
						v.y = v.y + range;
					}

					done = true;
				}
				else
				{
					v.y = 0;
				}
			}
			result = v;
			return done;
		}

		protected virtual void onSetScroll()
		{
			float	top	= offsetPosition_.y;
			gameObject.transform.localPosition	=
				new Vector3(
					startPosition_.x + offsetPosition_.x * gameObject.transform.localScale.x,
					startPosition_.y + top * gameObject.transform.localScale.y,
					startPosition_.z);
		}

		protected void clearVelocity()
		{
			velocity_.Set(0, 0);
		}

		protected float usePlay(float n)
		{
			play_ = Mathf.Max(0,  play_ - n);
			return play_;
		}

		private void Update()
		{
			// セットアップ
			if(!isSetup_)
			{
				isSetup_ = true;
				// The current local position less the offset already applied is the origin that
				// every offset is added to, so reflesh re-captures it.
				startPosition_ = gameObject.transform.localPosition
					- new Vector3(offsetPosition_.x * gameObject.transform.localScale.x, offsetPosition_.y * gameObject.transform.localScale.y, 0);

				if(touch_ == null)
				{
					TouchSystem	system	= gameObject.GetComponent<TouchSystem>();
					if(system != null)
					{
						setTouchGesture(system.getTouchGesture());
					}
				}

				// Resetting play_ restores the 16-unit dead zone for the next drag.
				play_	= 16;
			}

			if(!isLock_)
			{
				onUpdate();
			}

			if(touch_ != null)
			{
				bool	isSetScroll	= isRequireUpdate_;

				// While locked no finger is read, so dragging stops but any remaining velocity
				// still plays out below.
				Finger	finger	= isLock_ ? null : touch_.getAnyFinger().touch;
				if(isRequireUpdate_ || (finger != null && finger.isJustTouch))
				{
						// The base is re-captured at touch-down or after setOffset, so drag deltas
						// are always added to the offset at that moment.
						basePosition_ = offsetPosition_;
				}

				if(finger != null && finger.isTouching)
				{
					Finger.Position	pos	= finger.getPosition();
					if(!isAreaCheck_ || isIn(area_, pos.touched))
					{
						Vector2	delta		= pos.delta;
						Vector2	frameDelta	= pos.frameDelta;
						// Unless upside-down, y is flipped so that dragging and offset run in
						// opposite screen directions.
						if(!isUpSideDown_)
						{
							delta.y			= -delta.y;
							frameDelta.y	= -frameDelta.y;
						}

						// オーバーライド先の実装を利用する
						isSetScroll |= onTouching(finger, delta, frameDelta);
						// The unflipped frame delta is kept and becomes the velocity on release.
						oldDelta_ = pos.frameDelta;
					}
				}
				else
				if((finger = touch_.getAnyFinger().justUp) != null)
				{
					onUp();

					velocity_	= oldDelta_;
					play_		= 16;
				}
				else
				{
					oldDelta_	= Vector2.zero;
					play_		= 16;
				}

				// Velocity is passed by ref so its decayed value is stored for the next frame.
				isSetScroll |= onAfterEffect(ref velocity_);

				if(isSetScroll)
				{
					onSetScroll();
					isRequireUpdate_ = false;
				}
			}
		}

		public void reflesh()
		{
			isSetup_ = false;
		}

		protected void setVertical(float v)
		{
			// Clamping applies only when the content is larger than the area; otherwise the offset
			// is left as it was. Height 500 with area 300 limits y to 0..200.
			if(height_ > area_.height)
			{
				offsetPosition_.y = v;
				if(offsetPosition_.y < 0)
				{
					offsetPosition_.y = 0;
				}
				else if(offsetPosition_.y > (height_ - area_.height))
				{
					offsetPosition_.y = height_ - area_.height;
				}
			}
		}

		protected void addVertical(float v)
		{
			setVertical(offsetPosition_.y + v);
		}

		protected void setHorizontal(float h)
		{
			if(width_ > area_.width)
			{
				offsetPosition_.x = h;
				if(offsetPosition_.x < 0)
				{
					offsetPosition_.x = 0;
				}
				else if(offsetPosition_.x > (width_ - area_.width))
				{
					offsetPosition_.x = width_ - area_.width;
				}
			}
		}

		protected void addHorizontal(float h)
		{
			setHorizontal(offsetPosition_.x + h);
		}

		///////////////////////////////////////////////////////////////////
		public void setPosition(int left, int top)
		{
			area_.x = left;
			area_.y = top;
		}

		public void setAreaSize(int width, int height)
		{
			area_.width		= width;
			area_.height	= height;
		}

		public void setContentSize(int width, int height)
		{
			width_	= width;
			height_	= height;
		}

		public void setOffset(float x, float y)
		{
			// Running Update first lets a pending setup capture startPosition_ before it is used
			// below.
			Update();

			setHorizontal(x);
			setVertical(y);

			float	top	= offsetPosition_.y;
			gameObject.transform.localPosition	=
				new Vector3(
					startPosition_.x + offsetPosition_.x * gameObject.transform.localScale.x,
					startPosition_.y + top * gameObject.transform.localScale.y,
					startPosition_.z);

			basePosition_	= offsetPosition_;
			velocity_.Set(0, 0);

			// This makes the next Update re-capture the base and apply onSetScroll even without a
			// touch.
			isRequireUpdate_ = true;
		}

		private static bool isIn(Rect rect, Vector2 point)
		{
			// Bounds are strict, so a touch exactly on the area's edge counts as outside.
			return  point.x > rect.x
				&& point.y > rect.y
				&& point.x < (rect.x + rect.width)
				&& point.y < (rect.y + rect.height);
		}

		public Vector2 rate
		{
			// Gives the offset as a fraction of the scroll range on each axis, so offset 50 in a
			// range of 200 gives 0.25.
			get { return new Vector2(offsetPosition_.x / (width_ - area_.width), offsetPosition_.y / (height_ - area_.height)); }
		}

		public float speedSq
		{
			get { return velocity_.sqrMagnitude; }
		}

		public void setLock(bool isLock)
		{
			isLock_ = isLock;
		}

		[SerializeField]
		private	float			width_		= 1.0f;
		[SerializeField]
		private	float		height_		= 1.0f;
		[SerializeField]
		private	Rect		area_;
		[SerializeField]
		private	bool	isAreaCheck_	= false;
		[SerializeField]
		private	bool	isUpSideDown_	= false;

		public Rect area { get { return area_; } }
		public bool isUpSideDown { get { return isUpSideDown_; } set { isUpSideDown_ = value; } }
	
		private bool		isRequireUpdate_	= false;

		private TouchGesture	touch_		= null;
		private bool			isSetup_	= false;
		private Vector3			startPosition_;

		private Vector2			offsetPosition_;
		private Vector2			basePosition_;
		private Vector2			velocity_;
		private Vector2			oldDelta_;

		private float			play_;
		private bool			isLock_		= false;

		public void setTouchGesture(TouchGesture touch)
		{
			touch_ = touch;
		}

		private void Start()
		{
			// Start zeroes the offset and forces setup, so the first Update captures the current
			// position as the origin.
			offsetPosition_	= Vector2.zero;
			velocity_		= Vector2.zero;
			isSetup_		= false;
		}
	}
}
