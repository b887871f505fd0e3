/*
 * Drives the world map scene. On start it loads the map sprite, resets navigation badges and
 * places clickable labels for the scenario worlds the player has reached. It also moves the scroll
 * view to its start position and enables or greys the sub-scenario button from unlock data. Every
 * frame the minimap cursor follows the scroll position. Area-label and raid-boss presses hand a
 * worldID and areaStatus to UiMapArea through delivery before switching scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.util;
using game.save;
using game.data;

namespace game
{
  namespace scene
  {
    namespace map
    {
      public class UiMapWorld : SceneBase<UiMapWorld>
      {
        public static readonly SceneName moniker = "ui_map_world";
        protected override bool isRequireResident
        {
          get { return true; }
        }
        
        /// <summary>
        /// These constants map scroll position to cursor position in updateMapCursol. kScrollWidth
        /// is negative, so dragging the map left moves the cursor right. kMapCursolHeight is
        /// negative, so dragging the map up moves the cursor down.
        /// </summary>
        private const float kScrollOfsetx = 2f;
        private const float kScrollOfsety = -49f;
        private const float kScrollWidth = -1394f;
        private const float kScrollHeight = 1094f;
        private const float kMapCursolWidth = 118f;
        private const float kMapCursolHeight = -84f;
        
        [SerializeField]
          private UI2DSprite mapSprite_;
        [SerializeField]
          private GameObject miniMapSprite_;
        [SerializeField]
          private GameObject scrollViewParent_;
        [SerializeField]
          private GameObject areaLabelPrefab_;
        [SerializeField]
          private GameObject mapCursorParent_;
        [SerializeField]
          private List<GameObject> naviParentList_;
        [SerializeField]
          private GameObject naviArrowParent_;
        /// <summary>
        /// Holds every instantiated area label; initAreaLabelAll replaces it with a new list.
        /// </summary>
        private List<GameObject> areaLabelList_;
        private int clearAreaID_;
      
        private void init()
        {
          // メインマップ
          {
            Sprite mapSprite = createTexAndSprite(2048, "world_map", new Rect(0, 0, 2048, 2048));
            mapSprite_.sprite2D = mapSprite;
            clearAreaID_ = 0;
          }
          
          // ナビボタンセットアップ
          initNaviButton();
          
          // ラベル全初期化
          initAreaLabelAll();
          
          // ミニマップフレーム更新
          updateMapCursol();
          
          // Scrollviewを初期位置へ
          scrollViewParent_.transform.localPosition = new Vector3(-190f, 553f, 0f);
          // The cursor update above used the scroll position from before this move. onUpdate
          // recomputes it every frame, so the cursor matches this start position from the next
          // frame on.
          scrollViewParent_.GetComponent<UIPanel>().clipOffset = new Vector2(180f, -557f);
          
          // サブ初期設定
          subInitialize();
        }
      
        protected override void onStart(Parcels parcels)
        {
          init();
        }

        protected override void onUpdate()
        {
          // ミニマップフレーム更新
          updateMapCursol();
        }

        protected override void onLeave()
        {
        }
        
        public void onScenarioButtonPressed()
        {
          // Switches to UiMapArea without delivering parcels, unlike the label and raid-boss
          // handlers.
          changeScene(UiMapArea.moniker);
        }
        
        public void onSubScenarioButtonPressed()
        {
          openDialog(quest.UiSubScenarioList.moniker);
        }
        
        public void onEventScenarioButtonPressed()
        {
          openDialog(quest.UiEventListScene.moniker);
        }
        
        public void onRaidBossButtonPressed()
        {
          // Raid boss always sends worldID 0 with kBoss, and delivery is called before
          // changeScene.
          Parcels parcels = new Parcels();
          parcels.add(Parcel.create<int>("worldID", 0));
          parcels.add(Parcel.create<UiMapArea.AreaStatus>("areaStatus", UiMapArea.AreaStatus.kBoss));
  
          delivery(UiMapArea.moniker, parcels);
          changeScene(UiMapArea.moniker);
        }
        
        public void onAreaLabelButtonPressed(AreaLabelIconParam param)
        {
          Parcels parcels = new Parcels();
          // id_ is the master dictionary key stored when the label was built, and areaStatus_ is
          // kScenario for every label this class builds.
          parcels.add(Parcel.create<int>("worldID", param.id_));
          parcels.add(Parcel.create<UiMapArea.AreaStatus>("areaStatus", param.areaStatus_));
  
          delivery(UiMapArea.moniker, parcels);
          changeScene(UiMapArea.moniker);
        }
        
        private void subInitialize()
        {
          // Because && short-circuits, isSubOpen always runs first and sets the sub button's
          // enabled or greyed state; isSubNew runs only when that button is open.
          if(isSubOpen() && isSubNew()) {
            GameObject naviObj = naviParentList_[2];
            GameObject badgeObj = naviObj.transform.FindChild("badge").gameObject;
            badgeObj.SetActive(true);
          } else {
            // 何もしない
          }
  
          // All navigation objects, not just the sub button, are passed to fadeInObjects as a
          // coroutine.
          StartCoroutine(fadeInObjects(naviParentList_, new Vector2(200f, 0f), 0.3f, 0f, 0.1f));
        }
        
        private bool isSubOpen()
        {
          // Collects distinct area ids of sub quests that pass both the love-level gate and
          // isShow; only whether the list is empty matters.
          List<int> OpenQuestIDList = new List<int>();
          Dictionary<string, object> progresses = ISingleton<QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
          Dictionary<int, QuestData> datalist = MasterParam.instance().GetSubMasterQuestList();
          
          foreach(var data in datalist) {
            // 開放されているエリアのみ対象
            int mikoID = data.Value.mikoId;
            int mikoLv = data.Value.mikoLv;
            // getMikoLove must hold an entry for every mikoId in the sub list, or the indexer
            // fails. With mikoLv 3, a love level of 3 passes and 2 does not.
            int love = PlayerParam.instance().getMikoLove()[mikoID].level;
            if (love >= mikoLv && data.Value.isShow(progresses) && !OpenQuestIDList.Contains(data.Value.areaId)) {
              OpenQuestIDList.Add(data.Value.areaId);
            }
          }
          
          GameObject naviObj = naviParentList_[2];
          // Besides returning, this sets element 2 of naviParentList_: full color with collider
          // and button on, or half brightness with both off.
          if(OpenQuestIDList.Count > 0) {
            naviObj.GetComponent<UI2DSprite>().color = new Color(1, 1, 1);
            naviObj.GetComponent<BoxCollider>().enabled = true;
            naviObj.GetComponent<UIButton>().enabled = true;
            return true;
          } else {
            naviObj.GetComponent<UI2DSprite>().color = new Color(0.5f, 0.5f, 0.5f);
            naviObj.GetComponent<BoxCollider>().enabled = false;
            naviObj.GetComponent<UIButton>().enabled = false;
            return false;
          }
        }
        
        private bool isSubNew()
        {
          List<int> OpenQuestIDList = new List<int>();
          Dictionary<string, object> progresses = ISingleton<QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
          Dictionary<int, QuestData> datalist = MasterParam.instance().GetSubMasterQuestList();
          
          foreach(var data in datalist) {
            // 開放されているエリアのみ対象
            int mikoID = data.Value.mikoId;
            int mikoLv = data.Value.mikoLv;
            int love = PlayerParam.instance().getMikoLove()[mikoID].level;
            // Uses the same gate as isSubOpen, but an area is added only for a quest not yet
            // kCleared. The badge therefore shows while any unlocked, visible sub quest is
            // uncleared.
            if (love >= mikoLv && data.Value.isShow(progresses) && !OpenQuestIDList.Contains(data.Value.areaId)) {
              // クエスト進行状況
              game.data.types.QuestStatus status = ISingleton<QuestProgress>.instance().getProgress(data.Value.id);
              
              // 進行状況取得
              bool isClear = false;
              if(status == game.data.types.QuestStatus.kCleared) {
                isClear = true;
              }
  
              // 1つでも未クリアがあれば対象になる
              if(isClear == false) {
                OpenQuestIDList.Add(data.Value.areaId);
              }
            }
          }
          
          
          if(OpenQuestIDList.Count > 0) {
            return true;
          } else {
            return false;
          }
        }
        
        public void initAreaLabelAll()
        {
          // The sub, event and boss initializers have empty bodies, so only scenario labels are
          // created.
          areaLabelList_ = new List<GameObject>();
          initAreaLabelScenario();
          initAreaLabelSub();
          initAreaLabelEvent();
          initAreaLabelBoss();
        }
        
        private void initNaviButton()
        {
          // Only elements 0 and 1 have their badge cleared here; subInitialize controls element 2.
          // Each element needs a child named badge.
          GameObject badgeScenario = naviParentList_[0].transform.FindChild("badge").gameObject;
          badgeScenario.SetActive(false);
          
          GameObject badgeEvent = naviParentList_[1].transform.FindChild("badge").gameObject;
          badgeEvent.SetActive(false);
        }
        
        private void initAreaLabelScenario()
        {
          var progress = ISingleton<QuestProgress>.instance();
          
          int lastClearedQuestWorldId;
          int lastClearedQuestAreaId;
          int lastClearedQuestId;
          // The returned flag and the world id are the only outputs used below; the area and quest
          // ids are ignored.
          var isAllClear = progress.getNextQuest(out lastClearedQuestWorldId, out lastClearedQuestAreaId, out lastClearedQuestId);
          
          var progresses = progress.getProgresses();
          if (progresses == null)
            progresses = new Dictionary<string, object>();
      
          var datalist = MasterParam.instance().GetMasterQuestData();
          // Worlds with an id above that world id get no label. The world equal to it is shown as
          // next unless everything is cleared, in which case it is checked like the rest.
          foreach (var data in Range.array(datalist))
          {
            // クリア済み以降はラベル非表示
            if (data.value.Value.id > lastClearedQuestWorldId)
              continue;
            
            GameObject areaLabel = Instantiate(areaLabelPrefab_, new Vector3(0f, 0f, 0f), Quaternion.identity) as GameObject;
            areaLabel.transform.parent = scrollViewParent_.transform;
            // The master y is negated when placed: a world at (300, 200) lands at local (300,
            // -200).
            areaLabel.transform.localPosition = new Vector3(data.value.Value.x, -data.value.Value.y, 0f);
            areaLabel.transform.localScale = Vector3.one;
            areaLabelList_.Add(areaLabel);
            
            // コールバック設定
            AreaLabelIconParam areaLabelIconParam = areaLabel.AddComponent<AreaLabelIconParam>();
            // The dictionary key, not Value.id, is stored here, and onAreaLabelButtonPressed
            // delivers it as worldID.
            areaLabelIconParam.id_ = data.value.Key;
            areaLabelIconParam.areaStatus_ = UiMapArea.AreaStatus.kScenario;
            
            // 最終クリア
            if(lastClearedQuestWorldId == data.value.Value.id && !isAllClear) {
              updateAreaLabelNext(data.value.Value, areaLabel);
            }
            // クリア
            else {
              bool isClear = true;
              foreach (var area in data.value.Value.areas)
              {
                // クエスト進行状況
                foreach(var quest in area.quests) {
                  object val;
                  // A world counts as cleared unless some quest has a recorded status other than
                  // kCleared; quests with no entry do not block it. {"101": cleared} with quest
                  // 102 missing still clears the world. Each stored value must be a boxed int, or
                  // the cast throws.
                  if (progresses.TryGetValue (quest.id.ToString(), out val) && (int)val != game.data.types.QuestStatusOperator.toInt(game.data.types.QuestStatus.kCleared)) {
                    isClear = false;
                    break;
                  }
                }
                if(!isClear) {
                  break;
                }
              }
              
              // クリア
              if(isClear) {
                // Only cleared worlds get a name and callback here; a reached but uncleared world
                // keeps the prefab's default label with no button wired.
                updateAreaLabelClear(data.value.Value, areaLabel);
              }
              // 非表示
              else {
                // 何もしない
              }
            }
          }
        }
        
        private void initAreaLabelSub()
        {
        }
        
        private void initAreaLabelEvent()
        {
        }
        
        private void initAreaLabelBoss()
        {
        }
        
        private void updateAreaLabelClear(QuestWorldData quest, GameObject areaLabel)
        {
          AreaLabelIconParam areaLabelIconParam = areaLabel.GetComponent<AreaLabelIconParam>();
  
          // Both lines are hidden first so that exactly one ends up active: line_02 for kBoss,
          // otherwise line_01, which is what every label from initAreaLabelScenario gets.
          var objMapLine = areaLabel.transform.FindChild("ui_map_line_01").gameObject;
          objMapLine.SetActive(false);
          
          var objMapLine02 = areaLabel.transform.FindChild("ui_map_line_02").gameObject;
          objMapLine02.SetActive(false);
          
          
          var objNext = areaLabel.transform.FindChild("txt_next").gameObject;
          // This is the only difference from updateAreaLabelNext, which shows txt_next instead.
          objNext.SetActive(false);
          
          var objName = areaLabel.transform.FindChild("txt_map_name").gameObject;
          var labelName = objName.GetComponent<UILabel>();
          labelName.text = quest.name;
          
          
          var mapLineUsed = (areaLabelIconParam.areaStatus_  == UiMapArea.AreaStatus.kBoss) ? objMapLine02 : objMapLine;
          mapLineUsed.SetActive(true);
          
        		UIButton button = mapLineUsed.GetComponent<UIButton>();
        		// The active line's button calls onAreaLabelButtonPressed with this label's
        		// AreaLabelIconParam. A zero duration makes its color change immediate.
        		setButtonCallback(button, "onAreaLabelButtonPressed", areaLabelIconParam, 1);
        		button.duration = 0f;
        		
        		// UIDragScrollView lets a drag that starts on the label scroll the map.
        		UIDragScrollView scroll = mapLineUsed.AddComponent<UIDragScrollView>();
       }
       
       private void updateAreaLabelNext(QuestWorldData quest, GameObject areaLabel)
       {
          AreaLabelIconParam areaLabelIconParam = areaLabel.GetComponent<AreaLabelIconParam>();
  
          var objMapLine = areaLabel.transform.FindChild("ui_map_line_01").gameObject;
          objMapLine.SetActive(false);
          
          var objMapLine02 = areaLabel.transform.FindChild("ui_map_line_02").gameObject;
          objMapLine02.SetActive(false);
          
          
          var objNext = areaLabel.transform.FindChild("txt_next").gameObject;
          // Shows txt_next; otherwise the steps match updateAreaLabelClear.
          objNext.SetActive(true);
          
          var objName = areaLabel.transform.FindChild("txt_map_name").gameObject;
          var labelName = objName.GetComponent<UILabel>();
          labelName.text = quest.name;
          
          
          var mapLineUsed = (areaLabelIconParam.areaStatus_  == UiMapArea.AreaStatus.kBoss) ? objMapLine02 : objMapLine;
          mapLineUsed.SetActive(true);
          
        		UIButton button = mapLineUsed.GetComponent<UIButton>();
        		setButtonCallback(button, "onAreaLabelButtonPressed", areaLabelIconParam, 1);
        		button.duration = 0f;
        		
        		UIDragScrollView scroll = mapLineUsed.AddComponent<UIDragScrollView>();
       }
        
        private void updateMapCursol()
        {
          Vector3 tmpMapCoord = scrollViewParent_.transform.localPosition;
          // Scroll x 2 maps to cursor x 0 and scroll x -1392 to 118; scroll y -49 maps to cursor y
          // 0 and scroll y 1045 to -84. At the start position (-190, 553) the cursor sits near
          // (16.25, -46.22).
          float cursolX = (tmpMapCoord.x - kScrollOfsetx) / kScrollWidth * kMapCursolWidth;
          float cursolY = (tmpMapCoord.y - kScrollOfsety) / kScrollHeight * kMapCursolHeight;
          Vector3 cursolPos = new Vector3(cursolX, cursolY, 0f);
          
          mapCursorParent_.transform.localPosition = cursolPos;
        }
      }
    }
  }
}
