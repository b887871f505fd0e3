using UnityEngine;
using game.common.language;

namespace game.common.ngui
{
    /// <summary>
    /// UILabelに置いて多言語表記を反映させるクラス
    /// </summary>
    [RequireComponent(typeof(UILabel))]
    [ExecuteInEditMode]
    public class LanguageLookUp : MonoBehaviour
    {
        /// <summary>
        /// 参照する言語ID
        /// </summary>
        [SerializeField]
        private int tag_ = 0;

        private UILabel label_ = null;

        /// <summary>
        /// Start is called before the first frame update
        /// </summary>
        private void Start()
        {
            // Start runs once, so a later change to tag_ is not shown until the component starts
            // again.
            label_ = GetComponent<UILabel>();

            updateLabel();
        }

        /// <summary>
        /// 言語IDから文字列を取得して参照しているUILabelに反映させる
        /// </summary>
        private void updateLabel()
        {
            // Text for an unknown id is whatever Language.text returns for a missing key.
            label_.text = Language.text(tag_);
        }
    }
}
