/*
 * Shows a raid detail popup whose boss icon, name, damage, point and user widgets are set in the
 * inspector. onStart only adds a button guard and a black fade, and the back button removes and
 * destroys the scene object.
 */
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.common.scene;
using game.util;
using game.data;
using game.character;


namespace game.scene.raid {
	public class UiRaidDetailWindow : SceneBase<UiRaidDetailWindow> {
		#region Instance
		public static readonly SceneName moniker = (SceneName)"ui_raid_detail";
		protected override bool isRequireResident {
			get {
				return false;
			}
		}
		#endregion Instance

		#region Field
		[SerializeField]
		private UI2DSprite		bossIcon_;
		[SerializeField]
		private UILabel			bossName_;
		[SerializeField]
		private UILabel			raidDamage_;
		[SerializeField]
		private UILabel			raidPoint_;
		[SerializeField]
		private RaidUser		findUser_;
		[SerializeField]
		private RaidUser		killUser_;
		[SerializeField]
		private RaidUser		mvpUser_;
		#endregion Field

		#region Function
		protected override void onStart(Parcels parcels) {
			createButtonGuarderToBack();
			createBlackFade();
		}

		protected override void onUpdate() {
		}

		protected override void onLeave() {
		}
		#endregion Function

		#region EventListener
		/// <summary>
		/// Closing runs removeDestroySceneObject before destroySceneObject, the same order
		/// UiRaidBpSelect and UiRaidHistoryList use for their back buttons.
		/// </summary>
		public void onBackButtonPressed() {
			removeDestroySceneObject();
			destroySceneObject();
		}

		public void onFinderDetailButtonPressed() {
		}

		public void onKillerDetailButtonPressed() {
		}

		public void onMVPDetailButtonPressed() {
		}
		#endregion EventListener
	}
}
