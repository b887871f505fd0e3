/*
 * Runs the area map screen. onStart settles the selected world and area, first from quest progress
 * and then from incoming parcels. init then builds the navi arrow, the map pins and the area
 * labels, and the world's background texture is loaded. While isEventGetted_ is false, event quest
 * data is fetched first; after that, subInitialize sets up the sub-scenario button and starts the
 * event banner carousel. Pins call back into onPinOffButtonPressed to move the selection and
 * onPinOnButtonPressed to open the area's next screen. Static fields keep the selected world, the
 * selected area and the event flag across reloads of the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.util;
using game.util.json;
using game.dialog;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.net;
using game.net.api;
using game.scene.main;
using game.scene.loading;
using game.scene.quest;
using game.scene.raid;
using game.save;
using game.data;
using game.data.types;
using game.common.language;
using game.scene.title;
using api = game.net.api;

namespace game.scene.map
{
    public class UiMapArea : SceneBase<UiMapArea>
    {
        /// <summary>
        /// Scene name used with delivery and changeScene when this screen reloads itself, as
        /// onScenarioButtonPressed does.
        /// </summary>
        public static readonly SceneName moniker = (SceneName)"ui_map_area";
        /// <summary>
        /// Kind of map shown. It picks the navi button that takes the arrow, the pin builder and
        /// each pin's off sprite. onStart turns kEvent into kScenario and sets isEventOpen instead.
        /// </summary>
        public enum AreaStatus
        {
            kScenario = 0,
            kSub,
            kEvent,
            kBoss
        }

        /// <summary>
        /// Sections asked for by getEventQuestDataFragment, sent together with the cached fragment
        /// version.
        /// </summary>
        private static readonly string[] requestQuests = new string[] {
            "questareas",
            "quests"
        };

        /// <summary>
        /// Static, so it outlives this scene. Once connectEventQuest succeeds, later onStart calls
        /// skip the request and run subInitialize directly.
        /// </summary>
        public static bool isEventGetted_ = false;
        /// <summary>
        /// Set only in connectGetRaid's success callback, before it chains into connectRaidList.
        /// </summary>
        private static bool isGetted_ = false;
        /// <summary>
        /// Static, so the chosen world stays between visits. onStart compares an incoming worldID
        /// with it to decide whether an area must be picked from the new world.
        /// </summary>
        private static int selectWorldID_ = 0;
        /// <summary>
        /// Area whose pin is drawn in the 'on' state. initPinScenario sets it to -1 when
        /// getNextQuest returns true, so that no pin matches.
        /// </summary>
        private static int selectAreaID_ = 0;
        private static int clearAreaID_ = 0;

        [SerializeField] private GameObject pinPrefab_;
        [SerializeField] private GameObject pinParent_;
        [SerializeField] private GameObject worldNameParent_;
        [SerializeField] private GameObject areaTextAreaParent_;
        [SerializeField] private GameObject areaNameParent_;
        [SerializeField] private GameObject areaTextParent_;
        [SerializeField] private GameObject raidTextAreaParent_;
        [SerializeField] private GameObject raidPointParent_;
        [SerializeField] private GameObject rankNumParent_;
        /// <summary>
        /// Entry 0 is shown for an area still in progress and entry 1 for a cleared one;
        /// updateAreaLabel(bool, string, string) switches them.
        /// </summary>
        [SerializeField] private List<GameObject> questStateParentList_;
        [SerializeField] private GameObject raidBossButtonParent_;
        /// <summary>
        /// Read by position. 0 is the raid button with a badge, 1 holds the event badge, 2 is the
        /// sub-scenario button with a badge, and 3 is the button used for scenario and event. At
        /// least four entries are needed.
        /// </summary>
        [SerializeField] private List<GameObject> naviParentList_;
        /// <summary>
        /// Reparented under whichever navi button matches areaStatus_ in initNaviButton.
        /// </summary>
        [SerializeField] private GameObject naviArrowParent_;
        [SerializeField] private GameObject mapBtn_;
        [SerializeField] private GameObject areaBg_;
        [SerializeField] private GameObject loadingBunnerParent_;
        [SerializeField] private GameObject bannerPrefab_;
        [SerializeField] private GameObject bannerParent_;
        [SerializeField] private List<Sprite> weekDayBannerSpriteList_;
        /// <summary>
        /// Pins made by the current pin builder. updatePinObjAll redraws each of them whenever the
        /// selection changes.
        /// </summary>
        private List<GameObject> PinList_;
        private AreaStatus areaStatus_;
        /// <summary>
        /// Never null after onStart. Its count decides whether the raid button and badge show and
        /// which path onPinOnButtonPressed takes in boss mode.
        /// </summary>
        private List<RaidBoss> raidList_;
        /// <summary>
        /// Starts empty in onStart and is only read for its count, which hides the event badge when
        /// it is zero.
        /// </summary>
        private List<long> eventList_;
        /// <summary>
        /// Built in onStart from the world ID and destroyed in both onLeave and onDestroy.
        /// </summary>
        private Texture2D areaTexture_;
        /// <summary>
        /// Set when the scene is entered with kEvent, so the event list dialog opens once event
        /// data is available.
        /// </summary>
        bool isEventOpen = false;
        /// <summary>
        /// Filled in the order of the file name list, because setupBunnerSpriteLoadURL loads one
        /// file after another.
        /// </summary>
        private List<Sprite> bannerSpriteList_;
        /// <summary>
        /// With two or more sprites this holds a dummy copy of the last sprite, then each real
        /// banner, then a dummy copy of the first. Real banner i therefore sits at index i + 1, and
        /// the count is the sprite count plus two.
        /// </summary>
        private List<GameObject> bannerObjList_;
        private MoveToCenterScroll moveToCenter_;
        /// <summary>
        /// Index of the centred real banner, from 0 to the sprite count minus 1. Its object is
        /// bannerObjList_[selectBannerIndex_ + 1].
        /// </summary>
        private int selectBannerIndex_;
        /// <summary>
        /// Set when scrolling moves onto a dummy. onMoveCenterFinished then jumps the panel to the
        /// real banner that the dummy copies.
        /// </summary>
        private bool enableWarpRight_;
        private bool enableWarpLeft_;
        /// <summary>
        /// Set when a drag finishes, so the next auto-scroll cycle waits two more seconds instead
        /// of advancing.
        /// </summary>
        private bool resetAutoScroll_;

        protected override bool isRequireResident { get { return true; } }
        private bool isQuestPartyWindow_;

        /// <summary>
        /// Order matters here. The world and area must be settled before init builds pins and
        /// labels, and before the background texture name is formed from selectWorldID_.
        /// </summary>
        protected override void onStart(Parcels parcels)
        {
            areaTextAreaParent_.SetActive(false);
            areaStatus_ = AreaStatus.kScenario;
            // This fills selectWorldID_ and selectAreaID_ from quest progress first; a parcel
            // worldID of 0 keeps both.
            newestWorldID();
            raidList_ = new List<RaidBoss>();
            eventList_ = new List<long>();

            // 初期化
            if (parcels != null)
            {
                Parcel isQuestPartyWindowP = parcels.get("isQuestPartyWindow");
                // When this is true, the parcels go on to the party window and areaStatus, worldID
                // and raidList are not read, so the map stays in scenario mode.
                isQuestPartyWindow_ = isQuestPartyWindowP.obtain(false);
                if (isQuestPartyWindow_)
                {
                    delivery(UiQuestPartyWindow2.moniker, parcels);
                    openDialog(UiQuestPartyWindow2.moniker);
                }
                else
                {
                    Parcel statusP = parcels.get("areaStatus");
                    areaStatus_ = statusP.obtain(AreaStatus.kScenario);
                    if (areaStatus_ == AreaStatus.kScenario)
                    {
                        int worldID;
                        Parcel worldIDP = parcels.get("worldID");
                        worldID = worldIDP.obtain(0);
                        // A worldID of 0, or a missing parcel, keeps the world already selected.
                        if (worldID == 0) worldID = selectWorldID_;
                        raidList_ = parcels.get("raidList").obtain(
                            (List<RaidBoss>)null);

                        int lastWorldID = selectWorldID_;
                        selectWorldID_ = worldID;

                        // For another world than the one newestWorldID or an earlier visit
                        // chose, the area is taken from that world's areas.
                        if (worldID < 1000 && worldID != lastWorldID)
                        {
                            foreach (QuestAreaData areaData in MasterParam.instance().GetMasterQuestData()[selectWorldID_].areas)
                            {
                                // The first area's id seeds the value only when selectAreaID_ is
                                // 0. Otherwise each id is compared with the value already held, so
                                // the result is the minimum of that value and every area id of the
                                // world.
                                if (selectAreaID_ == 0) selectAreaID_ = areaData.id;
                                else selectAreaID_ = Mathf.Min(selectAreaID_, areaData.id);
                            }
                        }
                    }
                }
            }
            // An event entry is shown as the scenario map. The event list opens later, either
            // below or in connectEventQuest's success callback.
            if (areaStatus_ == AreaStatus.kEvent)
            {
                areaStatus_ = AreaStatus.kScenario;
                isEventOpen = true;
            }

            // The raidList parcel may be missing or null. An empty list gives initNaviButton,
            // onPinOnButtonPressed and showRaidList a list to count.
            if (raidList_ == null)
            {
                raidList_ = new List<RaidBoss>();
            }

            init();

            // Worked example: world 3 gives area_map_0003, which is used both as the texture name
            // and as the resource name.
            string name = "area_map_" + string.Format("{0:0000}", selectWorldID_);
            areaTexture_ = createSceneTexture2d(1024, name, name);
            // Takes a 640 by 960 region starting at x 1 of the 1024 texture.
            Sprite areaSprite = Sprite.Create(areaTexture_, new Rect(1, 0, 640, 960), Vector2.zero);
            areaBg_.GetComponent<UI2DSprite>().sprite2D = areaSprite;



            List<GameObject> NaviList = new List<GameObject>();
            NaviList.Add(mapBtn_);
            // Only the map button fades in here, with a -100 x offset. The other navi buttons fade
            // in from subInitialize.
            StartCoroutine(fadeInObjects(NaviList, new Vector2(-100f, 0f)));

            // イベントデータ取得
            if (!isEventGetted_)
            {
                StartCoroutine(eventConnectWait());
            }
            else
            {
                subInitialize();
                if (isEventOpen)
                {
                    openDialog(UiEventListScene.moniker, () => { });
                }
            }

        }

        protected override void onUpdate()
        {

        }

        /// <summary>
        /// Releases the background texture made by createSceneTexture2d in onStart.
        /// </summary>
        protected override void onLeave()
        {
            if (areaTexture_ != null)
            {
                Destroy(areaTexture_);
            }

        }

        protected override void onDestroy()
        {
            if (areaTexture_ != null)
            {
                Destroy(areaTexture_);
            }

        }

        /// <summary>
        /// Requests raid quest master data for the cached raid version and stores it. It then
        /// chains into connectRaidList, which puts up and takes down its own connecting overlay. On
        /// failure, the dialog's OK button repeats the whole call with a new WebAPI.
        /// </summary>
        private void connectGetRaid()
        {
            WebAPI web = new WebAPI();
            api.Define define = new api.Define(web);
            api.Raid raid = new api.Raid(web);

            // Queued before web.connect; its answer is read afterwards through define.result in
            // the success callback.
            define.getRaidQuestData(ISingleton<DefineCache>.instance().versions.raids);

            Loading.showConnecting();
            web.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) =>
            {
                MasterParam.instance().setRaidQuestData(define.result("getRaidQuestData"));
                //response
                isGetted_ = true;
                connectRaidList();
            }, (int code, string error, Dictionary<string, object> result) =>
            {
                Loading.destroy();
                Debug.LogWarning("エラー:" + code);
                openDialog(OneButtonDialog.moniker, () =>
                {
                    OneButtonDialog dialog = SceneBase<OneButtonDialog>.instance();

                    // ダイアログを設定。
                    dialog.setTitle(Language.text(7));
                    dialog.setText(Language.text(8));
                    dialog.onOK += (MonoBehaviour w) =>
                    {
                        // Retries by calling itself. Each retry shows the overlay again and builds
                        // a fresh request.
                        connectGetRaid();
                    };
                });
            });
        }

        /// <summary>
        /// Reloads this scene as the scenario map, and the worldID of 0 makes the new onStart keep
        /// selectWorldID_. Does nothing while already in scenario mode.
        /// </summary>
        public void onScenarioButtonPressed()
        {
            if (areaStatus_ == AreaStatus.kScenario) return;

            Parcels sendParcels = new Parcels();

            sendParcels.add(Parcel.create("worldID", 0));
            sendParcels.add(Parcel.create("areaStatus", AreaStatus.kScenario));
            delivery(UiMapArea.moniker, sendParcels);

            changeScene(UiMapArea.moniker);
        }

        public void onSubScenarioButtonPressed()
        {
            // Opens the sub-scenario list as a dialog on top of this scene; no parcels are sent.
            if (areaStatus_ == AreaStatus.kSub) return;
            openDialog(UiSubScenarioList.moniker, null);
        }

        /// <summary>
        /// Also the tap target of every real event banner. Holding more units than allowed opens
        /// the unit dialog, and units are checked before weapons. Only when both counts are within
        /// their limits does the event list open.
        /// </summary>
        public void onEventScenarioButtonPressed()
        {
            // チェックダイアログ
            int dollCount = PlayerParam.instance().GetDolls().Count;
            int dollMaxCount = PlayerParam.instance().getHaveMaxDoll();
            int weaponCount = PlayerParam.instance().GetWeapons().Count;
            int weaponMaxCount = PlayerParam.instance().getHaveMaxWeapon();
            if (dollCount > dollMaxCount)
            {
                openUnitDialog();
            }
            else if (weaponCount > weaponMaxCount)
            {
                openWeaponDialog();
            }
            else
            {
                // 遷移先
                openDialog(UiEventListScene.moniker, () => { });
            }
        }

        /// <summary>
        /// Loads the cached event fragment version, then requests event quest fragments and shrine
        /// data in one connection. Success stores both, sets up the sub buttons and banners, and
        /// marks isEventGetted_. Failure offers only a return to the main menu.
        /// </summary>
        private void connectEventQuest()
        {
            var web = new WebAPI();
            var define = new api.Define(web);

            // A corrupted cache is ignored, and the request still goes out with whatever version
            // the cache reports afterwards.
            try
            {
                ISingleton<DefineEventQuestFragmentCache>.instance().load();
            }
            catch (DataCorruptedException)
            {
            }
            int version = ISingleton<DefineEventQuestFragmentCache>.instance().version;
            define.getEventQuestDataFragment(version, requestQuests);

            var shrine = new api.Shrine(web);
            shrine.getShrines();

            web.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) =>
            {
                // 送りボタン削除
                removeButtonGuarder();

                Loading.destroy();
                MasterParam.instance().setEventQuestDataFragment(define.result("getEventQuestDataFragment"));
                var res = shrine.result("getShrines");
                // Playerデータの読み込み。
                var ss = (Dictionary<string, object>[])res["ss"];
                PlayerParam.instance().setupMikoLevel(ss);

                subInitialize();
                // Set after subInitialize, so the flag is only set once setup has run.
                isEventGetted_ = true;
                if (isEventOpen)
                {
                    openDialog(UiEventListScene.moniker);
                }
            }, (int code, string error, Dictionary<string, object> result) =>
            {
                Debug.Log("code:" + code);
                // 送りボタン削除
                removeButtonGuarder();

                Loading.destroy();
                openDialog(OneButtonDialog.moniker, () =>
                {
                    OneButtonDialog dialog = SceneBase<OneButtonDialog>.instance();

                    // ダイアログを設定。
                    dialog.setTitle(Language.text(7));
                    dialog.setText(Language.text(8));
                    dialog.onOK += (MonoBehaviour w) =>
                    {
                        changeScene(game.scene.mainmenu.MainScene2.moniker);
                    };
                });
            });
        }

        /// <summary>
        /// Shows the overlay and a front button guard, waits 0.1 seconds, then sends the event
        /// request. Both callbacks of connectEventQuest remove the guard and the overlay.
        /// </summary>
        public IEnumerator eventConnectWait()
        {
            Loading.showConnecting();
            createButtonGuarderToFront();

            yield return new WaitForSeconds(0.1f);
            connectEventQuest();
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Runs only once event data is present. It sets the sub button's state and badge, slides
        /// all navi buttons in, builds the banners one frame later, and then disables the collider
        /// and button on naviParentList_[3].
        /// </summary>
        private void subInitialize()
        {
            bool subOpen = isSubOpen();
            // The badge is only switched on here and is never switched off by this method.
            if (subOpen && isSubNew())
            {
                naviParentList_[2].transform.FindChild("badge").gameObject.SetActive(true);
            }

            StartCoroutine(fadeInObjects(naviParentList_, new Vector2(200f, 0f)));

            StartCoroutine(waitSignal(new FrameSignal(1), () =>
            {
                setupBunnerSprite();
            }));

            var btnEvent = naviParentList_[3].GetComponent<BoxCollider>();
            btnEvent.enabled = false;
            var btnButton = naviParentList_[3].GetComponent<UIButton>();
            btnButton.enabled = false;
        }

        /// <summary>
        /// A sub quest counts when the player's level for its mikoId reaches the quest's mikoLv and
        /// isShow(progresses) is true; each area id is collected once. Any counted quest makes
        /// button 2 full colour and tappable. None greys it to half brightness and disables its
        /// collider and button.
        /// </summary>
        private bool isSubOpen()
        {
            // main ClearQuestList
            List<int> ClearQuestList = new List<int>();

            // A null progress map becomes an empty one, so isShow still receives a dictionary.
            var progresses = ISingleton<QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
            var SubMasterQuestList = MasterParam.instance().GetSubMasterQuestList();
            foreach (KeyValuePair<int, QuestData> master_qd in SubMasterQuestList)
            {
                int mikoId = master_qd.Value.mikoId;
                int mikoLv = master_qd.Value.mikoLv;
                int haveMikoLv = PlayerParam.instance().getMikoLove()[mikoId].level;

                if (haveMikoLv >= mikoLv && (master_qd.Value.isShow(progresses) && !ClearQuestList.Contains(master_qd.Value.areaId)))
                {
                    ClearQuestList.Add(master_qd.Value.areaId);
                }
            }

            GameObject subContents = naviParentList_[2];

            if (ClearQuestList.Count > 0)
            {
                subContents.GetComponent<UI2DSprite>().color = new Color(1f, 1f, 1f);
                subContents.GetComponent<BoxCollider>().enabled = true;
                subContents.GetComponent<UIButton>().enabled = true;
                return true;
            }
            else
            {
                subContents.GetComponent<UI2DSprite>().color = new Color(0.5f, 0.5f, 0.5f);
                subContents.GetComponent<BoxCollider>().enabled = false;
                subContents.GetComponent<UIButton>().enabled = false;
                return false;
            }
        }

        /// <summary>
        /// Uses the same filter as isSubOpen, but an area is collected only for a quest whose
        /// progress is not kCleared. True therefore means at least one shown, reachable sub quest
        /// is still uncleared, which turns on the badge.
        /// </summary>
        private bool isSubNew()
        {
            // main ClearQuestList
            List<int> ClearQuestList = new List<int>();

            var progresses = ISingleton<QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
            var SubMasterQuestList = MasterParam.instance().GetSubMasterQuestList();
            foreach (KeyValuePair<int, QuestData> master_qd in SubMasterQuestList)
            {
                int mikoId = master_qd.Value.mikoId;
                int mikoLv = master_qd.Value.mikoLv;
                int haveMikoLv = PlayerParam.instance().getMikoLove()[mikoId].level;

                if (haveMikoLv >= mikoLv && (master_qd.Value.isShow(progresses) && !ClearQuestList.Contains(master_qd.Value.areaId)))
                {
                    QuestStatus QuestClearFlag = ISingleton<QuestProgress>.instance().getProgress(master_qd.Value.id);

                    bool questClear = false;
                    if (QuestClearFlag == QuestStatus.kCleared)
                    {
                        questClear = true;
                    }
                    if (!questClear)
                    {
                        ClearQuestList.Add(master_qd.Value.areaId);
                    }
                }
            }

            if (ClearQuestList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// In boss mode this refreshes raidList_ from the server. Otherwise it switches to the
        /// RaidCheck scene.
        /// </summary>
        public void onRaidBossButtonPressed()
        {
            if (areaStatus_ == AreaStatus.kBoss)
            {
                connectRaidList();
            }
            else
            {
                changeScene(RaidCheck.moniker);
            }
        }

        public void onWorldButtonPressed()
        {
            changeScene(UiMapWorld.moniker);
        }

        /// <summary>
        /// Tapping the selected pin, which shows its 'on' sprite, opens the next screen for
        /// selectWorldID_ and selectAreaID_; param is not read. Holdings over either limit show the
        /// unit or weapon dialog instead, as in onEventScenarioButtonPressed.
        /// </summary>
        public void onPinOnButtonPressed(IconParam param)
        {
            // チェックダイアログ
            int dollCount = PlayerParam.instance().GetDolls().Count;
            int dollMaxCount = PlayerParam.instance().getHaveMaxDoll();
            int weaponCount = PlayerParam.instance().GetWeapons().Count;
            int weaponMaxCount = PlayerParam.instance().getHaveMaxWeapon();
            if (dollCount > dollMaxCount)
            {
                openUnitDialog();
            }
            else if (weaponCount > weaponMaxCount)
            {
                openWeaponDialog();
            }
            else
            {
                // 送り値
                Parcels sendParcels = new Parcels();
                sendParcels.add(Parcel.create("worldID", selectWorldID_));
                sendParcels.add(Parcel.create("areaID", selectAreaID_));
                // 遷移先
                SceneName nextMoniker = null;
                // kSub and any unlisted value go to the quest list, the same as kScenario.
                switch (areaStatus_)
                {
                    case AreaStatus.kScenario:
                    case AreaStatus.kSub:
                    default:
                        nextMoniker = UiQuestListWindow2.moniker;
                        break;
                    case AreaStatus.kEvent:
                        nextMoniker = UiEventListScene.moniker;
                        break;
                    case AreaStatus.kBoss:
                        // With an empty raidList_, the raid quest list opens and receives that
                        // empty list. With one or more raids, a notice is shown instead and
                        // nextMoniker stays null, so nothing is delivered or opened.
                        if (raidList_.Count <= 0)//マジックナンバー
                        {
                            nextMoniker = UiRaidQuestList.moniker;
                            sendParcels.add(Parcel.create("list", raidList_));
                        }
                        else
                        {
                            openDialog(OneButtonDialogS.moniker, () =>
                            {
                                OneButtonDialogS _dialog = SceneBase<OneButtonDialogS>.instance();
                                _dialog.setDepth(1);
                                // ダイアログを設定。
                                _dialog.setTitle(Language.text(3));
                                _dialog.setText("レイドボス出現中！！");
                                _dialog.setOKButtonLabel(Language.text(2));
                                _dialog.onOK += (MonoBehaviour button) =>
                                {
                                };
                            });
                        }
                        break;
                }
                // シーン遷移
                if (nextMoniker != null)
                {
                    // The parcels are delivered under the same moniker that is then opened as a
                    // dialog.
                    delivery(nextMoniker, sendParcels);
                    openDialog(nextMoniker, () => { });
                }
            }
        }

        /// <summary>
        /// Tapping an unselected pin moves the selection to its area id and redraws every pin so
        /// only that one is 'on'. It then refreshes the label with isInit false, so an area that is
        /// not current shows as cleared instead of hiding the panel.
        /// </summary>
        public void onPinOffButtonPressed(IconParam param)
        {
            playMetaSe("sse_0011");
            playMetaSe("sse_0032");
            selectAreaID_ = param.id_;
            updatePinObjAll();
            updateAreaLabel(false);
        }

        public void onRankingButtonPressed()
        {

        }

        public void onReliefButtonPressed()
        {
            // Shows whatever raidList_ holds at the moment, without a new request.
            showRaidList(raidList_);
        }

        /// <summary>
        /// Arrow and raid button come first, then pins, then the world title and the area label.
        /// Pins and label both read selectAreaID_, which initPinScenario may set to -1.
        /// </summary>
        private void init()
        {
            initNaviButton();
            initPinAll();
            updateAreaTitle();
            updateAreaLabel(true);
        }

        private void newestWorldID()
        {
            int nextQuestID;
            // nextQuestID is unused; the call runs only for its selected world and area.
            ISingleton<QuestProgress>.instance().getNextQuest(out selectWorldID_, out selectAreaID_, out nextQuestID);
        }

        /// <summary>
        /// Scenario and event share button 3, sub uses button 2 and boss uses button 0. With no
        /// raids the raid button and its badge are hidden; otherwise the button fades in with a
        /// +100 x offset. The event badge hides while eventList_ is empty.
        /// </summary>
        private void initNaviButton()
        {
            GameObject setNaviButton = null;
            switch (areaStatus_)
            {
                case AreaStatus.kScenario:
                    setNaviButton = naviParentList_[3];
                    break;
                case AreaStatus.kSub:
                    setNaviButton = naviParentList_[2];
                    break;
                case AreaStatus.kEvent:
                    setNaviButton = naviParentList_[3];
                    break;
                case AreaStatus.kBoss:
                    setNaviButton = naviParentList_[0];
                    break;
                default:
                    break;
            }
            naviArrowParent_.transform.parent = setNaviButton.transform;
            naviArrowParent_.transform.localScale = Vector3.one;
            // The same scale and offset are applied under whichever button was chosen.
            naviArrowParent_.transform.localPosition = new Vector3(83f, -63f, 0f);

            if (0 >= raidList_.Count)
            {
                raidBossButtonParent_.SetActive(false);
            }
            else
            {
                List<GameObject> NaviList = new List<GameObject>();
                NaviList.Add(raidBossButtonParent_);
                StartCoroutine(fadeInObjects(NaviList, new Vector2(100f, 0f)));
            }

            if (0 >= raidList_.Count)
            {
                var setBgraid = naviParentList_[0].transform.FindChild("badge").gameObject;
                setBgraid.SetActive(false);
            }

            if (0 >= eventList_.Count)
            {
                var setBgevent = naviParentList_[1].transform.FindChild("badge").gameObject;
                setBgevent.SetActive(false);
            }
        }

        public void initPinAll()
        {
            // initPinSub builds nothing, so sub mode shows no pins and PinList_ keeps its earlier
            // value.
            switch (areaStatus_)
            {
                case AreaStatus.kScenario:
                    initPinScenario();
                    break;
                case AreaStatus.kSub:
                    initPinSub();
                    break;
                case AreaStatus.kEvent:
                    initPinScenario();
                    openDialog(UiEventListScene.moniker, () => { });
                    break;
                case AreaStatus.kBoss:
                    initPinBoss();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Places pins for the selected world's areas. Each pin gets an IconParam holding the area
        /// id, with its 'on' button wired to onPinOnButtonPressed and its main-off button wired to
        /// onPinOffButtonPressed.
        /// </summary>
        private void initPinScenario()
        {
            QuestProgress progress = ISingleton<QuestProgress>.instance();
            int curWorldID, curAreaID, nextQuestID;
            bool worldIDEnd = progress.getNextQuest(out curWorldID, out curAreaID, out nextQuestID);
            var progresses = ISingleton<QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
            // When getNextQuest returns true, -1 matches no area id, so no pin is drawn as
            // selected.
            if (worldIDEnd)
            {
                selectAreaID_ = -1;
            }

            GameObject parentPin = pinParent_.transform.FindChild("PinListMain").gameObject;
            PinList_ = new List<GameObject>();

            List<QuestAreaData> masterAreaList = MasterParam.instance().GetMasterQuestData()[selectWorldID_].areas;
            foreach (var item in Range.array(masterAreaList))
            {
                // Worked example: the player's current world is 2 at area 204. Viewing world 2
                // gives pins for 201 to 204 and skips 205 onward, while viewing world 1 gives a
                // pin for every area.
                if (curWorldID == selectWorldID_
                 && item.value.id > curAreaID)
                {
                    continue;
                }

                GameObject setPin = Instantiate(pinPrefab_, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                setPin.transform.parent = parentPin.transform;
                setPin.transform.localPosition = new Vector3(item.value.x, -item.value.y, 0);
                setPin.transform.localScale = Vector3.one;
                PinList_.Add(setPin);

                IconParam iparam = setPin.AddComponent<IconParam>();
                iparam.id_ = item.value.id;

                GameObject setOn = setPin.transform.FindChild("map_point_on").gameObject;
                GameObject setOff = setPin.transform.FindChild("map_point_main_off").gameObject;
                UIButton buttonOn = setOn.GetComponent<UIButton>();
                setButtonCallback(buttonOn, "onPinOnButtonPressed", iparam);
                UIButton buttonOff = setOff.GetComponent<UIButton>();
                setButtonCallback(buttonOff, "onPinOffButtonPressed", iparam);

                updatePinObj(setPin, AreaStatus.kScenario);
            }
        }

        private void initPinSub()
        {
        }

        /// <summary>
        /// Places one pin at a fixed position carrying the selected area id. Unlike initPinBoss, it
        /// wires no button callbacks.
        /// </summary>
        private void initPinEvent()
        {
            GameObject parentPin = pinParent_.transform.FindChild("PinListMain").gameObject;
            PinList_ = new List<GameObject>();

            GameObject setPin = Instantiate(pinPrefab_, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            setPin.transform.parent = parentPin.transform;
            setPin.transform.localPosition = new Vector3(597, -666, 0);
            setPin.transform.localScale = Vector3.one;
            PinList_.Add(setPin);

            IconParam iparam = setPin.AddComponent<IconParam>();
            iparam.id_ = selectAreaID_;

            updatePinObj(setPin, AreaStatus.kEvent);
        }

        /// <summary>
        /// Places one pin at a fixed position for the selected area. It is wired like the scenario
        /// pins, but through the boss-off sprite.
        /// </summary>
        private void initPinBoss()
        {
            GameObject parentPin = pinParent_.transform.FindChild("PinListMain").gameObject;
            PinList_ = new List<GameObject>();

            GameObject setPin = Instantiate(pinPrefab_, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            setPin.transform.parent = parentPin.transform;
            setPin.transform.localPosition = new Vector3(260, -590, 0);
            setPin.transform.localScale = Vector3.one;
            PinList_.Add(setPin);

            IconParam iparam = setPin.AddComponent<IconParam>();
            iparam.id_ = selectAreaID_;

            GameObject setOn = setPin.transform.FindChild("map_point_on").gameObject;
            GameObject setOff = setPin.transform.FindChild("map_point_boss_off").gameObject;
            UIButton buttonOn = setOn.GetComponent<UIButton>();
            setButtonCallback(buttonOn, "onPinOnButtonPressed", iparam);
            UIButton buttonOff = setOff.GetComponent<UIButton>();
            setButtonCallback(buttonOff, "onPinOffButtonPressed", iparam);
            updatePinObj(setPin, AreaStatus.kBoss);
        }

        private void updatePinObjAll()
        {
            // Each pin is redrawn with the current areaStatus_, not the status it was built with.
            foreach (GameObject obj in PinList_)
            {
                updatePinObj(obj, areaStatus_);
            }
        }

        /// <summary>
        /// Hides all four state sprites, then shows one of them. The selected area gets the 'on'
        /// sprite plus arrow and ring; any other pin gets the off sprite for status, with event and
        /// boss both using the boss sprite. The pin prefab needs all six named children.
        /// </summary>
        private void updatePinObj(GameObject pin, AreaStatus status)
        {
            GameObject arrow = pin.transform.FindChild("map_arr").gameObject;
            GameObject ring = pin.transform.FindChild("map_point_ring").gameObject;
            GameObject on = pin.transform.FindChild("map_point_on").gameObject;
            GameObject main = pin.transform.FindChild("map_point_main_off").gameObject;
            GameObject sub = pin.transform.FindChild("map_point_sub_off").gameObject;
            GameObject boss = pin.transform.FindChild("map_point_boss_off").gameObject;
            on.SetActive(false);
            main.SetActive(false);
            sub.SetActive(false);
            boss.SetActive(false);

            IconParam iparam = pin.GetComponent<IconParam>();
            GameObject pinObject = null;
            if (selectAreaID_ == iparam.id_)
            {
                pinObject = on;
                arrow.SetActive(true);
                ring.SetActive(true);
            }
            else
            {
                switch (status)
                {
                    case AreaStatus.kScenario:
                        pinObject = main;
                        break;
                    case AreaStatus.kSub:
                        pinObject = sub;
                        break;
                    case AreaStatus.kEvent:
                        pinObject = boss;
                        break;
                    case AreaStatus.kBoss:
                        pinObject = boss;
                        break;
                    default:
                        break;
                }
                arrow.SetActive(false);
                ring.SetActive(false);
            }
            pinObject.SetActive(true);
        }

        /// <summary>
        /// Scenario titles come from quest master data, and boss titles come from raid quest data
        /// looked up by the same selectWorldID_. Boss mode also swaps the area panel for the raid
        /// panel, while sub mode leaves the title as it is.
        /// </summary>
        private void updateAreaTitle()
        {
            UILabel worldName = worldNameParent_.GetComponent<UILabel>();
            if (areaStatus_ == AreaStatus.kScenario)
            {
                worldName.text = MasterParam.instance().GetMasterQuestData()[selectWorldID_].name;
            }
            else if (areaStatus_ == AreaStatus.kBoss)
            {
                worldName.text = MasterParam.instance().GetMasterRaidQuestData()[selectWorldID_].name;
                areaTextAreaParent_.SetActive(false);
                raidTextAreaParent_.SetActive(true);
            }
        }

        /// <summary>
        /// Acts only in scenario mode, and only when selectAreaID_ names an area of the selected
        /// world. Worked example with current area 204 and the world not ended: selecting 204 shows
        /// the in-progress state; selecting 203 on init hides the panel; selecting 203 after a pin
        /// tap shows it as cleared.
        /// </summary>
        private void updateAreaLabel(bool isInit)
        {
            if (areaStatus_ == AreaStatus.kScenario)
            {
                QuestWorldData masterWorld = MasterParam.instance().GetMasterQuestData()[selectWorldID_];
                QuestAreaData masterArea;
                // TryGetValue leaves masterArea null for -1 or any unknown id, and then no label
                // is shown.
                MasterParam.instance().GetMasterQuestAreaList().TryGetValue(selectAreaID_, out masterArea);
                QuestProgress progress = ISingleton<QuestProgress>.instance();
                int cur_world, cur_area, nextQuestID;
                bool end_world = progress.getNextQuest(out cur_world, out cur_area, out nextQuestID);

                if (masterArea != null && masterArea.worldId == masterWorld.id)
                {
                    if (cur_area == selectAreaID_ && !end_world)
                    {
                        updateAreaLabel(false, masterArea.name, masterArea.text);
                    }
                    else if (isInit)
                    {
                        areaTextAreaParent_.SetActive(false);
                    }
                    else
                    {
                        updateAreaLabel(true, masterArea.name, masterArea.text);
                    }
                }
            }
        }

        /// <summary>
        /// isClear picks which of the two quest state objects is visible, and the raid panel is
        /// hidden either way.
        /// </summary>
        private void updateAreaLabel(bool isClear, string name, string text)
        {
            areaTextAreaParent_.SetActive(true);
            raidTextAreaParent_.SetActive(false);
            //reset
            UILabel areaName = areaNameParent_.GetComponent<UILabel>();
            areaName.text = name;
            UILabel areaText = areaTextParent_.GetComponent<UILabel>();
            areaText.text = text;
            if (isClear)
            {
                questStateParentList_[0].SetActive(false);
                questStateParentList_[1].SetActive(true);
            }
            else
            {
                questStateParentList_[0].SetActive(true);
                questStateParentList_[1].SetActive(false);
            }
        }

        /// <summary>
        /// Builds raidList_ from the server's get answer: the player's own raid first, then each
        /// helper raid, each read by short keys with direct casts. Only raidList_ is replaced here;
        /// buttons, badges and pins stay as they were.
        /// </summary>
        private void connectRaidList()
        {
            WebAPI web = new WebAPI();
            api.Raid raid = new api.Raid(web);

            raid.get();

            Loading.showConnecting();

            web.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) =>
            {
                Loading.destroy();
                endTransition();                // Transition結束

                // A code other than 200 reaching the success callback is still shown as a
                // connection error.
                if (code == 200)
                {
                    var res = raid.result("get");

                    List<RaidBoss> list = new List<RaidBoss>();

                    //自分のレイドを追加
                    RaidBoss _raidBoss = new RaidBoss();
                    _raidBoss.raidOwn = true;
                    _raidBoss.raidID = (long)res["ri"];
                    _raidBoss.questID = (int)res["qi"];
                    _raidBoss.bossID = (int)res["bi"];
                    _raidBoss.level = (int)res["lv"];
                    _raidBoss.remainHP = (int)res["rh"];
                    _raidBoss.remainPartsHP = (int[])res["rph"];
                    _raidBoss.escapeTime = (long)res["et"];
                    _raidBoss.attackCount = (int)res["ac"];
                    // An own raid with id 0 is not added. Helper entries with id 0 are dropped the
                    // same way.
                    if (0 != _raidBoss.raidID)
                    {
                        list.Add(_raidBoss);
                    }

                    var helpers = (Dictionary<string, object>[])res["hs"];
                    foreach(Dictionary<string,object> helper in helpers)
                    {
                        RaidBoss boss = new RaidBoss();
                        boss.raidOwn = false;
                        boss.raidID = (long)helper["ri"];
                        boss.questID = (int)helper["qi"];
                        boss.bossID = (int)helper["bi"];
                        boss.level = (int)helper["lv"];
                        boss.remainHP = (int)helper["rh"];
                        boss.remainPartsHP = (int[])helper["rph"];
                        boss.escapeTime = (long)helper["et"];
                        boss.attackCount = (int)helper["ac"];
                        if (boss.raidID != 0)
                        {
                            list.Add(boss);
                        }
                        Debug.Log("h_boss.questID:" + boss.questID);
                    }
                    raidList_ = list;
                    Debug.Log("raidList_Max" + raidList_.Count);
                }
                else
                {
                    connectErrorDialog();
                }
            }, (int code, string error, Dictionary<string, object> result) =>
            {
                endTransition();            // Transition結束
                Loading.destroy();
                connectErrorDialog();
            });
        }

        /// <summary>
        /// Only informs the player; nothing is wired to OK, so no retry follows.
        /// </summary>
        private void connectErrorDialog()
        {
            openDialog(OneButtonDialogS.moniker, () =>
            {
                var _dialog = SceneBase<OneButtonDialogS>.instance();
                // ダイアログを設定。
                _dialog.setTitle(Language.text(7));
                _dialog.setText(Language.text(8));
                _dialog.setOKButtonLabel(Language.text(2));
            });
        }

        /// <summary>
        /// With raids, it delivers them as 'list' and opens the appear list. With an empty list, a
        /// one-button notice opens instead.
        /// </summary>
        private void showRaidList(List<RaidBoss> list)
        {
            int num = list.Count;
            if (num > 0)
            {
                Parcels sendParcels = new Parcels();
                sendParcels.add(Parcel.create("list", list));
                delivery(UiRaidAppearList.moniker, sendParcels);
                openDialog(UiRaidAppearList.moniker, () => { });
            }
            else
            {
                openDialog(OneButtonDialog.moniker, () =>
                {
                    var _dialog = SceneBase<OneButtonDialog>.instance();
                    // ダイアログを設定。
                    _dialog.setTitle("救援要請");
                    _dialog.setText("レイドボスは出現していません");
                    _dialog.setOKButtonLabel(Language.text(2));
                });
            }

        }

        /// <summary>
        /// Collects banner file names for event areas whose start and end bracket the current
        /// server time. Areas with a nonzero week appear only on the matching server weekday and
        /// use the daily sheet. For other areas, a startDay list means today must be in it, the
        /// guerrilla history must show no ended run today, and the time must fall inside the start
        /// hour window.
        /// </summary>
        private void setupBunnerSprite()
        {
            loadingBunnerParent_.SetActive(true);
            bannerSpriteList_ = new List<Sprite>();

            Dictionary<int, QuestAreaData> masterQuestList = MasterParam.instance().GetMasterEventQuestAreaList();
            var fileNameList = new List<string>();
            // Server seconds are converted to .NET ticks and shifted forward nine hours, and hour
            // and day are taken from the shifted time.
            var time = new System.DateTime(ServerTime.convertSecondToDotNet(ServerTime.current));
            time = time.AddHours(9);
            var hour = time.Hour;
            var today = time.Day;
            foreach (var questData in masterQuestList)
            {
                long start = questData.Value.start;
                long end = questData.Value.end;

                // The comparisons are strict, so an area whose start or end equals the current
                // second is left out.
                if (start < ServerTime.current && end > ServerTime.current)
                {
                    if (0 != questData.Value.week)
                    {
                        //デイリーバナー
                        if (questData.Value.week != ServerTime.week)
                        {
                            continue;
                        }
                        // Worked example: week 3 gives banner_q_daily/3. The part after the slash
                        // later picks a cell of the daily sheet.
                        string fileName = "banner_q_daily/" + questData.Value.week;
                        fileNameList.Add(fileName);
                    }
                    else
                    {
                        bool guerilla = false;
                        string startDayStr = questData.Value.startDay;
                        // A startDay of '-' skips every day, history and hour check.
                        if(!startDayStr.Equals("-"))
                        {
                            // The listed numbers are compared with the day of month of the shifted
                            // time.
                            string[] startDays = startDayStr.Split(',');
                            //本日開催日なら ×
                            bool flag = true;
                            foreach(string day in startDays)
                            {
                                if(int.Parse(day) == today)
                                {
                                    flag = false;
                                    break;
                                }
                            }
                            if(flag)
                            {
                                continue;
                            }

                            //ゲリラ発生済みなら ×
                            DoGuerillaEventQuestCache cache = ISingleton<DoGuerillaEventQuestCache>.instance();
                            try
                            {
                                // A corrupted cache is ignored, and its history is read as it
                                // stands.
                                cache.load();
                            }
                            catch (DataCorruptedException)
                            {
                            }
                            var histories = cache.history;
                            if (histories != null)
                            {
                                bool isEnded = false;
                                // Each history entry carries an id i, a day d and a time t. The
                                // search stops at the first entry for this area with today's day,
                                // and the area is dropped when the current server time has reached
                                // t.
                                foreach (var item in histories)
                                {
                                    int id = (int)item["i"];
                                    if (questData.Value.id == id)
                                    {
                                        int d = (int)item["d"];
                                        if(today == d)
                                        {
                                            long t = (long)item["t"];
                                            if(ServerTime.current >= t)
                                            {
                                                //ゲリラ終了時間過ぎていたら終了
                                                isEnded = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                                if(isEnded)
                                {
                                    continue;
                                }
                            }
                            
                            if(!guerilla)
                            {
                                // Worked example: startHour 12 and endTime 60 keep the banner from
                                // 12:00 up to, but not including, 13:00 of the shifted day.
                                int sh = questData.Value.startHour;
                                int ot = questData.Value.openTime;
                                int et = questData.Value.endTime;
                                var startDateTim = new System.DateTime(time.Year, time.Month, time.Day, sh, 0, 0);
                                var endDateTime = startDateTim.AddMinutes(et);
                                if(startDateTim<=time && time<endDateTime)
                                {
                                    //開催中
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }

                        // Worked example: area id 7 gives banner_q_07, since D2 pads to at least
                        // two digits.
                        string fileName = string.Format("banner_q_{0:D2}", questData.Value.id);
                        fileNameList.Add(fileName);
                    }
                }
            }

            // With no banners the list is set up directly, and setupBunnerObjAll builds nothing.
            if (0 < fileNameList.Count)
            {
                // Loading starts at index 0, and the chain takes over from here.
                setupBunnerSpriteLoadURL(fileNameList, 0);
            }
            else
            {
                loadingBunnerParent_.SetActive(false);

                setupBunnerObjAll();
            }

        }

        /// <summary>
        /// Loads fileNameList[index] from the resource server, cuts a sprite, then calls itself
        /// with index + 1. Banners therefore load one after another, and sprites keep list order.
        /// After the last load it hides the loading banner and builds the objects. A failed load
        /// shows the connect error dialog, and no further files are loaded.
        /// </summary>
        private void setupBunnerSpriteLoadURL(List<string> fileNameList, int index)
        {
            string[] params1 = fileNameList[index].Split('/');
            string fileName = params1[0];
            // banner_q_daily/3 loads banner_q_daily.png with dailyNum 3. A name without a slash
            // gives dailyNum 0.
            int dailyNum = 1 < params1.Length ? int.Parse(params1[1]) : 0;

            var url = Constant.Net.kResourceURL + "banner/" + fileName + ".png";
            loadTextureURL(url, fileName, () =>
            {
                Texture2D textureB = TextureHolder.instance().find(fileName);
                Sprite spriteB = null;
                if(0 < dailyNum)
                {
                    // Daily cells are 254 by 90 in two columns, with rows 91 apart going down from
                    // y 421. Worked example: dailyNum 1 gives x 1, y 421; dailyNum 2 gives x 256,
                    // y 421; dailyNum 3 gives x 1, y 330.
                    spriteB = createSprite(textureB, new Rect((dailyNum - 1) % 2 == 0 ? 1 : 256, 421 - (dailyNum - 1) / 2 * 91, 254, 90), Vector2.zero);
                }
                else
                {
                    // Non-daily banners use one 254 by 90 region at x 1, y 165.
                    spriteB = createSprite(textureB, new Rect(1f, 165, 254, 90), Vector2.zero);
                }
                bannerSpriteList_.Add(spriteB);

                index++;
                if (fileNameList.Count <= index)
                {
                    loadingBunnerParent_.SetActive(false);

                    setupBunnerObjAll();
                }
                else
                {
                    setupBunnerSpriteLoadURL(fileNameList, index);
                }
            }, (string error) =>
            {
                string title = Language.text(8);
                openConnectErrorDialog(title, null);
            });
        }

        /// <summary>
        /// Lays banners 254 apart. Worked example with sprites A, B and C: objects are C' at -254,
        /// A at 0, B at 254, C at 508 and A' at 762, where the primed copies are disabled dummies.
        /// Index 0 then centres bannerObjList_[1], the real A.
        /// </summary>
        private void setupBunnerObjAll()
        {
            enableWarpRight_ = false;
            enableWarpLeft_ = false;
            resetAutoScroll_ = false;

            bannerObjList_ = new List<GameObject>();
            // With no event open there is no banner to lay out or scroll.
            if (0 == bannerSpriteList_.Count) return;
            // With one sprite no copies are made and scrolling is turned off.
            if (1 >= bannerSpriteList_.Count)
            {
                float posX = 0;
                setupBunnerObj(new Vector3(posX, 0f, 0f), 0, false);

                UIScrollView scroll = bannerParent_.GetComponent<UIScrollView>();
                scroll.enabled = false;
            }
            else
            {
                float posX = -254;
                setupBunnerObj(new Vector3(posX, 0f, 0f), bannerSpriteList_.Count - 1, true);

                for (int i = 0; i < bannerSpriteList_.Count; i++)
                {
                    posX = 254 * i;
                    setupBunnerObj(new Vector3(posX, 0f, 0f), i, false);
                }
                posX = 254 * bannerSpriteList_.Count;
                setupBunnerObj(new Vector3(posX, 0f, 0f), 0, true);
            }

            selectBannerIndex_ = 0;
            moveToCenter_ = new MoveToCenterScroll(bannerParent_, onScrollDragFinished, onMoveCenterFinished);
            // With a single banner the list holds one object, so index 0 is centred; otherwise the
            // object after the leading dummy is.
            moveToCenter_.init(bannerObjList_[(1 < bannerObjList_.Count ? selectBannerIndex_ + 1 : 0)]);

            setupAutoScroll();
        }

        /// <summary>
        /// Real banners carry their sprite index in IconParam and call
        /// onEventScenarioButtonPressed. Dummies only mirror a sprite, with collider and button
        /// disabled.
        /// </summary>
        private void setupBunnerObj(Vector3 pos, int index, bool isDummy)
        {
            GameObject obj = Instantiate(bannerPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
            obj.transform.parent = bannerParent_.transform;
            obj.transform.localPosition = pos;
            obj.transform.localScale = Vector3.one;
            Utility.setLayer(obj, bannerParent_.layer);

            bannerObjList_.Add(obj);
            UI2DSprite target = obj.GetComponent<UI2DSprite>();
            target.sprite2D = bannerSpriteList_[index];

            if (!isDummy)
            {
                IconParam iparam = obj.AddComponent<IconParam>();
                iparam.id_ = index;
                UIButton buttonPartner = obj.GetComponent<UIButton>();
                setButtonCallback(buttonPartner, "onEventScenarioButtonPressed", iparam);
            }
            else
            {
                BoxCollider collider = obj.GetComponent<BoxCollider>();
                collider.enabled = false;
                UIButton buttonPartner = obj.GetComponent<UIButton>();
                buttonPartner.enabled = false;
            }
        }

        /// <summary>
        /// Called when a drag ends, and any wrap still pending is applied first. The panel x is
        /// compared with -254 * selectBannerIndex_, allowing 20 units of slack. Worked example at
        /// index 1, where -254 is expected: x -280 moves right, x -230 moves left, and x -260
        /// stays.
        /// </summary>
        private void onScrollDragFinished()
        {
            if (enableWarpRight_ || enableWarpLeft_)
            {
                onMoveCenterFinished();
            }

            resetAutoScroll_ = true;

            float x = bannerParent_.transform.localPosition.x;
            if (-254 * selectBannerIndex_ - 20 > x)
            {
                onScrollDragFinishedRightMove();
            }
            else if (-254 * selectBannerIndex_ + 20 < x)
            {
                onScrollDragFinishedLeftMove();
            }
            else
            {
                onScrollDragFinishedNotMove();
            }
        }

        /// <summary>
        /// Centres object curIndex + 1, the next one along. From the last real banner it centres
        /// the trailing dummy, resets the index to 0 and leaves a left warp pending. Worked example
        /// with five objects: index 2 fails 2 &lt; 5 - 3, so object 4, the copy of A, is centred.
        /// </summary>
        private void onScrollDragFinishedRightMove()
        {
            int curIndex = selectBannerIndex_ + 1;
            if (selectBannerIndex_ < bannerObjList_.Count - 3)
            {
                selectBannerIndex_++;
            }
            else
            {
                selectBannerIndex_ = 0;
                enableWarpLeft_ = true;
            }
            moveToCenter_.update(bannerObjList_[curIndex + 1]);
        }

        /// <summary>
        /// From index 0 it centres the leading dummy, object 0, then sets the index to the last
        /// real banner and leaves a right warp pending.
        /// </summary>
        private void onScrollDragFinishedLeftMove()
        {
            int curIndex = selectBannerIndex_ - 1;
            if (selectBannerIndex_ > 0)
            {
                selectBannerIndex_--;
            }
            else
            {
                selectBannerIndex_ = bannerObjList_.Count - 3;
                enableWarpRight_ = true;
            }
            moveToCenter_.update(bannerObjList_[curIndex + 1]);
        }

        private void onScrollDragFinishedNotMove()
        {
            int curIndex = selectBannerIndex_;
            moveToCenter_.update(bannerObjList_[curIndex + 1]);
        }

        /// <summary>
        /// After centring ends, a pending warp jumps the panel to the real banner the dummy copies,
        /// shifting position and clipOffset by opposite amounts. Worked example with five objects:
        /// a right warp sets x to -508 and clipOffset to 508, which is real C.
        /// </summary>
        private void onMoveCenterFinished()
        {
            Vector3 newPos;
            UIPanel panel;

            if (enableWarpRight_)
            {
                enableWarpRight_ = false;
                newPos = bannerParent_.transform.localPosition;
                newPos.x = -254 * (bannerObjList_.Count - 3);
                bannerParent_.transform.localPosition = newPos;
                panel = bannerParent_.GetComponent<UIPanel>();
                panel.clipOffset = new Vector2(254 * (bannerObjList_.Count - 3), 0f);
            }
            else if (enableWarpLeft_)
            {
                enableWarpLeft_ = false;
                newPos = bannerParent_.transform.localPosition;
                newPos.x = 0;
                bannerParent_.transform.localPosition = newPos;
                panel = bannerParent_.GetComponent<UIPanel>();
                panel.clipOffset = new Vector2(0f, 0f);
            }
        }

        /// <summary>
        /// Runs only with two or more banners. Each cycle waits two seconds and for any drag to
        /// end. If a drag finished meanwhile, it waits two more seconds and clears the flag;
        /// otherwise it advances one banner right. Either way it starts the next cycle, so the loop
        /// has no stop of its own.
        /// </summary>
        private void setupAutoScroll()
        {
            if(bannerSpriteList_.Count>1)
            {
                StartCoroutine(setupAutoScroll(() =>
                {
                    if(resetAutoScroll_)
                    {
                        StartCoroutine(waitSignal(new SecondsSignal(2), () =>
                        {
                            resetAutoScroll_ = false;
                            setupAutoScroll();
                        }));
                    }
                    else
                    {
                        onScrollDragFinishedRightMove();
                        setupAutoScroll();
                    }
                }));
            }
        }

        /// <summary>
        /// Counts kTime down by frame delta, then waits until the scroll view is no longer dragging
        /// before calling finishFunc.
        /// </summary>
        private IEnumerator setupAutoScroll(Action finishFunc)
        {
            const float kTime = 2f;
            float time = kTime;
            while (0 < time)
            {
                yield return new WaitForEndOfFrame();

                time -= Time.deltaTime;
            }

            UIScrollView scroll = bannerParent_.GetComponent<UIScrollView>();
            while (scroll.isDragging)
            {
                yield return new WaitForEndOfFrame();
            }

            if (finishFunc != null) finishFunc();
        }
    }
}
