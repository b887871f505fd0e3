/*
 * Menu scene for the coach. Each button handler plays a sound and changes scene, and some first
 * deliver an isCoachIn flag to the target scene. On a visit where the tutorial is still new,
 * setupTutorial shows the connecting overlay and sends a tutorial view request for id 1. On
 * success it marks the tutorial seen, saves, and opens an explanation dialog; on failure it shows
 * an error dialog. isConnecting_ stays raised during the request, so the menu handlers do nothing
 * until it ends.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using game.dialog;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.data;
using game.character;
using game.save;
using game.scene.adventure;
using game.scene.doll;
using game.scene.debug;
using game.scene.loading;
using game.scene.miko;
using game.scene.studio;
using game.net;
using game.net.api;

namespace game.scene.coach
{
	public class CoachTop : SceneBase <CoachTop>
	{
		[SerializeField]
		List<GameObject> debugButton_;

		public static readonly SceneName moniker = "ui_basha";

		protected override bool isRequireResident { get { return true; } }

		protected override string bgm { get { return "coach"; } }

		/// <summary>
		/// This flag is true from the start of the tutorial request until its success or error
		/// handler runs. The menu handlers check it, but the debug handlers do not.
		/// </summary>
		private bool isConnecting_ = false;

		private int kTutorialId = 1;

		protected override void onStart(Parcels parcels)
		{
			setupTutorial();
		}

		protected override void onUpdate()
		{
		}

		protected override void onLeave()
		{
		}

		public void onEditDollPressed()
		{
			if (!isConnecting_) {
				playMetaSeYes();
				Parcels parcels = new Parcels();
				// The destination scene receives isCoachIn = true. The reinforce and
				// weapon-creation handlers send no parcels.
				parcels.add(Parcel.create<bool>("isCoachIn", true));
				delivery(UiDollPartyScene.moniker, parcels);
				changeScene(UiDollPartyScene.moniker, false);
			}
		}

		public void onReinforceDollPressed()
		{
			if (!isConnecting_) {
				playMetaSeYes();
				changeScene(UiDollListScene.moniker, false);
			}
		}

		public void onCreateWeaponPressed()
		{
			if (!isConnecting_) {
				playMetaSeYes();
				changeScene(UiWeaponWorkListScene.moniker, false);
			}
		}

		public void onReinforceWeaponPressed()
		{
			if (!isConnecting_) {
				// With no weapons, the scene does not change and no sound plays. A one-button
				// dialog opens instead.
				int num = PlayerParam.instance().GetWeapons().Count;
				if (num > 0) {
					playMetaSeYes();
					changeScene(UiStudioWeaponListScene.moniker, false);
				} else {
					openDialog(OneButtonDialogS.moniker, delegate(){
						OneButtonDialogS dialog = OneButtonDialogS.instance();
						dialog.setTitle(Language.text(3));
						dialog.setText("武器を\n所持していません");
						dialog.setOKButtonLabel(Language.text(2));
					});
				}
			}
		}

		public void onShrineRoomPressed()
		{
			if (!isConnecting_) {
				// This handler plays its own named sound instead of the standard yes sound.
				playMetaSe("se_0109", true);
				Parcels parcels = new Parcels();
				parcels.add(Parcel.create<bool>("isCoachIn", true));
				delivery(MikoTopScene.moniker, parcels);
				changeScene(MikoTopScene.moniker, false);
			}
		}

		public void onConnectDebugButtonPressed()
		{
			changeScene(ConnectDebugScene.moniker, false);
		}

		public void onAdvDebugButtonPressed()
		{
			changeScene(AdventureDebugScene.moniker, false);
		}

		private void setupConnectTutorial()
		{
			// The request starts one frame signal later, after which the connecting overlay is
			// shown.
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();

				isConnecting_ = true;
				connectTutorial(() => {
					// After a response, the overlay is removed only once the level-load signal
					// fires, and the dialog opens after that.
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
						Loading.destroy();
						isConnecting_ = false;

						// The tutorial is marked seen and saved only on success. After an error it
						// stays new, so the next visit tries again.
						ISingleton<TutorialSaveData>.instance().updateNewTutorial(moniker);
						ISingleton<TutorialSaveData>.instance().save();

						openDialog(OneButtonDialog.moniker, () => {
							string message = "ドールや武器、巫女に関する操作は\nすべてこの馬車で行います。\n\nバトルのカギとなる「[ff0000]武器製作[-]」も\nここから行うことができます。\n\nどんどん武器を製作して装備を整え\n万全の状態でクエストに挑戦しましょう！";
							                  OneButtonDialog dialog = OneButtonDialog.instance();
							                  dialog.setTitle("馬車");
							                  dialog.setText(message);
							                  dialog.setOKButtonLabel(Language.text(2));
						});
					}));
				}, (error) => {
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
						Loading.destroy();
						isConnecting_ = false;
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		private void connectTutorial(Action resutlFunc,
		                             Action<string> errorFunc)
		{
			WebAPI api = new WebAPI();
			Tutorial action = new Tutorial(api);
			
			action.view(kTutorialId);
			
			// The success handler ignores the response and only calls resutlFunc, which may be
			// null. errorFunc is invoked without a null check.
			api.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
				if (resutlFunc != null) {
					resutlFunc.Invoke();
				}
			},
			(code, error, result) => {
				string message = string.Empty;
				// Known error codes map to their own message, and any other code falls back to a
				// general text.
				if (Tutorial.getErrorData.ContainsKey(code)) {
					message = Tutorial.getErrorData[code];
				} else	{
					message = Language.text(8);
				}
				errorFunc.Invoke(message);
			});
		}

		private void setupTutorial()
		{
			// The tutorial flow runs only while save data still marks this scene's tutorial as
			// new.
			if (ISingleton<TutorialSaveData>.instance().getNewTutorial(CoachTop.moniker)) {
				setupConnectTutorial();
			}
		}
	}
}
