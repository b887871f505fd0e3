/*
 * Lists the open quests of one side-story area. onStart reads "areaID" from the parcels, fetches
 * that area from master data and adds one scroll row for each quest that
 * UiSubScenarioList.isOpenQuest accepts, showing its cleared state and AP. Pressing a row sends
 * questID and questType to the friend window and switches to it. The back button returns to the
 * side-story area list.
 */
using UnityEngine;
using System.Collections.Generic;
using game.data;
namespace game.scene.quest
{
	/// <summary>
	/// Quests of one side-story area ("areaID"); a quest is started through the friend window
	/// with questType 3.
	/// </summary>
	public class UiSubQuestList : game.common.SceneBase<UiSubQuestList>
	{
		public static readonly game.common.SceneName moniker = "ui_sub_quest_list";


		protected override bool isRequireResident
		{	get { return false; } }


		[SerializeField] UIPanel scrollView_;
		[SerializeField] GameObject scrollItem_;

		protected override void onStart(game.common.delivery.Parcels parcels)
		{
			// With null parcels, area 0 is looked up.
			int areaId = 0;
			if (parcels != null)
			{
				areaId = parcels.get("areaID").obtain(0);
			}
			// The area list is a dictionary keyed by area id, so an id missing from master data
			// throws KeyNotFoundException here.
			QuestAreaData area = MasterParam.instance().GetMasterSubQuestAreaList()[areaId];

			// A null progress map is replaced by an empty one, so isOpenQuest always receives a
			// dictionary.
			Dictionary<string, object> progresses = game.common.ISingleton<game.save.QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
			List<QuestData> quests = area.subQuests;
			List<GameObject> objects = new List<GameObject>();
			// index counts only the rows actually shown, so skipped quests leave no gap in the
			// list.
			int index = 0;
			// Last to first, so the last quest of the area is listed at the top.
			for (int i = (quests.Count - 1); i >= 0; i--)
			{
				QuestData data = quests[i];
				if (!UiSubScenarioList.isOpenQuest(data, progresses))
				{
					continue;
				}

				game.data.types.QuestStatus status = game.common.ISingleton<game.save.QuestProgress>.instance().getProgress(data.id);
				// Any status other than kCleared shows the next mark instead of the clear mark.
				bool isClear = (status == game.data.types.QuestStatus.kCleared);

				GameObject tmpObj = UnityEngine.Object.Instantiate(scrollItem_) as GameObject;
				game.util.Utility.setLayer(tmpObj, this.scrollView_.transform.gameObject.layer);
				objects.Add(tmpObj);
				tmpObj.transform.parent = scrollView_.transform;
				tmpObj.transform.localScale = UnityEngine.Vector3.one;
				// Rows step 110 down from y 80: the first shown row is at 80, the second at -30
				// and the third at -140.
				tmpObj.transform.localPosition = new Vector3(-138f, 80 + index * -110, 0f);

				QuestListItem questList = tmpObj.GetComponent<QuestListItem>();
				if (questList != null)
				{
					questList.id = data.id;
					questList.setText(data.text);
					questList.setTitle(data.name);
					questList.setAP(data.ap);
					questList.setClearVisible(isClear);
					questList.setNextVisible(!isClear);
					questList.setCallback(this, "onItemPressed");
					// A quest costing more than the maximum AP is dimmed, as in the other lists.
					if (PlayerParam.instance().maxAP < data.ap)
					{
						tmpObj.GetComponent<UI2DSprite>().color = new Color(0.3f, 0.3f, 0.3f);
					}
				}
				index += 1;
			}

			StartCoroutine(fadeInObjects(objects, new Vector2(200f, 0f), 0.2f, 0.5f, 0.05f));

			// Refits the scroll view's collider to the rows just added, so the new rows can be
			// scrolled.
			NGUITools.UpdateWidgetCollider(scrollView_.gameObject);

			createButtonGuarderToBack();
			createBlackFade();
		}


		protected override void onUpdate()
		{
		}

		protected override void onLeave()
		{
		}

		public void onBackButtonPressed()
		{
			switchDialog(UiSubScenarioList.moniker);
		}

		public void onItemPressed(QuestListItem item)
		{
			playMetaSeYes();

			game.common.delivery.Parcels p = new game.common.delivery.Parcels();
			// item.id is the quest id that was stored on the row when it was built.
			p.add(game.common.delivery.Parcel.create<int>("questID", item.id));
			// questType 3 marks a side-story quest for the friend and party windows.
			p.add(game.common.delivery.Parcel.create<int>("questType", 3));

			delivery(UiQuestFriendWindow2.moniker, p);
			switchDialog(UiQuestFriendWindow2.moniker);
		}
	}
}
