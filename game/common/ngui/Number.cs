/*
 * Base for widgets that show a number counting toward a target. setValue sets the target, and the
 * two-argument form also resets the shown value. Each frame while animation is on, Update moves
 * the shown double toward the target by speed_ units per second. It clamps at the target and calls
 * onUpdate so the subclass redraws from value. setValueImmidiate jumps straight to the target.
 */
using System;
using UnityEngine;
using game.util;

namespace game.common.ngui
{
    /// <summary>
    /// 数値表記のコンポーネント基底クラス
    /// </summary>
    public abstract class Number : MonoBehaviour
    {
        public void setValue( long before, long after )
        {
            // Setting current_ to before first makes the count start there; onUpdate redraws once
            // right away so the starting number shows before the next frame.
            current_ = before;
            setValue( after );
            onUpdate();
        }

        public void setValue( long after )
        {
            // Only the target changes here, with no redraw; the shown number moves on later
            // Updates while animating.
            after_ = (LargeInteger)after;
        }

        public void setValueImmidiate( long value )
        {
            // Setting current_ to the target stops any counting, since Update then finds them
            // equal, and the number is redrawn at once.
            setValue( value );
            current_ = value;
            onUpdate();
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        private void Update()
        {
            if(isAnimation_) {
                // Abs makes a negative speed count the same way as a positive one, and speed 0
                // leaves the number where it is.
                speed_ = Mathf.Abs( speed_ );
                // At speed 100 and a 0.02 s frame the step is 2, so counting from 0 to 5 shows 2,
                // then 4, then clamps to 5.
                float tamp = speed_ * Time.deltaTime;
                double beforeCurrent = current_;
                if(current_ < (long)after_) {
                    current_ += tamp;
                    if(current_ > (long)after_) {
                        current_ = (long)after_;
                    }else if(current_ < beforeCurrent) {
                        current_ = System.Math.Truncate(current_);
                    }
                } else if(current_ > (long)after_) {
                    current_ -= tamp;
                    if(current_ < (long)after_) {
                        current_ = (long)after_;
                    } else if(current_ > beforeCurrent) {
                        current_ = System.Math.Truncate(current_);
                    }
                }

                onUpdate();
            }
        }

        public long value
        {
            // Floor rounds toward negative infinity, so a shown value of 2.9 reads as 2 and -2.5
            // reads as -3.
            get { return (long)System.Math.Floor(current_); }
        }

        public void start()
        {
            isAnimation_ = true;
        }

        public void stop()
        {
            isAnimation_ = false;
        }

        public bool isAnimation
        {
            get { return isAnimation_; }
        }

        protected abstract void onUpdate();

        /// <summary>
        /// NOTE: static にしているのは、ゲッターのみだからいいよね 
        /// </summary>
        public static string makeCommaValue( long n )
        {
            // N0 inserts the current culture's group separator and no decimals, so 1234567 becomes
            // 1,234,567 under an English culture.
            return  string.Format( "{0:N0}", n );
        }

        [SerializeField]
        private LargeInteger after_;
        [SerializeField]
        private float speed_;
        [NonSerialized]
        private double current_ = 0;
        /// <summary>
        /// Defaults to true, so counting runs without a call to start.
        /// </summary>
        [SerializeField]
        private bool isAnimation_ = true;
    }
}
