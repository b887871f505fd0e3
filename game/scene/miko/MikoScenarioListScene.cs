/*
 * Builds the scenario replay list: a three-level drill-down for the main story (chapter, story,
 * part) and for sub scenarios (character, story, part), with one row per entry. init reads quest
 * progress to find the furthest cleared main quest and collects cleared sub quests, then every
 * button handler changes scenarioType_ and the selected indices and calls setupScenarioObjectAll
 * to rebuild the rows. Each rebuild gets its titles from getScenarioTitleList and asks
 * NewContentSaveData whether a row's quests are new. Quest ids are computed by arithmetic on the
 * selected indices: main quests use world*30 + area*5 + part, and sub quests use 30000 +
 * character*100 + offset. Choosing a final part clears its new flag and hands chapter, story and
 * part to AdventureScene.
 */
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.data;
using game.data.types;
using game.save;
using game.scene.adventure;
using game.util;
using UnityEngine;

namespace game.scene.miko
{
	public class MikoScenarioListScene : SceneBase<MikoScenarioListScene>
	{
		/// <summary>
		/// Scene key used by other scenes and by goNextScene, which passes it under "nextScene" to
		/// AdventureScene.
		/// </summary>
		public static readonly SceneName moniker = (SceneName)"mikoScenarioListScene";

		/// <summary>
		/// The current drill-down level; the Main levels read master quest data and the Sub levels
		/// read the cleared lists built in init.
		/// </summary>
		enum kScenarioType
		{
			MainScenarioChapter,
			MainScenarioStory,
			MainScenarioPart,
			SubScenarioChara,
			SubScenarioStory,
			SubScenarioPart
		}

		[SerializeField]
		GameObject scenarioWakuPrefab_;
		[SerializeField]
		GameObject episordWakuPrefab_;
		[SerializeField]
		GameObject scrollViewParent_;
		[SerializeField]
		GameObject tubMainScenarioParent_;
		[SerializeField]
		GameObject tubSubScenarioParent_;
		[SerializeField]
		List<Sprite> tubButtonSprite_;
		[SerializeField]
		GameObject scrollViewInPanelParent_;

		kScenarioType scenarioType_;

		/// <summary>
		/// Row objects currently shown; setupScenarioObjectAll destroys and refills this list on
		/// every rebuild.
		/// </summary>
		List<GameObject> scenarioWakuList_;

		/// <summary>
		/// Keyed by mikoId with a display title; filled once in init from cleared sub quests only.
		/// </summary>
		Dictionary<int, string> subScenarioClearCharaList_;
		/// <summary>
		/// Keyed by sub quest id with the quest name; getSubScenarioTitleList filters it by
		/// character.
		/// </summary>
		Dictionary<int, string> subScenarioClearStoryList_;

		/// <summary>
		/// Selected entry ids at each level. For the main story, -1 in selectWorldIndex_ means the
		/// prologue; for sub scenarios it holds the mikoId.
		/// </summary>
		int selectWorldIndex_;
		int selectAreaIndex_;
		int selectQuestIndex_;

		/// <summary>
		/// Furthest cleared main quest position, worked out in init and used to limit which
		/// chapters, stories and episodes are listed.
		/// </summary>
		int nowWorldId_;
		int nowAreaId_;
		int nowQuestId_;

		/// <summary>
		/// Local position of the first row; each following row sits 120 units lower.
		/// </summary>
		Vector3 kWakuObjStart = new Vector3(-124, 24, 0);

		NewContentSaveData newContent_;

		protected override bool isRequireResident
		{
			get
			{
				return true;
			}
		}

		protected override string bgm
		{
			get
			{
				return "coach";
			}
		}

		/// <summary>
		/// Optionally plays a voice named in the parcels, then calls init; newContent_ is set first
		/// because init rebuilds rows that read it.
		/// </summary>
		protected override void onStart(Parcels parcels)
		{
			string voiceName = string.Empty;
			if (parcels != null)
			{
				Parcel voice_param = parcels.get("voiceName");
				voiceName = voice_param.obtain(string.Empty);
				if (voiceName != string.Empty)
				{
					// The saved voice setting is divided by 5 to get a volume, so a setting of 5
					// plays at 1.0 and 0 is silent.
					daltalor.SDSoundManager.PlayingParameter param = new daltalor.SDSoundManager.PlayingParameter()
						.setVolume(SaveData.instance().voice / 5.0f)
						.setTag(voiceName);
					playExternalSound(voiceName, param);
				}
			}

			newContent_ = ISingleton<NewContentSaveData>.instance();

			init();
		}

