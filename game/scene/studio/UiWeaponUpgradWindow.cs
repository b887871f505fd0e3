/*
 * Shows one weapon passed in under the parcel key "selectWeapon": its name, icon, rarity, type and
 * the doll equipping it, plus buttons to toggle favorite, open the upgrade detail scene, request a
 * quality (rarity) up, or go back. onStart stores the weapon and calls init, which draws the panel
 * through setupUpgradWindow; the favorite and quality-up paths send a WebAPI request inside a
 * coroutine delayed by one frame, under the connecting loading overlay. isConnecting_ is shared by
 * all four button handlers: it is set when a request starts and cleared only after the loading
 * screen has finished, and presses in between are ignored. Callers hook into the favorite, back,
 * upgrade and quality-up events through the four setters, which must run before the matching press
 * to take effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.character;
using game.data;
using game.net;
using game.scene.loading;

namespace game.scene.studio
{
    /// <summary>
    /// Scene-based dialog keyed by moniker; the parcel key "selectWeapon" is used both to receive
    /// the weapon here and to forward it to the scenes this window opens.
    /// </summary>
    public class UiWeaponUpgradWindow : SceneBase<UiWeaponUpgradWindow>
    {
        /// <summary>通信中.</summary>
        private bool isConnecting_;
        
        /// <summary>装備中アイコンオブジェクト.</summary>
        [SerializeField]
        private GameObject weaponIconParent_;
        /// <summary>装備中名前オブジェクト.</summary>
        [SerializeField]
        private GameObject weaponNameParent_;
        /// <summary>装備中レアオブジェクト.</summary>
        [SerializeField]
        private GameObject weaponRareParent_;
        /// <summary>装備中種類オブジェクト.</summary>
        [SerializeField]
        private GameObject weaponTypeNameParent_;
        /// <summary>装備中ドールアイコンオブジェクト.</summary>
        [SerializeField]
        private GameObject equipDollIconParent_;
        /// <summary>装備中ドール名前オブジェクト.</summary>
        [SerializeField]
        private GameObject equipDollNameParent_;
        /// <summary>装備中オブジェクト.</summary>
        [SerializeField]
        private GameObject equipNowTextParent_;
        /// <summary>装備中なしアイコンオブジェクト.</summary>
        [SerializeField]
        private GameObject equipDollIconNoneParent_;
        /// <summary>装備中なし名前オブジェクト.</summary>
        [SerializeField]
        private GameObject equipDollNameNoneParent_;
        /// <summary>装備中アップグラードボタンオブジェクト.</summary>
        [SerializeField]
        private GameObject upgradButtonParent_;
        /// <summary>装備中レアアップボタンオブジェクト.</summary>
        [SerializeField]
        private GameObject qualityUpButtonParent_;
        /// <summary>装備中お気に入りボタンオブジェクト.</summary>
        [SerializeField]
        private GameObject favoriteButtonTextParent_;
        
        /// <summary>選択中のデータ.</summary>
        private Weapon selectWeapon_;
        
        /// <summary>お気に入りコールバック.</summary>
        private Action callbackFavorite_;
        /// <summary>戻るボタンのコールバック.</summary>
        private Action callbackBack_;
        /// <summary>アップグラードコールバック.</summary>
        private Action callbackUpgrad_;
        /// <summary>レアアップコールバック.</summary>
        private Action callbackQualityUp_;
        
        /// <summary>シーン情報.</summary>
        public new static readonly common.SceneName moniker
            = (common.SceneName)"ui_weapon_upgrad_win";

        //--------------------------------------
        /// <summary>SceneBaseの呼び出しに対応.</summary>
        protected override bool isRequireResident
        {
            // Reports false to SceneBase for this window; how SceneBase acts on the flag is
            // decided in the base class.
            get { return false; }
        }

        //--------------------------------------
        /// <summary>SceneBaseの呼び出しに対応.</summary>
        override protected void onStart(Parcels parcels)
        {
            // 渡された情報を取得.
            Parcel parcel = parcels.get("selectWeapon");
            // selectWeapon_ must be set before init runs, because setupUpgradWindow reads it on
            // almost every line.
            selectWeapon_ = parcel.obtain<Weapon>();
            
            // 初期化処理.
            init();
        }
        
        //--------------------------------------
        /// <summary>SceneBaseの呼び出しに対応.</summary>
        override protected void onUpdate()
        {
        }
        
        //--------------------------------------
        /// <summary>SceneBaseの呼び出しに対応.</summary>
        override protected void onLeave()
        {
        }
        
        //--------------------------------------
        /// <summary>お気に入りボタン押下.</summary>
        public void onFavoriteButtonPressed()
        {
            // The busy flag is raised inside setupConnectChangeFavorite's coroutine, and until it
            // is cleared further presses here do nothing.
            if (!isConnecting_) {
                setupConnectChangeFavorite();
            }
        }
        
        //--------------------------------------
        /// <summary>戻るボタン押下.</summary>
        public void onBackButtonPressed()
        {
            if (!isConnecting_) {
                // 戻るボタンのコールバック.
                if (callbackBack_ != null) {
                    // The back callback fires while this window still exists, so it can still read
                    // this window's state before the scene object is removed.
                    callbackBack_();
                }

                // シーンを戻る.
                removeDestroySceneObject();
                // Teardown runs in this order: first removeDestroySceneObject, then
                // destroySceneObject.
                destroySceneObject();
            }
        }
        
        //--------------------------------------
        /// <summary>アップグラードボタン押下.</summary>
        public void onUpGradButtonPressed()
        {
            if (!isConnecting_) {
                // コールバックを蹴る.
                if (callbackUpgrad_ != null) {
                    // The upgrade callback fires before the transition, so a listener reacts
                    // before the detail scene is switched to.
                    callbackUpgrad_();
                }

                // 遷移準備.
                Parcels parcels = new Parcels();
                // The same Weapon reference is forwarded under "selectWeapon", the key the
                // receiving scene is expected to read.
                parcels.add(Parcel.create<Weapon>("selectWeapon", selectWeapon_));
                // Delivery is queued for the detail scene's moniker before switchDialog, so the
                // parcel is waiting when that scene starts.
                delivery(UiWeaponUpgradDetailScene.moniker, parcels);
                // Uses switchDialog rather than openDialog, unlike the quality-up path, which
                // opens the quality-up window with openDialog.
                switchDialog(UiWeaponUpgradDetailScene.moniker);
            }
        }
        
        //--------------------------------------
        /// <summary>レアアップボタン押下.</summary>
        public void onQualityUpButtonPressed()
        {
            if (!isConnecting_) {
                // 遷移先に値を渡す.
                Parcels parcels = new Parcels();
                parcels.add(Parcel.create<Weapon>("selectWeapon", selectWeapon_));
                // The weapon is delivered to the quality-up window before it is opened, so that
                // window can show what will change.
                delivery(UiWeaponQualityUpWindow.moniker, parcels);
                    
                // ダイヤログを開く.
                openDialog(UiWeaponQualityUpWindow.moniker, () => {
                    // Inside the openDialog lambda the window is located with GameObject.Find on
                    // its moniker name, so its root object must carry exactly that name.
                    GameObject obj = GameObject.Find(UiWeaponQualityUpWindow.moniker.name);
                    UiWeaponQualityUpWindow ui = obj.GetComponent<UiWeaponQualityUpWindow>();
                    // Choosing yes starts the server request through setupConnectQualityUp; the no
                    // handler is empty, so nothing further happens on this side.
                    ui.setCallBackYes(() => {
                        // はいの場合.
                        setupConnectQualityUp();
                    });
                    ui.setCallBackNo(() => {
                    });
                });
            }
        }
        
        //--------------------------------------
        /// <summary>初期化処理.</summary>
        private void init()
        {
            // 装備中武器オブジェクト.
            setupUpgradWindow();
            
            // ダイヤログ.
            DialogDepthSetter dialog = new DialogDepthSetter();
            // Sets up dialog depth using the base class's ngui reference, after the panel contents
            // have been drawn by setupUpgradWindow.
            dialog.setup(ngui);
            
            // 下画面を覆う用.
            createButtonGuarderToBack();
            
            // 真っ黒画像.
            createBlackFade();
        }
        
        //--------------------------------------
        /// <summary>お気に入り登録接続.</summary>
        private void setupConnectChangeFavorite()
        {
            // The request body runs one frame later through FrameSignal(1), so the overlay and the
            // busy flag are applied on the next frame, not at the press.
            StartCoroutine(waitSignal(new FrameSignal(1), () => {
                // ローディング画面ONを貼り付ける.
                Loading.showConnecting();
                // From here until one of the two completion paths clears it, every button handler
                // in this class is blocked.
                isConnecting_ = true;

                // お気に入り登録を行う.
                connectChangeFavorite(() => {
                    // isFavoriteのが変わっているので変更する.
                    resultChangeFavorite(() => {
                        // ローディング画面が消え終わったら次の処理を有効にする.
                        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                            // ローディング画面を消す.
                            Loading.destroy();
                            // The flag is released only after WaitLoadLevelSignal completes and
                            // the overlay is destroyed, so buttons stay locked during the
                            // fade-out.
                            isConnecting_ = false;

                            // お気に入りコールバック.
                            if (callbackFavorite_ != null) {
                                // Runs after resultChangeFavorite has flipped isFavorite, so the
                                // listener sees the new value.
                                callbackFavorite_();
                            }

                            // 武器アップグラード画面.
                            setupUpgradWindow();
                        }));
                    });
                }, (error) => {
                    // エラー.
                    // ローディング画面が消え終わったら次の処理を有効にする.
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                        // ローディング画面を消す.
                        Loading.destroy();
                        // On failure isFavorite is left untouched, because resultChangeFavorite
                        // runs only on the success path; the redraw below therefore shows the
                        // unchanged state.
                        isConnecting_ = false;

                        // エラーダイヤログ.
                        openConnectErrorDialog(error, null);
                        
                        // 武器アップグラード画面.
                        setupUpgradWindow();
                    }));
                });
            }));
        }
        
        //--------------------------------------
        /// <summary>お気に入り登録接続.</summary>
        private void connectChangeFavorite(Action resultFunc, Action<string> errorFunc)
        {
            WebAPI api = new WebAPI();
            
            // お気に入り登録.
            game.net.api.Weapon unit = new game.net.api.Weapon(api);
            // The request asks for the opposite of the current local flag; for example, isFavorite
            // false sends changeFavorite(id, true).
            long id = selectWeapon_.id;
            bool favorite = selectWeapon_.isFavorite;
            
            // Only queues the call on the api object; nothing is sent until api.connect below.
            unit.changeFavorite(id, !favorite);

            // The success handler ignores the response body; the local flag is flipped afterwards
            // by resultChangeFavorite, not taken from the server.
            api.connect(Constant.Net.kAPIURL,
                                  null,
                                  (code, result, raw) => {
                // resultFunc is null-checked, but errorFunc below is invoked directly, so callers
                // must always supply an error handler.
                if (resultFunc != null) {
                    resultFunc();
                }
            }, (code, error, result) => {
                string errorString = string.Empty;
                // Server error codes are mapped to messages through the Weapon error table; any
                // code not in the table falls back to the localized default error text.
                if (net.api.Weapon.getErrorData.ContainsKey(code)) {
                    errorString = net.api.Weapon.getErrorData[code];
                } else {
                    errorString = Language.text(Language.Param.DEFAULT_ERROR);
                }
                // The resolved message goes to errorFunc, which opens the connect error dialog
                // after the loading screen closes.
                errorFunc(errorString);
            });
        }
        
        //--------------------------------------
        /// <summary>お気に入り登録結果.</summary>
        private void resultChangeFavorite(Action finishFunc)
        {
            // プレイヤーパラメータにも保持しているので、お気に入り登録を正しく登録する必要がある.
            selectWeapon_.isFavorite = !selectWeapon_.isFavorite;
            
            // 終了したらコールバックを蹴る.
            if (finishFunc != null) {
                // finishFunc runs after the local flag has been inverted in place on
                // selectWeapon_, so the redraw that follows reads the updated value.
                finishFunc();
            }
        }
        
        //--------------------------------------
        /// <summary>レアアップ接続.</summary>
        private void setupConnectQualityUp()
        {
            // Same one-frame delay and overlay sequence as the favorite path, entered from the
            // quality-up window's yes callback.
            StartCoroutine(waitSignal(new FrameSignal(1), () => {
                // ローディング画面ONを貼り付ける.
                Loading.showConnecting();
                // The busy flag blocks this window's buttons for the whole request, including the
                // back button.
                isConnecting_ = true;

                // レアアップを行う.
                connectQualityUp((result) => {
                    // レアアップ結果を反映する.
                    resultQualityUp(result, () => {
                        // ローディング画面が消え終わったら次の処理を有効にする.
                        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                            // ローディング画面を消す.
                            Loading.destroy();
                            // Cleared only after the loading screen has gone, just before the
                            // quality-up callback and the opening of the detail window.
                            isConnecting_ = false;

                            // レアアップコールバック.
                            if (callbackQualityUp_ != null) {
                                // The quality-up callback fires after money and the player's
                                // weapon list have been updated by resultQualityUp.
                                callbackQualityUp_();
                            }
                            
                            // The static isOpen flag is set before opening the detail window and
                            // reset to false only by that window's back callback below.
                            UiWeaponDetailWindow.isOpen = true;
                            // 遷移先に値を渡す.
                            Parcels parcels = new Parcels();
                            parcels.add(Parcel.create<Weapon>("selectWeapon", selectWeapon_));
                            // resultQualityUp applies the upgrade to the PlayerParam weapon entry
                            // with the matching id; selectWeapon_ itself is not modified by this
                            // class before being delivered here.
                            delivery(UiWeaponDetailWindow.moniker, parcels);
                                
                            // ダイヤログを開く.
                            openDialog(UiWeaponDetailWindow.moniker, () => {
                                // レイヤー変更.
                                removeDestroySceneObject();
                                // This window's scene object is torn down inside the open
                                // callback, so it goes away only after the detail window has been
                                // opened.
                                destroySceneObject();
                                
                                // ウィンドウを開く準備.
                                GameObject obj = GameObject.Find(UiWeaponDetailWindow.moniker.name);
                                // Find again relies on the detail window's root object being named
                                // after its moniker.
                                UiWeaponDetailWindow ui = obj.GetComponent<UiWeaponDetailWindow>();
                                ui.setCallbackBack(() => {
                                    // Clears the static flag when the user backs out of the detail
                                    // window.
                                    UiWeaponDetailWindow.isOpen = false;
                                });
                            });
                        }));
                    });
                }, (error) => {
                    // エラー.
                    // ローディング画面が消え終わったら次の処理を有効にする.
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                        // ローディング画面を消す.
                        Loading.destroy();
                        // Unlike the favorite error path, this path does not redraw the panel,
                        // because nothing local was changed.
                        isConnecting_ = false;

                        // エラーダイヤログ.
                        openConnectErrorDialog(error, null);
                    }));
                });
            }));
        }
        
        //--------------------------------------
        /// <summary>レアアップ接続.</summary>
        private void connectQualityUp(Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
        {
            WebAPI api = new WebAPI();
            
            // レアアップAPI.
            game.net.api.Weapon unit = new game.net.api.Weapon(api);
            // Queues the quality-up request with only the weapon id; api.connect below sends it.
            unit.qualityUp(selectWeapon_.id);

            api.connect(Constant.Net.kAPIURL,
                                  null,
                                  (code, result, raw) => {
                if (resultFunc != null) {
                    // The success payload is read from the api wrapper under the name "qualityUp"
                    // and passed on whole to resultQualityUp.
                    resultFunc(unit.result("qualityUp"));
                }
            }, (code, error, result) => {
                string errorString = string.Empty;
                if (net.api.Weapon.getErrorData.ContainsKey(code)) {
                    errorString = net.api.Weapon.getErrorData[code];
                } else {
                    // Unknown error codes get the generic localized message, as in the favorite
                    // request.
                    errorString = Language.text(Language.Param.DEFAULT_ERROR);
                }
                errorFunc(errorString);
            });
        }
        
        //--------------------------------------
        /// <summary>レアアップ結果.</summary>
        private void resultQualityUp(Dictionary<string, object> result, Action finishFunc)
        {
            // The casts require exact boxed types: "id" and "m" as Int64 and "wid" as Int32; a
            // missing key or any other numeric type throws here, before money is changed.
            Int64 id = (Int64)result["id"];
            Int32 wid = (Int32)result["wid"];
            Int64 money = (Int64)result["m"];
            
            // お金を変更.
            Dictionary<string, object> playerData = new Dictionary<string, object>();
            // setMoney takes a dictionary, so the new total from "m" is wrapped under the key
            // "money".
            playerData.Add("money", money);
            // The server value replaces the player's money total; it is not added to or subtracted
            // from the current amount.
            PlayerParam.instance().setMoney(playerData);
            
            // 上で変更を拾ってくれている.
            SceneBase<main.UiResidentScene>.instance().updateMoneyNum();

            // Linear search of the player's weapons by id; only the first match is upgraded, and
            // if none matches, only the money changes.
            foreach (var unit in PlayerParam.instance().GetWeapons()) {
                if (unit.id == id) {
                    unit.setupQualityUp();
                    break;
                }
            }

            // 終了したらコールバックを蹴る.
            if (finishFunc != null) {
                // finishFunc continues the flow in setupConnectQualityUp, which waits for the
                // loading screen and then opens the detail window.
                finishFunc();
            }
        }

        //--------------------------------------
        /// <summary>武器アップグラード設定.</summary>
        ///
        /// <remarks>
        /// selectWeapon_ を基に書き換える.
        /// </remarks>
        private void setupUpgradWindow()
        {
            // 名前.
            UILabel weaponNameLabel = weaponNameParent_.GetComponent<UILabel>();
            // Each refresh redraws every widget from the current selectWeapon_, so it is safe to
            // call again after the favorite state changes.
            weaponNameLabel.text = selectWeapon_.data.name_;

            // 武器アイコン.
            List<Weapon> selectWeapons = new List<Weapon>();
            selectWeapons.Add(selectWeapon_);
            
            WeaponIconSetter weaponIcon = new WeaponIconSetter();
            // The icon parameters are built with id_ 0 and the selected weapon, then handed to
            // WeaponIconSetter; depth 20 is then applied to the icon object.
            WeaponIconParam weaponParam = weaponIconParent_.AddComponent<WeaponIconParam>();
            weaponParam.id_ = 0;
            weaponParam.weapon_ = selectWeapon_;
            weaponIcon.setup(weaponIconParent_, weaponParam, true);
            weaponIcon.setupDepth(weaponIconParent_, 20);

            // レア.
            RareSpriteSetter rare = new RareSpriteSetter();
            // Rarity sprite comes from the master data's rare_ value of the weapon.
            rare.setupRare(weaponRareParent_, selectWeapon_.data.rare_);

            // 武器種類.
            WeaponParamSetter param = new WeaponParamSetter();
            // Type label is chosen from weaponTypeId_ in the weapon's master data.
            param.setupWeaponTypeNameLabel(weaponTypeNameParent_, selectWeapon_.data.weaponTypeId_);
            
            // 武器の装備者.
            Kajitama kajitama = PlayerParam.instance().getEquipped(selectWeapon_);

            // With an equipping doll, the doll icon, name and "equipped" text are shown and the
            // two "none" objects are hidden; otherwise the reverse.
            if (kajitama != null) {
                equipDollIconParent_.SetActive(true);
                equipDollNameParent_.SetActive(true);
                equipNowTextParent_.SetActive(true);
                equipDollIconNoneParent_.SetActive(false);
                equipDollNameNoneParent_.SetActive(false);
                
                // ドールアイコン.
                DollIconSetter equipDollIcon = new DollIconSetter();
                equipDollIcon.setupIconMap(createSceneTexture2d);
                
                // Reuses an existing DollIconParam and adds one only if missing, so repeated
                // refreshes keep a single component on the object.
                DollIconParam equipDollParam = equipDollIconParent_.GetComponent<DollIconParam>();
                if (equipDollParam == null) {
                    equipDollParam = equipDollIconParent_.AddComponent<DollIconParam>();
                }
                equipDollParam.id_ = 0;
                equipDollParam.doll_ = kajitama;
                equipDollParam.isEquip_ = false;
                equipDollParam.isCheck_ = false;
                // The param is marked neither equipped nor checked before the icon is drawn.
                equipDollIcon.setup(equipDollIconParent_, equipDollParam, false, true);
                
                // ドール名前.
                UILabel equipDollName = equipDollNameParent_.GetComponent<UILabel>();
                // The doll name comes from getName on the equipping doll object.
                equipDollName.text = kajitama.getName();
            } else {
                // なしにしておく.
                equipDollIconParent_.SetActive(false);
                // With no equipping doll, the "none" icon and name stand in for the doll widgets.
                equipDollNameParent_.SetActive(false);
                equipNowTextParent_.SetActive(false);
                equipDollIconNoneParent_.SetActive(true);
                equipDollNameNoneParent_.SetActive(true);
            }

            // レベルが最大ならアップグラードができないので見た目を変えておく.
            if (selectWeapon_.level.level >= selectWeapon_.level.max) {
                // Shown at or past max level, e.g. level 10 with max 10; collider and UIButton are
                // disabled so the button cannot be pressed.
                BoxCollider upGradButtonBoxCollider = upgradButtonParent_.GetComponent<BoxCollider>();
                upGradButtonBoxCollider.enabled = false;
                UIButton upGradButtonButton = upgradButtonParent_.GetComponent<UIButton>();
                upGradButtonButton.enabled = false;
                UI2DSprite upGradButtonSprite = upgradButtonParent_.GetComponent<UI2DSprite>();
                // Halving all color channels greys out both the sprite and its "back_txt" child
                // label as a visual cue.
                upGradButtonSprite.color = new Color(0.5f, 0.5f, 0.5f);
                GameObject upGradButtonTextUI = upgradButtonParent_.transform.FindChild("back_txt").gameObject;
                UILabel upGradButtnonTextLabel = upGradButtonTextUI.GetComponent<UILabel>();
                upGradButtnonTextLabel.color = new Color(0.5f, 0.5f, 0.5f);
            }
            
            // 各武器最大レアリティのやつは進化できないので見た目を変えておく
            WeaponData data = MasterParam.instance().GetMasterWeaponData()[selectWeapon_.data.id_];
            // An evolutionUnitId_ of -1 disables quality up; the master lookup by id_ throws if
            // the id is missing from the dictionary.
            if (data.evolutionUnitId_ == -1) {
                BoxCollider qualityUpButtonBoxCollider = qualityUpButtonParent_.GetComponent<BoxCollider>();
                // Same disabling and greying as the upgrade button: collider, UIButton, sprite and
                // "back_txt" label.
                qualityUpButtonBoxCollider.enabled = false;
                UIButton qualityUpButtonButton = qualityUpButtonParent_.GetComponent<UIButton>();
                qualityUpButtonButton.enabled = false;
                UI2DSprite qualityUpButtonSprite = qualityUpButtonParent_.GetComponent<UI2DSprite>();
                qualityUpButtonSprite.color = new Color(0.5f, 0.5f, 0.5f);
                GameObject qualityUpButtonTextUI = qualityUpButtonParent_.transform.FindChild("back_txt").gameObject;
                UILabel qualityUpButtnonTextLabel = qualityUpButtonTextUI.GetComponent<UILabel>();
                qualityUpButtnonTextLabel.color = new Color(0.5f, 0.5f, 0.5f);
            }

            // お気に入りボタン.
            UILabel favoriteButtonText = favoriteButtonTextParent_.GetComponent<UILabel>();
            if (selectWeapon_.isFavorite) {
                // The label reads as unregister when the weapon is already a favorite, and as
                // register otherwise.
                favoriteButtonText.text = "お気に入り解除";
            } else {
                favoriteButtonText.text  = "お気に入り登録";
            }
        }
        
        //--------------------------------------
        /// <summary>お気に入りコールバック設定.</summary>
        public void setCallBackFavorite(Action callback)
        {
            // Each setter replaces any earlier callback; null is allowed, since every call site
            // checks for null first.
            callbackFavorite_ = callback;
        }
        
        //--------------------------------------
        /// <summary>戻るコールバック設定.</summary>
        public void setCallBackBack(Action callback)
        {
            // Invoked by onBackButtonPressed before this window is destroyed.
            callbackBack_ = callback;
        }
        
        //--------------------------------------
        /// <summary>アップグラードコールバック設定.</summary>
        public void setCallBackUpgrad(Action callback)
        {
            // Invoked before the switch to the upgrade detail scene.
            callbackUpgrad_ = callback;
        }
        
        //--------------------------------------
        /// <summary>レアアップコールバック設定.</summary>
        public void setCallBackQualityUp(Action callback)
        {
            // Invoked only after a successful quality-up, once the loading screen has closed.
            callbackQualityUp_ = callback;
        }
    }
}
