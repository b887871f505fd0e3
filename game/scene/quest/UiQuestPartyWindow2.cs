/*
 * Shows the player's parties in a sideways carousel that wraps around, lets the player pick one,
 * and then starts the chosen quest. onStart reads the quest id, quest type and friend doll from
 * the parcels, then init builds the carousel from pooled objects and shows the AP cost. The button
 * and drag handlers all move selectPartyIndex_ and update the name label and page marks. The warp
 * flags and isConnecting_ are shared between the handlers. Pressing start checks AP and, for event
 * quests, a cached end time. It then saves the selected deck on the server, begins the quest,
 * updates the quest and battle caches, and changes to the adventure or load scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.dialog;
using game.common;
using game.common.ngui;
using game.common.signal;
using game.common.spritestudio;
using game.data.friend;
using game.data.types;
using game.net;
using game.net.api;
using game.scene.adventure;
using game.scene.doll;
using game.scene.loader;
using game.scene.loading;
using game.scene.main;
using game.scene.menu;
using game.scene.shop;
using game.save;
using game.util;
using game.character;
using game.common.delivery;
using game.common.language;
using game.data;

namespace game.scene.quest {

public class UiQuestPartyWindow2 : SceneBase<UiQuestPartyWindow2> {
  public static readonly SceneName moniker = "ui_quest_party";
  protected override bool isRequireResident { get { return true; } }

  /// <summary>
  /// Set while the carousel is being built or a request is running; the drag, arrow and hold
  /// handlers return at once while it is true. The error dialogs clear it again.
  /// </summary>
  bool isConnecting_ = false;
  int selectedQuestId_;
  /// <summary>
  /// Friend doll passed in from the previous window. It may be null when no parcels arrive, yet the
  /// party display, battle cache and preload all read it without a null check.
  /// </summary>
  Kajitama selectedFriendDoll_;
  [SerializeField] UIPanel    partyView_;
  [SerializeField] SystemFontNumber useAPNumber_;
  [SerializeField] GameObject partyWakuPrefab_;
  [SerializeField] GameObject partyWakuParent_;
  [SerializeField] GameObject markPointPrefab_;
  [SerializeField] GameObject markPointParent_;
  [SerializeField] GameObject partyNameParent_;
  [SerializeField] GameObject helpTextParent_;

  /// <summary>
  /// Holds party count plus two items: index 0 is a copy of the last party and the final index is a
  /// copy of party 0, so party i lives at index i+1.
  /// </summary>
  List<GameObject> partyWakuObjList_ ;
  /// <summary>
  /// Zero-based party index, in 0..partyCount-1; it picks the page mark and party name and is the
  /// deck id sent to the server.
  /// </summary>
  int selectPartyIndex_ ;
  List<GameObject> markPointList_ ;
  MoveToCenterScroll moveToCenter;
  /// <summary>
  /// Set when the carousel has scrolled onto an end copy; onMoveCenterFinished then jumps the strip
  /// to the real party and clears the flag.
  /// </summary>
  bool enableWarpRight_;
  bool enableWarpLeft_;
  /// <summary>
  /// 0, 1 and 3 pick the normal, event and side quest master lists; any other value leaves the AP
  /// cost at 0 and selects no list.
  /// </summary>
  int questType_;

  protected override void onStart(Parcels parcels) {
    isAnimatedDialog_ = false;

    isNotScaling = true;
    // With no parcels the quest id falls back to 1, and questType_ keeps its default of 0.
    if(parcels == null) {
      selectedQuestId_ = 1;
      selectedFriendDoll_ = null;
    }
    else {
      selectedQuestId_ = parcels.get("questID").obtain(1);
      selectedFriendDoll_ = parcels.get("friendDoll").obtain((Kajitama)null);
      questType_ = parcels.get("questType").obtain(0); // 通常クエスト
    }

    if(SaveData.instance().isFever) {
      UILabel helpText = helpTextParent_.GetComponent<UILabel>();
      helpText.text = "【フィーバー継続中！】このパーティーで出発します";
    }

    //FadeIn
    ngui.GetComponent<UIPanel>().alpha = 0;

    StartCoroutine(wait());
  }

  /// <summary>
  /// Builds the content first, then waits one frame plus 0.1 seconds before fading in, so the fade
  /// does not start on a half-built view.
  /// </summary>
  IEnumerator wait() {
    init();
    yield return new WaitForEndOfFrame();
    yield return new WaitForSeconds(0.1f);
    yield return StartCoroutine(sceneDialogFadeIn());
  }

  protected override void onUpdate() {
  }

  /// <summary>
  /// Hands the pooled party-item parent for this group back to GameObjectLoader, so
  /// setupPartyWakuObjAll can fetch it again next time.
  /// </summary>
  protected override void onLeave() {
    string groupTag = GameObjectLoader.kTagQuestParty;
    GameObjectLoader.saveMasterParent(groupTag);
  }

  /// <summary>
  /// Returns to the friend window with the same quest id and type, so that window reopens for this
  /// quest.
  /// </summary>
  public void onBackButtonPressed() {
    string groupTag = GameObjectLoader.kTagQuestParty;
    GameObjectLoader.saveMasterParent(groupTag);

    Parcels parcels = new Parcels();
    parcels.add(Parcel.create("questID", selectedQuestId_));
    parcels.add(Parcel.create("questType", questType_));
    delivery(UiQuestFriendWindow2.moniker, parcels);
    switchDialog(UiQuestFriendWindow2.moniker);
  }

  /// <summary>
  /// Moves one party to the right. From the last party it scrolls onto the end copy of party 0 at
  /// index Count-1 and sets the left warp. Example with 3 parties (Count 5) at index 2: tmp is 3,
  /// which is above 2, so the selection becomes 0 and the scroll targets item 4.
  /// </summary>
  public void onChangeRightButtonPressed() {
    if(isConnecting_) {return;}
    // A warp still pending from the last move is applied first, so the new target is reached from
    // the real position and not from an end copy.
    if(enableWarpRight_ || enableWarpLeft_) {
      onMoveCenterFinished();
    }

    int tmpSelectPartyIndex = selectPartyIndex_+1;
    if(tmpSelectPartyIndex > (partyWakuObjList_.Count-3)){
      selectPartyIndex_ = 0;
      enableWarpLeft_ = true;
    }else{
      selectPartyIndex_ = tmpSelectPartyIndex;
    }

    // Uses tmp+1 and not selectPartyIndex_+1, so a wrap scrolls onto the end copy; the warp then
    // jumps onto the real item.
    moveToCenter.update(partyWakuObjList_[tmpSelectPartyIndex+1]);
    setupScrollDragEnd();
  }

  /// <summary>
  /// Mirror of the right button. From party 0, tmp is -1, so the selection becomes the last party
  /// (Count-3), the scroll targets the copy of the last party at index 0, and the right warp is
  /// set.
  /// </summary>
  public void onChangeLeftButtonPressed() {
    if(isConnecting_) {return;}
    if(enableWarpRight_ || enableWarpLeft_) {
      onMoveCenterFinished();
    }

    int tmpSelectPartyIndex = selectPartyIndex_-1;
    if(tmpSelectPartyIndex < 0){
      selectPartyIndex_ = (partyWakuObjList_.Count-3);
      enableWarpRight_ = true;
    }else{
      selectPartyIndex_ = tmpSelectPartyIndex;
    }

    moveToCenter.update(partyWakuObjList_[tmpSelectPartyIndex+1]);
    setupScrollDragEnd();
  }

  /// <summary>
  /// Called on its own and also given to MoveToCenterScroll. It applies a pending warp by moving
  /// the parent strip and its clip offset together, so the visible item does not change while the
  /// strip lands on the real party.
  /// </summary>
  void onMoveCenterFinished() {
    if(isConnecting_) {return;}
    if(enableWarpRight_){
      enableWarpRight_ = false;
      Vector3 nowPos = partyWakuParent_.transform.localPosition;
      //640
      nowPos.x = -640 * (partyWakuObjList_.Count-3) + 29;
      partyWakuParent_.transform.localPosition = nowPos;

      UIPanel panel = partyWakuParent_.GetComponent<UIPanel> ();
      panel.clipOffset = new Vector2 (640 * (partyWakuObjList_.Count-3), 0);

    }else if(enableWarpLeft_){
      enableWarpLeft_ = false;
      Vector3 nowPos = partyWakuParent_.transform.localPosition;
      nowPos.x = 29;
      partyWakuParent_.transform.localPosition = nowPos;

      UIPanel panel = partyWakuParent_.GetComponent<UIPanel> ();
      panel.clipOffset = new Vector2 (0, 0);
    }
  }

  /// <summary>
  /// Reads the drag result from the strip's x position against -640 times the selected index. A
  /// more negative x moves to the next party, a larger x moves to the previous one, and an exact
  /// match changes nothing. Example at index 1: x of -700 is below -640, so the selection moves to
  /// 2.
  /// </summary>
  void onScrollDragFinished() {
    if(isConnecting_) {return;}
    if(enableWarpRight_ || enableWarpLeft_) {
      onMoveCenterFinished();
    }

    float xValue = partyWakuParent_.transform.localPosition.x;
    int tmpSelectPartyIndex = selectPartyIndex_;
    if(xValue < -640 * tmpSelectPartyIndex){
      tmpSelectPartyIndex++;
      //ワープ処理
      if(tmpSelectPartyIndex > (partyWakuObjList_.Count-3)){
        selectPartyIndex_ = 0;
        enableWarpLeft_ = true;
      }else{
        selectPartyIndex_ = tmpSelectPartyIndex;
      }
      moveToCenter.update(partyWakuObjList_[tmpSelectPartyIndex+1]);
      setupScrollDragEnd();
    }else if(xValue > -640 * tmpSelectPartyIndex){
      tmpSelectPartyIndex--;
      //逆ワープ処理
      if(tmpSelectPartyIndex < 0){
        selectPartyIndex_ = (partyWakuObjList_.Count-3);
        enableWarpRight_ = true;
      }else{
        selectPartyIndex_ = tmpSelectPartyIndex;
      }
      moveToCenter.update(partyWakuObjList_[tmpSelectPartyIndex+1]);
      setupScrollDragEnd();
    }
  }

  /// <summary>
  /// The party id is stored locally before any check. The transition started here is ended by
  /// whichever dialog or error path follows.
  /// </summary>
  public void onStartButtonPressed() {
    Debug.Log("onStartButtonPressed");
    PlayerParam.instance().SetUsePartyID(selectPartyIndex_);
    startTransition();

    //必要AP確認
    int ap = 0;
    if(questType_ == 0) {//通常クエスト
      ap = MasterParam.instance().GetMasterQuestList()[selectedQuestId_].ap;
    } else if(questType_ == 1) {//ゲリラ・イベントクエスト
      QuestData eventQuestQuest = MasterParam.instance().GetMasterEventQuestList()[selectedQuestId_];
      int events_id = eventQuestQuest.areaId;
      QuestAreaData eve_data = MasterParam.instance().GetMasterEventQuestAreaList()[events_id];
      // Only event areas whose startDay is not "-" are time-limited and checked against the
      // history saved by connectBeginQuest.
      if(!eve_data.startDay.Equals("-")) {
        //出撃時刻の取得
        DateTime dotNetNowEve = new DateTime(ServerTime.convertSecondToDotNet(ServerTime.current));
        // The day compared below is taken after this nine-hour shift of server time, the same
        // shift used when the history is written.
        dotNetNowEve = dotNetNowEve.AddHours(9.0d);

        Dictionary<string, object>[] history = ISingleton<DoGuerillaEventQuestCache>.instance().history;
        if(history != null) {
          // Each history entry holds area id "i", day "d" and end time "t". A match on area and
          // day whose end time has passed shows the event-ended dialog and stops the start.
          for(int index=0; index<history.Length; index++){
            Dictionary<string, object> dic = history[index];
            int areaId = (int)dic["i"];
            if(events_id == areaId) {
              int startDayEve = (int)dic["d"];
              if(dotNetNowEve.Day == startDayEve) {
                long endTimeEve = (long)dic["t"];
                if(ServerTime.current >= endTimeEve) {
                  openEventEndDialog();
                  return;
                }
              }
            }
          }
        }
      }
      
      ap = eventQuestQuest.ap;

    } else if(questType_ == 3) {//外伝クエスト
      ap = MasterParam.instance().GetSubMasterQuestList()[selectedQuestId_].ap; 
    }

    // Only nowAP is compared; openNotEnoughAPDialog then decides between an info dialog and the AP
    // shop.
    if(PlayerParam.instance().nowAP < ap) {
      openNotEnoughAPDialog();
    }else{
      setupConnectSetSelectedDeckId();
    }
  }

  /// <summary>
  /// Returns the pooled carousel objects first, then opens the party editor with the quest id,
  /// quest type and friend doll, so the editor can hand them back.
  /// </summary>
  public void onPartyEditButtonPressed() {
    string groupTag = GameObjectLoader.kTagQuestParty;
    GameObjectLoader.saveMasterParent(groupTag);

    isDialog_ = false;

    Parcels parcels = new Parcels();
    parcels.add(Parcel.create<bool>("isCoachIn", false));
    parcels.add(Parcel.create("questID", selectedQuestId_));
    parcels.add(Parcel.create("questType", questType_));
    parcels.add(Parcel.create("friendDoll", selectedFriendDoll_));
    delivery(UiDollPartyScene.moniker, parcels);
    changeScene(UiDollPartyScene.moniker, false);
  }

  /// <summary>
  /// Opens the doll detail dialog on a long press. Both a scene lookup and the static isOpen flag
  /// block a second dialog, and the back callback clears the flag.
  /// </summary>
  public void onPartyDollIconButtonHoldPressed(GameObject obj) {
    if(isConnecting_) {return;}
    GameObject dialogObj = GameObject.Find(UiDollDetailWindow.moniker.name);
    if(dialogObj == null) {
      DollIconParam param = obj.GetComponent<DollIconParam>();

      if(param.doll_ != null) {
        if(!UiDollDetailWindow.isOpen) {
          UiDollDetailWindow.isOpen = true;
          openDialog(UiDollDetailWindow.moniker, () => {
            GameObject dialogObject = GameObject.Find(UiDollDetailWindow.moniker.name);
            UiDollDetailWindow controller = dialogObject.GetComponent<UiDollDetailWindow>();
            controller.play(param.doll_);
            controller.setCallbackBack(()=>{
              UiDollDetailWindow.isOpen = false;
            });
          });
        }

      }
    }
  }

  /// <summary>
  /// Reads the saved party id first, because both the carousel coroutine and setupPartyNumber index
  /// by selectPartyIndex_.
  /// </summary>
  void init() {
    selectPartyIndex_ = PlayerParam.instance ().GetUsePartyID ();

    // Starts as a coroutine, so the carousel is finished a frame or more after init returns;
    // isConnecting_ blocks input until then.
    StartCoroutine(setupPartyWakuObjAll());
    setupPartyNumber ();

    int ap = 0;
    if(questType_ == 0) {
      ap = MasterParam.instance().GetMasterQuestList()[selectedQuestId_].ap;
    } else if(questType_ == 1) {
      ap = MasterParam.instance().GetMasterEventQuestList()[selectedQuestId_].ap;
    } else if(questType_ == 3) {
      ap = MasterParam.instance().GetSubMasterQuestList()[selectedQuestId_].ap;
    }
    useAPNumber_.setValueImmidiate(ap);

    createButtonGuarderToBack();
    createBlackFade();
  }

  /// <summary>
  /// Waits on FrameSignal(1) before showing the connecting overlay. isConnecting_ is set for the
  /// whole deck request, and on success connectBeginQuest runs right after the flag is cleared.
  /// </summary>
  void setupConnectSetSelectedDeckId() {
    StartCoroutine(waitSignal(new FrameSignal(1), () => {
      Loading.showConnecting();
      isConnecting_ = true;
      connectSetSelectedDeckId(
        (Dictionary<string, object> result) => {
          resultSetSelectedDeckId(result, () => {
            Loading.destroy();
            isConnecting_ = false;
            connectBeginQuest();
          });
        },
        (string error) => {
          Loading.destroy();
          isConnecting_ = false;
          endTransition();
          openConnectErrorDialog(error);
        });
    }));
  }

  /// <summary>
  /// Builds a User request whose only payload is the selected deck index. On failure the message is
  /// looked up in User.getErrorData by status code, with Language.text(8) as the fallback.
  /// </summary>
  void connectSetSelectedDeckId(System.Action<Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
    WebAPI webApi = new WebAPI();
    User user     = new User(webApi);
    user.setSelectedDeckId(selectPartyIndex_);

    webApi.connect(
      Constant.Net.kAPIURL,
      null,
      (code, result, raw)=>{
        if(resultFunc != null) {
          resultFunc(user.result("setSelectedDeckId"));
        }
      },
      (code, error, result)=>{
        string errMsg = string.Empty;
        if(User.getErrorData.ContainsKey(code)) {
          errMsg = User.getErrorData[code];
        } else {
          errMsg = Language.text(8);
        }
        errorFunc(errMsg);
      }
    );

  }
  /// <summary>
  /// Stores the party id locally only after the server accepts it; result itself is not read.
  /// </summary>
  void resultSetSelectedDeckId(Dictionary<string, object> result, System.Action finishFunc) {
    PlayerParam.instance().SetUsePartyID(selectPartyIndex_);
    if(finishFunc != null) {
      finishFunc();
    }
  }
  
  /// <summary>
  /// Sends an energy recovery request. A 200 response replaces the player's AP with the result and
  /// shows a one-button dialog whose OK ends the transition; any other code or failure shows the
  /// error dialog.
  /// </summary>
  void connectRecoverAP() {
    WebAPI   webApi = new WebAPI();
    User     user   = new User(webApi);
    user.recoverEnergy();
    startTransition();

    Loading.showConnecting();
    webApi.connect(Constant.Net.kAPIURL,
                   null,
                   (code, result, raw)=>{
      Loading.destroy();
      if(code == 200) {
        PlayerParam.instance().setAP(user.result("recoverEnergy"));
        openDialog(OneButtonDialog.moniker, ()=>{
          OneButtonDialog dialog = OneButtonDialog.instance();
          dialog.setTitle(Language.text(3));
          dialog.setText(Language.text(11));
          dialog.onOK += (button)=>{
            endTransition();
          };
          dialog.setOKButtonLabel(Language.text(0));
        });
      }
      else {
        openErrorDialog();
      }
    },
                   (code, error, result)=>{
      Loading.destroy();
      openErrorDialog();
    });
  }

  /// <summary>
  /// Refreshes the quest parameter cache before the begin request, because the cache version is
  /// sent so the server can decide whether to return new quest data.
  /// </summary>
  void connectBeginQuest() {
    DefineQuestParamCache.update(selectedQuestId_);
    DefineQuestParamCache cache = ISingleton<DefineQuestParamCache>.instance();
    try {
      cache.load();
    }
    catch (DataCorruptedException) {
      //無視してよい
    }

    WebAPI webApi = new WebAPI();
    Quest  quest  = new Quest(webApi);
    int ap = 0;
    bool isCreateQuest = false;
    if(questType_ == 0) {
      ap = MasterParam.instance().GetMasterQuestList()[selectedQuestId_].ap;
      isCreateQuest = MasterParam.instance().GetMasterQuestList()[selectedQuestId_].isCreate;
    } else if(questType_ == 1) {
      ap = MasterParam.instance().GetMasterEventQuestList()[selectedQuestId_].ap;
      isCreateQuest = MasterParam.instance().GetMasterEventQuestList()[selectedQuestId_].isCreate;

    } else if(questType_ == 3) {
      ap = MasterParam.instance().GetSubMasterQuestList()[selectedQuestId_].ap;
      isCreateQuest = MasterParam.instance().GetSubMasterQuestList()[selectedQuestId_].isCreate;
    }

    // Sends the quest id, its AP cost, the cached version and the active friend's unique id.
    quest.begin(selectedQuestId_, ap, ISingleton<DefineQuestParamCache>.instance().version,
                PlayerParam.instance().activeFriend.uniqueId);

    Loading.showConnecting();
    webApi.connect(Constant.Net.kAPIURL,
                   null,
                   (code, result, raw)=>{
      Loading.destroy();
      if(code == 200) {
        //クエストフレンド
        var friend = PlayerParam.instance().activeFriend;
        // Records the friend in QuestUserCache with a time eight hours after now, and saves it
        // straight away.
        long ftime = ServerTime.current + 8L * 60 * 60 * 1000; //8時間後
        ISingleton<QuestUserCache>.instance().addUser(friend.uniqueId, ftime);
        ISingleton<QuestUserCache>.instance().save();

        //活力
        PlayerParam.instance().setAP(quest.result("begin"));
        PlayerParam.instance().activeQuest = selectedQuestId_;

        Dictionary<string, object> param = quest.result("begin");
        string nonce = param["nn"].ToString();
        //クエスト情報
        int ff     = (int)param["ff"];
        
        Debug.Log("userF:"+PlayerParam.instance().GetFreindPoint());
        Debug.Log("getF:"+ff);
        PlayerParam.instance().setFriendPoint(ff);


        // Quests flagged isCreate skip the cache refresh and battle-cache setup and go straight to
        // the scene change.
        if(!isCreateQuest) {
          int vn = (int)param["vn"]; //バージョン
          //バージョン確認
          bool isNewVersion = cache.version != vn;
          Dictionary<string, object> questParam = null;
          if(isNewVersion) {
            questParam = param["qq"] as Dictionary<string, object>;
          }
          if(questParam == null) {
            questParam = cache.quest;
          }
          else {
            cache.version = vn;
            cache.setQuest(questParam);
            cache.save();
          }

          QuestData questData = new QuestData(questParam, true); //update true

          // The master entry for this quest id is replaced by removing it and adding the rebuilt
          // QuestData.
          if(questType_ == 0) {//通常クエスト
            MasterParam.instance().GetMasterQuestList().Remove(selectedQuestId_);
            MasterParam.instance().GetMasterQuestList().Add(selectedQuestId_, questData);
          } else if(questType_ == 1) {//ゲリラ・イベントクエスト
            MasterParam.instance().GetMasterEventQuestList().Remove(selectedQuestId_);
            MasterParam.instance().GetMasterEventQuestList().Add(selectedQuestId_, questData);

            //ゲリライベント追加
            QuestData eventQuestQuestData = MasterParam.instance().GetMasterEventQuestList()[selectedQuestId_];
            QuestAreaData qaData = MasterParam.instance().GetMasterEventQuestAreaList()[eventQuestQuestData.areaId];
            if(!qaData.startDay.Equals("-")) {
              DoGuerillaEventQuestCache dgeqc = ISingleton<DoGuerillaEventQuestCache>.instance();
              //出撃時刻の取得
              DateTime dotNetNow2 = new DateTime(ServerTime.convertSecondToDotNet(ServerTime.current));
              dotNetNow2 = dotNetNow2.AddHours(9.0d);
              // The value stored is now plus openTime times 60*1000. This is the "t" end time that
              // onStartButtonPressed later compares against the current time.
              long startEventTime = ServerTime.current + (60 * 1000 * qaData.openTime);
              dgeqc.addHistory(qaData.id, dotNetNow2.Day, startEventTime);
              dgeqc.save();
            }
          } else if(questType_ == 3) {//外伝クエスト
            MasterParam.instance().GetSubMasterQuestList().Remove(selectedQuestId_);
            MasterParam.instance().GetSubMasterQuestList().Add(selectedQuestId_, questData);
          }

          //バトルキャッシュ
          Kajitama friendDoll = selectedFriendDoll_;
          int file = friendDoll.data.id_;
          long file_exp = friendDoll.level.totalExperience;
          // Weapon and sub-weapon ids and experience stay 0 when the doll has its default weapon;
          // for the sub-weapon also when it is null.
          int wea = 0;
          long wea_exp = 0;
          if(!friendDoll.weapon.isDefaultWeapon) {
            wea = friendDoll.weapon.data.id_;
            wea_exp = friendDoll.weapon.level.totalExperience;
          }
          int wsb = 0;
          long wsb_exp = 0;
          if(friendDoll.weaponSub != null && !friendDoll.weaponSub.isDefaultWeapon) {
            wsb = friendDoll.weaponSub.data.id_;
            wsb_exp = friendDoll.weaponSub.level.totalExperience;
          }

          ISingleton<QuestBattleCache>.instance().updateData(
            selectedQuestId_,
            questType_,
            friend.uniqueId,
            friend.name,
            friend.rank,
            friendDoll.data.id_,
            friendDoll.level.totalExperience,
            wea,
            wea_exp,
            wsb,
            wsb_exp,
            friendDoll.extend,
            nonce,
            friend.isGuest,
            friend.isNpc,
            questParam,
            PlayerParam.instance().GetUsePartyID()
            );
          ISingleton<QuestBattleCache>.instance().save();
        }


        //クエスト開始シーンへ
        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
          playMetaSe("sse_0001");
          playMetaSe("sse_0041");

          if(UiResidentScene.instance() != null) {
            UiResidentScene.instance().gameObject.SendMessage("destroySceneObject", SendMessageOptions.DontRequireReceiver);
            UiResidentScene.hide(false);
          }

          Parcels p = new Parcels();
          p.add(Parcel.create<Kajitama>("friendDoll", selectedFriendDoll_));
          p.add(Parcel.create("questType", questType_)); // クエストタイプ
          p.add(Parcel.create("nonce", nonce));
          StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
            GameObjectLoader.destraction();

            //シナリオ確認
            bool isComClear = false;
            int questId = PlayerParam.instance().activeQuest;
            QuestStatus stat = ISingleton<QuestProgress>.instance().getProgress(questId);
            isDialog_ = false;
            Debug.Log("questId:"+questId);
            Debug.Log("progress:"+stat);
            Debug.Log("questType_:"+questType_);
            if(stat == QuestStatus.kCleared) {
              isComClear = true;
            }
            // Maps quest ids onto a repeating 1 to 5 cycle: quest 7 gives (6 % 5)+1 = 2, and quest
            // 11 gives 1.
            int storyNo = ((PlayerParam.instance().activeQuest - 1) % 5) + 1;
            Debug.Log("story = "+storyNo);
            
            // An uncleared normal quest at cycle position 1, 3 or 5 plays a story in
            // AdventureScene first, with UiLoadScene as the scene to follow.
            if(!isComClear && (storyNo == 1 || storyNo == 3 || storyNo == 5) && questType_ == 0) {//通常クエスト
              p.add(Parcel.create<SceneName>("nextScene", UiLoadScene.moniker));
              delivery(AdventureScene.moniker, p);
              changeScene(AdventureScene.moniker);
            } else if(questType_ == 3 && !isComClear) {//外伝。
              p.add(Parcel.create<SceneName>("nextScene", UiLoadScene.moniker));
              delivery(AdventureScene.moniker, p);

              if(questType_ == 3) {
                
                QuestData questData = MasterParam.instance().GetSubMasterQuestList()[selectedQuestId_];
                int chapter = questData.mikoId;          //巫女クエストID
                // Example: id 30203 with chapter 2 gives 30203-30100-100 = 3.
                int story   = questData.id - 30100 - ((chapter - 1) * 100); //0スタート

                p.add(Parcel.create<bool>("isSubScenario", true));
                p.add(Parcel.create<int>("chapter", chapter));
                p.add(Parcel.create<int>("story", story));
                p.add(Parcel.create<int>("part", 0));
              }

              changeScene(AdventureScene.moniker);

            } else {
              delivery(UiLoadScene.moniker, p);
              changeScene(UiLoadScene.moniker);
            }
          }));
        }));
      }
      else {
        openErrorDialog();
      }
    },
                   (code, error, result)=>{
      Debug.Log("code:"+code);
      Loading.destroy();
      // For event quests a 404 is shown as the event having ended; all other failures get the
      // generic error dialog.
      if(questType_ == 1) {
        if(code == 404) {
          openEventEndDialog();

        } else {
          openErrorDialog();
        }
      } else {
        openErrorDialog();
      }
    });
  }

  /// <summary>
  /// Builds the carousel from the pooled parent: it moves the parent under partyWakuParent_ and
  /// takes partyCount+2 items. Parties are laid out 640 apart with a copy of each end party beyond
  /// the opposite end, so the scroll can wrap.
  /// </summary>
  IEnumerator setupPartyWakuObjAll() {
    Loading.showConnecting();
    isConnecting_ = true;

    enableWarpRight_ = false;
    enableWarpLeft_ = false;

    //オブジェクトの用意
    string groupTag = GameObjectLoader.kTagQuestParty;
    GameObjectPreItem preItem = GameObjectLoader.getMasterParent(groupTag);

    Utility.setLayer(preItem.Parent_, partyWakuParent_.layer);
    preItem.Parent_.transform.parent = partyWakuParent_.transform;
    preItem.Parent_.transform.localPosition = Vector3.zero;
    preItem.Parent_.transform.localScale = Vector3.one;
    
    // Waits one frame after reparenting, before the items are laid out.
    yield return new WaitForEndOfFrame();

    //パーティ数取得
    int partyNum = PlayerParam.instance ().GetParties ().Count;

    partyWakuObjList_ = preItem.getUseList(partyNum+2);
    DollIconSetter dollIconSetter = new DollIconSetter();
    dollIconSetter.setupIconMap(createSceneTexture2d);

    //一番左配置
    setupPartyWakuObj(partyWakuObjList_[0], new Vector3(-640, -41, 0), partyNum-1);

    //配置
    for (int index = 0; index < partyNum; index++) {
      // Party i goes to list index i+1 at x 640*i; with 3 parties that is 0, 640 and 1280.
      setupPartyWakuObj(partyWakuObjList_[index+1], new Vector3(640 * index, -41, 0), index);
    }

    //一番右配置
    setupPartyWakuObj(partyWakuObjList_[partyNum+1], new Vector3(640 * partyNum , -41, 0), 0);

    //一番左と右はドラッグ対象外に設定
    BoxCollider collider1 = partyWakuObjList_[0].GetComponent<BoxCollider>();
    collider1.enabled = false;
    BoxCollider collider2 = partyWakuObjList_[partyNum+1].GetComponent<BoxCollider>();
    collider2.enabled = false;

    //初期配置設定
    moveToCenter = new MoveToCenterScroll(partyWakuParent_,
                                          new UIScrollView.OnDragFinished(onScrollDragFinished),
                                          new System.Action(onMoveCenterFinished));
    // Centres on the saved party, using +1 to skip the leading copy.
    moveToCenter.init(partyWakuObjList_[selectPartyIndex_ + 1]);

    //下マーク初期化
    initArrayMark();
    //下マーク配置確認
    setupArrayMark();

    Loading.destroy();
    isConnecting_ = false;
  }

  void setupPartyWakuObj(GameObject obj, Vector3 pos, int partyIndex) {
    obj.transform.localPosition = pos;
    obj.transform.localScale = Vector3.one;
    
    setupPartyWakuObj (obj, partyIndex);
  }
  
  /// <summary>
  /// Fills one carousel item from party data. Slot 0 supplies the leader skill, the friend skill
  /// appears only for a non-guest friend, party dolls go in slots from 0 and the friend doll always
  /// in slot 5.
  /// </summary>
  void setupPartyWakuObj(GameObject obj, int partyIndex) {
    PlayerPartyData party           = PlayerParam.instance().GetParties()[partyIndex];
    
    PartyListItem modelPartyList    = obj.GetComponent<PartyListItem>();
    modelPartyList.setFriendState(!PlayerParam.instance().activeFriend.isGuest);

    //リーダースキル
    Kajitama leader                 = PlayerParam.instance().GetDolls().Find(o => o.id == party.getDollIDs()[0]);
    if(leader != null) {
      modelPartyList.setLeaderSkill(leader.passiveSkill.name, leader.passiveSkill.text);
    } else {
      modelPartyList.setLeaderSkill("-", "-");
    }
    //フレンドスキル
    if(PlayerParam.instance().activeFriend.isGuest) {
      modelPartyList.setFriendSkill("-", "フレンドではないドールの\nリーダースキルは発動しません"); //ゲスト
    } else {
      modelPartyList.setFriendSkill(selectedFriendDoll_.passiveSkill.name, selectedFriendDoll_.passiveSkill.text);
    }

    //パーティ表示
    int index = 0;
    foreach (long id in party.getDollIDs ()) {
      Kajitama kajitama     = PlayerParam.instance().GetDolls().Find(o => o.id == id);
      modelPartyList.setUnit(index, kajitama, onPartyDollIconButtonHoldPressed);
      index ++;
    }

    //フレンド表示
    modelPartyList.setUnit(5, selectedFriendDoll_, onPartyDollIconButtonHoldPressed);

    //サモンビーストの設定
    SummonBeastData summon = PlayerParam.instance().getSummonBeast(party.summonBeast_);

    if(summon != null) {
      SummonData sData = MasterParam.instance().GetMasterSummonData()[summon.beastId];
      modelPartyList.setBeast(sData.name, sData.conditionCost.ToString(), sData.text);
      modelPartyList.setSummonBeastIcon(createTexAndSprite, summon);
    } else {
      modelPartyList.setBeast("装備無し", "ー", string.Empty);
      modelPartyList.setSummonBeastIcon(createTexAndSprite, null);
    }

    //ステータス表示
    int hp      = PlayerParam.instance().getPartyHP(partyIndex); //本来の値
    int attack    = PlayerParam.instance().getPartyAttack(partyIndex); //本来の値
    // The displayed HP and attack are the party totals plus the friend doll's max HP and attack.
    hp            += selectedFriendDoll_.maxHP;
    attack          += selectedFriendDoll_.attack;
    modelPartyList.setParameter(hp, attack);
  }

  /// <summary>
  /// If the quest costs more than maxAP, no refill could ever be enough, so only an info dialog is
  /// shown. Otherwise the AP charge shop opens, and both its outcomes end the transition.
  /// </summary>
  void openNotEnoughAPDialog() {
    int ap = 0;
    if(questType_ == 0) {
      ap = MasterParam.instance().GetMasterQuestList()[selectedQuestId_].ap;
    } else if(questType_ == 1) {
      ap = MasterParam.instance().GetMasterEventQuestList()[selectedQuestId_].ap;
    } else if(questType_ == 3) {
      ap = MasterParam.instance().GetSubMasterQuestList()[selectedQuestId_].ap;
    }

    if(PlayerParam.instance().maxAP < ap) {
      openDialog(OneButtonDialog.moniker, ()=>{
        OneButtonDialog dialog = OneButtonDialog.instance();
        dialog.setTitle(Language.text(7));
        dialog.setText(Language.text(10)); //活力が足りません…。
        dialog.setOKButtonLabel(Language.text(2));
        dialog.onOK += (button) => {
          endTransition();
        };
      });

    }else{
      openDialog(ShopApCharge.moniker, ()=>{
        ShopApCharge.instance().onOK += (obj)=>{
          endTransition();
        };
        ShopApCharge.instance().onNG += (obj)=>{
          endTransition();
        };
      });
    }
  }

  /// <summary>
  /// Clears isConnecting_ so input works again after the dialog, and starts a transition that its
  /// OK button ends.
  /// </summary>
  void openErrorDialog() {
    isConnecting_ = false;
    startTransition();
    openDialog(OneButtonDialog.moniker, ()=>{
      OneButtonDialog dialog = OneButtonDialog.instance();
      dialog.setTitle(Language.text(7));//危険のお知らせ
      dialog.setText(Language.text(8));//通信中にエラーが発生しました
      dialog.setOKButtonLabel(Language.text(2));
      dialog.onOK += (button)=>{
        endTransition();
      };
    });
  }
  
  void openEventEndDialog() {
    isConnecting_ = false;
    startTransition();
    openDialog(OneButtonDialog.moniker, ()=>{
      OneButtonDialog dialog = OneButtonDialog.instance();
      dialog.setTitle(Language.text(3));
      dialog.setText("このイベントは既に\n終了しています。");
      dialog.setOKButtonLabel(Language.text(2));
      dialog.onOK += (button)=>{
        eventEndDialogEnd();
      };
    });
  }
  
  /// <summary>
  /// Ends the transition and then tears down this scene object, so the party window closes instead
  /// of staying on an ended event.
  /// </summary>
  void eventEndDialogEnd() {
    endTransition();
    removeDestroySceneObject();
    destroySceneObject();
  }

  /// <summary>
  /// Creates one page mark per real party (Count-2), spaced 24 apart and centred on the parent.
  /// </summary>
  void initArrayMark()  {
    //配列を初期化
    int arrayLength = partyWakuObjList_.Count - 2;
    markPointList_ = new List<GameObject>();
    for (int index = 0; index < arrayLength ; index ++) {

      GameObject markPoint =  (GameObject)Instantiate(
                                          markPointPrefab_,
                                          Vector3.zero,
                                          Quaternion.identity);
      Utility.setLayer(markPoint, markPointParent_.layer);
      markPoint.transform.parent = markPointParent_.transform;
      Vector3 pos = Vector3.zero;
      // Example with 3 marks: (n-1)*12 is 24, so x is -24, 0 and 24.
      pos.x += ((index * 24) - ((arrayLength -1) * 12));
      markPoint.transform.localPosition = pos;
      markPoint.transform.localScale = Vector3.one;
      markPointList_.Add (markPoint);

      //off
      GameObject markOn = markPoint.transform.FindChild ("mark_on").gameObject;
      markOn.SetActive(false);
      UI2DSprite markOnSprite = markOn.GetComponent<UI2DSprite>();
      markOnSprite.depth = 6;

      //on
      GameObject markOff = markPoint.transform.FindChild ("mark_off").gameObject;
      markOff.SetActive(true);
      UI2DSprite markOffSprite = markOff.GetComponent<UI2DSprite>();
      markOffSprite.depth = 6;
    }
  }

  /// <summary>
  /// Resets every mark to off and then lights only the mark at selectPartyIndex_, so exactly one
  /// mark is on.
  /// </summary>
  void setupArrayMark() {
    //off化
    GameObject markOn = null ;
    GameObject markOff = null ;

    foreach (GameObject gameObject in markPointList_) {
      markOn = gameObject.transform.FindChild ("mark_on").gameObject;
      markOn.SetActive(false);
      markOff = gameObject.transform.FindChild ("mark_off").gameObject;
      markOff.SetActive(true);
    }

    markOn = markPointList_[selectPartyIndex_].transform.FindChild ("mark_on").gameObject;
    markOn.SetActive(true);
    markOff = markPointList_[selectPartyIndex_].transform.FindChild ("mark_off").gameObject;
    markOff.SetActive(false);
  }

  /// <summary>
  /// Shows the name of the selected party; it is called again after each move through
  /// setupScrollDragEnd.
  /// </summary>
  void setupPartyNumber() {
    List<PlayerPartyData> playerPartyDatas = PlayerParam.instance ().GetParties ();
    UILabel partyName = partyNameParent_.GetComponent<UILabel> ();
    partyName.text = playerPartyDatas [selectPartyIndex_].name_;
  }

  void setupScrollDragEnd() {
    setupPartyNumber();
    setupArrayMark();
  }

  /// <summary>
  /// Queues animations for up to five party dolls from takeKajitama, plus the friend doll's step,
  /// wait and run motions and one endless effect. loadAsync then enables scene change.
  /// </summary>
  void preload() {
    Debug.Log("preload...");
    List<AsyncLoader.Information> animes = new List<AsyncLoader.Information>();

    //プリロードドール
    for(int index=0; index<5; index++) { //パーティは最大5
      Kajitama kajitama = PlayerParam.instance().takeKajitama(index);
      if(kajitama != null) {
        // Party dolls are tagged "chara:0" to "chara:4"; the friend is tagged "chara:5" below,
        // matching the slot it uses in the party display.
        kajitama.uid = "chara:" + index;
        animes.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(kajitama.toKajitama().getStepMotion()), typeof(SsAnimation)));
      }
    }

    //フレンドキャラクター
    animes.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(selectedFriendDoll_.getStepMotion()), typeof(SsAnimation)));
    animes.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(selectedFriendDoll_.getWaitMotion()), typeof(SsAnimation)));
    animes.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(selectedFriendDoll_.getRunMotion()), typeof(SsAnimation)));

    string[] seList = { "target_marker_ssa" };
    foreach(string unit in seList){
      animes.Add(new AsyncLoader.Information( CustomSsAssetDataBase.getPath(unit), typeof(SsAnimation), true /* endless */ ));
    }

    //TexturePack取得
    List<AsyncLoader.TexturePack> texturePacks = new List<AsyncLoader.TexturePack>();
    selectedFriendDoll_.uid = "chara:" + 5;
    // A default texture is registered for the friend only when no texture is held under its tag
    // yet, before its packed texture rule is queued.
    if(TextureHolder.instance().find(selectedFriendDoll_.uid) == null) {
      TextureHolder.instance().add(selectedFriendDoll_.uid, AsyncLoader.TexturePack.defaultTexture);
    }
    texturePacks.Add(makePackedTextureRule(selectedFriendDoll_.toKajitama()));

    loadAsync(animes, texturePacks, () => {
      setValidChangeScene(true);
    });
  }
}

} //namespace game.scene.quest
