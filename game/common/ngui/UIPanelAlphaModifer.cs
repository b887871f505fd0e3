using UnityEngine;

namespace game.common.ngui
{
    /// <summary>
    /// UIPanelのalphaを操作する為
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent( typeof( UIPanel ) )]
    public class UIPanelAlphaModifer : MonoBehaviour
    {
        /// <summary>
        /// アルファ
        /// </summary>
        [SerializeField]
        private float alpha_;
        /// <summary>
        /// Start copies the panel's current alpha into both fields, so a serialized alpha_ is
        /// replaced on start.
        /// </summary>
        private float oldAlpha_;

        private UIPanel target_;

        /// <summary>
        /// Start is called before the first frame update
        /// </summary>
        private void Start()
        {
            target_ = GetComponent<UIPanel>();
            oldAlpha_ = alpha_ = target_.alpha;
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        private void Update()
        {
            if(target_ == null) {
                // Covers edit mode, where Update can run before Start.
                Start();
            }

            if(oldAlpha_ != alpha_) {
                // Written only on change, so other code may set the panel alpha directly until
                // alpha_ changes.
                target_.alpha = oldAlpha_ = alpha_;
            }
        }

        /// <summary>
        /// アルファー値を変更する
        /// </summary>
        public void changeAlpha(float alpha)
        {
            alpha_ = alpha;
        }
    }
}