		/// <summary>
		/// Runs every frame so the drop collider keeps up with the scroll; for example a
		/// clipOffset.y of 100 puts the center at y -121.
		/// </summary>
		protected override void onUpdate()
		{
			UIPanel scrollViewPanel = scrollViewParent_.GetComponent<UIPanel>();
			BoxCollider scrollViewInCollider = scrollViewInPanelParent_.GetComponent<BoxCollider>();

			float offset = scrollViewPanel.clipOffset.y; //スクロールによってclipOffsetの値は上下する
			Vector3 scrollViewInCenterPos = new Vector3(156, -221 + offset, 0); //clipOffsetの値分だけ、ドロップ領域の位置を調整すると指と吸着しているように見せる
			scrollViewInCollider.center = scrollViewInCenterPos;
		}

		protected override void onLeave()
		{
		}

		/// <summary>
		/// Moves up one level, or leaves for MikoTopScene from either top level, then rebuilds the
		/// rows for the new level.
		/// </summary>
		public void onBackButtonPressed()
		{
			switch (scenarioType_)
			{
				case kScenarioType.MainScenarioChapter:
					{
						changeScene(MikoTopScene.moniker);
					}
					break;
				case kScenarioType.MainScenarioStory:
					{
						scenarioType_ = kScenarioType.MainScenarioChapter;
					}
					break;
				case kScenarioType.MainScenarioPart:
					{
						// The prologue skips the story level on the way in
						// (onScenarioButtonPressed), so going back skips it too.
						if (selectWorldIndex_ < 0)
						{
							scenarioType_ = kScenarioType.MainScenarioChapter;
						}
						else
						{
							scenarioType_ = kScenarioType.MainScenarioStory;
						}
					}
					break;
				case kScenarioType.SubScenarioChara:
					{
						changeScene(MikoTopScene.moniker);
					}
					break;
				case kScenarioType.SubScenarioStory:
					{
						scenarioType_ = kScenarioType.SubScenarioChara;
					}
					break;
				case kScenarioType.SubScenarioPart:
					{
						scenarioType_ = kScenarioType.SubScenarioStory;
					}
					break;
			}

			setupScenarioObjectAll();
		}

		/// <summary>
		/// Rows are rebuilt only when the level changes, but the tabs are restyled every time; init
		/// also calls this to style the tabs at start.
		/// </summary>
		public void onMainScenarioButtonPressed()
		{
			if (scenarioType_ != kScenarioType.MainScenarioChapter)
			{
				scenarioType_ = kScenarioType.MainScenarioChapter;
				setupScenarioObjectAll();
			}
			setupTub();
		}

		public void onSubScenarioButtonPressed()
		{
			if (scenarioType_ != kScenarioType.SubScenarioChara)
			{
				scenarioType_ = kScenarioType.SubScenarioChara;
				setupScenarioObjectAll();
			}
			setupTub();
		}

		/// <summary>
		/// Stores the pressed row's id as the selection for the current level and moves one level
		/// down; at a Part level it starts the adventure instead.
		/// </summary>
		public void onScenarioButtonPressed(IconParam iconParam)
		{
			switch (scenarioType_)
			{
				case kScenarioType.MainScenarioChapter:
					{
						// The prologue row has id -1, so it jumps straight to the episode list.
						if (iconParam.id_ < 0)
						{
							scenarioType_ = kScenarioType.MainScenarioPart;
						}
						else
						{
							scenarioType_ = kScenarioType.MainScenarioStory;
						}
						selectWorldIndex_ = iconParam.id_;
					}
					break;
				case kScenarioType.MainScenarioStory:
					{
						scenarioType_ = kScenarioType.MainScenarioPart;
						selectAreaIndex_ = iconParam.id_;
					}
					break;
				case kScenarioType.MainScenarioPart:
					{
						selectQuestIndex_ = iconParam.id_;

						// 決定
						goNextScene();
					}
					break;
				case kScenarioType.SubScenarioChara:
					{
						scenarioType_ = kScenarioType.SubScenarioStory;
						selectWorldIndex_ = iconParam.id_;
					}
					break;
				case kScenarioType.SubScenarioStory:
					{
						scenarioType_ = kScenarioType.SubScenarioPart;
						selectAreaIndex_ = iconParam.id_;
					}
					break;
				case kScenarioType.SubScenarioPart:
					{
						selectQuestIndex_ = iconParam.id_;

						// 決定
						goNextScene();
					}
					break;
			}

			setupScenarioObjectAll();
		}

