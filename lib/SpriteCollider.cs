/*
 * Hit-tests touch positions against a sprite list and reports results through onIntersect.
 * setTouch subscribes to a gesture: a press records the topmost hit sprite, a long press rechecks
 * it, and a release fires kTap only when it lands on the pressed sprite and the scroll offset
 * barely moved. checkRollOut is reached each frame from SpriteColliderEx through a
 * SpriteColliderHandler and the bridge base. It fires roll-out when the finger leaves the active
 * sprite and roll-over when it enters a new one. The static intersect overloads shift the sprite
 * rectangle by the parent's local position and the scroll offset before an axis-aligned test.
 */
using System.Collections.Generic;

using UnityEngine;

using lib.input;
using lib.ui;

namespace lib
{
	namespace sprite
	{
		public class SpriteCollider : SpriteColliderBridge
		{
			public delegate void IntersectHandler( Sprite collided, TouchType type );
			public event IntersectHandler onIntersect;

			public enum TouchType
			{
				kPush = 0,
				kUp = 1,
				kLongPress = 2,
				kRollOut = 3,
				kRollOver = 4,
				kTap = 5,
			}
			
			/// <summary>
			/// True when the list was passed in; the collider then holds the caller's list itself,
			/// so later changes to it are seen.
			/// </summary>
			private bool isShared_;
			private List<Sprite> sprites_;
			private UnityEngine.GameObject parent_;
			/// <summary>
			/// A null parent_ or scroll_ makes the hit test skip that offset.
			/// </summary>
			private Scrollable scroll_;
			private UnityEngine.Vector2 scrollOffset_;
			private UnityEngine.Vector2 offset_ = UnityEngine.Vector2.zero;

			/// <summary>
			/// touchedSprite_ is the sprite pressed and must match on release for a tap;
			/// activeSprite_ is the one currently under the finger for roll-out checks.
			/// </summary>
			protected Sprite touchedSprite_;
			protected Sprite activeSprite_;
			private UnityEngine.Vector2 oldPosition_ = UnityEngine.Vector2.zero;

			private bool enabled_ = true;
			protected TouchGesture touch_;
			private bool enableLongPress_ = false;
			
			public SpriteCollider()
			{
				isShared_ = false;
				sprites_ = new List<Sprite>();
			}
			
			public SpriteCollider( List<Sprite> sprites )
			{
				isShared_ = true;
				sprites_ = sprites;
			}
			
			public void setParent( UnityEngine.GameObject parent )
			{
				parent_ = parent;
			}
			
			/// <summary>
			/// Each call adds another set of handlers to the gesture.
			/// </summary>
			public void setTouch( lib.input.TouchGesture touch )
			{
				touch.onTouch += onTouch;
				touch.onUp += onUp;
				touch.onLongPress += onLongPress;
				touch_ = touch;
			}

			/// <summary>
			/// Uses the first finger still touching, or (0,0) when none is. The active sprite is
			/// checked for roll-out first; with none active, a new hit is searched only after the
			/// finger moved over 2 units, since the square distance must exceed 4.
			/// </summary>
			protected override void checkRollOut( SpriteColliderBridge unused )
			{
				UnityEngine.Vector2 finger = UnityEngine.Vector2.zero;
				int no = 0;
				Finger t;
				// The loop ends at the first null finger.
				while( ( t = touch_.getFinger( no++ ) ) != null )
				{
					if( t.isTouching )
					{
						finger = t.getPosition().now;
						break;
					}
				}

				if( activeSprite_ != null  && !intersect( scroll_, parent_, activeSprite_, finger ) )
				{
					if( onIntersect != null )
					{
						onIntersect( activeSprite_, TouchType.kRollOut );
					}
					
					enableLongPress_ = false;
					activeSprite_ = null;
					touchedSprite_ = null;
				}

				if( activeSprite_ == null && touch_.getAnyFinger().isTouch() )
				{
					if( ( oldPosition_ - finger ).sqrMagnitude > 4 )
					{
						oldPosition_ = finger;
						activeSprite_ = intersect( finger, true, TouchType.kRollOver );
					}
				}
			}

			private void onTouch( lib.input.Finger finger, int no )
			{
				// offset_ is removed from the touch position before testing, and kPush is raised
				// for the hit sprite.
				touchedSprite_ = intersect( finger.getPosition().now - offset_, true, TouchType.kPush );
				activeSprite_ = touchedSprite_;
				enableLongPress_ = true;
				if( scroll_ != null )
				{
					// The press-time scroll offset is kept for the tap check in onUp.
					scrollOffset_ = scroll_.offset;
				}
			}
			
			private void onUp( lib.input.Finger finger, int no )
			{
				// kUp is raised for whatever sprite is hit, even one that was not pressed.
				Sprite collided = intersect( finger.getPosition().now - offset_, true, TouchType.kUp );
				if( collided != null && collided == touchedSprite_ )
				{
					// Scroll movement over 20 units, a square distance above 400, cancels the tap.
					bool isScrolled = scroll_ != null && ( scrollOffset_ - scroll_.offset ).sqrMagnitude > 400;
					
					if( !isScrolled && onIntersect != null )
					{
						onIntersect( collided, TouchType.kTap );
					}
				}

				touchedSprite_ = null;
				activeSprite_ = null;
				enableLongPress_ = false;
			}

