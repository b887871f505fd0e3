/*
 * Shows a picker for the weapon recommendation type. Each type button stores its kRecommendType
 * and lights up only the matching entry of buttonActiveParentList_. It then reports the choice
 * through the callback given to setCallbackRecommend. The back button closes the window without
 * notifying anyone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;

namespace game.scene.doll
{
	public class UiDollRecoEquipWindow : SceneBase<UiDollRecoEquipWindow>
	{
		public readonly static SceneName moniker = (SceneName) "ui_doll_recoequip_win";

		/// <summary>
		/// Indexed by RecommendWeaponSetter.TypeToIndex, so it needs an entry for every index that
		/// method can return, or the highlight step throws.
		/// </summary>
		[SerializeField] private List<GameObject> buttonActiveParentList_;

		private Action<RecommendWeaponSetter.kRecommendType> callbackRecommend_;
		/// <summary>
		/// Starts at the enum's default value, so init highlights that type before any button is
		/// pressed.
		/// </summary>
		private RecommendWeaponSetter.kRecommendType recommendType_;

		protected override bool isRequireResident {
			get { return false; }
		}

		protected override void onStart (Parcels parcels)
		{
			init ();
		}
		
		protected override void onUpdate ()
		{
		}

		protected override void onLeave ()
		{
		}

		public void onAttackButtonPressed ()
		{
			recommendType_ = RecommendWeaponSetter.kRecommendType.kAttack;
			setupSelectButtonActive ();
		}

		public void onHPButtonPressed ()
		{
			recommendType_ = RecommendWeaponSetter.kRecommendType.kHP;
			setupSelectButtonActive ();
		}

		public void onHealButtonPressed ()
		{
			recommendType_ = RecommendWeaponSetter.kRecommendType.kHeal;
			setupSelectButtonActive ();
		}

		public void onSpeedButtonPressed ()
		{
			recommendType_ = RecommendWeaponSetter.kRecommendType.kSpeed;
			setupSelectButtonActive ();
		}

		public void onBalanceButtonPressed ()
		{
			recommendType_ = RecommendWeaponSetter.kRecommendType.kBalance;
			setupSelectButtonActive ();
		}

		public void onAllTakeOffButtonPressed ()
		{
			recommendType_ = RecommendWeaponSetter.kRecommendType.kTakeOff;
			setupSelectButtonActive ();
		}

		public void onBackButtonPressed()
		{
			removeDestroySceneObject ();
			destroySceneObject ();
		}

		private void init()
		{
			setupSelectButtonActive ();

			DialogDepthSetter set = new DialogDepthSetter ();
			set.setup (ngui);
			
			createButtonGuarderToBack ();
			createBlackFade ();
		}

		/// <summary>
		/// Turns every entry off, then turns on only the entry for recommendType_. The callback
		/// fires on every call, including repeats of the same type, and also on the first call from
		/// init if a callback was already set by then.
		/// </summary>
		private void setupSelectButtonActive ()
		{
			foreach( GameObject obj in buttonActiveParentList_ )
			{
				obj.SetActive(false);
			}

			RecommendWeaponSetter rw = new RecommendWeaponSetter ();
			int index = rw.TypeToIndex (recommendType_);
			
			buttonActiveParentList_ [index].SetActive (true);
			
			if (callbackRecommend_ != null) {
				callbackRecommend_( recommendType_ );
			}
		}

		public void setCallbackRecommend( Action<RecommendWeaponSetter.kRecommendType> callback )
		{
			callbackRecommend_ = callback;
		}

	}
}
