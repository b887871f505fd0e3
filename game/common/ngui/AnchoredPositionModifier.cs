/*
 * Shifts a UIRect by serialized x and y offsets, in edit mode as well as play mode. On the first
 * Update it records base positions: the four anchor absolute offsets when the target is anchored,
 * or the local position otherwise. Whenever x_ or y_ changes, it reapplies base plus offset.
 */
using UnityEngine;
using game.util;

namespace game.common.ngui
{
    /// <summary>
    /// NGUI制御クラスには anchors で UIRect.updateAnchors が protected のため操作できないたに用意した
    /// </summary>
    [ExecuteInEditMode]
    public class AnchoredPositionModifier : MonoBehaviour
    {
        /// <summary>
        /// 操作するクラス
        /// </summary>
        [SerializeField]
        private UIRect target_;

        /// <summary>
        /// X軸
        /// </summary>
        [SerializeField]
        private float x_;
        /// <summary>
        /// Last applied offsets. Update writes only when x_ or y_ differs from these, so frames
        /// with no change leave the widget alone.
        /// </summary>
        private float oldX_;
        
        /// <summary>
        /// Y軸
        /// </summary>
        [SerializeField]
        private float y_;
        private float oldY_;

        /// <summary>
        /// 初期値
        /// </summary>
        private float baseLeft_;
        private float baseTop_;
        private float baseRight_;
        private float baseBottom_;
        private bool baseCaptured_;

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        void Update()
        {
            // Bases are captured once, on the first frame, so later offsets
            // are always relative to the starting layout.
            if(!baseCaptured_) {
                baseCaptured_ = true;
                if(target_ == null) {
                    // Falls back to a UIRect on this object when none is assigned.
                    target_ = GetComponent< UIRect >();
                }
                if(target_ != null && target_.isAnchored) {
                    baseLeft_ = target_.leftAnchor.absolute;
                    baseTop_ = target_.topAnchor.absolute;
                    baseRight_ = target_.rightAnchor.absolute;
                    baseBottom_ = target_.bottomAnchor.absolute;
                }else{
                    // The unanchored case keeps only x and y, and baseRight_ and baseBottom_ stay
                    // unused there; with no UIRect found, this object's transform supplies them.
                    baseLeft_ = (target_ != null ? target_.transform : transform).localPosition.x;
                    baseTop_ = (target_ != null ? target_.transform : transform).localPosition.y;
                }
            }

            // While both offsets stay at 0 nothing is applied, because the old values also start
            // at 0.
            if(x_ != oldX_ || y_ != oldY_) {
                if(target_ != null && target_.isAnchored) {
                    // アンカー指定
                    target_.leftAnchor.absolute = Mathf.FloorToInt(baseLeft_ + x_);
                    target_.rightAnchor.absolute = Mathf.FloorToInt(baseRight_ + x_);
                    target_.topAnchor.absolute = Mathf.FloorToInt(baseTop_ + y_);
                    target_.bottomAnchor.absolute = Mathf.FloorToInt(baseBottom_ + y_);
                    // Has NGUI recompute the layout from the new absolute offsets.
                    target_.UpdateAnchors();
                }else{
                    // 直接座標指定
                    float z = transform.localPosition.z;
                    // Keeps the current z and places x and y at base plus offset, without
                    // rounding, on this object's own transform.
                    transform.localPosition = new Vector3(
                        baseLeft_ + x_,
                        baseTop_ + y_,
                        z
                    );
                }

                oldX_ = x_;
                oldY_ = y_;
            }
        }
    }
}