			private void onLongPress( lib.input.Finger finger, int no )
			{
				if( touchedSprite_ != null && enableLongPress_ )
				{
					// The recheck replaces touchedSprite_, so if the finger has left the sprite it
					// becomes null and the release gives no tap.
					touchedSprite_ = intersect( finger.getPosition().now - offset_, true, TouchType.kLongPress );
				}
			}

			//--

			private Sprite intersect( UnityEngine.Vector2 point, bool isEvent, TouchType type )
			{
				if( !enabled_ )
				{
					return null;
				}
				
				// Picks the visible hit sprite with the highest z; with z 1 and 3 both hit, 3
				// wins. A disabled collider returns null and raises nothing.
				Sprite sprite = null;
				float z = float.MinValue;
				foreach( Sprite s in sprites_ )
				{
					if( !s.isVisible() )
					{
						continue;
					}
					
					// Because of >=, a later sprite with equal z replaces an earlier one, and
					// lower sprites skip the hit test.
					if( s.z() >= z )
					{
						if( intersect( scroll_, parent_, s, point ) )
						{
							z = s.z();
							sprite = s;
						}
					}
				}
				if( isEvent && sprite != null )
				{
					if( onIntersect != null )
					{
						onIntersect( sprite, type );
					}
				}
				
				return sprite;
			}

			public static bool intersect( Sprite sprite, UnityEngine.Vector2 point )
			{
				UnityEngine.Vector2 absolute = sprite.absolute;
				float t = absolute.y;
				float l = absolute.x;
				float w = sprite.width;
				float h = sprite.height;

				// The rectangle spans from absolute to absolute plus size with edges excluded, so
				// a 30x40 sprite at (10,20) hits only for 10<x<40 and 20<y<60.
				return point.x > l && point.x < l + w && point.y > t && point.y < t + h;
			}

			public static bool intersect( UnityEngine.GameObject parent, Sprite sprite, UnityEngine.Vector2 point )
			{
				if( parent == null )
				{
					return intersect( sprite, point );
				}
				
				UnityEngine.Vector2 absolute = sprite.absolute;
				// The parent's local position is divided by its scale, then added on x and
				// subtracted on y.
				float t = absolute.y - parent.transform.localPosition.y / parent.transform.localScale.y;
				float l = absolute.x + parent.transform.localPosition.x / parent.transform.localScale.x;
				float w = sprite.width;
				float h = sprite.height;

				return point.x > l && point.x < l + w && point.y > t && point.y < t + h;
			}
			
			public static bool intersect( Scrollable scroll, UnityEngine.GameObject parent, Sprite sprite, UnityEngine.Vector2 point )
			{
				if( scroll == null )
				{
					return intersect( parent, sprite, point );
				}
				
				if( parent == null )
				{
					return intersect( scroll, sprite, point );
				}
				
				UnityEngine.Vector2 absolute = sprite.absolute;
				// The scroll offset is subtracted on both axes in addition to the parent shift.
				float t = absolute.y - parent.transform.localPosition.y / parent.transform.localScale.y - scroll.offset.y;
				float l = absolute.x + parent.transform.localPosition.x / parent.transform.localScale.x - scroll.offset.x;
				float w = sprite.width;
				float h = sprite.height;

				return point.x > l && point.x < l + w && point.y > t && point.y < t + h;
			}
			
			public static bool intersect( Scrollable scroll, Sprite sprite, UnityEngine.Vector2 point )
			{
				if( scroll == null )
				{
					return intersect( sprite, point );
				}
				
				UnityEngine.Vector2 absolute = sprite.absolute;
				float t = absolute.y - scroll.offset.y;
				float l = absolute.x - scroll.offset.x;
				float w = sprite.width;
				float h = sprite.height;
				
				return point.x > l && point.x < l + w && point.y > t && point.y < t + h;
			}
		}
		
		public abstract class SpriteColliderBridge
		{
			protected SpriteColliderBridge()
			{
			}

			/// <summary>
			/// Calling the protected method on a SpriteColliderBridge reference is allowed here,
			/// letting a handler reach the target's override; the override receives null.
			/// </summary>
			protected virtual void checkRollOut( SpriteColliderBridge target )
			{
				target.checkRollOut( null );
			}
		}
		
        /// <summary>
        /// Drives roll-out checks once per frame while a handler is set.
        /// </summary>
        class SpriteColliderEx : UnityEngine.MonoBehaviour
        {
			SpriteColliderHandler handler_;

			internal void setHandler( SpriteColliderHandler handler )
			{
				handler_ = handler;
			}
			
            void Update()
            {
				if( handler_ != null )
				{
					handler_.checkRollOut();
				}
            }
        }

        public class SpriteColliderHandler : SpriteColliderBridge
        {
            SpriteColliderBridge target_;

            internal void checkRollOut()
            {
                checkRollOut( target_ );
            }
        }
    }
}
