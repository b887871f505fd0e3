/*
 * Mirrors serialized color, UV rect, size, sprite index and position fields onto a UI2DSprite,
 * applying each field once it differs from its last applied copy. Start reads the sprite's current
 * state into both copies, except where a setter reserved a value before Start; that value is then
 * applied on the first Update. Update compares each pair and writes color, dimensions, the sprite
 * or texture region, and any pending position. It runs in edit mode and calls Start itself while
 * target_ is unset. A fractional spriteIndex_ switches sprites only when it crosses a whole
 * number.
 */
using UnityEngine;
using game.util;
using System;
using System.Collections.Generic;

namespace game.common.ngui
{

    /// <summary>
    /// アニメーションの配置やカラー、UV、サイズを制御するクラス
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent( typeof( UI2DSprite ) )]
    public class UI2DSpriteModifier : MonoBehaviour
    {
        /// <summary>
        /// カラー
        /// </summary>
        [SerializeField]
        private Color color_;
        /// <summary>
        /// The old* copies hold what was last written to the sprite, and Update writes only when
        /// the serialized value differs from them.
        /// </summary>
        private Color oldColor_;
		/// <summary>
		/// The isReserved flags mark values set through a property before Start, so that Start
		/// keeps them instead of overwriting them from the sprite.
		/// </summary>
		[NonSerialized]
		private bool isReservedColor_;

        /// <summary>
        /// UV
        /// </summary>
        [SerializeField]
        private Rect uv_;
        private Rect oldUV_;
		[NonSerialized]
		private bool isReservedUV_;

        /// <summary>
        /// サイズ
        /// </summary>
        [SerializeField]
        private Vector2 dimension_;
        private Vector2 oldDimension_;
		[NonSerialized]
		private	bool isReservedDimension_;

        /// <summary>
        /// 配置
        /// </summary>
        [SerializeField]
        private Vector3 position_;
		/// <summary>
		/// A one-shot request: the position setter raises it and Update clears it after moving the
		/// transform.
		/// </summary>
		private bool isReservedPosition_;

        /// <summary>
        /// スプライトのテクスチャインデックス
        /// </summary>
        [SerializeField]
        private List<Sprite> sprites_;
        [SerializeField]
        private float spriteIndex_;
        private float oldSpriteIndex_;
		[NonSerialized]
		private bool isReservedSpriteIndex_;

        /// <summary>
        /// スプライトを切り替えるときに自動でサイズも合わす
        /// </summary>
        [SerializeField]
        private bool autoResize_ = false;

        /// <summary>
        /// 制御クラス
        /// </summary>
        private UI2DSprite target_;

        /// <summary>
        /// getter setter
        /// </summary>
        public Vector2 dimensions
        {
            get { return dimension_; }
            set
            {
                dimension_ = value;
				isReservedDimension_ = true;
            }
        }

        public Vector3 position
        {
            get { return position_; }
            set {
                position_ = value;
                isReservedPosition_ = true;
            }
        }

        public Rect uv
        {
            get { return uv_; }
            set
            {
                uv_ = value;
                isReservedUV_ = true;
            }
        }

        /// <summary>
        /// デストラクター
        /// </summary>
        private void OnDestroy()
        {
			isReservedColor_ = false;
			isReservedDimension_ = false;
			isReservedUV_ = false;
			isReservedSpriteIndex_ = false;
			isReservedPosition_ = false;
        }

        private void Start()
        {
            target_ = GetComponent<UI2DSprite>();
			if (isReservedColor_) {
				oldColor_ = target_.color;
			} else {
				oldColor_ = color_ = target_.color;
			}
			if (isReservedDimension_) {
				oldDimension_ = new Vector2(target_.width, target_.height);
			} else {
				oldDimension_ = dimension_ = new Vector2(target_.width, target_.height);
			}
			if (isReservedUV_) {
				// The UV copy comes from the current sprite's rect, so uv_ starts out as that rect
				// unless one was reserved.
				oldUV_ = target_.sprite2D.rect;
			} else {
				oldUV_ = uv_ = target_.sprite2D.rect;
			}
			// The current sprite is added to sprites_ if missing, and its position becomes the
			// starting index. For a three-item list without it, index 3 is used and the list grows
			// to four.
			int index = sprites_.IndexOf(target_.sprite2D);
			if (index < 0) {
				index = sprites_.Count;
				sprites_.Add(target_.sprite2D);
			}
			if (isReservedSpriteIndex_) {
				oldSpriteIndex_ = index;
			} else {
				oldSpriteIndex_ = spriteIndex_ = index;
			}
        }

        private void Update()
        {
            // Start is called first while target_ is unset, so the copies are set up before any
            // comparison.
            if(target_ == null) {
                Start();
            }

            if(oldColor_ != color_)
            {
                target_.color = oldColor_ = color_;
            }

            if(oldDimension_ != dimension_) {
                // The casts truncate, so a size of 100.9 by 50.2 is applied as 100 by 50.
                target_.SetDimensions((int)dimension_.x, (int)dimension_.y);
                oldDimension_ = dimension_;
            }

            int beforeIndex;
            int afterIndex;
            // Flooring when the index rises and ceiling when it falls means the sprite changes
            // only when spriteIndex_ reaches a whole number. Rising from 1 to 1.9 keeps sprite 1,
            // and reaching 2.0 switches to sprite 2. Falling from 2 to 1.1 both ceil to 2 and
            // nothing switches.
            if(oldSpriteIndex_ < spriteIndex_) {
                beforeIndex = Mathf.FloorToInt(oldSpriteIndex_);
                afterIndex = Mathf.FloorToInt(spriteIndex_);
            }else {
                beforeIndex = Mathf.CeilToInt(oldSpriteIndex_);
                afterIndex = Mathf.CeilToInt(spriteIndex_);
            }

            // afterIndex must lie inside sprites_ or the list index throws. oldSpriteIndex_ is
            // updated only on a switch, so small steps build up until one crosses a whole number.
            if(beforeIndex != afterIndex) {
                if(autoResize_) {
                    switchSpriteWithResize(sprites_[afterIndex]);
                } else {
                    switchSprite(sprites_[afterIndex]);
                }
                // A sprite switch resets uv_ to the new sprite's rect, which discards any UV
                // change made in the same frame.
                oldUV_ = uv_ = sprites_[afterIndex].rect;
                oldSpriteIndex_ = spriteIndex_;
            } else if(oldUV_ != uv_) {
                // A UV change without a sprite switch sets the region on the sprite and then
                // invalidates the widget so it is redrawn.
                target_.setTextureRegion(oldUV_ = uv_);
                target_.Invalidate(false);
            }

            // The position is applied once per setter call; editing the serialized position_ alone
            // never moves the sprite.
            if(isReservedPosition_)
            {
                target_.transform.localPosition = position_;
                isReservedPosition_ = false;
            }
        }

        /// <summary>
        /// スプライト切り替えるとき
        /// </summary>
        /// <param name="newSprite">新しいスプライト</param>
        public void switchSpriteWithResize(Sprite newSprite)
        {
            target_.sprite2D         = newSprite;
            // Resizing to the sprite's rect makes the widget match the new image's pixel size,
            // truncated to whole numbers.
            target_.SetDimensions( (int)newSprite.rect.width, (int)newSprite.rect.height );
        }

        public void switchSprite( Sprite newSprite )
        {
            target_.sprite2D = newSprite;
        }

        public void changeColor( Color color )
        {
            // Only stores the colour; the next Update applies it to the sprite.
            color_ = color;
        }
    }
}
