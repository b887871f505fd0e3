/*
 * Confirms spending crystals on a purchase chosen by the "type" parcel: 102 doll slots, 103 weapon
 * slots, 104 friend slots, 105 finishing a weapon build, 106 or 107 a workbench, and any other id
 * a named item from the "shd" table. onStart sets the texts and calls refresh, which shows the
 * cost and the balance before and after. onOKButtonPressed calls connect when the balance covers
 * the cost; otherwise it offers the crystal shop, which refreshes the balance when it closes.
 * connect sends the purchase through WebAPI, copies the returned balances, items, limits and money
 * into save data and PlayerParam, and then shows a result dialog whose OK button decides where to
 * go next.
 */
using UnityEngine;
using System.Collections.Generic;
using save = game.save;
using game.net;
using game.net.api;
using game.data;
using game.common.language;

namespace game.scene.shop
{
    public class ShopDollFrameCharge : common.SceneBase<ShopDollFrameCharge>
    {
        public static readonly common.SceneName moniker = (common.SceneName)"ui_shop_dollframecharge";

        //多重防止フラグ
        private bool isConnecting_ = false;
        [SerializeField]
        private UILabel price_;
        [SerializeField]
        private common.ngui.SystemFontNumber beforestone_;
        [SerializeField]
        private common.ngui.SystemFontNumber afterstone_;
        [SerializeField]
        private UILabel title_;
        [SerializeField]
        private UILabel text_;

        /// <summary>
        /// Both the purchase kind and the id looked up in the "shd" table.
        /// </summary>
        private int type_;
        /// <summary>
        /// -1 means no slot was passed, so a normal buy by id is made; any other value is the
        /// weapon slot whose build is force-completed.
        /// </summary>
        private int slot_;
        
        #region SceneBase implements
        protected override bool isRequireResident { get { return false; } }

        protected override void onStart(common.delivery.Parcels parcels)
        {
            int type = parcels.get("type").obtain(1);
            type_ = type;

            var parce = parcels.get("slot");
            //スロット情報
            slot_ = parce.obtain(-1);

            Debug.Log("type_:"+type_);

            // Types not listed here leave the title and text as they are in the prefab.
            if (type == 102)
            {
                int haveMax = PlayerParam.instance().getHaveMaxDoll();
                text_.text = "ドール枠を [ffff00]５つ[-] 拡大しますか？\n\n現在の上限 " + haveMax;
                title_.text = "ドール枠拡大";
            }
            else if (type == 103)
            {
                int haveMax = PlayerParam.instance().getHaveMaxWeapon();
                text_.text = "武器枠を [ffff00]５つ[-] 拡大しますか？\n\n現在の上限 " + haveMax;
                title_.text = "武器枠拡大";
            }
            else if (type == 104)
            {
                int haveMax = PlayerParam.instance().getHaveMaxFriend();
                text_.text = "フレンド枠を [ffff00]５つ[-] 拡大しますか？\n\n現在の上限 " + haveMax;
                title_.text = "フレンド枠拡大";
            }
            else if (type == 105)
            {
                text_.text = "武器の製作を完了させますか？";
                title_.text = "武器高速製作";
            }
            else if (type==106 ||type==107)
            {
                text_.text = "作業台を追加で購入しますか？";
                title_.text = "作業台購入";
            }
            else
            {

            }
            // Must run after type_ is set, because refresh looks up the cost by type_.
            refresh();

            this.createButtonGuarderToBack();
            this.createBlackFade();
            isConnecting_ = false;
        }

        protected override void onUpdate() {}
        protected override void onLeave() {}
        #endregion

        public void onBackButtonPressed()
        {
            if (isConnecting_) return;
            removeDestroySceneObject();
            destroySceneObject();
        }

