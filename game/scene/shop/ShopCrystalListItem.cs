/*
 * One crystal-pack row: ShopCrystalList fills its title, amount text and price, wires its button
 * and can dim it. setInactive greys the icon, both labels and the price, and disables the button
 * so the pack can't be chosen.
 */
using UnityEngine;
using scene = game.scene;
using game.common;

namespace game.scene.shop
{
    public class ShopCrystalListItem : MonoBehaviour
    {
        public int id { get; set; }

        [SerializeField]
        private UILabel title_;
        [SerializeField]
        private UILabel omake_;
        [SerializeField]
        private common.ngui.SystemFontNumber price_;
        [SerializeField]
        private UIButton button_;
        [SerializeField]
        private UI2DSprite icon_;

        public void setCallback(ShopCrystalList parent, string method)
        {
            parent.setButtonCallback(button_, method, this, 1, 0);
        }
        public void setTitle(string title)
        {
            title_.text = title;
        }

        public void setAmount(int pay, int free)
        {
            // For example, pay 500 and free 20 give "(500個＋おまけ20個)".
            omake_.text = string.Format("({0}個＋おまけ{1}個)", pay, free);
        }
        public void setPrice(int price)
        {
            // The comma flag is set before the value is written.
            price_.isComma = true;
            price_.setValueImmidiate(price);
        }

        public void setInactive()
        {
            Color c = new Color(0.5f, 0.5f, 0.5f);
            icon_.color = c;
            button_.enabled = false;
            title_.color = c;
            omake_.color = c;
            price_.setColor(c);
        }

    }
}
