/*
 * Runs the screen where the player picks up to nine owned dolls as material for upgrading another
 * doll. onStart reads the target doll and any earlier selection from parcels, then init builds the
 * icon grid in a coroutine and fills the count, EXP, cost and sort labels. Icon taps toggle ids in
 * checkDollIdList_, recolour the icons and refresh the labels and OK button. The back button
 * returns the selection captured at entry, and the OK button returns the current one. In both
 * cases the data is delivered to UiDollUpgradDetailScene before the scene changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.util;
using game.data;
using game.common;
using game.common.ngui;
using game.common.delivery;
using game.character;
using game.scene.loader;
using game.scene.loading;
using game.save;

namespace game.scene.doll
{
    /// <summary>
    /// 人形強化の素材選択シーン.
    /// </summary>
    public class UiDollSozaiSelectScene : SceneBase<UiDollSozaiSelectScene>
    {
        /// <summary>
        /// シーンが所有される名称.
        /// </summary>
        public static readonly SceneName moniker = (SceneName)"ui_doll_sozai_select";

        /// <summary>
        /// コネクト中のフラグ.
        /// </summary>
        private bool isConnecting_;

        /// <summary>
        /// 人形アイコンのプレハブ.
        /// </summary>
        [SerializeField]
        private GameObject dollIconPrefab_;

        /// <summary>
        /// 人形アイコンのドラッグスクロールビューを配置する先の親.
        /// </summary>
        [SerializeField]
        private GameObject scrollViewParent_;

        /// <summary>
        /// 人形所持数ラベルの親.
        /// </summary>
        [SerializeField]
        private GameObject dollHaveNumParent_;

        /// <summary>
        /// 人形所持上限数ラベルの親.
        /// </summary>
        [SerializeField]
        private GameObject dollHaveMaxParent_;

        /// <summary>
        /// 素材選択数ラベルの親.
        /// </summary>
        [SerializeField]
        private GameObject selectSozaiNumParent_;

        /// <summary>
        /// EXP獲得量ラベルの親.
        /// </summary>
        [SerializeField]
        private GameObject expNumParent_;

        /// <summary>
        /// 必要G値ラベルの親.
        /// </summary>
        [SerializeField]
        private GameObject needCoinNumParent_;

        /// <summary>
        /// ソート名ラベルの親.
        /// </summary>
        [SerializeField]
        private GameObject sortNameParent_;

        /// <summary>
        /// スクロールビュー内のコライダーの親.
        /// </summary>
        [SerializeField]
        private GameObject scrollViewInPanelParent_;

        /// <summary>
        /// 決定ボタンの親.
        /// </summary>
        [SerializeField]
        private GameObject okButtonParent_;

        /// <summary>
        /// 人形アイコンリスト.
        /// </summary>
        private List<GameObject> dollIconList_;

        /// <summary>
        /// 人形アイコンのセッター.
        /// </summary>
        private DollIconSetter dollIconSetter_;

        /// <summary>
        /// 選択された素材人形ID番号のリスト.
        /// </summary>
        private List<long> checkDollIdList_;

        /// <summary>
        /// シーン開始時に選択されていた素材人形ID番号のリスト.
        /// </summary>
        private List<long> checkDollIdListBefore_;

        /// <summary>
        /// 強化される人形.
        /// </summary>
        private Kajitama selectDoll_;

        /// <summary>
        /// 常駐が必要かどうか.
        /// </summary>
        protected override bool isRequireResident
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// BGMの名称.
        /// </summary>
        /// <value>The bgm.</value>
        protected override string bgm
        {
            get
            {
                return "coach";
            }
        }

        /// <summary>
        /// シーンの開始.
        /// </summary>
        /// <param name="parcels">小包.</param>
        protected override void onStart(Parcels parcels)
        {
            if (parcels != null) {
                Parcel parcel = parcels.get("selectDoll");
                this.selectDoll_ = parcel.obtain<Kajitama>();

                Parcel parcelDollId = parcels.get("selectDollIdList");
                // Copies the incoming array into a new list. An empty array is used as the default
                // passed to obtain.
                this.checkDollIdList_ = new List<long>(parcelDollId.obtain<long[]>(new long[0]));

                this.checkDollIdListBefore_ = new List<long>();

                // Takes a separate copy of the ids, so later toggles in checkDollIdList_ leave
                // this snapshot untouched.
                foreach (long idBefore in this.checkDollIdList_) {
                    this.checkDollIdListBefore_.Add(idBefore);
                }
            } else {
                // Without parcels the selection starts empty. selectDoll_ stays unset, and the
                // code that reads its id skips it.
                this.checkDollIdList_ = new List<long>();
                this.checkDollIdListBefore_ = new List<long>();
            }

            // Runs in both branches, so the lists are never null when init and its label setup
            // read them.
            init();
        }

        /// <summary>
        /// アップデート.
        /// </summary>
        protected override void onUpdate()
        {
            UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
            BoxCollider boxCollider = scrollViewInPanelParent_.GetComponent<BoxCollider>();
            float y = panel.clipOffset.y;
            // Moves the collider each frame by the panel's clip offset on y, so it keeps tracking
            // the scrolled content. x stays fixed.
            Vector3 pos = new Vector3(154f, -183 + y, 0);
            boxCollider.center = pos;
        }

        /// <summary>
        /// シーンの離脱.
        /// </summary>
        protected override void onLeave()
        {
            // Hands the shared doll icon parent back under the doll tag. It then clears
            // IsSetting_, which setupCostDollIconAll passes to DollIconSetter.setup the next time
            // the icons are built.
            string tag = GameObjectLoader.kTagDoll;
            GameObjectLoader.saveMasterParent(tag);
            GameObjectPreItem preItem = GameObjectLoader.getMasterParent(tag);
            preItem.IsSetting_ = false;
        }

        /// <summary>
        /// 戻るボタンを押した.
        /// </summary>
        public void onBackButtonPressed()
        {
            if (this.isConnecting_) {
                return;
            }
            // Not reset here, because the scene change follows and further presses on this scene
            // must stay ignored.
            this.isConnecting_ = true;

            Parcels parcels = new Parcels();
            parcels.add(Parcel.create<Kajitama>("selectDoll", selectDoll_));
            // Sends the snapshot from onStart, not checkDollIdList_, so every toggle made on this
            // screen is discarded.
            parcels.add(Parcel.create<long[]>("selectDollIdList", this.checkDollIdListBefore_.ToArray()));
            delivery(UiDollUpgradDetailScene.moniker, parcels);

            changeScene(UiDollUpgradDetailScene.moniker, false);
        }

        /// <summary>
        /// 決定ボタンを押した.
        /// </summary>
        public void onOkButtonPressed()
        {
            if (this.isConnecting_) {
                return;
            }
            this.isConnecting_ = true;

            Parcels parcels = new Parcels();
            parcels.add(Parcel.create<Kajitama>("selectDoll", selectDoll_));
            // Sends the current selection, so the detail scene receives the chosen material ids.
            parcels.add(Parcel.create<long[]>("selectDollIdList", this.checkDollIdList_.ToArray()));
            delivery(UiDollUpgradDetailScene.moniker, parcels);

            changeScene(UiDollUpgradDetailScene.moniker, false);
        }

        /// <summary>
        /// 並び替えボタンを押した.
        /// </summary>
        public void onSortButtonPressed()
        {
            if (this.isConnecting_) {
                return;
            }
            this.isConnecting_ = true;

            openDialog(UiDollSortWindow.moniker, delegate() {
                // Cleared as soon as the dialog opens, so other buttons work again while the sort
                // window is up.
                this.isConnecting_ = false;

                GameObject obj = GameObject.Find(UiDollSortWindow.moniker.name);
                UiDollSortWindow window = obj.GetComponent<UiDollSortWindow>();

                // When a sort type is chosen, the sort label is updated and setupSort reorders the
                // grid, which also renumbers each id_.
                window.setCallbackSetSortType(delegate() {
                    playMetaSe("sse_0011", true);
                    playMetaSe("sse_0032", true);
                    setupSortName();
                    setupSort();
                });
            });
        }

        /// <summary>
        /// 素材人形アイコンを押した.
        /// </summary>
        /// <param name="iconParam"><c>DollIconParam</c>クラス.</param>
        public void onCostDollIconButtonPressed(DollIconParam iconParam)
        {
            // Equipped and favourite dolls can't be toggled, even if they somehow receive a click.
            if (iconParam.isEquip_) {
                return;
            }

            if (iconParam.doll_.isFavorite) {
                return;
            }
            // Adding a tenth material is refused. An icon that is already checked can always be
            // unchecked, even when nine are selected.
            if (!iconParam.isCheck_ && this.checkDollIdList_.Count >= 9) {
                return;
            }
            playMetaSe("sse_0011", true);
            playMetaSe("sse_0032", true);

            iconParam.isCheck_ = !iconParam.isCheck_;

            // Searches for the doll's position in the selection list. The result is -1 when the
            // doll isn't there, so adding or removing an id never creates a duplicate or removes
            // the wrong entry.
            int idNo = -1;
            int index = 0;
            foreach (long id in this.checkDollIdList_) {
                if (id == iconParam.doll_.id) {
                    idNo = index;
                    break;
                }
                index++;
            }

            if (!iconParam.isCheck_) {
                if (idNo >= 0) {
                    this.checkDollIdList_.RemoveAt(idNo);
                }
            } else {
                if (iconParam.isCheck_ && idNo < 0) {
                    this.checkDollIdList_.Add(iconParam.doll_.id);
                }
            }

            #region アイコンの見た目
            // Looks up the icon by id_, which is valid only because setupSort keeps id_ equal to
            // the list index.
            GameObject obj = this.dollIconList_[iconParam.id_];
            this.dollIconSetter_.setupCheck(obj, iconParam.isCheck_);
            if (iconParam.isCheck_) {
                // Selecting the ninth material greys out every icon, which shows that no more can
                // be picked. Below nine, only the tapped icon is greyed.
                if (this.checkDollIdList_.Count >= 9) {
                    foreach (GameObject o in this.dollIconList_) {
                        this.dollIconSetter_.setupColor(o, new Color(0.5f, 0.5f, 0.5f));
                    }
                } else {
                    this.dollIconSetter_.setupColor(obj, new Color(0.5f, 0.5f, 0.5f));
                }
            } else {
                // A count of eight after an uncheck means the list was full, so every icon was
                // grey. For example, going from 9 to 8 relights each unchecked icon, but skips
                // equipped, favourite and target dolls so they stay grey. Otherwise only the
                // tapped icon is relit.
                if (this.checkDollIdList_.Count == 8) {
                    foreach (GameObject o in this.dollIconList_) {
                        DollIconParam p = o.GetComponent<DollIconParam>();
                        if (!p.isCheck_) {
                            if (!p.isEquip_) {
                                if (!p.doll_.isFavorite) {
                                    if (this.selectDoll_ == null || p.doll_.id != this.selectDoll_.id) {
                                        this.dollIconSetter_.setupColor(o, new Color(1f, 1f, 1f));
                                    }
                                }
                            }
                        }
                    }
                } else {
                    this.dollIconSetter_.setupColor(obj, new Color(1f, 1f, 1f));
                }
            }
            #endregion

            // The count, EXP, cost and OK button state all depend on checkDollIdList_, so all of
            // them are refreshed after every toggle.
            setupDollIconSelectNum();
            setupGetExpNum();
            setupNeedCoin();
            setupOkButton();
        }

        /// <summary>
        /// 素材人形アイコンを長押しした.
        /// </summary>
        /// <param name="obj">アイコンオブジェクト.</param>
        public void onCostDollIconButtonHoldPressed(GameObject obj)
        {
            UIDragScrollView dragScrollView = obj.GetComponent<UIDragScrollView>();
            // A hold that ends while the list is being dragged doesn't open the detail window.
            if (dragScrollView.scrollView.isDragging) {
                return;
            }

            // Two guards stop a second detail window: one finds an existing window object, and the
            // other reads the static isOpen flag. The flag is set before the dialog opens and
            // cleared by the window's back callback.
            GameObject repairObj = GameObject.Find(UiDollDetailWindow.moniker.name);
            if (repairObj != null) {
                return;
            }
            if(UiDollDetailWindow.isOpen) {
                return;
            }

            UiDollDetailWindow.isOpen = true;
            DollIconParam param = obj.GetComponent<DollIconParam>();
            openDialog(UiDollDetailWindow.moniker, delegate() {
                GameObject gameObject = GameObject.Find(UiDollDetailWindow.moniker.name);
                UiDollDetailWindow window = gameObject.GetComponent<UiDollDetailWindow>();
                window.play(param.doll_);

                window.setCallbackBack(delegate() {
                    UiDollDetailWindow.isOpen = false;
                });
            });
        }

        /// <summary>
        /// 生成.
        /// </summary>
        private void init()
        {
            this.isConnecting_ = false;

            // The icon grid is built over several frames. The labels below don't read the icons,
            // so they can be filled at once from the id lists.
            StartCoroutine(setupCostDollIconAll());

            setupDollHaveLabel();
            setupDollIconSelectNum();
            setupGetExpNum();
            setupNeedCoin();
            setupSortName();
            setupOkButton();
        }

        /// <summary>
        /// 所持している人形アイコンの生成.
        /// </summary>
        private IEnumerator setupCostDollIconAll()
        {
            // The connecting indicator stays up until Loading.destroy at the end of this
            // coroutine.
            Loading.showConnecting();

            this.dollIconSetter_ = new DollIconSetter();

            #region 所持している人形アイコンの生成
            string tag = GameObjectLoader.kTagDoll;
            GameObjectPreItem preItem = GameObjectLoader.getMasterParent(tag);
            // Reparents the shared pooled icon parent under the scroll view with the view's layer,
            // and resets its local position and scale to zero and one.
            Utility.setLayer(preItem.Parent_, this.scrollViewParent_.layer);
            preItem.Parent_.transform.parent = this.scrollViewParent_.transform;
            preItem.Parent_.transform.localPosition = Vector3.zero;
            preItem.Parent_.transform.localScale = Vector3.one;
            yield return new WaitForEndOfFrame();

            int dollNum = PlayerParam.instance().GetDolls().Count;
            // Reuses pooled icons first. When the pool holds fewer icons than the player owns
            // dolls, extra icons are created from the prefab and added to the list.
            this.dollIconList_ = preItem.getUseList(dollNum);
            int i = 0;
            foreach (Kajitama doll in PlayerParam.instance().GetDolls())
            {
                // Lays icons out in five columns spaced 120 apart. For example, i = 7 gives x =
                // -136 + 2*120 = 104 and y = 48 - 1*120 = -72.
                int x = (-136) + i % 5 * 120;
                int y = 48 - i / 5 * 120;

                Vector3 iconPos = new Vector3(x, y, 0f);

                GameObject dollIconObj = null;
                if (i < this.dollIconList_.Count) {
                    dollIconObj = this.dollIconList_[i];
                } else {
                    dollIconObj = Instantiate(this.dollIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
                    dollIconObj.transform.parent = preItem.Parent_.transform;

                    this.dollIconList_.Add(dollIconObj);
                }

                dollIconObj.transform.localPosition = iconPos;
                dollIconObj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);

                long id = 0;
                // List.Find returns 0 when there is no match, so a non-zero result means this doll
                // was in the incoming selection.
                id = this.checkDollIdList_.Find(o => o == doll.id);

                DollIconParam iconParam = dollIconObj.GetComponent<DollIconParam>();
                if (iconParam == null) {
                    iconParam = dollIconObj.AddComponent<DollIconParam>();
                }
                iconParam.id_ = i;
                iconParam.doll_ = doll;
                iconParam.isEquip_ = game.data.PlayerParam.instance().getIsPartyMember(iconParam.doll_);
                iconParam.isCheck_ = id != 0;

                UIButton button = dollIconObj.GetComponent<UIButton>();
                // Clears the click handlers first, because pooled icons may still hold callbacks
                // from an earlier use.
                button.onClick.Clear();
                this.setButtonCallback(button, "onCostDollIconButtonPressed", iconParam, 1, 0);

                UIDragScrollView dragScrollView = dollIconObj.GetComponent<UIDragScrollView>();
                if (dragScrollView == null) {
                    dragScrollView = dollIconObj.AddComponent<UIDragScrollView>();
                }
                dragScrollView.scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();

                this.dollIconSetter_.setup(dollIconObj, iconParam, true, preItem.IsSetting_);
                this.dollIconSetter_.setupHoldButton(dollIconObj, onCostDollIconButtonHoldPressed);

                // Equipped dolls, favourite dolls and the target doll are both disabled and greyed
                // out. Checked dolls are only greyed, so they stay clickable and can be unchecked.
                bool isDisable = false;
                bool isGlayOut = false;

                if (iconParam.isEquip_) {
                    isDisable = true;
                    isGlayOut = true;
                }

                if (iconParam.doll_.isFavorite) {
                    isDisable = true;
                    isGlayOut = true;
                }

                if (this.selectDoll_ != null && this.selectDoll_.id == iconParam.doll_.id) {
                    isDisable = true;
                    isGlayOut = true;
                }

                if (iconParam.isCheck_) {
                    isGlayOut = true;
                }

                if (isDisable) {
                    this.dollIconSetter_.setupButtonActive(dollIconObj, false);
                } else {
                    this.dollIconSetter_.setupActive(dollIconObj, true);
                }

                if (isGlayOut) {
                    this.dollIconSetter_.setupColor(dollIconObj, new Color(0.5f, 0.5f, 0.5f));
                } else {
                    this.dollIconSetter_.setupColor(dollIconObj, new Color(1f, 1f, 1f));
                }

                i++;
            }

            // Saves NewContentSaveData only when DollIconSetter reports that it cleared a new flag
            // while setting up the icons.
            if (this.dollIconSetter_.IsClearNew_) {
                NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
                newContent.save();
            }
            #endregion

            // Sorting runs after every icon has a DollIconParam, and it rewrites the positions and
            // id_ values set in the loop.
            setupSort();

            UIScrollView scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();
            scrollView.ResetPosition();
            // With 19 or fewer icons, scrolling is turned off after the position reset.
            if (this.dollIconList_.Count <= 19) {
                scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();
                scrollView.enabled = false;
            }

            Loading.destroy();

            yield break;
        }

        /// <summary>
        /// 人形アイコンの表示アニメーションの処理.
        /// </summary>
        private IEnumerator setupWeaponIconAnimationAll()
        {
            // Shows the icons one by one. Each starts at zero scale and grows toward 0.9 over
            // about 0.04 seconds of frame time, then snaps to exactly 0.9.
            foreach (GameObject obj in this.dollIconList_) {
                obj.transform.localScale = Vector3.zero;
                obj.SetActive(true);
                yield return new WaitForEndOfFrame();

                float time = 0.04f;
                while (time > 0f) {
                    float t = Easing.ease(Easing.time(time, 0.04f));
                    time -= Time.deltaTime;

                    obj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f) * t;
                    yield return new WaitForEndOfFrame();
                }
                obj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            }
        }

        /// <summary>
        /// 人形所持数の表示.
        /// </summary>
        private void setupDollHaveLabel()
        {
            UILabel dollHaveNumLabel = this.dollHaveNumParent_.GetComponent<UILabel>();
            // Shows the number of dolls owned next to the ownership limit.
            dollHaveNumLabel.text = PlayerParam.instance().GetDolls().Count.ToString();

            UILabel dollHaveMaxLabel = this.dollHaveMaxParent_.GetComponent<UILabel>();
            dollHaveMaxLabel.text = PlayerParam.instance().getHaveMaxDoll().ToString();
        }

        /// <summary>
        /// 素材選択数の表示.
        /// </summary>
        private void setupDollIconSelectNum()
        {
            UILabel selectNumLabel = this.selectSozaiNumParent_.GetComponent<UILabel>();
            // Shows the selection count out of the fixed limit of nine, for example "3/9".
            selectNumLabel.text = checkDollIdList_.Count + "/9";
        }

        /// <summary>
        /// EXP獲得量の表示.
        /// </summary>
        private void setupGetExpNum()
        {
            long addExp = Calculation.getUpgradDollExp(this.selectDoll_, this.checkDollIdList_);
            UILabel addExpLabel = this.expNumParent_.GetComponent<UILabel>();
            addExpLabel.text = addExp.ToString();
        }

        /// <summary>
        /// 必要G値の表示.
        /// </summary>
        private void setupNeedCoin()
        {
            int costCoin = 0;
            if (this.selectDoll_ != null) {
                // Cost stays zero when no target doll was passed in.
                costCoin = Calculation.getUpgradDollCoin(this.selectDoll_, this.checkDollIdList_);
            }
            UILabel costLabel = this.needCoinNumParent_.GetComponent<UILabel>();
            costLabel.text = Number.makeCommaValue(costCoin);
            // Turns the cost red when money falls short. For example, 900 coins against a cost of
            // 1,000 shows red, and exactly 1,000 shows white.
            if (PlayerParam.instance().GetMoney() < costCoin) {
                costLabel.color = Color.red;
                costLabel.effectColor = Color.black;
            } else {
                costLabel.color = Color.white;
                costLabel.effectColor = new Color(225 / 255f, 162 / 255f, 0f);
            }
        }

        /// <summary>
        /// ソート名の表示.
        /// </summary>
        private void setupSortName()
        {
            SortSupporter sortSupporter = new SortSupporter();
            UILabel sortNameLabel = this.sortNameParent_.GetComponent<UILabel>();
            sortNameLabel.text = sortSupporter.getSortTypeName(SortSupporter.DollSortType_);
        }

        /// <summary>
        /// 決定ボタンのボタンの活性、非活性の処理.
        /// </summary>
        private void setupOkButton()
        {
            // The OK button is clickable and tinted only when at least one material is selected.
            // With none, its collider is off and it is greyed.
            if (this.checkDollIdList_.Count > 0) {
                BoxCollider boxCollider = this.okButtonParent_.GetComponent<BoxCollider>();
                boxCollider.enabled = true;
                UI2DSprite sprite = this.okButtonParent_.GetComponent<UI2DSprite>();
                sprite.color = new Color(148f / 255f, 255f / 255f, 198f / 255f);
            } else {
                BoxCollider boxCollider = this.okButtonParent_.GetComponent<BoxCollider>();
                boxCollider.enabled = false;
                UI2DSprite sprite = this.okButtonParent_.GetComponent<UI2DSprite>();
                sprite.color = new Color(0.5f, 0.5f, 0.5f);
            }
        }

        /// <summary>
        /// 人形アイコンの並び替え.
        /// </summary>
        private void setupSort()
        {
            SortSupporter sortSupporter = new SortSupporter();

            // Orders the icons by the current sort type held in SortSupporter.DollSortType_.
            List<GameObject> objList = sortSupporter.getSortDollIconObjectList(this.dollIconList_);

            for (int i = 0; i < objList.Count; i++) {
                int x = (-136) + i % 5 * 120;
                int y = 48 - i / 5 * 120;

                Vector3 iconPos = new Vector3(x, y, 0f);
                objList[i].transform.localPosition = iconPos;

                DollIconParam iconParam = objList[i].GetComponent<DollIconParam>();
                // Renumbers id_ to match the new order, which keeps it equal to the index in
                // dollIconList_ after the list is replaced below.
                iconParam.id_ = i;
            }

            this.dollIconList_ = objList;
        }
    }
}
