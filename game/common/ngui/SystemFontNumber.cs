/*
 * Shows Number's current value as text on a UILabel, assigned or found on this object in Start,
 * with optional thousands grouping through makeCommaValue.
 */
using UnityEngine;

namespace game.common.ngui {
    public class SystemFontNumber : Number {
        [SerializeField]
        private UILabel label_ = null;
        [SerializeField]
        private bool isComma_ = false;

        public bool isComma {
            set { isComma_ = value; }
            get { return isComma_; }
        }

        private void Start() {
            if(label_ == null)
                label_ = GetComponent<UILabel>();
        }

        protected override void onUpdate() {
            long value = base.value;
            // Changing the isComma flag takes effect only at the next onUpdate and does not redraw
            // by itself.
            label_.text = isComma_ ? makeCommaValue(value) : value.ToString();
        }

        public void setColor(Color color) {
            label_.color = color;
        }
    }
}
