/*
 * Builds the raid quest list for one area. The area's first quest becomes one row, and each entry
 * in the cached raid history becomes another, each reporting presses back here. Rows are cloned
 * from itemBase_, parented under the scroll view, stacked by their widget height and faded in
 * together. Pressing a row forwards its raid id, the selected quest id and the incoming raid boss
 * list to UiQuestFriendWindow2.
 */
namespace game.scene.raid
{
	using game.character;
	using game.common;
	using game.common.delivery;
	using game.data;
	using game.save;
	using game.scene.quest;
	using game.util;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class UiRaidQuestList : SceneBase<UiRaidQuestList>
	{
		public static readonly SceneName moniker = (SceneName)"ui_raid_quest_list";
		
		[SerializeField]
		private UIPanel scrollView_;
		
		[SerializeField]
		private GameObject itemBase_;
		
		/// <summary>
		/// Holds only the dictionary built for the area quest; history entries go into the local
		/// list in onStart.
		/// </summary>
		private List<Dictionary<string, object>> questList_;
		
		private int selectedQuestId_;
		
		private List<RaidBoss> raidList_;
		
		protected override bool isRequireResident
		{
			get
			{
				return false;
			}
		}
		
		protected override void onStart(Parcels parcels)
		{
			this.questList_ = new List<Dictionary<string, object>>();
			Parcel parcel = parcels.get("areaID");
			int areaIndex = parcel.obtain<int>(1);
			Debug.Log("areaId:" + areaIndex);
			// The area index picks an entry of the master raid area list. Only its first quest,
			// that quest's first enemy set and that set's first enemy are used.
			QuestData questData = MasterParam.instance().GetMasterRaidQuestAreaList()[areaIndex].quests[0];
			int ap = questData.ap;
			this.selectedQuestId_ = questData.id;
			Dictionary<string, object>[] history = ISingleton<RaidCacheSaveData>.instance().history;
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			this.raidList_ = parcels.get("list").obtain<List<RaidBoss>>(null);
			QuestEnemyData questEnemyData = questData.enemySets[0].enemies[0];
			this.selectedQuestId_ = questData.id;
			// Rows are described by dictionaries with keys i (enemy id), c (a bool) and L (level).
			// History entries are cast the same way below, so each must carry those keys with int,
			// bool and int values or the cast throws.
			Dictionary<string, object> dictionary = new Dictionary<string, object>
			{
				{
					"i",
					questEnemyData.enemyId
				},
				{
					"c",
					false
				},
				{
					"L",
					questEnemyData.level
				}
			};
			list.Add(dictionary);
			this.questList_.Add(dictionary);
			if (history != null)
			{
				list.AddRange(history);
			}
			List<GameObject> rows = new List<GameObject>();
			int count = list.Count;
			// Iterating from the last entry down to 0 fills rows from the top of the screen
			// downward, which is the order handed to the fade-in.
			for (int i = count - 1; i >= 0; i--)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(this.itemBase_) as GameObject;
				Utility.setLayer(gameObject, this.scrollView_.transform.gameObject.layer);
				rows.Add(gameObject);
				// Index 0 is the area quest; only that row gets the type1 look.
				if (i == 0)
				{
					gameObject.transform.FindChild("ui_raid_quest_type1").gameObject.SetActive(true);
					gameObject.transform.FindChild("ui_raid_quest_type2").gameObject.SetActive(false);
				}
				else
				{
					gameObject.transform.FindChild("ui_raid_quest_type1").gameObject.SetActive(false);
					gameObject.transform.FindChild("ui_raid_quest_type2").gameObject.SetActive(true);
				}
				RaidQuestItem component = gameObject.GetComponent<RaidQuestItem>();
				UIWidget component2 = gameObject.GetComponent<UIWidget>();
				if (component != null && component2 != null)
				{
					component.setCallback(this, "onItemPressed");
					int enemyId = (int)list[i]["i"];
					bool flag = (bool)list[i]["c"];
					int level = (int)list[i]["L"];
					// An enemy id of zero or less is not looked up in the master enemy data; a
					// placeholder name is shown instead.
					string text = (enemyId <= 0) ? "？？？" : MasterParam.instance().GetMasterEnemyData()[enemyId].name_;
					string text2 = "-";
					object obj2;
					if (list[i].TryGetValue("limit", out obj2))
					{
						text2 = Utility.createRemainTimeText((long)obj2);
					}
					// The area quest row shows its AP cost and no boss. History rows show the
					// enemy at its stored level and hide leader_w.
					if (i == 0)
					{
						component.setBossInfo();
						component.setRaidInfo(ap);
					}
					else
					{
						Enemy enemy = new Enemy(enemyId);
						component.setBossInfo(enemy, level);
						component.setRaidInfo();
						gameObject.transform.FindChild("leader_w").gameObject.SetActive(false);
					}
					gameObject.transform.parent = this.scrollView_.transform;
					gameObject.transform.localScale = Vector3.one;
					// The y position is 204 - (height + 10) * (count - i), so the last history
					// entry sits one step below 204 and the area quest at i = 0 sits lowest. With
					// three entries and height 100, i = 2 lands at 94 and i = 0 at -126.
					gameObject.transform.localPosition = new Vector3(-138f, (float)(204 - (component2.height + 10) * (count - i)), 0f);
				}
			}
			base.StartCoroutine(this.fadeInObjects(rows, new Vector2(200f, 0f), 0.2f, 0.5f, 0.05f));
			// Called after every row is parented so the scroll view's collider covers the new
			// rows.
			NGUITools.UpdateWidgetCollider(this.scrollView_.gameObject);
			this.createButtonGuarderToBack();
			this.createBlackFade();
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
		}
		
		public void onBackButtonPressed()
		{
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		public void onItemPressed(RaidQuestItem item)
		{
			Parcels parcels = new Parcels();
			// raidList is always sent as 0 here; the boss list and quest id come from what onStart
			// stored.
			parcels.add(Parcel.create<long>("raidID", item.id));
			int value = 0;
			parcels.add(Parcel.create<int>("raidList", value));
			parcels.add(Parcel.create<List<RaidBoss>>("list", this.raidList_));
			parcels.add(Parcel.create<int>("questID", this.selectedQuestId_));
			// The parcels are delivered to the friend window before switching to it.
			this.delivery(UiQuestFriendWindow2.moniker, parcels);
			this.switchDialog(UiQuestFriendWindow2.moniker);
		}
	}
}