        public void onOKButtonPressed()
        {
            if (isConnecting_) return;
            var shops = (Dictionary<string, object>[])save.DefineCache.instance().defines.shops["shd"];
            // If type_ has no entry in the table, Find returns null and reading the cost throws.
            var param = System.Array.Find<Dictionary<string, object>>(shops, (Dictionary<string, object> o) => (int)o["id"] == type_);

            int cost = (int)param["stone"];
            int current = save.SaveData.instance().totalCrystal;
            // For example, a balance of 300 and a cost of 500 give -200, which opens the shortage
            // dialog instead of connecting.
            int after = current - cost;

            // An exact balance (after == 0) is enough to buy.
            if (after >= 0) {
                connect(param);
            } else {
                openDialog(dialog.TwoButtonDialog.moniker, () => {
                    var dialog = common.SceneBase<dialog.TwoButtonDialog>.instance();
                    dialog.setTitle(common.language.Language.text(3));
                    dialog.setText("神晶石が不足しています");
                    dialog.setOKButtonLabel("神晶石購入");
                    dialog.onOK += (MonoBehaviour obj) => {
                        int m, d;
                        // The crystal shop opens only when a birthday is saved; otherwise the age
                        // window opens.
                        if (save.SaveData.instance().getBirthday(out m, out d)) {
                            openDialog(ShopCrystalList.moniker, () => {
                                // Subscribing refresh to onExit makes the before and after figures
                                // pick up any crystals bought before the list closes.
                                common.SceneBase<ShopCrystalList>.instance().onExit += refresh;
                            });
                        } else {
                            openDialog(ShopAgeWindow.moniker, () => {
                            });
                        }
                    };
                });
            }
        }
        
