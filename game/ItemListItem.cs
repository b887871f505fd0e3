/*
 * Fills one inventory row from master data. setInfo looks up material or item data by id, writes
 * its name, hides the description label, loads a 128-pixel icon through the supplied sprite
 * factory and sets the count. Ids missing from the chosen table leave the row untouched.
 * setCallback wires the button so that its handler receives this row.
 */
using System;
using UnityEngine;
using game.util;
using game.data;
using game.common.ngui;
using game.save;

namespace game
{
  namespace scene
  {
    namespace menu
    {
      public class ItemListItem : MonoBehaviour
      {
        [SerializeField]
          private UI2DSprite icon_;
        [SerializeField]
          private UILabel itemName_;
        [SerializeField]
          private UILabel itemText_;
        [SerializeField]
          private SystemFontNumber itemNum_;
        [SerializeField]
          private UIButton button_;

        /// <summary>
        /// Not assigned anywhere in this class; whoever builds the row must set it.
        /// </summary>
        public int id { get; set; }
    
        public void setInfo(Func<int, string, UnityEngine.Rect, UnityEngine.Sprite> createSpriteFunc, bool isMaterial, int item, int num)
        {
          if(isMaterial) {
            if(MasterParam.instance ().GetMaterialData ().ContainsKey (item)) {
              MaterialData material = MasterParam.instance ().GetMaterialData ()[item];
              
              // NAMEを設定
              itemName_.text = material.name;
              
              // テキストを表示設定を消す
              itemText_.gameObject.SetActive(false);
              
              // アイコンを設定
              string tag = "sozai_icon_" + string.Format("{0:0000}", item);
              // Material icons are named by a zero-padded four-digit id: material 12 gives
              // "sozai_icon_0012".
              Sprite icon = createSpriteFunc.Invoke(128, tag, new Rect(0, 0, 128, 128));
              icon_.sprite2D = icon;
              
              // 素材数
              itemNum_.setValueImmidiate(num);
            }
          } else {
            if(MasterParam.instance ().GetItemData ().ContainsKey (item)) {
              ItemData itemdata = MasterParam.instance ().GetItemData ()[item];
              
              // NAMEを設定
              itemName_.text = itemdata.name;
              
              // テキストを表示設定を消す
              itemText_.gameObject.SetActive(false);
              
              // アイコンを設定
              string itemStr = string.Empty;
              // Only ids 2, 3, 4, 7 and 8 get icon names, and 3 and 4 share one; any other id
              // requests a sprite with an empty name.
              if(item == 2) {
                itemStr = "icon_bp_1p";
              } else if(item == 3 || item == 4) {
                itemStr = "icon_bp_5p"; 
              } else if(item == 7) {
                itemStr = "icon_ticket_01";
              } else if(item == 8) {
                itemStr = "icon_ticket_02";
              }
              Sprite icon = createSpriteFunc.Invoke(128, itemStr, new Rect(0, 0, 128, 128));
              icon_.sprite2D = icon;
              
              // 素材数
              itemNum_.setValueImmidiate(num);
            }
          }
        }
        
        public void setCallback(MonoBehaviour o, string method)
        {
          var eventDelegate = new EventDelegate(o, method);
          // The named method must take one parameter, which receives this row.
          eventDelegate.parameters[0].obj = this;
  	      button_.onClick.Add(eventDelegate);
        }
      }
    }
  }
}