		/// <summary>
		/// Resets to the main chapter list, works out the furthest cleared main quest and the
		/// cleared sub scenarios, then builds the first view.
		/// </summary>
		void init()
		{
			scenarioType_ = kScenarioType.MainScenarioChapter; // 初期は本編チャプター一覧
			scenarioWakuList_ = new List<GameObject>();

			selectWorldIndex_ = 0;
			selectAreaIndex_ = 0;
			selectQuestIndex_ = 0;

			// 進捗データから一番先頭のまだクリアしていないクエストを取得する
			QuestProgress progress = ISingleton<QuestProgress>.instance();
			int nextWorldId;
			int nextAreaId;
			int nextQuestId;
			progress.getNextQuest(out nextWorldId, out nextAreaId, out nextQuestId);

			Debug.Log("nextWorldId_ = " + nextWorldId);
			Debug.Log("nextAreaId_ = " + nextAreaId);
			Debug.Log("nextQuestId_ = " + nextQuestId);

			nowWorldId_ = nextWorldId;
			nowAreaId_ = nextAreaId;
			nowQuestId_ = nextQuestId;

			// Steps back one quest when the next quest is not yet cleared. For example next quest
			// 11 in area 3 of world 1 becomes quest 10; since 10 % 5 == 0 the area drops to 2, and
			// since 2 % 6 != 0 the world stays 1.
			if (progress.getProgress(nextQuestId) != QuestStatus.kCleared)
			{
				// 現在開放されているクエストがまだクリアしていない場合、一つ前のクエストからワールドIDなどを算出する
				if (nowQuestId_ > 1)
				{
					nowQuestId_ = nowQuestId_ - 1;
					if (nowQuestId_ % 5 == 0)
					{
						nowAreaId_ = nowAreaId_ - 1;
						if (nowAreaId_ % 6 == 0)
						{
							nowWorldId_ = nowWorldId_ - 1;
						}
					}
				}
				else
				{
					// プロローグ１クリア前
					nowWorldId_ = 0;
					nowAreaId_ = 0;
					nowQuestId_ = 0;
				}
			}

			// サブシナリオ：クリア済みキャラ一覧作成
			subScenarioClearCharaList_ = new Dictionary<int, string>();
			subScenarioClearStoryList_ = new Dictionary<int, string>();

			Dictionary<int, QuestData> subQuestList = MasterParam.instance().GetSubMasterQuestList();
			// Only cleared sub quests are kept; the first cleared quest for each mikoId creates
			// that character's title, and later ones add only their story entry.
			foreach (var val in subQuestList)
			{
				QuestStatus status = ISingleton<QuestProgress>.instance().getProgress(val.Value.id);
				if (status == QuestStatus.kCleared)
				{
					int mikoId = val.Value.mikoId;

					if (subScenarioClearCharaList_.ContainsKey(mikoId) == false)
					{
						// 未取得
						// 登場キャラ名を取得
						var charaName = MasterParam.instance().GetMasterShrineData().shrine[mikoId].mikoName;

						// 表示用テキストを生成："サブシナリオ【キャラ名】"
						string title = "サブシナリオ【" + charaName + "】";

						// リストに追加
						subScenarioClearCharaList_.Add(mikoId, title);
					}

					if (subScenarioClearStoryList_.ContainsKey(val.Value.id) == false)
					{
						subScenarioClearStoryList_.Add(val.Value.id, val.Value.name);
					}
				}
			}

			setupScenarioObjectAll();
			onMainScenarioButtonPressed();
		}

