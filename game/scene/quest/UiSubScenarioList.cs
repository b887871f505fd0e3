using UnityEngine;
using System.Collections.Generic;
using game.data;
namespace game.scene.quest
{
	/// <summary>
	/// Side-story (外伝) list: one row per side-story area that holds at least one quest the
	/// player can take, by the same rule that opens the map's side-story button.
	/// </summary>
	public class UiSubScenarioList : game.common.SceneBase<UiSubScenarioList>
	{
		public static readonly game.common.SceneName moniker = "ui_sub_scenario_list";


		protected override bool isRequireResident
		{	get { return false; } }


		[SerializeField] UIPanel scrollView_;
		[SerializeField] GameObject scrollItem_;


		protected override void onStart(game.common.delivery.Parcels parcels)
		{
			Dictionary<string, object> progresses = game.common.ISingleton<game.save.QuestProgress>.instance().getProgresses() ?? new Dictionary<string, object>();
			Dictionary<int, QuestAreaData> areas = MasterParam.instance().GetMasterSubQuestAreaList();
			List<GameObject> objects = new List<GameObject>();
			int index = 0;
			foreach (KeyValuePair<int, QuestAreaData> area in areas)
			{
				bool isOpen = false;
				foreach (QuestData quest in area.Value.subQuests)
				{
					if (isOpenQuest(quest, progresses))
					{
						isOpen = true;
						break;
					}
				}
				if (!isOpen)
				{
					continue;
				}

				GameObject tmpObj = UnityEngine.Object.Instantiate(scrollItem_) as GameObject;
				game.util.Utility.setLayer(tmpObj, this.scrollView_.transform.gameObject.layer);
				objects.Add(tmpObj);
				tmpObj.transform.parent = scrollView_.transform;
				tmpObj.transform.localScale = UnityEngine.Vector3.one;
				tmpObj.transform.localPosition = new Vector3(-138f, 80 + index * -110, 0f);

				EventListItem areaList = tmpObj.GetComponent<EventListItem>();
				if (areaList != null)
				{
					areaList.id = area.Value.id;
					areaList.setInfo(area.Value.name, area.Value.text);
					areaList.setCallback(this, "onItemPressed");
				}
				index += 1;
			}

			StartCoroutine(fadeInObjects(objects, new Vector2(200f, 0f), 0.2f, 0.5f, 0.05f));

			NGUITools.UpdateWidgetCollider(scrollView_.gameObject);

			createButtonGuarderToBack();
			createBlackFade();
		}


		/// <summary>
		/// A side quest is open when it is shown by its conditions and the player's bond with its
		/// maiden has reached the quest's level (as UiMapArea.isSubOpen).
		/// </summary>
		public static bool isOpenQuest(QuestData quest, Dictionary<string, object> progresses)
		{
			int haveMikoLv = PlayerParam.instance().getMikoLove()[quest.mikoId].level;
			return haveMikoLv >= quest.mikoLv && quest.isShow(progresses);
		}


		protected override void onUpdate()
		{
		}

		protected override void onLeave()
		{
		}

		public void onBackButtonPressed()
		{
			removeDestroySceneObject();
			destroySceneObject();
		}

		public void onItemPressed(EventListItem item)
		{
			game.common.delivery.Parcels p = new game.common.delivery.Parcels();
			p.add(game.common.delivery.Parcel.create<int>("areaID", item.id));
			delivery(UiSubQuestList.moniker, p);

			switchDialog(UiSubQuestList.moniker);
		}
	}
}
