/*
 * Shop top menu: on start it fades in the scroll-view children whose names contain "ui_shop_list",
 * and each button handler opens the matching shop dialog. The crystal shop opens only when a
 * birthday is saved, and the age window opens otherwise. AP recovery opens only while current AP
 * is below the maximum. The slot buttons deliver type 102 or 103 to ShopDollFrameCharge before
 * opening it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game.scene.shop
{
	public class ShopTop : common.SceneBase<ShopTop>
	{
       public static readonly common.SceneName moniker = (common.SceneName)"shop_top";
        [SerializeField]
        private GameObject scrollViewParent_;

#region SceneBase implements
        protected override bool isRequireResident { get { return true; } }

        protected override void onStart(common.delivery.Parcels parcels)
        {
            var items = new List<GameObject>();
            // The name match is a substring check, so children without "ui_shop_list" in their
            // name are not animated.
            foreach (Transform child in scrollViewParent_.transform) { if (child.name.Contains("ui_shop_list")) items.Add(child.gameObject); }
            StartCoroutine(fadeInObjects(items, new Vector2(200f, 0f), 0.2f, 0f, 0.05f));
		}

        protected override void onUpdate() { }
    
        protected override void onLeave() { }
#endregion

        public void onCrystalButtonPushed()
        {
            var saveData = save.SaveData.instance();
            int m, d;
            // This birthday check matches the one in ShopDollFrameCharge.
            if (saveData.getBirthday(out m, out d))
            {
                openDialog(ShopCrystalList.moniker, () => { });
            }
            else
            {
                openDialog(ShopAgeWindow.moniker, () => { });
            }
        }

        public void onBeginerButtonPushed()
        {
            
        }

        public void onRecoverAPButtonPushed()
        {
            // When AP equals the maximum, a notice opens instead of the charge dialog.
            if (data.PlayerParam.instance().nowAP < data.PlayerParam.instance().maxAP)
            {
                openDialog(ShopApCharge.moniker, () => { });
            }
            else
            {
                // お知らせダイアログ
                openDialog(dialog.OneButtonDialogS.moniker, () =>
                {
                    var dialog_ = common.SceneBase<dialog.OneButtonDialogS>.instance();
                    dialog_.setTitle(common.language.Language.text(3));
                    dialog_.setText("APが減っていません\n");
                    dialog_.setOKButtonLabel(common.language.Language.text(0));} );
                
            }
        }
        public void onExtendUnitButtonPushed()
        {
                    var parcels = new common.delivery.Parcels();
                   // 　引継ぎ
                    parcels.add(common.delivery.Parcel.create<int>("type", 102));
                    delivery(ShopDollFrameCharge.moniker, parcels);

                    openDialog(ShopDollFrameCharge.moniker);

        }
        public void onExtendWeaponButtonPushed()
        {
                    var parcels = new common.delivery.Parcels();
                   // 　引継ぎ
                    parcels.add(common.delivery.Parcel.create<int>("type", 103));
                    delivery(ShopDollFrameCharge.moniker, parcels);

                    openDialog(ShopDollFrameCharge.moniker);

        }

        public void onRecoverBPItemButtonPushed()
        {
            openDialog(ShopBpCharge.moniker);
        }
    }
}
