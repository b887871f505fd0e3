/*
 * Lists the crystal packs from the "psd" shop table as scroll rows and sends a tapped pack's
 * product id to PaymentSystem. Packs whose bought crystals would push the saved total past 999999
 * are greyed out. onStart subscribes three payment callbacks and onLeave removes them. Each
 * callback waits for a WaitLoadLevelSignal, then closes the connecting indicator and clears
 * isConnecting_. While that flag is set, the back, law and item buttons do nothing. onExit lets
 * whoever opened the list react when it closes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game.scene.shop
{
    public class ShopCrystalList : common.SceneBase<ShopCrystalList>
    {
        public static readonly common.SceneName moniker = (common.SceneName)"ui_shop_shinshoseki";

        /// <summary>
        /// Raised only from the back button, just before the scene object is destroyed;
        /// ShopDollFrameCharge hooks refresh here.
        /// </summary>
        public event System.Action onExit;

        /// <summary>
        /// Set by onItemPushed when a purchase starts and cleared only by the payment callbacks.
        /// </summary>
        private bool isConnecting_ = false;

        [SerializeField]
        private GameObject inventoryItemBase_;
        [SerializeField]
        private GameObject scrollParent_;
        private List<GameObject> objs_;

#region SceneBase implements
        protected override bool isRequireResident { get { return false; } }

        protected override void onStart(common.delivery.Parcels parcels)
        {
            objs_ = new List<GameObject>();
            //iosアイテム情報取得
            var shops = (Dictionary<string, object>[])save.DefineCache.instance().defines.shops["psd"];
            int urayamaCount = 0;
            foreach (var shop in shops)
            {
                var obj = (GameObject)GameObject.Instantiate(inventoryItemBase_);
                obj.transform.parent = scrollParent_.transform;
                // Rows stack downward 118 units apart from y=110: the first row sits at 110, the
                // second at -8 and the third at -126, all at x=-138.
                obj.transform.localPosition = new Vector3(-138f, 110-(urayamaCount * 118), 0f);
                // Setting transform.parent keeps the world transform, so the local scale is reset
                // to one afterwards.
                obj.transform.localScale = Vector3.one;

                var cont = obj.GetComponent<ShopCrystalListItem>();
                util.Utility.setLayer(obj, this.gameObject.layer);
                cont.id = (int)shop["id"];
                cont.setTitle((string)shop["name"]);
                cont.setAmount((int)shop["buystone"], (int)shop["servicestone"]);
                cont.setPrice((int)shop["price"]);
                // A tap on the row calls onItemPushed with that row.
                cont.setCallback(this, "onItemPushed");

                int crystal = (int)shop["buystone"]; 
                // Only buystone is counted, not servicestone. For example, a total of 999500 plus
                // 600 gives 1000100, which is over the cap, so the row is dimmed and its button
                // disabled.
                if (save.SaveData.instance().totalCrystal + crystal > 999999) {
                    cont.setInactive();
                }

                objs_.Add(obj);

                ++urayamaCount;
            }

            // Runs once after all rows are added, so the widget colliders are updated over the
            // complete list.
            NGUITools.UpdateWidgetCollider(scrollParent_);

            //イベント登録
            var paym = payment.PaymentSystem.instance();
            // These handlers are added on every start and removed in onLeave; without that removal
            // they would pile up on the shared PaymentSystem.
            paym.errorOccursEvent += onError;
            paym.successEvent += onSuccess;
            paym.progressingEvent += onProgressing;

            StartCoroutine(fadeInObjects(objs_, new Vector2(200f, 0f), 0.2f, 0.5f, 0.05f));

            isConnecting_ = false;
        }

        /// <summary>
        /// 購入成功（ｉｏｓ）
        /// </summary>
        /// <param name="receipt"></param>
        /// <param name="status"></param>
        /// <param name="message"></param>
        private void onSuccess(global::payment.Receipt receipt, global::payment.Payment.State status, string message)
        {
            // PaymentSystem events are shared, so a handler ignores any event that arrives while
            // this object is not the current ShopCrystalList instance.
            if (common.SceneBase<ShopCrystalList>.instance() != this) return;
            
            // The success, progress and error handlers all do the same thing: they release the
            // connecting state once the load-level signal resolves.
            StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(), ()=>
            {
                scene.loading.Loading.destroy();
                isConnecting_ = false;
            }));
        }
        /// <summary>
        /// 購入中（ｉｏｓ）
        /// </summary>
        private void onProgressing(global::payment.Receipt receipt, global::payment.Payment.State status, string message)
        {
            if (common.SceneBase<ShopCrystalList>.instance() != this) return;
            
            StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(), ()=>
            {
                scene.loading.Loading.destroy();
                isConnecting_ = false;
            }));
        }
        /// <summary>
        /// 購入エラー（ｉｏｓ）
        /// </summary>
        /// <param name="receipt"></param>
        /// <param name="status"></param>
        /// <param name="message"></param>
        private void onError(global::payment.Receipt receipt, global::payment.Payment.State status, string message)
        {
            if (common.SceneBase<ShopCrystalList>.instance() != this) return;
            
            StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(), ()=>
            {
                scene.loading.Loading.destroy();
                isConnecting_ = false;
            }));
        }

        protected override void onUpdate() { }
    
        protected override void onLeave()
        {
            var paym = payment.PaymentSystem.instance();
            paym.errorOccursEvent -= onError;
            paym.successEvent -= onSuccess;
            paym.progressingEvent -= onProgressing;
        }
#endregion

        public void onBackButtonPushed()
        {
            if (isConnecting_) return;
            if (onExit != null) onExit();
            destroySceneObject();
        }

        public void onLawButtonPushed()
        {
            if (isConnecting_) return;

            var parcels = new common.delivery.Parcels();
            // The URL goes into a parcel that is delivered before the dialog opens; the title is
            // set in the open callback, once the dialog instance exists.
            parcels.add(common.delivery.Parcel.create("webviewHost", "http://shop.example/ingame/tokutei.html"));

            delivery(dialog.OneButtonWebviewDialog.moniker, parcels);
            openDialog(dialog.OneButtonWebviewDialog.moniker, () =>
            {
                common.SceneBase<dialog.OneButtonWebviewDialog>.instance().setTitle("特定商取引に関する法律");
            });
        }
        

        /// <summary>
        /// Scans the whole table and starts a purchase for each entry whose id matches the row, so
        /// an id with no entry does nothing. The store product id gets the "and_" prefix before it
        /// is requested.
        /// </summary>
        public void onItemPushed(ShopCrystalListItem item)
        {
            if (isConnecting_) return;
            var shops = (Dictionary<string, object>[])save.DefineCache.instance().defines.shops["psd"];
            foreach (var shop in shops)
            {
                if (item.id == (int)shop["id"])
                {
                    scene.loading.Loading.showConnecting();
                    isConnecting_ = true;

                    //購入
                    payment.PaymentSystem.instance().requestPurchase("and_" + (string)shop["productid"]);
                }
            }
        }
    }
}
