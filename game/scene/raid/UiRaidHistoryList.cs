/*
 * Lists the raid history kept in RaidCacheSaveData as a column of cloned items in a scroll panel,
 * fading them in after they are built. The raid boss list received in onStart is not drawn here.
 * It is only passed on to the ranking and appear-list windows. Pressing any history item opens the
 * raid detail window.
 */
#define MULTI_RAID_BOSS
using System;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.common.scene;
using game.util;
using game.data;
using game.save;
using game.character;

namespace game.scene.raid {
	public class UiRaidHistoryList : SceneBase<UiRaidHistoryList> {
		#region Instance
		public static readonly SceneName moniker = (SceneName)"ui_raid_history_list";
		protected override bool isRequireResident {
			get {
				return false;
			}
		}
		#endregion Instance

		#region Field
		[SerializeField]
		private UIPanel		scrollView_;
		[SerializeField]
		private GameObject	itemBase_;

		private List< RaidBoss >	raidList;
		#endregion Field

		#region Function
		protected override void onStart(Parcels parcels) {
			isNotScaling = true;

			if(parcels != null) {
				raidList = parcels.get("list").obtain< List< RaidBoss >>( null );
			}
			// With no list in the parcels, a one-entry list holding a default RaidBoss is used, so
			// the list forwarded to the other windows is never null.
			if(raidList == null) {
				raidList = new List<RaidBoss>();
				raidList.Add(new RaidBoss());
			}
		
			var historyDict = ISingleton<RaidCacheSaveData>.instance().history;
			var sortedList = new List< Dictionary<string, object> >();
			// A null history leaves the list empty, so no items are built; entries keep the order
			// they are stored in.
			if(historyDict != null)sortedList.AddRange( historyDict );

			List<GameObject> createdList = new List<GameObject>();

			int historyCount = sortedList.Count;
			for(int i = 0 ; i < historyCount ; ++i) {
				GameObject clone = UnityEngine.Object.Instantiate(this.itemBase_) as GameObject;
				createdList.Add(clone);
				Utility.setLayer(clone, scrollView_.transform.gameObject.layer);
				
				// Each entry must hold an int under "i", a bool under "c" and an int under "L"; a
				// missing key or a value of another type throws here.
				int questId = (int) (sortedList[i]["i"]);
				bool cleared = (bool) (sortedList[i]["c"]);
				int bossLv = (int) (sortedList[i]["L"]);

				var item = clone.GetComponent< RaidHistoryItem >();
				var widget = clone.GetComponent< UIWidget >();
				if(item != null && widget != null) {
					item.setCallback( this, "onItemPressed" );
					item.id = i;

					var enemy = new Enemy( questId );
					item.setBossInfo( enemy, bossLv );
					clone.transform.parent = scrollView_.transform;
					clone.transform.localScale = Vector3.one;

					// Later entries sit higher: with 3 entries and a widget 90 high, i = 0, 1, 2
					// land at y = -150, -50 and 50.
					clone.transform.localPosition = new Vector3(-120.0f, 150.0f - (widget.height + 10) * (historyCount - i), 0);		// single line.
				}
			}

			StartCoroutine( fadeInObjects( createdList, new Vector2( 200, 0 ), 0.2f, 0.5f, 0.05f ) );

			// Refreshes the panel's widget colliders after all clones have been parented.
			NGUITools.UpdateWidgetCollider( scrollView_.gameObject );

			createButtonGuarderToBack();
			createBlackFade();
		}

		protected override void onUpdate() {
		}

		protected override void onLeave() {
		}
		#endregion Function

		#region EventListener
		public void onBackButtonPressed() {
			removeDestroySceneObject();
			destroySceneObject();
		}

		public void onRankingButtonPressed() {
			// The ranking hands the list back on its way back here.
			var parcels = new Parcels();
			parcels.add( Parcel.create< List< RaidBoss > >( "list", raidList ) );
			delivery( UiRaidRanking.moniker, parcels );
			switchDialog( UiRaidRanking.moniker );
		}

		public void onAppearButtonPressed() {
			var parcels = new Parcels();
			// Forwards the same list, so the appear list gets what this window received.
			parcels.add( Parcel.create< List< RaidBoss > >( "list", raidList ) );
			delivery( UiRaidAppearList.moniker, parcels );
			switchDialog( UiRaidAppearList.moniker );
		}

		public void onItemPressed( RaidHistoryItem item ) {
			openDialog( UiRaidDetailWindow.moniker, ()=>{} );
		}
		#endregion EventListener
	}
}
