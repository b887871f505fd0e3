/*
 * Lets the player spend battle points on a raid attack. refreshBP reads the current BP from
 * PlayerParam, draws it on a five- or nine-light gauge and enables the buttons; the attack
 * handlers then call startRaid with a cost of 1 or 3. startRaid sends a rescue request. On success
 * it stores the active quest, delivers the boss state to the battle scene and changes to it once
 * two load signals have come in. Every other outcome closes the connecting overlay and shows the
 * shared error dialog. The raid id and friend doll come from the parcels given to onStart.
 */
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.common.scene;
using game.common.language;
using game.util;
using game.character;
using game.data;
using game.dialog;
using game.scene.loading;
using game.scene.main;
using game.scene.battle2;

namespace game.scene.raid {
	public class UiRaidBpSelect : SceneBase<UiRaidBpSelect> {
		/// <summary>
		/// BP cost of each attack; a cost of StrongAttackBP or more also marks the battle as
		/// boosted in startRaid.
		/// </summary>
		private const int NormalAttackBP = 1;
		private const int StrongAttackBP = 3;

		public enum AttackType {
			kNormal,
			kStrong
		}

		#region Instance
		public static readonly SceneName moniker = (SceneName)"ui_raid_bp_select";
		protected override bool isRequireResident {
			get {
				return false;
			}
		}
		#endregion Instance

		#region Field
		[SerializeField]
		private GameObject	bp5_;
		[SerializeField]
		private GameObject[]	bp5lights_;
		[SerializeField]
		private GameObject	bp9_;
		[SerializeField]
		private GameObject[]	bp9lights_;
		[SerializeField]
		private UIButton	bpRecover_;
		[SerializeField]
		private UIButton	bpAttackNormal_;
		[SerializeField]
		private UIButton	bpAttackStrong_;

		/// <summary>
		/// Copy of PlayerParam's nowBP taken by refreshBP; the button handlers test against it, so
		/// it is only as fresh as the last refresh.
		/// </summary>
		private int					currentBP_;
		private long				selectedRaidId_;
		private Kajitama			selectedFriendDoll_;
		#endregion Field

		#region Public Function
		protected override void onStart(Parcels parcels) {
			selectedRaidId_ = 0L;
			selectedFriendDoll_ = null;
			if(parcels != null) {
				// Missing parcels keep the defaults of 0 and null, and startRaid then sends them
				// as they are.
				selectedRaidId_ = parcels.get("raidID").obtain(selectedRaidId_);
				selectedFriendDoll_ = parcels.get("friendDoll").obtain(selectedFriendDoll_);
			}

			this.refreshBP();

			createButtonGuarderToBack();
			createBlackFade();
		}

		protected override void onUpdate() {
		}

		protected override void onLeave() {
		}
		#endregion Public Function

		#region event listener
		public void onBackButtonPressed() {
			removeDestroySceneObject();
			destroySceneObject();
		}

		public void onAttackNormalButtonPressed() {
			// Repeats the button's enabled test, so a press can't start a raid the current BP
			// can't pay for.
			if(currentBP_ < NormalAttackBP) {
				return;
			}

			startRaid(NormalAttackBP);
		}

		public void onAttackStrongButtonPressed() {
			if(currentBP_ < StrongAttackBP) {
				return;
			}

			startRaid(StrongAttackBP);
		}

		public void onRestoreButtonPressed() {
			if(currentBP_ == 9) {
				return;
			}

			// Opens the charge dialog; the empty callback means no setup runs after it opens.
			openDialog(UiRaidBpCharge.moniker, ()=>{});
		}
		#endregion event listener

