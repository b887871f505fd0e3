/*
 * Shows one selected weapon and runs its upgrade: the player chooses material weapons, confirms,
 * sends a reinforce request, then watches an animated experience and level-up sequence. onStart
 * reads the weapon and the material ID list from parcels, then init builds the view, either
 * directly or behind a dialog fade-in. init shows the material view (icons, experience gain, coin
 * cost) when materials are selected, and the plain stat view when none are. The upgrade path runs
 * from the confirmation dialog to setupConnectUpgrad, connectUpgrad, resultUpgrad and then the
 * setupProduction coroutine. isConnecting_ blocks the buttons during the request, skipFlg_ links
 * the skip button to every animation wait, and upgradExp_ carries the server's experience total
 * into the animation and into reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Constant = game.Constant;
using game.common;
using game.common.language;
using game.common.ngui;
using game.common.scene;
using game.common.signal;
using game.common.spritestudio;
using game.data;
using game.net;
using game.net.api;
using game.save;
using game.scene.loading;
using game.scene.loader;
using game.scene.main;

namespace game.scene.studio {
    public class UiWeaponUpgradDetailScene : SceneBase<UiWeaponUpgradDetailScene> {
        /// <summary>
        /// Set while the reinforce request is in flight. While it is true, every button handler
        /// except the skip button returns at once, so no second request or scene change can start
        /// mid-request.
        /// </summary>
        private bool isConnecting_ = false;

        [SerializeField]
        private GameObject weaponIconPrefab_;

        [SerializeField]
        private GameObject weaponNameParent_;

        /// <summary>
        /// One image parent per weapon type, indexed by weaponTypeId_ - 1; setupWeaponImage shows
        /// exactly one of them.
        /// </summary>
        [SerializeField]
        private List<GameObject> weaponImageParentList_;

        [SerializeField]
        private GameObject weaponCategoryParent_;

        [SerializeField]
        private GameObject weaponRareParent_;

        [SerializeField]
        private GameObject weaponLevelNowParent_;

        [SerializeField]
        private GameObject weaponLevelMaxParent_;

        [SerializeField]
        private GameObject weaponExpNextParent_;

        /// <summary>
        /// Slot parents for material icons, used in the same order as checkWeaponIdList_; slot i
        /// receives the icon for the i-th selected material.
        /// </summary>
        [SerializeField]
        private List<GameObject> costWeaponIconParentList_;

        [SerializeField]
        private GameObject weaponGaugeSpriteParent_;

        [SerializeField]
        private GameObject weaponGaugeAddSpriteParent_;

        [SerializeField]
        private GameObject weaponGaugeAddEffectSpriteParent_;

        /// <summary>
        /// Objects shown only while materials are selected; disableCostWeaponParentList_ holds
        /// their counterparts for the stat view, and each setup method toggles the two lists in
        /// opposite directions.
        /// </summary>
        [SerializeField]
        private List<GameObject> enableCostWeaponParentList_;

        [SerializeField]
        private List<GameObject> disableCostWeaponParentList_;

        [SerializeField]
        private GameObject weaponTypeNameParent_;

        [SerializeField]
        private GameObject weaponAttackParent_;

        [SerializeField]
        private GameObject weaponHPParent_;

        [SerializeField]
        private GameObject weaponSpeedParent_;

        [SerializeField]
        private GameObject weaponHealParent_;

        [SerializeField]
        private GameObject equipDollIconParent_;

        [SerializeField]
        private GameObject equipDollNameParent_;

        [SerializeField]
        private GameObject equipNowTextParent_;

        [SerializeField]
        private GameObject equipDollIconNoneParent_;

        [SerializeField]
        private GameObject equipDollNameNoneParent_;

        [SerializeField]
        private GameObject weaponExpGetParent_;

        [SerializeField]
        private GameObject needCoinParent_;

        [SerializeField]
        private GameObject upgradButtonParent_;

        [SerializeField]
        private GameObject spriteStudioParent_;

        [SerializeField]
        private GameObject productionSkipButtonParent_;

        /// <summary>
        /// Main experience bar, created once in setupWeaponLevelAndExp and advanced every frame by
        /// onUpdate; the two gauges below draw the pending-experience overlay and its effect layer.
        /// </summary>
        private Gauge expGauge_;

        private Gauge expGaugeAdd_;

        private Gauge expGaugeAddEffect_;

        private UI2DSpriteModifier expModifier_;

        private UI2DSpriteModifier expAddModifier_;

        private UI2DSpriteModifier expAddEffectModifier_;

        private game.character.Weapon selectWeapon_;
        /// <summary>
        /// IDs of the chosen material weapons. resultUpgrad clears it after a successful upgrade,
        /// and init and connectUpgrad read it to pick the view and build the request.
        /// </summary>
        private List<long> checkWeaponIdList_;

        /// <summary>
        /// Animation asset keys, loaded in setupSpriteStudio and unloaded by reset; the "raw" key
        /// is handled per material and the others once each.
        /// </summary>
        private List<string> ssProductionName_;
        /// <summary>
        /// One sprite per non-raw key, in list order, indexed through ProductionNo;
        /// ssSpriteRawList_ holds one sprite per material icon.
        /// </summary>
        private List<SsSprite> ssSpriteList_;
        private List<SsSprite> ssSpriteRawList_;

        private List<GameObject> costWeaponIconList_;

        /// <summary>
        /// Coin cost of the pending upgrade, computed in setupEnableCostWeapon and compared with
        /// the player's money to colour the label and gate the button.
        /// </summary>
        private int needValue_;

        /// <summary>
        /// Raised by the skip button; waitPlayingAnime stops waiting when it sees it, and
        /// setupProduction checks it after each wait to jump to the final state.
        /// </summary>
        private bool skipFlg_ = false;

        /// <summary>
        /// Total experience returned by the server for the upgraded weapon. A value above zero
        /// means an animation was started, so reset applies the result at once.
        /// </summary>
        private long upgradExp_ = 0L;

        /// <summary>
        /// Set only when going back in dialog mode; onBackButtonPressed has already called reset,
        /// so onLeave skips a second one.
        /// </summary>
        private bool isBack_ = false;

        //--------------------------------------------------
        #region implement SceneBase
        public static readonly SceneName moniker = (SceneName)"ui_weapon_upgrad_detail";

        protected override bool isRequireResident {
            get {
                return true;
            }
        }

        protected override string bgm {
            get {
                return ("coach");
            }
        }

        /// <summary>
        /// Without parcels, only an empty ID list is created and selectWeapon_ stays unset. A
        /// missing ID list parcel falls back to the empty array given to obtain.
        /// </summary>
        protected override void onStart(game.common.delivery.Parcels parcels) {
            if (parcels != null) {
                var selectParcel = parcels.@get("selectWeapon");
                selectWeapon_ = selectParcel.obtain<game.character.Weapon>();
                var checkIdListParcel = parcels.@get("selectWeaponIdList");
                checkWeaponIdList_ = new List<long>(checkIdListParcel.obtain<long[]>(new long[0]));
            } else {
                checkWeaponIdList_ = new List<long>();
            }

            // In dialog mode init runs inside onStartDialog, so the view is built while the panel
            // is still invisible.
            if (isDialog_) {
                StartCoroutine(onStartDialog(init));
            } else {
                init();
            }
        }

        /// <summary>
        /// Hides the panel (alpha 0) and the weapon list scene, and puts a button guard up before
        /// anything is shown. The guard stays until the fade-in finishes. finishFunc builds the
        /// content first; the end-of-frame wait and the 0.1 s pause give it time to settle before
        /// sceneDialogFadeIn.
        /// </summary>
        private IEnumerator onStartDialog(System.Action finishFunc) {
            isAnimatedDialog_ = false;
            ngui.GetComponent<UIPanel>().alpha = 0.0f;
            isNotScaling = true;
            SceneBase<UiStudioWeaponListScene>.instance().gameObject.SetActive(false);
            createButtonGuarderToBack();

            if (finishFunc != null) {
                finishFunc();
            }

            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.1f);

            yield return StartCoroutine(sceneDialogFadeIn());
            removeButtonGuarder();
        }

        /// <summary>
        /// Advances the animated gauge each frame and keeps the visible UV width in step with its
        /// rate; for example, rate 0.5 gives a width of 378 × 0.5 = 189.
        /// </summary>
        protected override void onUpdate() {
            if (expGauge_ != null) {
                expGauge_.update();
                {
                    var uv = expModifier_.uv;
                    uv.width = 378f * expGauge_.rate;
                    expModifier_.uv = uv;
                }
            }
        }

        /// <summary>
        /// A normal scene change still needs the animation assets unloaded and any pending
        /// experience applied.
        /// </summary>
        protected override void onLeave() {
            if (!isBack_) {
                reset();
            }
        }
        #endregion
        //--------------------------------------------------

        private void reset() {
            if (ssProductionName_ != null) {
                foreach (string ssKey in ssProductionName_) {
                    spritestudio.unload(ssKey);
                }
            }

            if (upgradExp_ > 0L) {
                setupProductionSkip(null);
            }
        }

        /// <summary>
        /// Hands the weapon back to the previous screen. In dialog mode it re-enables the list
        /// scene, switches to the upgrade window dialog and destroys this scene object; otherwise
        /// it fades to the weapon list scene.
        /// </summary>
        public void onBackButtonPressed() {
            if (isConnecting_) return;

            reset();

            var outParcels = new game.common.delivery.Parcels();
            outParcels.add(game.common.delivery.Parcel.create<game.character.Weapon>("selectWeapon", selectWeapon_));

            if (isDialog_) {
                this.isBack_ = true;
                SceneBase<UiStudioWeaponListScene>.instance().gameObject.SetActive(true);
                delivery(UiWeaponUpgradWindow.moniker, outParcels);
                switchDialog(UiWeaponUpgradWindow.moniker);
                removeDestroySceneObject();
                destroySceneObject();
            } else {
                delivery(UiStudioWeaponListScene.moniker, outParcels);
                changeSceneFade(UiStudioWeaponListScene.moniker);
            }
        }

        /// <summary>
        /// The upgrade happens only through the confirmation dialog's yes callback; the no callback
        /// does nothing.
        /// </summary>
        public void onUpgradButtonPressed() {
            if (isConnecting_) return;
            openDialog(UiWeaponMixconfWindow.moniker, () => {
                var uiObj = GameObject.Find(UiWeaponMixconfWindow.moniker.name);
                var dialog = uiObj.GetComponent<UiWeaponMixconfWindow>();

                dialog.setCallBackYes(() => {
                    setupConnectUpgrad();
                });

                dialog.setCallBackNo(() => {
                });
            });
        }

        /// <summary>
        /// Goes to the material selection scene with the current weapon. The current ID list is
        /// passed along only when it is not empty, so an empty selection sends no list parcel.
        /// </summary>
        public void onCostWeaponIconButtonPressed() {
            if (isConnecting_) return;
            var outParcels = new game.common.delivery.Parcels();
            outParcels.add(game.common.delivery.Parcel.create<game.character.Weapon>("selectWeapon", selectWeapon_));
            if (checkWeaponIdList_.Count > 0) {
                outParcels.add(game.common.delivery.Parcel.create<long[]>("selectWeaponIdList", checkWeaponIdList_.ToArray()));
            }
            delivery(UiWeaponSozaiSelectScene.moniker, outParcels);
            changeSceneFade(UiWeaponSozaiSelectScene.moniker);
        }

        /// <summary>
        /// Opens the detail window for a held material icon, but only when that window is not
        /// already present. The icon's button stays disabled until the window's back callback
        /// enables it again, which stops repeated holds from stacking windows.
        /// </summary>
        public void onCostWeaponIconButtonHoldPressed(GameObject obj) {
            if (isConnecting_) return;
            var val = GameObject.Find(UiWeaponDetailWindow.moniker.name);
            if (val == null) {
                var button = obj.GetComponent<UIButton>();
                button.enabled = false;

                var iconPram = obj.GetComponent<WeaponIconParam>();
                var outParcels = new game.common.delivery.Parcels();
                outParcels.add(game.common.delivery.Parcel.create<game.character.Weapon>("selectWeapon", iconPram.weapon_));
                outParcels.add(game.common.delivery.Parcel.create<SceneName>("fromScene", moniker));
                delivery(UiWeaponDetailWindow.moniker, outParcels);

                openDialog(UiWeaponDetailWindow.moniker, () => {
                    var uiObj = GameObject.Find(UiWeaponDetailWindow.moniker.name);
                    var dialog = uiObj.GetComponent<UiWeaponDetailWindow>();

                    dialog.setCallbackBack(() => {
                        button.enabled = true;
                    });
                });
            }
        }

        public void onProductionSkipButtonPressed() {
            //スキップするフラグをONにして、演出トリガーで判断する。
            Debug.Log("skip");
            skipFlg_ = true;
        }

        //--------------------------------------------------

        private void init() {
            setupWeaponData();
            if (checkWeaponIdList_.Count > 0) {
                setupEnableCostWeapon();
            } else {
                setupDisableCostWeapon();
            }
            setupSpriteStudio();
            // Clears any state left from an earlier upgrade, so a fresh view has no skip button,
            // no pending skip and no pending result for reset to apply.
            productionSkipButtonParent_.SetActive(false);
            skipFlg_ = false;
            upgradExp_ = 0L;
        }

        //--------------------------------------------------
        #region 連結関連
        private void setupConnectUpgrad() {
            StartCoroutine(waitSignal(new FrameSignal(1), () => {
                Loading.showConnecting();
                isConnecting_ = true;
                connectUpgrad(result => {
                    resultUpgrad(result, () => {
                        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                            Loading.destroy();
                            isConnecting_ = false;
                        }));
                    });
                }, error => {
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                        Loading.destroy();
                        isConnecting_ = false;
                        openConnectErrorDialog(error);
                    }));
                });
            }));
        }

        /// <summary>
        /// Queues a reinforce request for the selected weapon, with material objects looked up by
        /// ID in the player's weapon list, and sends it. Success passes the parsed "reinforce"
        /// result to resultFunc. Failure maps the error code through Weapon.getErrorData and falls
        /// back to generic text 8.
        /// </summary>
        private void connectUpgrad(System.Action<Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
            var webAPI = new WebAPI();
            var weapon = new Weapon(webAPI);

            var selectWeaponId = selectWeapon_.id;
            var sozai = new List<game.character.Weapon>();
            foreach (var id in checkWeaponIdList_) {
                var weapon2 = PlayerParam.instance().GetWeapons().Find(o => o.id == id);
                sozai.Add(weapon2);
            }
            weapon.reinforce(selectWeaponId, sozai);

            webAPI.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
                if (resultFunc != null) {
                    resultFunc(weapon.result("reinforce"));
                }
            }, (code, error, result) => {
                string errorWord = string.Empty;
                if (Weapon.getErrorData.ContainsKey(code)) {
                    errorWord = Weapon.getErrorData[code];
                } else {
                    errorWord = Language.text(8);
                }
                errorFunc(errorWord);
            });
        }

        /// <summary>
        /// Expects the result to hold "exp" and "m" as boxed longs; the direct casts throw if the
        /// types differ. "exp" becomes the weapon's new total experience and "m" the player's new
        /// money.
        /// </summary>
        private void resultUpgrad(Dictionary<string, object> result, System.Action finishFunc) {
            upgradExp_ = (long)result["exp"];
            var money = (long)result["m"];

            {
                var resultData = new Dictionary<string, object>();
                resultData.Add("money", money);
                PlayerParam.instance().setMoney(resultData);
                SceneBase<UiResidentScene>.instance().updateMoneyNum();
            }

            var saveData = ISingleton<NewContentSaveData>.instance();
            // Consumed materials are removed from both the saved new-content record and the
            // in-memory weapon list, and the save is written once after the loop.
            foreach (long id in checkWeaponIdList_) {
                saveData.removeWeapon(id);
                var weapon = PlayerParam.instance().GetWeapons().Find(o => o.id == id);
                PlayerParam.instance().GetWeapons().Remove(weapon);
            }
            checkWeaponIdList_.Clear();
            saveData.save();

            var tag = GameObjectLoader.kTagWeapon;
            var gameObjectLoader = GameObjectLoader.getMasterParent(tag);
            // Clears the weapon loader's setting flag after the weapon list has changed.
            gameObjectLoader.IsSetting_ = false;

            // Switches to the stat view now, because the material list is empty; the animation
            // later refreshes it again after each level step.
            setupDisableCostWeapon();

            if (finishFunc != null) {
                finishFunc();
            }

            // The animation starts only after finishFunc has begun the indicator teardown, so it
            // runs alongside that wait.
            StartCoroutine(setupProduction(null));
        }
        #endregion
        //--------------------------------------------------

        private void setupWeaponData() {
            var nameLabel = weaponNameParent_.GetComponent<UILabel>();
            nameLabel.text = selectWeapon_.data.name_;

            setupWeaponImage();

            var setter = new WeaponParamSetter();
            setter.setupWeaponCategorySprite(weaponCategoryParent_, selectWeapon_.data.weaponCategoryId_);
            var rareSetter = new RareSpriteSetter();
            rareSetter.setupRare(weaponRareParent_, selectWeapon_.data.rare_);

            setupWeaponLevelAndExp();
        }

        private void setupWeaponImage() {
            var typeId = selectWeapon_.data.weaponTypeId_;
            var texNum = selectWeapon_.data.texture_;

            foreach (var obj in weaponImageParentList_) {
                obj.SetActive(false);
            }

            // Type IDs start at 1, so type 1 uses index 0.
            var parent = weaponImageParentList_[typeId - 1];
            parent.SetActive(true);

            // Zero-pads the texture number to five digits; for example, 42 gives "weapon_00042".
            var file = string.Format("weapon_{0:00000}", texNum);
            var tex = createSceneTexture2d(512, file, file);

            var childObj1 = parent.transform.FindChild("weapon_1_img").gameObject;
            var image1 = childObj1.GetComponent<UI2DSprite>();
            var rect1 = new Rect(0, 0, 510, 387);
            var sprite1 = Sprite.Create(tex, rect1, Vector2.zero, 100f);
            image1.sprite2D = sprite1;
            // Each created sprite is registered under this scene's name with SpriteDestroyer.
            ISingleton<SpriteDestroyer>.instance().register(moniker.name, sprite1);

            // For texture numbers in these ranges, or exactly 1 or 10, a second sprite is cut from
            // another region of the same texture into the child image.
            if ((1001 <= texNum && texNum < 2000)
                || (10001 <= texNum && texNum < 11000)
                || (texNum == 1)
                || (texNum == 10)) {
                var childObj2 = childObj1.transform.FindChild("weapon_1_img2").gameObject;
                var image2 = childObj2.GetComponent<UI2DSprite>();
                var rect2 = new Rect(130, 383, 381, 128);
                var sprite2 = Sprite.Create(tex, rect2, Vector2.zero, 100f);
                image2.sprite2D = sprite2;
                ISingleton<SpriteDestroyer>.instance().register(moniker.name, sprite2);
            }
        }

        /// <summary>
        /// Shows the level and the experience still needed. The bar rate is (current − current
        /// level start) / (next level start − current level start); for example, with a start of
        /// 100, a next start of 200 and a current total of 150, the rate is 0.5. The gauges are
        /// created only on the first call. Later calls, such as those after each level step, only
        /// reset the rates, and they always clear the two overlay gauges.
        /// </summary>
        private void setupWeaponLevelAndExp() {
            var nowLabel = weaponLevelNowParent_.GetComponent<UILabel>();
            nowLabel.text = selectWeapon_.level.level.ToString();
            var maxLabel = weaponLevelMaxParent_.GetComponent<UILabel>();
            maxLabel.text = selectWeapon_.level.max.ToString();

            var level = selectWeapon_.level;
            var level2exp = level.calculateLevelToExperience(level.level);
            var nowExp = level.totalExperience;
            var nextExp = level.calculateLevelToExperience(level.level + 1);
            var all2exp = nextExp - level2exp;

            var nextLabel = weaponExpNextParent_.GetComponent<UILabel>();
            nextLabel.text = "あと" + (nextExp - nowExp);

            {
                if (expGauge_ == null) {
                    var sprite = weaponGaugeSpriteParent_.GetComponent<UI2DSprite>();
                    // The gauge speed arguments differ: the main bar uses 4 and 8, while both
                    // overlays use 40.
                    expGauge_ = new Gauge(sprite, sprite.width, 4f, 8f, false, false);
                    expModifier_ = weaponGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();

                    var spriteAdd = weaponGaugeAddSpriteParent_.GetComponent<UI2DSprite>();
                    expGaugeAdd_ = new Gauge(spriteAdd, spriteAdd.width, 40f, 40f, false, false);
                    expAddModifier_ = spriteAdd.GetComponent<UI2DSpriteModifier>();

                    var spriteAddEffect = weaponGaugeAddEffectSpriteParent_.GetComponent<UI2DSprite>();
                    expGaugeAddEffect_ = new Gauge(spriteAddEffect, spriteAddEffect.width, 40f, 40f, false, false);
                    expAddEffectModifier_ = spriteAddEffect.GetComponent<UI2DSpriteModifier>();
                }

                float p = ((float)nowExp - (float)level2exp);
                float a = ((float)nextExp - (float)level2exp);
                float par = p / a;

                expGauge_.setRateInstantly(par);
                {
                    var uv = expModifier_.uv;
                    uv.width = 378f * par;
                    expModifier_.uv = uv;
                }

                expGaugeAdd_.setRateInstantly(0.0f);
                {
                    var uv = expAddModifier_.uv;
                    uv.width = 0;
                    expAddModifier_.uv = uv;
                }

                expGaugeAddEffect_.setRateInstantly(0.0f);
                {
                    var uv = expAddEffectModifier_.uv;
                    uv.width = 0;
                    expAddEffectModifier_.uv = uv;
                }
            }
        }

        //--------------------------------------------------

        private void setupEnableCostWeapon() {
            foreach (var obj in enableCostWeaponParentList_) {
                obj.SetActive(true);
            }

            foreach (var obj in disableCostWeaponParentList_) {
                obj.SetActive(false);
            }

            // The cost depends on both the target weapon and the chosen materials.
            needValue_ = Calculation.getUpgradWeaponCoin(selectWeapon_, checkWeaponIdList_);

            setupCostWeaponIconAll();
            setupWeaponExpGet();
            setupNeedCoinParent();

            // Only disables the button when money is short; the shown code never enables it here.
            if (PlayerParam.instance().GetMoney() < needValue_) {
                setupUpgradButton(false);
            }
        }

        /// <summary>
        /// The stat view has no materials to spend, so the upgrade button is always disabled here.
        /// </summary>
        private void setupDisableCostWeapon() {
            foreach (var obj in enableCostWeaponParentList_) {
                obj.SetActive(false);
            }

            foreach (var obj in disableCostWeaponParentList_) {
                obj.SetActive(true);
            }

            setupWeaponTypeName();
            setupWeaponAttack();
            setupWeaponHP();
            setupWeaponSpeed();
            setupWeaponHeal();

            setupEquipDoll();

            setupUpgradButton(false);
        }

        /// <summary>
        /// Builds the icon map from all player weapons, then creates one icon per selected ID in
        /// slot i. Each icon gets the slot's layer, zero local position and unit scale. Its
        /// parameter component records the index, the weapon and its equipped doll. A tap opens
        /// material selection and a hold opens the detail window.
        /// </summary>
        private void setupCostWeaponIconAll() {
            var setter = new WeaponIconSetter();
            setter.setupIconMap(PlayerParam.instance().GetWeapons(), createSceneTexture2d);

            costWeaponIconList_ = new List<GameObject>();
            var count = checkWeaponIdList_.Count;
            for (int i = 0 ; i < count ; ++i) {
                var iconObj = (Instantiate(weaponIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject);
                iconObj.layer = costWeaponIconParentList_[i].layer;
                iconObj.transform.parent = costWeaponIconParentList_[i].transform;
                iconObj.transform.localPosition = Vector3.zero;
                iconObj.transform.localScale = Vector3.one;
                costWeaponIconList_.Add(iconObj);

                var weapon = PlayerParam.instance().GetWeapons().Find(o => o.id == checkWeaponIdList_[i]);

                var iconParam = iconObj.AddComponent<WeaponIconParam>();
                iconParam.id_ = i;
                iconParam.weapon_ = weapon;
                iconParam.equipDoll_ = PlayerParam.instance().getEquipped(weapon);
                iconParam.isCheck_ = false;

                var button = iconObj.GetComponent<UIButton>();
                setButtonCallback(button, "onCostWeaponIconButtonPressed", null);

                setter.setup(iconObj, iconParam);
                setter.setupDepth(iconObj, 20);
                setter.setupHoldButton(iconObj, onCostWeaponIconButtonHoldPressed);
            }
        }

        /// <summary>
        /// Sets the experience gain label and sizes the overlay to the fraction of the current
        /// level span that the gain would fill. The overlay is cut so that bar plus overlay never
        /// pass 1.0.
        /// </summary>
        private void setupWeaponExpGet() {
            var level = selectWeapon_.level;
            var level2exp = level.calculateLevelToExperience(level.level);
            var nowExp = level.totalExperience;
            var nextExp = level.calculateLevelToExperience(level.level + 1);
            var all2exp = nextExp - level2exp;

            var expGet = Calculation.getUpgradWeaponExp(selectWeapon_, checkWeaponIdList_);

            var getLabel = weaponExpGetParent_.GetComponent<UILabel>();
            getLabel.text = expGet.ToString();

            float f = (float)expGet;
            float n = (float)nextExp - (float)level2exp;
            float r = 1.0f;
            // When either value is zero, r keeps its default of 1.0 and is then limited by the cap
            // below.
            if (f != 0.0f && n != 0.0f) {
                r = f / n;
            }
            // Example: with a bar rate of 0.7 and r = 0.5, r is cut to 0.3.
            if (r + expGauge_.rate > 1.0f) {
                r = 1.0f - expGauge_.rate;
            }

            var modifierPosX = expModifier_.dimensions.x;
            var addX = modifierPosX + 15;

            {
                expGaugeAdd_.setRateInstantly(r);
                {
                    var uv = expAddModifier_.uv;
                    // Uses the right-hand part of the texture. For r = 0.3, x is 378 − 113.4 =
                    // 264.6 and the width is 113.4. Both overlays sit 15 units to the right of the
                    // main bar's x dimension.
                    uv.x = 378f - (378f * r);
                    uv.width = 378f * r;
                    expAddModifier_.uv = uv;
                    var lv = expAddModifier_.gameObject.transform.localPosition;
                    lv.x = addX;
                    expAddModifier_.gameObject.transform.localPosition = lv;
                }

                expGaugeAddEffect_.setRateInstantly(r);
                {
                    var uv = expAddEffectModifier_.uv;
                    uv.x = 378f - (378f * r);
                    uv.width = 378f * r;
                    expAddEffectModifier_.uv = uv;
                    var lv = expAddEffectModifier_.gameObject.transform.localPosition;
                    lv.x = addX;
                    expAddEffectModifier_.gameObject.transform.localPosition = lv;
                }
            }
        }

        private void setupNeedCoinParent() {
            var label = needCoinParent_.GetComponent<UILabel>();
            label.text = Number.makeCommaValue(needValue_);

            // Red text with a black outline marks a cost above the player's current money.
            if (PlayerParam.instance().GetMoney() < needValue_) {
                label.color = Color.red;
                label.effectColor = Color.black;
            }
        }

        private void setupWeaponTypeName() {
            var setter = new WeaponParamSetter();
            setter.setupWeaponTypeNameLabel(weaponTypeNameParent_, selectWeapon_.data.weaponTypeId_);
        }

        private void setupWeaponAttack() {
            var label = weaponAttackParent_.GetComponent<UILabel>();
            label.text = selectWeapon_.attack.ToString();
        }

        private void setupWeaponHP() {
            var label = weaponHPParent_.GetComponent<UILabel>();
            label.text = selectWeapon_.hp.ToString();
        }

        private void setupWeaponSpeed() {
            var label = weaponSpeedParent_.GetComponent<UILabel>();
            label.text = selectWeapon_.speed.ToString();
        }

        private void setupWeaponHeal() {
            var label = weaponHealParent_.GetComponent<UILabel>();
            label.text = selectWeapon_.heal.ToString();
        }

        /// <summary>
        /// Shows the equipped doll's icon and name, or the "none" placeholders when the weapon is
        /// unequipped.
        /// </summary>
        private void setupEquipDoll() {
            var equipDoll = PlayerParam.instance().getEquipped(selectWeapon_);

            if (equipDoll != null) {
                equipDollIconParent_.SetActive(true);
                equipDollNameParent_.SetActive(true);
                equipNowTextParent_.SetActive(true);
                equipDollIconNoneParent_.SetActive(false);
                equipDollNameNoneParent_.SetActive(false);

                var setter = new DollIconSetter();
                setter.setupIconMap(createSceneTexture2d);

                var iconParam = equipDollIconParent_.GetComponent<DollIconParam>();
                // This method runs again after every level step, so an existing DollIconParam is
                // reused rather than added a second time.
                if (iconParam == null) {
                    iconParam = equipDollIconParent_.AddComponent<DollIconParam>();
                }
                iconParam.id_ = 0;
                iconParam.doll_ = equipDoll;
                iconParam.isEquip_ = false;
                iconParam.isCheck_ = false;
                {
                    setter.setup(equipDollIconParent_, iconParam, false, true);
                    setter.setupDepth(equipDollIconParent_, 8);
                }

                var nameLabel = equipDollNameParent_.GetComponent<UILabel>();
                nameLabel.text = equipDoll.getName();

            } else {
                equipDollIconParent_.SetActive(false);
                equipDollNameParent_.SetActive(false);
                equipNowTextParent_.SetActive(false);
                equipDollIconNoneParent_.SetActive(true);
                equipDollNameNoneParent_.SetActive(true);
            }
        }

        /// <summary>
        /// Preloads the three animation assets asynchronously; createSS runs as the load callback,
        /// so the sprites exist only after loading completes.
        /// </summary>
        private void setupSpriteStudio() {
            ssProductionName_ = new List<string>();
            ssProductionName_.Add("power_up_doll_expup_ssa");
            ssProductionName_.Add("power_up_doll_lvup_ssa");
            ssProductionName_.Add("power_up_powerup_raw_ssa");

            var info = new List<AsyncLoader.Information>();
            foreach (var SsKey in ssProductionName_) {
                info.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(SsKey), typeof(SsAnimation), true));
            }
            if (info.Count > 0) {
                Debug.Log("begin preload.");
                loadAsync(info, createSS);
            } else {
                createSS();
            }
        }

        private void createSS() {
            ssSpriteList_ = new List<SsSprite>();
            ssSpriteRawList_ = new List<SsSprite>();
            createSSProduction();
        }

        /// <summary>
        /// Creates every animation sprite paused, inactive and with DestroyAtEnd off, so that
        /// setupProduction can start them later and control their removal itself.
        /// </summary>
        private void createSSProduction() {
            foreach (var ssKey in ssProductionName_) {
                if (ssKey == "power_up_powerup_raw_ssa") {
                    for (int i = 0 ; i < checkWeaponIdList_.Count ; i++) {
                        // Places material effects on a three-column grid with 109 spacing from
                        // (352, 278); for example, i = 4 is column 1, row 1, at (461, 387).
                        int px = 352 + ((i % 3) * 109);
                        int py = 278 + ((i / 3) * 109);
                        var ss = playEffect(spriteStudioParent_, ssKey, Vector2.zero, 1);
                        ss.transform.localPosition = new Vector3((float)px, (float)py, 1.0f);
                        ss.transform.localScale = Vector3.one;
                        ss.gameObject.SetActive(false);
                        ss.Pause();
                        ss.DestroyAtEnd = false;
                        ssSpriteRawList_.Add(ss);
                    }
                } else {
                    var ss = playEffect(spriteStudioParent_, ssKey, Vector2.zero, 1);
                    ss.transform.localPosition = new Vector3(320, 480, 1.0f);
                    ss.transform.localScale = Vector3.one;
                    ss.gameObject.SetActive(false);
                    ss.Pause();
                    ss.DestroyAtEnd = false;
                    ssSpriteList_.Add(ss);

                    // The first material whose main texture is named "battle_effect" is switched
                    // to the "MixColorAddAlpha" material; the other materials are left unchanged.
                    foreach (var material in ss._materials) {
                        if (material != null) {
                            if (material.mainTexture.name == "battle_effect") {
                                var tex = material.mainTexture;
                                changeSpriteMaterial(ss, "MixColorAddAlpha", tex);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays the upgrade animation. First the material effects play; then one step runs per
        /// level gained, plus a final step that fills to the new total. Each wait checks skipFlg_
        /// and, when it is set, hands off to setupProductionSkip. The resident scene's buttons stay
        /// disabled until the animation ends or is skipped.
        /// </summary>
        private IEnumerator setupProduction(System.Action finishFunc) {
            productionSkipButtonParent_.SetActive(true);
            skipFlg_ = false;
            SceneBase<UiResidentScene>.instance().setEnableButton(false);

            playMetaSe("sse_0030", true);
            foreach (SsSprite ss in ssSpriteRawList_) {
                ss.gameObject.SetActive(true);
                ss.Play();
            }

            // Waits on the last material effect, which needs at least one material sprite.
            SsSprite lastRawSprite = ssSpriteRawList_[ssSpriteRawList_.Count - 1];
            // The cleanup callback also runs on skip, because waitPlayingAnime calls it in either
            // case, so icons and material effects are always removed.
            yield return StartCoroutine(waitPlayingAnime(lastRawSprite, () => {
                // 素材アイコンを削除
                foreach (var obj in costWeaponIconList_) {
                    Destroy(obj);
                }
                costWeaponIconList_.Clear();

                // 素材演出を削除
                foreach (var ss in ssSpriteRawList_) {
                    Destroy(ss.gameObject);
                }
                ssSpriteRawList_.Clear();
            }));

            if (skipFlg_) {
                setupProductionSkip(finishFunc);
                yield break;
            }

            expGaugeAdd_.setRateInstantly(0.0f);
            {
                var uv = expAddModifier_.uv;
                uv.width = 0;
                expAddModifier_.uv = uv;
            }
            expGaugeAddEffect_.setRateInstantly(0.0f);
            {
                var uv = expAddEffectModifier_.uv;
                uv.width = 0;
                expAddEffectModifier_.uv = uv;
            }

            if (true) {
                var weaponLevel = selectWeapon_.level;

                var expList = new List<long>();
                // Collects the start experience of each level reached, then the final total.
                // Example: level 3, max 10, level 4 starting at 300, level 5 at 500 and a result
                // of 420 gives [300, 420]. That is one level-up step followed by a partial fill.
                // The threshold for the max level itself is never added; that case ends the list
                // with the final total.
                while (true) {
                    var levelAfter = weaponLevel.level + 1 + expList.Count;
                    var expAfter = weaponLevel.calculateLevelToExperience(levelAfter);
                    if (upgradExp_ >= expAfter && levelAfter != weaponLevel.max) {
                        expList.Add(expAfter);
                    } else {
                        expList.Add(upgradExp_);
                        break;
                    }
                }

                var playCount = expList.Count;
                // Reaching the max level's experience adds one extra play; the level-up effect's
                // PlayCount is set to one less than the total, which is 1 in the example above.
                if (weaponLevel.calculateLevelToExperience(weaponLevel.max) <= upgradExp_) {
                    Debug.Log("レベルMAX");
                    playCount += 1;
                }
                ssSpriteList_[(int)ProductionNo.LevelExpUp].PlayCount = playCount - 1;

                for (int i = 0 ; i < expList.Count ; i++) {

                    long productionExp = expList[i];

                    // Reads the level object again each step, because setLevel and setExperience
                    // change it.
                    weaponLevel = selectWeapon_.level;

                    //増やし終わる
                    if (i == expList.Count - 1) {
                        weaponLevel.setExperience(upgradExp_);
                    } else {
                        var nextLevel = weaponLevel.level + 1;
                        weaponLevel.setLevel(nextLevel);
                    }

                    // A final step below max animates the bar to the partial rate under the
                    // experience effect. Every other step, including a final step that reached
                    // max, fills the bar and plays the level-up effect.
                    if (i == expList.Count - 1
                        && weaponLevel.level < weaponLevel.max) {
                        var level2exp = weaponLevel.calculateLevelToExperience(weaponLevel.level);
                        var nowExp = weaponLevel.totalExperience;
                        var nextExp = weaponLevel.calculateLevelToExperience(weaponLevel.level + 1);
                        var all2exp = nextExp - level2exp;

                        float p = ((float)nowExp - (float)level2exp);
                        float a = ((float)nextExp - (float)level2exp);
                        float par = p / a;

                        expGauge_.setRate(par);

                        ssSpriteList_[(int)ProductionNo.ExpUpGauge].gameObject.SetActive(true);
                        ssSpriteList_[(int)ProductionNo.ExpUpGauge].Play();
                        yield return StartCoroutine(waitPlayingAnime(ssSpriteList_[(int)ProductionNo.ExpUpGauge], null));
                        ssSpriteList_[(int)ProductionNo.ExpUpGauge].gameObject.SetActive(false);

                        if (skipFlg_) {
                            setupProductionSkip(finishFunc);
                            yield break;
                        }
                    } else {
                        expGauge_.setRate(1.0f);

                        // The sound effects start one second later, on a separate coroutine, while
                        // the level-up effect plays.
                        StartCoroutine(waitSignal(new SecondsSignal(1.0f), () => {
                            playMetaSe("se_0050", true);
                            playMetaSe("sse_0024", true);
                            playMetaSe("sse_0025", true);
                        }));

                        ssSpriteList_[(int)ProductionNo.LevelExpUp].gameObject.SetActive(true);
                        ssSpriteList_[(int)ProductionNo.LevelExpUp].Play();

                        yield return new WaitForEndOfFrame();

                        yield return StartCoroutine(waitPlayingAnime(ssSpriteList_[(int)ProductionNo.LevelExpUp], null));
                        ssSpriteList_[(int)ProductionNo.LevelExpUp].gameObject.SetActive(false);

                        // At max level the bar stays full rather than resetting.
                        if (weaponLevel.level < weaponLevel.max) {
                            expGauge_.setRateInstantly(0.0f);
                        }

                        if (skipFlg_) {
                            setupProductionSkip(finishFunc);
                            yield break;
                        }
                    }

                    // Refreshes the labels and stat view after each step, so the numbers rise
                    // along with the animation.
                    setupWeaponLevelAndExp();
                    setupDisableCostWeapon();

                    yield return new WaitForEndOfFrame();
                }
            }

            if (finishFunc != null) {
                finishFunc();
            }

            productionSkipButtonParent_.SetActive(false);
            skipFlg_ = false;
            SceneBase<UiResidentScene>.instance().setEnableButton(true);
        }

        /// <summary>
        /// Jumps straight to the final state: it clears the overlays, sets the server total,
        /// refreshes the labels and stat view, and restores the skip button, the flag and the
        /// resident buttons. reset also uses it, to apply a result whose animation was interrupted.
        /// </summary>
        private void setupProductionSkip(System.Action finishFunc) {
            Debug.Log("skip");

            expGaugeAdd_.setRateInstantly(0.0f);
            {
                var uv = expAddModifier_.uv;
                uv.width = 0;
                expAddModifier_.uv = uv;
            }
            expGaugeAddEffect_.setRateInstantly(0.0f);
            {
                var uv = expAddEffectModifier_.uv;
                uv.width = 0;
                expAddEffectModifier_.uv = uv;
            }

            var weaponLevel = selectWeapon_.level;
            weaponLevel.setExperience(upgradExp_);
            setupWeaponLevelAndExp();
            setupDisableCostWeapon();

            productionSkipButtonParent_.SetActive(false);
            skipFlg_ = false;
            SceneBase<UiResidentScene>.instance().setEnableButton(true);

            if (finishFunc != null) {
                finishFunc();
            }
        }

        /// <summary>
        /// Polls once per frame until the sprite reaches its last frame or skip is requested.
        /// finishFunc runs in both cases.
        /// </summary>
        private IEnumerator waitPlayingAnime(SsSprite sprite, System.Action finishFunc) {
            while (!sprite.IsLastFrame() && !skipFlg_) {
                yield return new WaitForEndOfFrame();
            }
            if (finishFunc != null) {
                finishFunc();
            }
        }

        /// <summary>
        /// 合成ボタンのactive制御
        /// </summary>
        private void setupUpgradButton(bool enable) {
            // A disabled button loses its collider, so it takes no taps, and is tinted to half
            // grey; enabling restores the collider and a white tint.
            if (!enable) {
                var coll = upgradButtonParent_.GetComponent<BoxCollider>();
                coll.enabled = false;
                var sprite = upgradButtonParent_.GetComponent<UI2DSprite>();
                sprite.color = new Color(0.5f, 0.5f, 0.5f);
            } else {
                var coll = upgradButtonParent_.GetComponent<BoxCollider>();
                coll.enabled = true;
                var sprite = upgradButtonParent_.GetComponent<UI2DSprite>();
                sprite.color = new Color(1.0f, 1.0f, 1.0f);
            }
        }
    }
}
