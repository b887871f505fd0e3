/*
 * A resident dialog scene for picking a support doll before a quest or raid. onStart reads quest
 * and raid settings from parcels, then wait runs the dialog fade-in and after it friendSerach.
 * That routine filters the friend list, asks the server for more users when fewer than 12
 * candidates are known, and makes 12 NPC friends when no matching users exist. It then inserts
 * rows into the scroll view. Pressing a row stores that friend as the support and sends parcels to
 * the raid party or quest party window. The back button returns to the list that fits the quest
 * type, and isConnectEnd_ lets network callbacks end the coroutine's wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using game.character;
using game.common.ngui;
using game.common.scene;
using game.common.signal;
using game.data;
using game.data.friend;
using game.net;
using game.save;
using game.scene.doll;
using game.scene.loading;
using game.scene.raid;
using game.util;
using UnityEngine;

namespace game.scene.quest
{
    public class UiQuestFriendWindow2 : game.common.SceneBase<UiQuestFriendWindow2>
    {
        public static readonly game.common.SceneName moniker = "ui_quest_friend";


        [SerializeField]
        private WeaponTypeIcon weaponIcon_;
        [SerializeField]
        private GameObject itemBase_;
        [SerializeField]
        private GameObject scrollViewParent_;
        [SerializeField]
        private GameObject scrollViewInPanelParent_;
        [SerializeField]
        private GameObject helpTextParent_;

        /// <summary>
        /// Set to 1 when no parcels arrive; used as a key into the master quest tables.
        /// </summary>
        private int selectedQuestId_;

        /// <summary>
        /// -1 means normal quest mode; any other value sends both back and select through the raid
        /// path.
        /// </summary>
        private long selectedRaidId_;

        /// <summary>
        /// Passed on to the raid party window as "raidList".
        /// </summary>
        private int raidListIndex_;

        /// <summary>
        /// Every row made by insert, in insertion order, handed to fadeInObjects.
        /// </summary>
        private List<GameObject> objs;

        /// <summary>
        /// Stays null when no parcels arrive.
        /// </summary>
        private List <RaidBoss> raidList_;

        /// <summary>
        /// Outside raid mode, 0 picks the main quest tables, 1 the event tables and 3 the sub quest
        /// tables; any other value makes back and select take no branch.
        /// </summary>
        private int questType_;

        /// <summary>
        /// Starts false and is only ever set to true in this class: on connect success and in the
        /// error callback.
        /// </summary>
        private bool isConnectEnd_;

        //########################
        // Life cycle of this scene

        protected override bool isRequireResident { get { return true; } }
        

        /// <summary>Function called in begining of this scene. This scene is like a single page application(SPA)</summary>
        /// <param name="parcels">Delivery delegated from previous scene</param>
        protected override void onStart(game.common.delivery.Parcels parcels)
        {
            objs = new List<GameObject>();
            isNotScaling = true;
            
            isAnimatedDialog_ = false;
            
            // Set before reading parcels so that -1, normal quest mode, is what gets passed for
            // "raidID".
            selectedRaidId_ = -1;

            // Without parcels questType_ keeps 0 and raidList_ stays null, so the main quest path
            // is used for quest 1.
            if (parcels == null) {
                selectedQuestId_ = 1;
                selectedRaidId_ = -1;
                raidListIndex_ = 0;
            } else {
                var parcel = parcels.get("questID");
                selectedQuestId_ = parcel.obtain(1);
                var parcel2 = parcels.get("raidID");
                selectedRaidId_ = parcel2.obtain(selectedRaidId_);
                var parcel3 = parcels.get("raidList");
                raidListIndex_ = parcel3.obtain(0);
                var parcel4 = parcels.get("questType");
                questType_ = parcel4.obtain(0);
                raidList_ = parcels.get("list").obtain<List<RaidBoss>>(null);
            }

            // While fever is on, the help label is replaced with fever text.
            if (game.common.ISingleton<SaveData>.instance().isFever  == true) {

                UILabel label = helpTextParent_.GetComponent<UILabel>();
                label.text = "【フィーバー継続中！】サポートを頼むドールを選択してください";
            }

            createButtonGuarderToBack();

            createBlackFade();
            // The panel starts fully transparent before the fade-in coroutine runs.
            ngui.GetComponent<UIPanel>().alpha = 0f;

            StartCoroutine(wait());
        }

        private IEnumerator wait()
        {
            // The fade-in finishes before the search starts, so the rows are built after the
            // dialog has appeared.
            yield return StartCoroutine(sceneDialogFadeIn());
            yield return StartCoroutine(friendSerach());
        }
        
        public IEnumerator friendSerach()
        {
            FriendList friends = game.common.ISingleton<FriendList>.instance();
            //自分が申請しているリストと、キャッシュに入っているフレンドを除外
            List<Friend> friendList = new List<Friend>();

            // Refreshes the recent-user cache so the history check below uses current data.
            game.common.ISingleton<QuestUserCache>.instance().updateUser();

            var cacheUser = game.common.ISingleton<QuestUserCache>.instance().users;

            // A friend is kept only if they are not in the requesting list, not in the cached
            // history (matched by the "i" id), and logged in within the last 24 hours.
            foreach (var friend in friends.friends) {

                //自分が招待したことのあるフレンド
                if (friends.requesting.Contains(friend.uniqueId) == false) {

                    bool isExit = false;
                    //対戦履歴にいるフレンド
                    if (cacheUser != null) {
                        foreach (var cacheMatchingUser in cacheUser) {
                            string cacheId = (string)cacheMatchingUser["i"];
                            if (friend.uniqueId == cacheId) {
                                isExit = true;
                            }
                        }
                    }
                    //最終ログインから時間が経過したフレンド
                    if (friend.passingLoginTsTime().TotalHours > 24) {
                        // Only more than 24 hours drops a friend: 30 hours drops them, while
                        // exactly 24 keeps them.
                        isExit = true;
                    } 
                    if (isExit == false ) {
                        friendList.Add(friend);
                    }
                }

            }
            //ここから、ネットにつなぐ
            List<Friend> questUsers = game.data.PlayerParam.instance().GetMachingFriendList();
            // For example, 4 matching users plus 5 friends makes 9, below 12, so a server search
            // runs; 12 or more skips it.
            if (questUsers.Count + friendList.Count < 12) {
                //ちなみに、ネット接続は、ローディングINするだけで、画面は切り替わらない

                bool isError = false;

                // connectSearch shows the connecting indicator again itself.
                Loading.showConnecting();

                // On success the server result is handed to PlayerParam; connectSearch has already
                // set isConnectEnd_ before this runs.
                connectSearch(result => {
                    PlayerParam.instance().resultSearch(result, () => { });
                }, error => {
                    // The error callback must set isConnectEnd_ itself, because connectSearch's
                    // error path does not; otherwise the wait loop below would never end.
                    isConnectEnd_ = true;
                    isError = true;
                    openConnectErrorDialog(error, () => {
                        // Closing the error dialog removes and destroys this scene.
                        removeDestroySceneObject();
                        destroySceneObject();
                    });
                });

                // Polls once per frame until either callback ends the connection.
                while (isConnectEnd_ == false) {
                    yield return new WaitForEndOfFrame();
                }

                Loading.hide();

                // After an error no rows are built.
                if (isError == true) {
                    yield break;
                }
            }

            //NPC生成
            List<Friend> npcList = new List<Friend>();
            // Read again so users added by the server result are included.
            List<Friend> machingUser = PlayerParam.instance().GetMachingFriendList();
            // NPCs are only generated when there are no matching users at all.
            if (machingUser.Count <= 0) {
                int npcMax = 12;
                for (int i = 0; i < npcMax; i++) {
                    string friendName = "アルみこ";
                    int friendRank = PlayerParam.instance().level.level;
                    
                    // With i from 0 to 11, the NPC leaders use doll ids 181 to 192.
                    int leaderDollId = 181 + i;
                    Kajitama friendLeaderDoll = new Kajitama(leaderDollId);
                    
                    Kajitama playerKajitama = PlayerParam.instance().takeKajitama(0);
                    // Each NPC doll gets the same total experience as the player's first doll.
                    friendLeaderDoll.level.setExperience(playerKajitama.level.totalExperience);
                    
                    int playerLv = PlayerParam.instance().level.level;
                    int weaponId = 0;

                    // Weapon id is weaponTypeId_ * 1000 + base + 0..2, since Range with ints
                    // excludes 3. The base is 9 from level 45, 5 for levels 25 to 44 and 1 below
                    // that; weapon type 3 at level 30 gives 3005 to 3007.
                    if (playerLv >= 45) {
                        weaponId = friendLeaderDoll.data.weaponTypeId_ * 1000 + 9 + UnityEngine.Random.Range(0,3);
                    } else if (25 <= playerLv && playerLv < 45) {
                        weaponId = friendLeaderDoll.data.weaponTypeId_ * 1000 + 5 + UnityEngine.Random.Range(0,3);
                    } else {
                        weaponId = friendLeaderDoll.data.weaponTypeId_ * 1000 + 1 + UnityEngine.Random.Range(0,3);
                    }
                    Weapon weapon = new Weapon(weaponId);
                    // The NPC's weapon copies the experience of the player's first doll's weapon.
                    weapon.level.setExperience(playerKajitama.weapon.level.totalExperience);
                    friendLeaderDoll.equipWeapon(weapon);

                    Friend f = new Friend(friendName, friendRank, friendLeaderDoll);
                    f.isNpc = true;
                    npcList.Add(f);
                }
            }

            
            // y is the local y of the next row; each insert moves it down.
            float y = 80f;//スクロールバーの初期値
            int insertCount = 0;
            
            // At most 6 non-guest friends go in first; insertCount carries on into the guest loop,
            // so the two loops add at most 12 rows together.
            foreach (var user in friendList) {
            
                if (user.isGuest == false) {
                    if (insertCount >= 6) {
                        break;
                    }
                    y = insert(user, y);
                    insertCount++;
                }
            }

            // Only guests are taken from the matching list, and any whose uniqueId is already in
            // friendList are skipped.
            foreach (var user in machingUser) {

                //フレンド
                if (user.isGuest == false) {
                    continue;
                }

                if (insertCount >= 12) {
                    break;
                }

                bool isExit = false;
                foreach (var f in friendList) {

                    if (f.uniqueId == user.uniqueId) {
                        isExit = true;
                    }
                }
                if (isExit) continue;

                y = insert(user, y);
                insertCount++;
            }
            // NPC rows appear only when both lists are empty; they are not counted in insertCount.
            if (machingUser.Count + friendList.Count <= 0) {
                foreach (var guest in npcList) {
                    y = insert(guest, y);
                }
            }

            // Animates every row created above into place.
            StartCoroutine(fadeInObjects(objs, new Vector2(200f, 0f),0.2f, 0.5f, 0.05f));

            // The collider is added after all rows exist, and ResetPosition then moves the scroll
            // view back to its start.
            NGUITools.AddWidgetCollider(scrollViewParent_);
            scrollViewParent_.GetComponent<UIScrollView>().ResetPosition();
        }
        
        /// <summary>
        /// Queues a getNeighbors request on a Friend API object and sends it to the API URL. Both
        /// outcome callbacks wait for a WaitLoadLevelSignal before running on this scene's
        /// coroutines.
        /// </summary>
        private void connectSearch(Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
        {
            Loading.showConnecting();

            WebAPI webApi = new WebAPI();

            game.net.api.Friend friend = new game.net.api.Friend(webApi);
            //フレンド取得
            friend.getNeighbors();
            webApi.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
                StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                    Loading.destroy();
                    // Set before resultFunc runs, so the waiting coroutine ends even if no result
                    // handler is given.
                    isConnectEnd_ = true;


                    if (resultFunc != null) {
                        resultFunc(friend.result("getNeighbors"));
                    }
                }));
            }, (code, error, result) => {
                StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                    Loading.destroy();
                    string errorText = String.Empty;
                    // Error text comes from the Friend API's table for this code, or else a
                    // generic language text.
                    if (game.net.api.Friend.getErrorData.ContainsKey(code)) {
                        errorText = game.net.api.Friend.getErrorData[code];
                    } else {
                        errorText = game.common.language.Language.text(8);
                    }
                    errorFunc(errorText);
                }));
            });
        }

        /// <summary>
        /// Creates one row from itemBase_, sets its data, click handler and leader icon, and places
        /// it at x -128 and the given y under the scroll view. It returns the next y: from 80 with
        /// a row height of 100, the next row goes at 80 - 115 = -35.
        /// </summary>
        private float insert(Friend friend, float y)
        {
            GameObject obj = Instantiate(itemBase_) as GameObject;
            objs.Add(obj);
            FriendListItem item = obj.GetComponent<FriendListItem>();
            // The row gets this scene's layer so it is drawn together with the dialog.
            Utility.setLayer(obj, gameObject.layer);

            item.set(friend);
            item.setCallback(this, "onFriendIconButtonPressed");

            // Party slot 0 is the leader; a null doll leaves the row without an icon, since
            // setIcon skips null.
            Kajitama doll = friend.party[0];
            item.setIcon(doll, onDollIconButtonHoldPressed, createSceneTexture2d);
            
            obj.transform.parent = scrollViewParent_.transform;
            // Scale is reset after reparenting, because setting parent keeps the world scale,
            // which would otherwise carry into the local scale.
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = new Vector3(-128f, y, 0);
        
            y -= obj.GetComponent<UIWidget>().height + 15;

            return y;
        }

        /// <summary>
        /// Each frame the inner box collider follows the panel's clip offset, so it stays over the
        /// visible area. A clip offset y of -300 puts its centre at (156, -500).
        /// </summary>
        protected override void onUpdate()
        {
            UIPanel itemListPanel = scrollViewParent_.GetComponent<UIPanel>();
            BoxCollider itemListInPanelBox = scrollViewInPanelParent_.GetComponent<BoxCollider>();

            float y = itemListPanel.clipOffset.y;
            Vector3 itemCenter = new Vector3(156, -200f + y, 0);
            itemListInPanelBox.center = itemCenter;
        }

        protected override void onLeave()
        {
        }

        //############################
        // 前の画面に戻る
        
        
        public void onBackButtonPressed()
        {
            var parcels = new game.common.delivery.Parcels();
            if (selectedRaidId_ != -1) {
                parcels.add(game.common.delivery.Parcel.create<List<RaidBoss>>("list", raidList_));
                // In raid mode the scene is destroyed whatever raidListIndex_ holds.
                if (raidListIndex_ == 0) {
                    destroySceneObject();
                } else {
                    destroySceneObject();
                }
            } else {

                if (questType_ == 0) {
                    // Indexing throws if the quest or its area is missing from the master tables.
                    var data = MasterParam.instance().GetMasterQuestList()[selectedQuestId_];
                    var areaData = MasterParam.instance().GetMasterQuestAreaList()[data.areaId];

                    // The main quest list gets "worldID" and "areaID"; the event list below gets
                    // only "areaId", with a different spelling.
                    parcels.add(game.common.delivery.Parcel.create<int>("worldID", areaData.worldId));
                    parcels.add(game.common.delivery.Parcel.create<int>("areaID", data.areaId));

                    delivery(UiQuestListWindow2.moniker, parcels);
                    switchDialog(UiQuestListWindow2.moniker);
                } else if (questType_ == 1) {
                    
                    Dictionary<int, game.data.QuestData> form_subEventData = MasterParam.instance().GetMasterEventQuestList();
                    QuestData event_data = form_subEventData[selectedQuestId_];
                    Dictionary<int, game.data.QuestAreaData> eventArea_data = MasterParam.instance().GetMasterEventQuestAreaList();
                    var areaData_2 = eventArea_data[event_data.areaId];

                    parcels.add(game.common.delivery.Parcel.create<int>("areaId", event_data.areaId));

                    delivery(UiEventQuestListScene.moniker, parcels);
                    switchDialog(UiEventQuestListScene.moniker);
                } else if (questType_ == 3) {
                    
                    Dictionary<int, game.data.QuestData> form_subEventData = MasterParam.instance().GetSubMasterQuestList();

                    QuestData event_data = form_subEventData[selectedQuestId_];
                    Dictionary<int, game.data.QuestAreaData> eventArea_data = MasterParam.instance().GetMasterSubQuestAreaList();
                    var areaData_2 = eventArea_data[event_data.areaId];
 
                    // The sub quest list gets only "areaID".
                    parcels.add(game.common.delivery.Parcel.create<int>("areaID", event_data.areaId));

                    delivery(UiSubQuestList.moniker, parcels);
                    switchDialog(UiSubQuestList.moniker);
                }
            }
        }
        
        //############################
        // フレンドのアイコンを押したら
        
        public void onFriendIconButtonPressed(FriendListItem item)
        {
            // Plays the confirm sound, stores the chosen friend in PlayerParam, then opens the
            // party window that fits the mode.
            playMetaSeYes();
            
            //フレンドとして設定
            PlayerParam.instance().setFrined(item.friend);
            
            if (selectedRaidId_ != -1) {
                var parcels = new game.common.delivery.Parcels();
                
                // Raid mode sends the raid id, list index, the friend's leader doll and the quest
                // id to the raid party window.
                parcels.add(game.common.delivery.Parcel.create<long>("raidID", selectedRaidId_));
                parcels.add(game.common.delivery.Parcel.create<int>("raidList", raidListIndex_));
                parcels.add(game.common.delivery.Parcel.create<Kajitama>("friendDoll", item.friend.party[0]));
                
                parcels.add(game.common.delivery.Parcel.create<int>("questID", selectedQuestId_));
                delivery(UiRaidPartyWindow.moniker, parcels);
                switchDialog(UiRaidPartyWindow.moniker);
            } else {
                
                // Every quest type opens UiQuestPartyWindow2 with the same five keys; only the
                // master tables used to look up world and area differ.
                if (questType_ == 0) {

                    var data = MasterParam.instance().GetMasterQuestList()[selectedQuestId_];
                    var areaData = MasterParam.instance().GetMasterQuestAreaList()[data.areaId];
                    
                    var parcels = new game.common.delivery.Parcels();
                    parcels.add(game.common.delivery.Parcel.create<int>("worldID", areaData.worldId));
                    parcels.add(game.common.delivery.Parcel.create<int>("areaID", data.areaId));
                    parcels.add(game.common.delivery.Parcel.create<int>("questID", selectedQuestId_));
                    parcels.add(game.common.delivery.Parcel.create<int>("questType", questType_));
                    parcels.add(game.common.delivery.Parcel.create<Kajitama>("friendDoll", item.friend.party[0]));
                    delivery(UiQuestPartyWindow2.moniker, parcels);
                    switchDialog(UiQuestPartyWindow2.moniker);
                } else if (questType_ == 1) {
                    //event
                    Dictionary<int, game.data.QuestData> form_subEventData = MasterParam.instance().GetMasterEventQuestList();
                    QuestData data = form_subEventData[selectedQuestId_];

                    Dictionary<int, game.data.QuestAreaData> eventArea_data = MasterParam.instance().GetMasterEventQuestAreaList();
                    var areaData = eventArea_data[data.areaId];
                    
                    var parcels = new game.common.delivery.Parcels();
                    parcels.add(game.common.delivery.Parcel.create<int>("worldID", areaData.worldId));
                    parcels.add(game.common.delivery.Parcel.create<int>("areaID", data.areaId));
                    parcels.add(game.common.delivery.Parcel.create<int>("questID", selectedQuestId_));
                    parcels.add(game.common.delivery.Parcel.create<int>("questType", questType_));
                    parcels.add(game.common.delivery.Parcel.create<Kajitama>("friendDoll", item.friend.party[0]));
                    delivery(UiQuestPartyWindow2.moniker, parcels);
                    switchDialog(UiQuestPartyWindow2.moniker);
                } else if (questType_ == 3) {
                    Dictionary<int, game.data.QuestData> form_subEventData = MasterParam.instance().GetSubMasterQuestList();
                    QuestData data = form_subEventData[selectedQuestId_];
                    
                    Dictionary<int, game.data.QuestAreaData> eventArea_data = MasterParam.instance().GetMasterSubQuestAreaList();
                    var areaData = eventArea_data[data.areaId];
                    
                    var parcels = new game.common.delivery.Parcels();
                    parcels.add(game.common.delivery.Parcel.create<int>("worldID", areaData.worldId));
                    parcels.add(game.common.delivery.Parcel.create<int>("areaID", data.areaId));
                    parcels.add(game.common.delivery.Parcel.create<int>("questID", selectedQuestId_));
                    parcels.add(game.common.delivery.Parcel.create<int>("questType", questType_));
                    parcels.add(game.common.delivery.Parcel.create<Kajitama>("friendDoll", item.friend.party[0]));
                    delivery(UiQuestPartyWindow2.moniker, parcels);
                    switchDialog(UiQuestPartyWindow2.moniker);
                }
            }
        }

        /// <summary>
        /// Opens the doll detail window for a held icon, but only when no such window object exists
        /// and the static isOpen flag is false.
        /// </summary>
        public void onDollIconButtonHoldPressed(GameObject obj)
        {
            UIDragScrollView dragScrollView = obj.GetComponent<UIDragScrollView>();

            {
                GameObject windowObj = GameObject.Find(game.scene.doll.UiDollDetailWindow.moniker.name);
                if (windowObj == null && game.scene.doll.UiDollDetailWindow.isOpen == false) {
                    // The flag is set before opening so repeated holds cannot open a second
                    // window; the window's back callback clears it.
                    game.scene.doll.UiDollDetailWindow.isOpen = true;
                    // The doll comes from the DollIconParam that FriendListItem.setIcon added to
                    // this icon.
                    DollIconParam param = obj.GetComponent<DollIconParam>();

                    openDialog(game.scene.doll.UiDollDetailWindow.moniker, () => {

                        // Searched again inside the callback, because the window object only
                        // exists once openDialog has created it.
                        windowObj = GameObject.Find(game.scene.doll.UiDollDetailWindow.moniker.name);
                        game.scene.doll.UiDollDetailWindow window = windowObj.GetComponent<game.scene.doll.UiDollDetailWindow>();
                        window.play(param.doll_);

                        window.setCallbackBack(() => {
                            game.scene.doll.UiDollDetailWindow.isOpen = false;
                        });

                    });
                }
            }
        }
    }
}