		#region private function
		private void startRaid(int useBP) {
			var api = new game.net.WebAPI();
			var raid = new game.net.api.Raid(api);
			// The request is set up before connect, and its reply is read back under the same
			// "rescue" key.
			raid.rescue(selectedRaidId_, useBP);
			Loading.showConnecting();

			api.connect(
				Constant.Net.kAPIURL,
				null,
				(code, result, raw) => {
					if (code == 200) {
						// 通信成功.
						var test = raid.result("rescue");
						var questId = (int)test["qi"];
						var bossId  = (int)test["bi"];
						var level   = (int)test["lv"];
						var remain  = (int)test["rh"];
						var parts   = (int[])test["rph"];
						var expireTime = (long)test["et"];
						var nonce   = (string)test["nn"];

						bool bpBoost = false;
						// Example: a strong attack passes useBP 3, so isBoost is true; a normal
						// attack passes 1, so it stays false.
						if(useBP >= StrongAttackBP) {
							bpBoost = true;
						}

						// 選択中クエストIDをセット.
						PlayerParam.instance().activeQuest = questId;

						// The battle scene gets its parcels only after the first load signal, and
						// the scene change waits for a second one, so the overlay stays up across
						// both loads.
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(),() => {
							// レジデントが起動してたら隠して OnPause にお任せ.
							if(SceneBase<UiResidentScene>.instance() != null) {
								SceneBase<UiResidentScene>.instance().gameObject.SendMessage("destroySceneObject", SendMessageOptions.DontRequireReceiver);
								UiResidentScene.hide(false);
							}

							var parcels = new Parcels();
							parcels.add(Parcel.create("raidId", selectedRaidId_));
							parcels.add(Parcel.create("questId", questId));
							parcels.add(Parcel.create("bossId",  bossId));
							parcels.add(Parcel.create("remainHp", remain));
							parcels.add(Parcel.create("remainPartsHp", parts));
							parcels.add(Parcel.create("questType", Battle.QuestType.Raid));
							parcels.add(Parcel.create("friendDoll", selectedFriendDoll_));
							parcels.add(Parcel.create("level", level));
							parcels.add(Parcel.create("isBoost", bpBoost));
							parcels.add(Parcel.create("nonce", nonce));
							delivery(Battle.moniker, parcels);

							StartCoroutine(waitSignal(new WaitLoadLevelSignal(),() => {
								Loading.destroy();
								// Uses the party window's static helper, so raids started from
								// here register the same party textures as a new raid.
								UiRaidPartyWindow.holdPartyTextures();
								changeScene(Battle.moniker, true);
							}));
						}));
					} else if (code == 404) {
						Loading.destroy();
						// クエスト位置不正.
						openErrorDialog();
					} else if (code == 410) {
						Loading.destroy();
						//　クエストが終了しています.
						openErrorDialog();
					} else if(code == 408) {
						Loading.destroy();
						// timeout
						openErrorDialog();
					} else {
						Loading.destroy();
						openErrorDialog();
					}
				},
				(code, error, result)=>
				{
					// 通信失敗.
					Loading.destroy();
					openErrorDialog();
				}
			);
		}

		private void openErrorDialog() {
			openDialog(OneButtonDialog.moniker, () => {
				var dialog = SceneBase< OneButtonDialog >.instance();
				dialog.setTitle(Language.text(7));
				dialog.setText(Language.text(8));
				dialog.setOKButtonLabel(Language.text(2));
			});
		}
		#endregion private function

		#region public function
		public void refreshBP() {
			currentBP_ = game.data.PlayerParam.instance().nowBP;
			// Example: BP 3 shows the five-light gauge with lights 0 to 2 on; BP 7 switches to the
			// nine-light gauge with lights 0 to 6 on.
			if(currentBP_ <= 5) {
				bp5_.SetActive(true);
				bp9_.SetActive(false);

				for(int i = 0 ; i < bp5lights_.Length ; ++i) {
					bp5lights_[i].SetActive(i < currentBP_);
				}
			} else {
				bp5_.SetActive(false);
				bp9_.SetActive(true);

				for(int i = 0 ; i < bp9lights_.Length ; ++i) {
					bp9lights_[i].SetActive(i < currentBP_);
				}
			}

			// Charging is offered only below 5 BP, while each attack button is enabled once BP
			// covers its cost.
			bpRecover_.isEnabled = currentBP_ < 5;
			bpAttackNormal_.isEnabled = currentBP_ >= NormalAttackBP;
			bpAttackStrong_.isEnabled = currentBP_ >= StrongAttackBP;
		}
		#endregion  public function
	}
}
