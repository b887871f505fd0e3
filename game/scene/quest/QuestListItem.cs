/*
 * A quest row view that shows a title, text, AP cost and "next" and "clear" markers, and sends
 * button presses to a named handler along with this row.
 */
using UnityEngine;
using game.common.ngui;


namespace game.scene.quest
{
    public class QuestListItem : MonoBehaviour
    {
        [SerializeField] private UILabel title_;
        [SerializeField] private UILabel text_;
        [SerializeField] private UI2DSprite next_;
        [SerializeField] private UI2DSprite clear_;
        [SerializeField] private SystemFontNumber ap_;
        [SerializeField] private UIButton button_;

        
        /// <summary>
        /// Never set inside this class; the caller stores a quest id here to identify the row
        /// later.
        /// </summary>
        public int id { set; get; }

        public void setTitle(string title)
        {
            title_.text = title;
        }

        public void setText(string text)
        {
            text_.text = text;
        }

        public void setNextVisible(bool isVisible)
        {
            next_.gameObject.SetActive(isVisible);
        }

        public void setClearVisible(bool isVisible)
        {
            clear_.gameObject.SetActive(isVisible);
        }

        public void setAP(int ap)
        {
            ap_.setValueImmidiate(ap);
        }

        public void setCallback(MonoBehaviour o, string method)
        {
            EventDelegate onClick = new EventDelegate(o, method);
            // The handler's first parameter receives this row, so it can read id.
            onClick.parameters[0].obj = this;
            button_.onClick.Add(onClick);

        }
    }
}
