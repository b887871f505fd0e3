/*
 * Moves a foreground sprite inside a background sprite to follow a UIScrollBar's value. Start
 * finds the scroll bar and falls back to a UI2DSprite on this object for the background. For the
 * foreground it takes the first child that carries a UI2DSprite. It then subscribes onValueChanged
 * to the bar's change event. onValueChanged picks one of four adjusters by fill direction. Each
 * scales the free travel, background size minus foreground size, by the value and passes the
 * result to Utility.setTransformX or setTransformY.
 */
using System;
using UnityEngine;
using game.util;

namespace game.common.ngui
{
    /// <summary>
    /// UIScrollBarを使いたいのと前景の画像につっかえがあるので
    /// </summary>
    [RequireComponent(typeof(UIScrollBar))]
    public class ScrollBar : MonoBehaviour
    {
        private UIScrollBar system_;
        [SerializeField]
        private UI2DSprite foreground_;
        [SerializeField]
        private UI2DSprite background_;

        /// <summary>
        /// ゲーム中以外の使用を考慮してStartで初期化する
        /// </summary>
        private void Start()
        {
            system_ = GetComponent<UIScrollBar>();
            if(background_ == null) {
                background_ = GetComponent<UI2DSprite>();
            }
            if(foreground_ == null) {
                // Stops at the first child that has a UI2DSprite; if no child has one, foreground_
                // stays null.
                foreach(int index in Range.each(background_.transform.childCount)) {
                    foreground_ = background_.transform.GetChild(index).GetComponent<UI2DSprite>();
                    if(foreground_ != null)
                        break;
                }
            }

            // The subscription is made only here, so value changes that happen before Start do not
            // reposition the foreground.
            var eventDelegate = new EventDelegate(onValueChanged);
            system_.onChange.Add(eventDelegate);
            system_.enabled = true;
        }

        public UI2DSprite foreground
        {
            get { return foreground_; }
            set { foreground_ = value; }
        }

        public UI2DSprite background
        {
            get { return background_; }
            set { background_ = value; }
        }

        /// <summary>
        /// A fill direction outside the four tested leaves the foreground where it is.
        /// </summary>
        public void onValueChanged()
        {
            if(system_.fillDirection == UIProgressBar.FillDirection.BottomToTop) {
                adjustBottomToTop();
            } else if(system_.fillDirection == UIProgressBar.FillDirection.TopToBottom) {
                adjustTopToBottom();
            }else if(system_.fillDirection == UIProgressBar.FillDirection.LeftToRight) {
                adjustLeftToRight();
            } else if(system_.fillDirection == UIProgressBar.FillDirection.RightToLeft) {
                adjustRightToLeft();
            }
        }

        private void adjustBottomToTop()
        {
            float ratio = system_.value;
            float foregroundHeight = foreground_.height;
            // Free travel is the part of the background the foreground does not cover. A
            // background 200 high with a handle 50 high gives 150, and value 0.4 then gives -60, a
            // move downward.
            float height = background_.height - foregroundHeight;

            Utility.setTransformY(foreground_, -height * ratio);
        }

        private void adjustTopToBottom()
        {
            // Inverting the value mirrors bottom-to-top: value 1 puts the foreground at offset 0,
            // and value 0 puts it at the full negative travel.
            float ratio = 1.0f - system_.value;
            float foregroundHeight = foreground_.height;
            float height = background_.height - foregroundHeight;

            Utility.setTransformY(foreground_, -height * ratio);
        }

        private void adjustLeftToRight()
        {
            float ratio = system_.value;
            float foregroundWidth = foreground_.width;
            float width = background_.width - foregroundWidth;

            // Horizontal travel is positive. A background 300 wide with a handle 100 wide lets it
            // move from 0 to 200, and value 0.25 gives 50.
            Utility.setTransformX(foreground_, width * ratio);
        }

        private void adjustRightToLeft()
        {
            float ratio = 1.0f - system_.value;
            float foregroundWidth = foreground_.width;
            float width = background_.width - foregroundWidth;

            Utility.setTransformX(foreground_, width * ratio);
        }
    }
}
