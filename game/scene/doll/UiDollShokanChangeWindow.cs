/*
 * Shows a before/after comparison for replacing one owned summon beast with another. onStart turns
 * the two summon ids from the parcels into SummonBeastIconParam objects by searching the player's
 * summons. setupWindow uses each one's beastId to look up master SummonData for the name and
 * condition cost, and to draw the icon. Back and Change each run their callback, if one was set,
 * and then destroy the window.
 */
using System;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.data;

namespace game.scene.doll
{
	public class UiDollShokanChangeWindow : SceneBase<UiDollShokanChangeWindow>
	{
		public readonly static SceneName moniker = (SceneName)"ui_doll_shokan_change_win";
		
		[SerializeField] private GameObject summonNameBeforeParent_;
		[SerializeField] private GameObject summonIconBeforeParent_;
		[SerializeField] private GameObject summonCostBeforeParent_;
		[SerializeField] private GameObject summonNameAfterParent_;
		[SerializeField] private GameObject summonIconAfterParent_;
		[SerializeField] private GameObject summonCostAfterParent_;

		private SummonBeastIconParam beforeIconParam_;
		private SummonBeastIconParam afterIconParam_;

		private Action callbackBack_;
		private Action callbackChange_;

		protected override bool isRequireResident
		{
			get { return false; }
		}

		protected override void onStart(Parcels parcels)
		{
			Parcel beforeParcel = parcels.get ("selectSummonBefore");
			// The id must belong to one of the player's summons. List.Find returns null otherwise,
			// and setupWindow then fails when it reads beastId.
			var selectSummonBeforeId = beforeParcel.obtain<long>(0);

			beforeIconParam_ = new SummonBeastIconParam ();
			// Both params get the same fixed id_ of 0 and isIconSet_ of false. Neither is put in a
			// list here, so the id indexes nothing in this window.
			beforeIconParam_.id_ = 0;
			beforeIconParam_.summonBeast_ = PlayerParam.instance ().GetSummons ().Find ( (SummonBeastData o) => {
				return o.id == selectSummonBeforeId;
			});
			beforeIconParam_.isIconSet_ = false;


			Parcel afterParcel = parcels.get ("selectSummonAfter");
			var selectSummonAfterId = afterParcel.obtain<long>(0);
			
			afterIconParam_ = new SummonBeastIconParam ();
			afterIconParam_.id_ = 0;
			afterIconParam_.summonBeast_ = PlayerParam.instance ().GetSummons ().Find ( (SummonBeastData o) => {
				return o.id == selectSummonAfterId;
			});
			afterIconParam_.isIconSet_ = false;

			init();
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
		}

		public void onBackButtonPressed()
		{
			if (callbackBack_ != null) {
				callbackBack_();
			}

			removeDestroySceneObject ();
			destroySceneObject ();
		}

		/// <summary>
		/// The change itself is left to callbackChange_; without a callback this button only closes
		/// the window.
		/// </summary>
		public void onChangeButtonPressed()
		{
			if (callbackChange_ != null) {
				callbackChange_();
			}

			removeDestroySceneObject ();
			destroySceneObject ();
		}

		private void init()
		{
			setupWindow ();
			
			DialogDepthSetter set = new DialogDepthSetter ();
			set.setup (ngui);

			createButtonGuarderToBack ();
			createBlackFade ();
		}

		private void setupWindow()
		{
			int beforeBeastId = beforeIconParam_.summonBeast_.beastId;
			// Indexes the master summon table by beastId, so the owned summon's beastId must have
			// a master entry.
			SummonData beforeBeastData = MasterParam.instance ().GetMasterSummonData () [beforeBeastId];

			int afterBeastId = afterIconParam_.summonBeast_.beastId;
			SummonData afterBeastData = MasterParam.instance ().GetMasterSummonData () [afterBeastId];
			
			SummonBeastIconSetter set = new SummonBeastIconSetter ();

			UILabel beforeText = summonNameBeforeParent_.GetComponent<UILabel>();
			beforeText.text = beforeBeastData.name;
			// One setter instance draws both icons, and createTexAndSprite is passed through to it
			// for each call.
			set.setup ( createTexAndSprite, summonIconBeforeParent_, beforeIconParam_, true);
			
			UILabel beforeCost = summonCostBeforeParent_.GetComponent<UILabel>();
			beforeCost.text = beforeBeastData.conditionCost.ToString();

			UILabel afterText = summonNameAfterParent_.GetComponent<UILabel>();
			afterText.text = afterBeastData.name;
			set.setup ( createTexAndSprite, summonIconAfterParent_, afterIconParam_, true);
			
			UILabel afterCost = summonCostAfterParent_.GetComponent<UILabel>();
			afterCost.text = afterBeastData.conditionCost.ToString();
		}

		public void setCallbackBack( Action callback )
		{
			callbackBack_ = callback;
		}

		public void setCallbackChange( Action callback )
		{
			callbackChange_ = callback;
		}
	}
}