        /// <summary>
        /// 購入開始通信
        /// </summary>
        private void connect (Dictionary<string, object> data){
            scene.loading.Loading.showConnecting();
            // Set before the request so that back and OK taps are ignored until a callback clears
            // it.
            isConnecting_ = true;
            
            WebAPI api = new WebAPI();
            var purchase = new Purchase(api);
            Debug.Log("slot_:"+slot_);
            // With a slot, only the slot index is sent and the table id is not used.
            if (slot_==-1)
            {
                purchase.buy((int)data["id"]);
            }
            else
            {
                purchase.buyWeaponTerminateForce(slot_);
                Debug.Log("slot:"+slot_);
            }
            
            
            // API 通信が完了した時に呼ばれる処理
            api.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) =>
            {
                scene.loading.Loading.destroy();
                isConnecting_ = false;
                // Stays 1 unless type 105 reads the built weapon from the response; the OK handler
                // later uses it to open that weapon's details.
                int weaponId = 1;
                openDialog(dialog.OneButtonDialog.moniker, () =>
                {
                    var dialog = common.SceneBase<dialog.OneButtonDialog>.instance();
                    if (type_ == 102)
                    {
                        dialog.setTitle("ドール枠拡大");
                        dialog.setText("ドール枠を拡大しました");
                    }
                    else if (type_ == 103)
                    {
                        dialog.setTitle("武器枠拡大");
                        dialog.setText("武器枠を拡大しました");
                    }
                    else if (type_ == 104)
                    {
                        dialog.setTitle("フレンド枠拡大");
                        dialog.setText("フレンド枠を拡大しました");
                    }
                    else if (type_ == 105)//武器高速製作
                    {
                        // Type 105 reads the built weapon's "wi" id and "i" value from the
                        // "Purchase#buy" result and adds the weapon to PlayerParam before the
                        // dialog shows.
                        var dd = result["Purchase#buy"]as Dictionary<string , object>;
                        weaponId = (int)dd["wi"];
                        long i =(long)dd["i"];
                        PlayerParam.instance().addWeapon(i,weaponId);
                        dialog.setTitle("武器高速製作");
                        dialog.setText("武器製作が完了しました");
                    }
                    else if(type_==106 || type_==107)
                    {
                        dialog.setTitle("作業台購入");
                        dialog.setText("作業台を追加しました");
                    }
                    else
                    {
                        // For any other type, the dialog text names the item from the table entry.
                        var shops = (Dictionary<string, object>[])save.DefineCache.instance().defines.shops["shd"];
                        var param = System.Array.Find<Dictionary<string, object>>(shops, (Dictionary<string, object> o) => (int)o["id"] == type_);
                        dialog.setTitle("アイテム購入");
                        dialog.setText(param["name"]+"を購入しました");
                    }

                    // Whatever the type, the response's paid ("a") and free ("fa") crystal counts
                    // overwrite the saved balance.
                    var purchaseResult = purchase.result("buy");

                    //神晶石
                    save.SaveData.instance().crystal = (int)purchaseResult["a"];
                    save.SaveData.instance().freeCrystal = (int)purchaseResult["fa"];
                    //持ってるアイテム
                    if (purchaseResult.TryGetValue("is", out object itemValue)) {
                        var sItemList = new List<Dictionary<string,object>>();
                        var ii = itemValue as Dictionary<string,object>[];
                        // Material entries are sent to updateMaterials and items (BP recovery)
                        // updated one by one; present entries are skipped.
                        foreach (var item in ii) {
                            // The type code is converted with ItemTypeOperator.fromInt; a type
                            // other than the three cases matches no case and is ignored.
                            int typeValue = (int)item["ttt"];

                            var type = game.data.types.ItemTypeOperator.fromInt(typeValue);
                            switch (type) {
                                case game.data.types.ItemType.kMaterial:
                                    sItemList.Add(item as Dictionary<string, object>);
                                    break;
                                case game.data.types.ItemType.kPresent:
                                    break;
                                case game.data.types.ItemType.kItem:
                                    PlayerParam.instance().updateItem((int)item["iid"], (int)item["am"]);
                                    break;
                            }
                        }
                        // Called once after the loop with every material entry, even when the list
                        // is empty.
                        PlayerParam.instance().updateMaterials(sItemList.ToArray());
                    }
                    //ドール増加上限
                    if (purchaseResult.TryGetValue("de", out object maxDollCount))
                    {
                        // The new doll limit is saved at once, and clearing IsSetting_ on the doll
                        // master parent makes the loader fetch fresh data.
                        save.SaveData.instance().maxAddCountUnit = (int)maxDollCount;
                        save.SaveData.instance().save();
                        //強制的に新データ取得
                        string masterParentUnit = game.scene.loader.GameObjectLoader.kTagDoll;
                        game.scene.loader.GameObjectPreItem parentItemUnit = game.scene.loader.GameObjectLoader.getMasterParent(masterParentUnit);
                        parentItemUnit.IsSetting_ = false;
                    }

                    if (purchaseResult.TryGetValue("we", out object maxWeaponCount))
                    {
                        // Same steps as the doll limit, using the weapon master parent.
                        save.SaveData.instance().maxAddCountWeapon = (int)maxWeaponCount;
                        save.SaveData.instance().save();
                        //強制的に新データ取得
                        string masterParentWeapon = game.scene.loader.GameObjectLoader.kTagWeapon;
                        game.scene.loader.GameObjectPreItem parentItemWeapon = game.scene.loader.GameObjectLoader.getMasterParent(masterParentWeapon);
                        parentItemWeapon.IsSetting_ = false;
                    }

                    //フレンド増加上限値
                    if (purchaseResult.TryGetValue("fe", out object maxFrendCount))
                    {
                    }

                    //お金
                    if (purchaseResult.TryGetValue("mm", out object mm)) {
                        // Money arrives as a long; the resident UI's money label is updated right
                        // after.
                        PlayerParam.instance().setMoney((long)mm);
                        common.SceneBase<scene.main.UiResidentScene>.instance().updateMoneyNum();
                    }

                    //セーブ
                    save.SaveData.instance().save();

                    //所持石数の更新
                    common.SceneBase<scene.main.UiResidentScene>.instance().updateCrystal();

                    dialog.setOKButtonLabel(common.language.Language.text(0));
                    // Type 105 clears the smithy history for slot_ and opens the details of the
                    // new weapon, whose back button returns to the workshop list. Types 106 and
                    // 107 go straight to the workshop list. All others close this dialog.
                    dialog.onOK += (MonoBehaviour obj) => {
                        if (type_ == 105)   //武器高速製作の場合
                        {
                            //データリセット
                            save.SmithyCacheSaveData.instance().clearHistory(slot_);

                            //遷移
                            var parcels = new common.delivery.Parcels();
                            // The parcel is delivered before openDialog so that the detail window
                            // can read it when it starts.
                            parcels.add(common.delivery.Parcel.create("selectWeapon", new character.Weapon(weaponId)));
                            delivery(scene.studio.UiWeaponDetailWindow.moniker, parcels);
                            
                            openDialog(scene.studio.UiWeaponDetailWindow.moniker, () =>
                            {
                                // The detail window is found by its moniker name, so its
                                // GameObject must carry exactly that name.
                                var target = GameObject.Find(scene.studio.UiWeaponDetailWindow.moniker.name);
                                scene.studio.UiWeaponDetailWindow cont = target.GetComponent<scene.studio.UiWeaponDetailWindow>();
                                cont.setCallbackBack(()=>
                                {
                                        // Going back from the weapon details returns to the
                                        // workshop list; the scene change closes this dialog.
                                        changeScene(scene.studio.UiWeaponWorkListScene.moniker, true);
                                });
                            });
                        }
                        //作業台追加購入の場合
                        else if (type_==106 || type_==107)
                        {
                            //作業所リストに戻る
                            changeScene(scene.studio.UiWeaponWorkListScene.moniker, true);
                        }
                        else
                        {
                            removeDestroySceneObject();
                            destroySceneObject();
                        }
                    };

                });
            },
            (int code, string error, Dictionary<string, object> result) =>
            {
                scene.loading.Loading.destroy();
                isConnecting_ = false;
                // For doll and weapon slot purchases, code 413 shows a limit-reached message and
                // returns, so the generic error dialog is not shown as well.
                if (type_ == 102 || type_==103)     //ドール数拡大と武器数拡大のみ
                {
                    if (code == 413)
                    {
                        string str=string.Empty;
                        if (type_ == 102) {
                            str = "ドール枠の拡大上限に達しています";
                        } else if (type_ == 103) {
                            str = "武器枠の拡大上限に達しています";
                        }
                        openDialog(dialog.OneButtonDialogS.moniker, () =>
                        {
                            var dialog = common.SceneBase<dialog.OneButtonDialogS>.instance();
                            dialog.setTitle(common.language.Language.text(3));
                            dialog.setText(str);
                            dialog.setOKButtonLabel(common.language.Language.text(2));
                        });
                        return;
                    }
                }
                //エラー表示
                string errorMessage=string.Empty;
                // Looks up the message for the code in User.getErrorData; unknown codes get the
                // general text Language.text(8).
                if (User.getErrorData.ContainsKey(code))
                {
                    errorMessage = User.getErrorData[code];
                }
                else 
                {
                    errorMessage = common.language.Language.text(8);
                }

                openDialog(dialog.OneButtonDialogS.moniker, () =>
                {
                    var dialog = common.SceneBase<dialog.OneButtonDialogS>.instance();
                    dialog.setTitle(common.language.Language.text(7));
                    dialog.setText(errorMessage);
                    dialog.setOKButtonLabel(common.language.Language.text(2));
                });
                return;
            });
        }

        /// <summary>
        /// Called from onStart and again when the crystal shop closes. For example, a total of 1200
        /// and a cost of 500 show 700 in white; a total of 300 shows -200 in red.
        /// </summary>
        public void refresh()
        {
            var shops = (Dictionary<string, object>[])save.DefineCache.instance().defines.shops["shd"];

            var total = save.SaveData.instance().totalCrystal;
            var param = System.Array.Find<Dictionary<string, object>>(shops, (Dictionary<string, object> o) => (int)o["id"] == type_);
            var cost = (int)param["stone"];
            var after = total - cost;

            price_.text = cost.ToString();
            beforestone_.setValueImmidiate(total);
            if (after >= 0) {
                afterstone_.setColor(Color.white);
                afterstone_.setValueImmidiate(after);
            } else {
                afterstone_.setColor(Color.red);
                afterstone_.setValueImmidiate(after);
            }
        }

    }
}
