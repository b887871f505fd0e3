/*
 * Fills one shop row from the "shd" shop table and forwards its button click to a method the
 * caller names, passing the row itself. setInfo finds the entry whose id matches, copies its stone
 * cost and name into the labels and picks an icon. The price and product properties read those
 * labels back, so they only hold real values after setInfo has run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game.scene.shop
{
    public class ShopBpChargeItem : MonoBehaviour
    {
        public int id { get; set; }

        [SerializeField]
        private UI2DSprite icon_;
        [SerializeField]
        private UILabel product_;
        [SerializeField]
        private UILabel price_;
        [SerializeField]
        private UIButton button_;
        
        /// <summary>
        /// Parses the label text on every read, so int.Parse throws if the label holds anything but
        /// a plain integer.
        /// </summary>
        public int price { get { return int.Parse(price_.text); } }
        public string product { get { return product_.text; } }

        public void setInfo(int product)
        {
            var shops = (Dictionary<string, object>[])save.DefineCache.instance().defines.shops["shd"];
            // The product id must exist in the table: Array.Find returns null when no entry
            // matches, and the next line then throws.
            var param = System.Array.Find<Dictionary<string, object>>(shops, (Dictionary<string, object> o) => (int)o["id"] == product);
            price_.text = param["stone"].ToString();
            product_.text = param["name"].ToString();
            // The default label shares case 0, so any id other than 1 or 2 gets the same icon as
            // id 0.
            switch (product)
            {
                //体力:
                default:
                case 0:
                    //texture load
                    icon_.sprite2D = Resources.Load<Sprite>("textures/chara/specialitem_icon/specalitem_icon_0002");
                    break;
                //スキルポイント
                case 2:
                    //texture load
                    icon_.sprite2D = Resources.Load<Sprite>("textures/chara/specialitem_icon/specalitem_icon_0003");
                    break;
                    
                //gem
                case 1:
                    //texture load
                    icon_.sprite2D = Resources.Load<Sprite>("textures/chara/specialitem_icon/specalitem_icon_0004");
                    break;
            }
        }

        public void setCallback(MonoBehaviour o, string method)
        {
            var callback = new EventDelegate(o, method);
            // The row is stored as the delegate's first argument, so the named method must declare
            // a parameter to receive it.
            callback.parameters[0].obj = this;
            button_.onClick.Add(callback);
        }
    }
}
