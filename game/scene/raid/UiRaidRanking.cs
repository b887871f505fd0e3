/*
 * Shows a fixed raid ranking layout: three podium rows for first, second and third, then five
 * generic rows, all cloned from serialized templates into the scroll view. No ranking data is
 * read. The only state kept is the raid boss list received on start, which the back button returns
 * to UiRaidHistoryList.
 */
namespace game.scene.raid
{
	using game.common;
	using game.common.delivery;
	using game.scene.quest;
	using game.util;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class UiRaidRanking : SceneBase<UiRaidRanking>
	{
		public static readonly SceneName moniker = (SceneName)"ui_raid_ranking";
		
		[SerializeField]
		private UIPanel scrollView_;
		
		[SerializeField]
		private GameObject scrollItem1st_;
		
		[SerializeField]
		private GameObject scrollItem2nd_;
		
		[SerializeField]
		private GameObject scrollItem3rd_;
		
		[SerializeField]
		private GameObject scrollItemPlayer_;
		
		[SerializeField]
		private GameObject scrollItemOther_;
		
		[SerializeField]
		private UILabel rankingTitle_;
		
		[SerializeField]
		private UILabel rankingDate_;
		
		protected override bool isRequireResident
		{
			get
			{
				return false;
			}
		}
		
		private List<RaidBoss> raidList_;
		
		protected override void onStart(Parcels parcels)
		{
			// With null parcels raidList_ stays null, and null is what the back button passes on.
			if (parcels != null)
			{
				this.raidList_ = parcels.get("list").obtain<List<RaidBoss>>(null);
			}
			List<GameObject> list = new List<GameObject>();
			GameObject gameObject = UnityEngine.Object.Instantiate(this.scrollItem1st_) as GameObject;
			Utility.setLayer(gameObject, this.scrollView_.transform.gameObject.layer);
			list.Add(gameObject);
			GameObject gameObject2 = UnityEngine.Object.Instantiate(this.scrollItem2nd_) as GameObject;
			Utility.setLayer(gameObject2, this.scrollView_.transform.gameObject.layer);
			list.Add(gameObject2);
			GameObject gameObject3 = UnityEngine.Object.Instantiate(this.scrollItem3rd_) as GameObject;
			Utility.setLayer(gameObject3, this.scrollView_.transform.gameObject.layer);
			list.Add(gameObject3);
			// Five generic rows follow the three podium rows, for eight in all.
			for (int i = 0; i < 5; i++)
			{
				GameObject gameObject4 = UnityEngine.Object.Instantiate(this.scrollItemOther_) as GameObject;
				Utility.setLayer(gameObject4, this.scrollView_.transform.gameObject.layer);
				list.Add(gameObject4);
			}
			for (int j = 0; j < list.Count; j++)
			{
				GameObject gameObject5 = list[j];
				gameObject5.transform.parent = this.scrollView_.transform;
				gameObject5.transform.localScale = Vector3.one;
				// Rows are 120 units apart starting at y = 57, so row j = 7 lands at -783.
				gameObject5.transform.localPosition = new Vector3(-120f, (float)(57 - 120 * j), 0f);
				FriendListItem component = gameObject5.GetComponent<FriendListItem>();
				if (component != null)
				{
					// Each row's press is routed by method name to onItemPressed.
					component.setCallback(this, "onItemPressed");
				}
			}
			// Refreshes the scroll view's collider now that all eight rows are its children.
			NGUITools.UpdateWidgetCollider(this.scrollView_.gameObject);
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
		}
		
		public void onBackButtonPressed()
		{
			// Hands the raid list back so the history list can rebuild from the same data.
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create<List<RaidBoss>>("list", this.raidList_));
			this.delivery(UiRaidHistoryList.moniker, parcels);
			this.switchDialog(UiRaidHistoryList.moniker);
		}
		
		public void onItemPressed(FriendListItem item)
		{
		}
	}
}
