/*
 * Forces a UIRoot to FixedSizeOnMobiles scaling and sets its height limits from the screen's
 * aspect ratio, once at Start and again whenever calculate is called. The design size is
 * manualWidth_ by manualHeight_. When the screen is taller relative to its width than that shape,
 * the heights are scaled up by the excess.
 */
using UnityEngine;

namespace game.common.ngui
{
    /// <summary>
    /// 画面回転の時の表示切り替わりスクリプト
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent( typeof( UIRoot ) )]
    public class UIRootExtension : MonoBehaviour
    {
        /// <summary>
        /// 想定する画面
        /// </summary>
        [SerializeField]
        private int manualWidth_ = 640;
        [SerializeField]
        private int manualHeight_ = 960;

        /// <summary>
        /// 横向きの時の最大値
        /// </summary>
        [SerializeField]
        private int maximumHeight_ = 1136;

        /// <summary>
        /// Start is called before the first frame update
        /// </summary>
        private void Start()
        {
            calculate();
        }

        /// <summary>
        /// 画面サイズを高さ優先してサイズを計算して切り替える
        /// </summary>
        public void calculate()
        {
            UIRoot root = GetComponent<UIRoot>();
            if(root.scalingStyle != UIRoot.Scaling.FixedSizeOnMobiles) {
                root.scalingStyle = UIRoot.Scaling.FixedSizeOnMobiles;
            }

            int maximumHeight = maximumHeight_;
            // rate compares the screen's height-to-width ratio with manualWidth_ over
            // maximumHeight_. On a 1080 by 1920 screen, 1920·640 / (1080·1136) ≈ 1.0016, so the
            // maximum becomes round(1136·1.0016) = 1138.
            float rate = (float)( Screen.height * manualWidth_ ) / (float)( Screen.width * maximumHeight_ );
            // A rate of 1 or less, a screen no taller than the design shape, keeps the configured
            // value.
            if( rate > 1.0f ) {
                maximumHeight = Mathf.RoundToInt( maximumHeight * rate );
            }
            root.maximumHeight = maximumHeight;

            int minimumHeight = manualHeight_;
            // The same test against the 640 by 960 design: on that 1080 by 1920 screen the rate is
            // 1228800 / 1036800 ≈ 1.185, so the minimum and manual height become round(960·1.185)
            // = 1138.
            rate = (float)( Screen.height * manualWidth_ ) / (float)( Screen.width * manualHeight_ );
            if( rate > 1.0f ) {
                minimumHeight = Mathf.RoundToInt( minimumHeight * rate );
            }
            root.minimumHeight = minimumHeight;
            root.manualHeight = minimumHeight;
        }
    }
}