		/// <summary>
		/// Destroys the old rows, builds one row per title in getScenarioTitleList order, sets each
		/// row's new badge and lock state, stacks the rows 120 units apart, and then resets the
		/// scroll and fades the rows in.
		/// </summary>
		void setupScenarioObjectAll()
		{
			if (scenarioWakuList_.Count > 0)
			{
				foreach (GameObject obj in scenarioWakuList_)
				{
					GameObject.Destroy(obj);
				}
				scenarioWakuList_.Clear();
			}

			Dictionary<int, string> scenarioTitleList = getScenarioTitleList();

			int index = 0;
			foreach (int id in scenarioTitleList.Keys)
			{
				string title = scenarioTitleList[id];
				GameObject wakuObj = Instantiate(scenarioWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;

				// 新規かどうかを取得
				bool isNew = false;
				if (scenarioType_ == kScenarioType.MainScenarioPart)
				{
					if (selectWorldIndex_ < 0)
					{
						// プロローグ
						isNew = newContent_.isNewMainScenario(id);
					}
					else
					{
						// For example world 1, area 2, episode id 3 checks quest 1*30 + 2*5 + 3 =
						// 43.
						int nowQuestId = selectWorldIndex_ * 30 + selectAreaIndex_ * 5 + id;
						isNew = newContent_.isNewMainScenario(nowQuestId);
					}
				}
				else if (scenarioType_ == kScenarioType.MainScenarioStory)
				{
					// Stories before the furthest point check four quests. A story at or past the
					// furthest point checks only as many as that point allows; for example
					// nowQuestId_ 13 gives (13-1) % 5 == 2, so only max 2 quests are checked.
					int max = 4;
					if (selectWorldIndex_ >= nowWorldId_ - 1 &&
					    id >= nowAreaId_ - 1)
					{
						switch ((nowQuestId_ - 1) % 5)
						{
							case 0:
							case 1:
								max = 1;
								break;
							case 2:
							case 3:
								max = 2;
								break;
							case 4:
								max = 4;
								break;
						}
					}

					for (int ii = 0; ii < max; ii++)
					{
						int nowQuestId = selectWorldIndex_ * 30 + id * 5 + ii;
						isNew = newContent_.isNewMainScenario(nowQuestId);
						if (isNew)
						{
							break;
						}
					}
				}
				else if (scenarioType_ == kScenarioType.MainScenarioChapter)
				{
					if (id < 0)
					{
						// The prologue row covers quest ids -2 and -1, the same ids listed at its
						// part level.
						for (int ii = -2; ii < 0; ii++)
						{
							isNew = newContent_.isNewMainScenario(ii);
							if (isNew)
							{
								break;
							}
						}
					}
					else
					{
						// Earlier chapters check all six stories; the current chapter checks only
						// stories below nowAreaId_ - 1, using the same per-story quest limit as
						// the story level.
						int max = 6;
						if (id >= nowWorldId_ - 1)
						{
							max = nowAreaId_ - 1;
						}
						for (int jj = 0; jj < max; jj++)
						{
							int ii_max = 4;
							if (jj >= nowAreaId_ - 1)
							{
								switch ((nowQuestId_ - 1) % 5)
								{
									case 0:
									case 1:
										ii_max = 1;
										break;
									case 2:
									case 3:
										ii_max = 2;
										break;
									case 4:
										ii_max = 4;
										break;
								}
							}

							for (int ii = 0; ii < ii_max; ii++)
							{
								int nowQuestId = id * 30 + jj * 5 + ii;
								isNew = newContent_.isNewMainScenario(nowQuestId);
								if (isNew)
								{
									break;
								}
							}
							if (isNew)
							{
								break;
							}
						}
					}
				}
				else if (scenarioType_ == kScenarioType.SubScenarioChara)
				{
					// Checks ids from 30000 + mikoId*100 + 1 upward; for example mikoId 3 with two
					// cleared stories checks 30301 to 30304.
					for (int ii = 0; ii < subScenarioClearStoryList_.Count * 2; ii++)
					{
						int nowQuestId = id * 100 + 30000 + ii + 1;
						isNew = newContent_.isNewMainScenario(nowQuestId);
						if (isNew)
						{
							break;
						}
					}
				}
				else if (scenarioType_ == kScenarioType.SubScenarioStory)
				{
					for (int ii = 0; ii < 2; ii++)
					{
						// Each sub story spans two quest ids; for example character 3 and story
						// key 5 check 30309 and 30310.
						int nowQuestId = selectWorldIndex_ * 100 + 30000 + (id - 1) * 2 + ii + 1;
						isNew = newContent_.isNewMainScenario(nowQuestId);
						if (isNew)
						{
							break;
						}
					}
				}
				else if (scenarioType_ == kScenarioType.SubScenarioPart)
				{
					int nowQuestId = selectWorldIndex_ * 100 + 30000 + (selectAreaIndex_ - 1) * 2 + id + 1;
					isNew = newContent_.isNewMainScenario(nowQuestId);
				}

				// Titles are split on a full-width space; a first token of "？？？" makes the row
				// locked.
				string[] titels = title.Split('　');
				setupScenarioWaku(wakuObj, id, title, isNew, titels[0] == "？？？");

				Utility.setLayer(wakuObj, scrollViewParent_.layer);
				wakuObj.transform.parent = scrollViewParent_.transform;

				Vector3 pos = kWakuObjStart;
				pos.y -= index * 120;

				wakuObj.transform.localPosition = pos;
				wakuObj.transform.localScale = Vector3.one;

				scenarioWakuList_.Add(wakuObj);

				index++;
			}

			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			scrollView.ResetPosition();

			// Fade-in starts after ResetPosition, so the rows animate from the reset scroll
			// position.
			StartCoroutine(fadeInObjects(scenarioWakuList_, new Vector2(200.0f, 0f), 0.2f, 0.0f, 0.05f));
		}

		/// <summary>
		/// A locked row gets no IconParam and no callback and its button is disabled, so pressing
		/// it does nothing.
		/// </summary>
		void setupScenarioWaku(GameObject obj, int id, string title, bool isNew, bool isLock)
		{
			GameObject btnObj = obj.transform.FindChild("leader_w").gameObject;
			UIButton button = btnObj.GetComponent<UIButton>();
			if (isLock == false)
			{
				IconParam param = btnObj.AddComponent<IconParam>();
				param.id_ = id;
				setButtonCallback(button, "onScenarioButtonPressed", param);
			}
			else
			{
				button.enabled = false;
			}

			GameObject textTitle = obj.transform.FindChild("scenario_title").gameObject;
			UILabel labelTitle = textTitle.GetComponent<UILabel>();
			labelTitle.text = title;

			GameObject txtNew = obj.transform.FindChild("txt_new").gameObject;
			txtNew.SetActive(isNew);

			GameObject objLock = obj.transform.FindChild("ui_lock_icon").gameObject;
			objLock.SetActive(isLock);
		}

		void setupEpisordWaku(GameObject obj, int id, string title, string info, bool isNew)
		{
			GameObject btnObj = obj.transform.FindChild("leader_w").gameObject;
			IconParam param = btnObj.AddComponent<IconParam>();
			param.id_ = id;
			UIButton button = btnObj.GetComponent<UIButton>();
			setButtonCallback(button, "onScenarioButtonPressed", param);

			GameObject textTitle = obj.transform.FindChild("quest_title").gameObject;
			UILabel labelTitle = textTitle.GetComponent<UILabel>();
			labelTitle.text = title;

			GameObject textInfo = obj.transform.FindChild("quest_txt").gameObject;
			UILabel labelInfo = textInfo.GetComponent<UILabel>();
			labelInfo.text = info;

			GameObject txtNew = obj.transform.FindChild("txt_next").gameObject;
			txtNew.SetActive(isNew);
		}

		/// <summary>
		/// The selected tab gets sprite 0, depths 8 and 9, and its label at y -33; the other tab
		/// gets sprite 1, depths 6 and 7, and y -41. tubButtonSprite_ needs at least two entries.
		/// </summary>
		void setupTub()
		{
			if ((scenarioType_ == kScenarioType.MainScenarioChapter) ||
			    (scenarioType_ == kScenarioType.MainScenarioStory) ||
			    (scenarioType_ == kScenarioType.MainScenarioPart))
			{
				UI2DSprite spriteParentMain = tubMainScenarioParent_.GetComponent<UI2DSprite>();
				spriteParentMain.sprite2D = tubButtonSprite_[0];
				spriteParentMain.depth = 8;

				GameObject spriteObjMain = tubMainScenarioParent_.transform.FindChild("tub_txt").gameObject;
				UILabel spriteLabelMain = spriteObjMain.GetComponent<UILabel>();
				spriteLabelMain.depth = 9;

				spriteObjMain.transform.localPosition = new Vector3(93, -33, 0);

				UI2DSprite spriteParentSub = tubSubScenarioParent_.GetComponent<UI2DSprite>();
				spriteParentSub.sprite2D = tubButtonSprite_[1];
				spriteParentSub.depth = 6;

				GameObject spriteObjSub = tubSubScenarioParent_.transform.FindChild("tub_txt").gameObject;
				UILabel spriteLabelSub = spriteObjSub.GetComponent<UILabel>();
				spriteLabelSub.depth = 7;

				spriteObjSub.transform.localPosition = new Vector3(93, -41, 0);
			}
			else
			{
				UI2DSprite spriteParentMain = tubMainScenarioParent_.GetComponent<UI2DSprite>();
				spriteParentMain.sprite2D = tubButtonSprite_[1];
				spriteParentMain.depth = 6;

				GameObject spriteObjMain = tubMainScenarioParent_.transform.FindChild("tub_txt").gameObject;
				UILabel spriteLabelMain = spriteObjMain.GetComponent<UILabel>();
				spriteLabelMain.depth = 7;

				spriteObjMain.transform.localPosition = new Vector3(93, -41, 0);

				UI2DSprite spriteParentSub = tubSubScenarioParent_.GetComponent<UI2DSprite>();
				spriteParentSub.sprite2D = tubButtonSprite_[0];
				spriteParentSub.depth = 8;

				GameObject spriteObjSub = tubSubScenarioParent_.transform.FindChild("tub_txt").gameObject;
				UILabel spriteLabelSub = spriteObjSub.GetComponent<UILabel>();
				spriteLabelSub.depth = 9;

				spriteObjSub.transform.localPosition = new Vector3(93, -33, 0);
			}
		}

		Dictionary<int, string> getScenarioTitleList()
		{
			if ((scenarioType_ == kScenarioType.MainScenarioChapter) ||
			    (scenarioType_ == kScenarioType.MainScenarioStory) ||
			    (scenarioType_ == kScenarioType.MainScenarioPart))
			{
				return getMainScenarioTitleList();
			}

			return getSubScenarioTitleList();
		}

		/// <summary>
		/// Returns id-to-title pairs for the current main level; the ids become the rows' IconParam
		/// ids and so the next selection index.
		/// </summary>
		Dictionary<int, string> getMainScenarioTitleList()
		{
			string[] storyChapterNum = { "第一話", "第二話", "第三話", "第四話" };
			string[] worldChapterNum = { "第一章", "第二章", "第三章", "第四章", "第五章", "第六章" };
			string[] episordStr = { "エピソード１", "エピソード２", "エピソード３", "エピソード４" };

			Dictionary<int, string> list = new Dictionary<int, string>();

			switch (scenarioType_)
			{
				case kScenarioType.MainScenarioChapter:
					{
						// プロローグは最初から登録
						int prologueId = -1;
						list.Add(prologueId, "プロローグ");

						// Chapters are keyed world.id - 1 and listed up to nowWorldId_ - 1;
						// worldId indexes a four-entry array, so it must stay within 0 to 3.
						foreach (int id in MasterParam.instance().GetMasterQuestData().Keys)
						{
							QuestWorldData world = MasterParam.instance().GetMasterQuestData()[id];

							int worldId = world.id - 1;
							if ((nowWorldId_ - 1) >= worldId)
							{
								list.Add(worldId, storyChapterNum[worldId] + "　" + world.name);
							}
						}
					}
					break;
				case kScenarioType.MainScenarioStory:
					{
						foreach (int id in MasterParam.instance().GetMasterQuestAreaList().Keys)
						{
							QuestAreaData area = MasterParam.instance().GetMasterQuestAreaList()[id];

							if ((selectWorldIndex_ + 1) == area.worldId)
							{
								// 現在開放されているタブまで
								if (nowAreaId_ >= area.id)
								{
									// Stories are keyed by position within the chapter; for
									// example area.id 8 gives key 1.
									int areaId = (area.id - 1) % 6;
									list.Add(areaId, worldChapterNum[areaId] + "　" + area.name);
								}
							}
						}
					}
					break;
				case kScenarioType.MainScenarioPart:
					{
						if (selectWorldIndex_ < 0)
						{
							// プロローグ
							list.Add(-2, episordStr[0]);
							list.Add(-1, episordStr[1]);
						}
						else
						{
							// Lists all four episodes once the whole story is behind the furthest
							// cleared quest. Otherwise the count comes from nowQuestId_ % 5: for
							// example base 30 and nowQuestId_ 33 fail 35 <= 33, and 33 % 5 == 3
							// lists two episodes.
							int questId = selectWorldIndex_ * 30 + selectAreaIndex_ * 5;

							// 現在開放されているエピソードまで
							if ((questId + 5) <= nowQuestId_)
							{
								for (int ii = 0; ii < 4; ii++)
								{
									list.Add(ii, episordStr[ii]);
								}
							}
							else
							{
								if ((nowQuestId_ % 5) < 3)
								{
									list.Add(0, episordStr[0]);
								}
								else if ((nowQuestId_ % 5) < 5)
								{
									list.Add(0, episordStr[0]);
									list.Add(1, episordStr[1]);
								}
							}
						}
					}
					break;
				default:
					break;
			}

			return list;
		}

		/// <summary>
		/// At the character level this returns the cached dictionary itself rather than a copy.
		/// </summary>
		Dictionary<int, string> getSubScenarioTitleList()
		{
			Dictionary<int, string> list = new Dictionary<int, string>();

			switch (scenarioType_)
			{
				case kScenarioType.SubScenarioChara:
					{
						// クリア済みタブ一覧
						list = subScenarioClearCharaList_;
					}
					break;
				case kScenarioType.SubScenarioStory:
					{
						// クリア済みタイトル一覧
						foreach (int questId in subScenarioClearStoryList_.Keys)
						{
							// A sub quest id encodes its character; for example 30305 gives world
							// 3 and list key 5.
							int worldId = (questId - 30000) / 100;
							if (selectWorldIndex_ == worldId)
							{
								list.Add(questId % 10, subScenarioClearStoryList_[questId]);
							}
						}
					}
					break;
				case kScenarioType.SubScenarioPart:
					{
						// エピソードタブの場合
						string[] episordStr = { "エピソード１", "エピソード２" };
						list.Add(0, episordStr[0]);
						list.Add(1, episordStr[1]);
					}
					break;
				default:
					break;
			}

			return list;
		}

		/// <summary>
		/// Clears the new flag of the chosen quest and saves only when the flag was set, using the
		/// same id formulas as the row badges.
		/// </summary>
		void setupNewSave()
		{
			// まず、新規チェックを更新する
			int id = 0;
			if (selectWorldIndex_ < 0)
			{
				// プロローグ
				id = selectQuestIndex_;
			}
			else if (scenarioType_ == kScenarioType.MainScenarioPart)
			{
				// 本編
				id = selectWorldIndex_ * 30 + selectAreaIndex_ * 5 + selectQuestIndex_;
			}
			else
			{
				// サブシナリオ
				id = 30000 + selectWorldIndex_ * 100 + (selectAreaIndex_ - 1) * 2 + selectQuestIndex_ + 1;
			}
			if (newContent_.isNewMainScenario(id))
			{
				newContent_.clearNewMainScenario(id);
				newContent_.save();
			}
		}

		/// <summary>
		/// Clears the new flag, then passes the selection to AdventureScene. Sub selections are
		/// sent as they are, main ones have 1 added to chapter and story, and the prologue maps to
		/// chapter 1, story 1 and part 26 or 27 (28 plus -2 or -1).
		/// </summary>
		void goNextScene()
		{
			setupNewSave();

			bool isSub = (scenarioType_ == kScenarioType.SubScenarioPart);
			int chapter;
			int story;
			int part;
			if (isSub)
			{
				chapter = selectWorldIndex_;
				story = selectAreaIndex_;
				part = selectQuestIndex_;
			}
			else
			{
				chapter = selectWorldIndex_ + 1;
				story = selectAreaIndex_ + 1;
				part = selectQuestIndex_;
				if (selectWorldIndex_ < 0)
				{
					// プロローグ
					chapter = 1;
					story = 1;
					part = 28 + selectQuestIndex_;
				}
			}

			Parcels parcels = new Parcels();
			parcels.add(Parcel.create("isSubScenario", isSub));
			parcels.add(Parcel.create("chapter", chapter));
			parcels.add(Parcel.create("story", story));
			parcels.add(Parcel.create("part", part));
			parcels.add(Parcel.create("nextScene", moniker));
			// Parcels are delivered before the scene change so AdventureScene receives them on
			// start.
			delivery(AdventureScene.moniker, parcels);
			changeScene(AdventureScene.moniker);
		}
	}
}
