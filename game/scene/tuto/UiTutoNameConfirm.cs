/*
 * Confirms the name typed in the tutorial entry screen. onStart shows the name passed in the
 * 'name' parcel. NO returns to UiTutoNameEntry with that name, while YES sends changeName to the
 * server. On success the name is written to save data and the adventure scene starts with
 * isTutorial1 set and UiLoadScene as its next scene. A 400 response routes to UiTutoNameError, and
 * other codes show a connection error dialog.
 */
using UnityEngine;
using System;
using game.common;
using game.common.delivery;
using daltalor;

namespace game.scene.tuto {
public class UiTutoNameConfirm : SceneBase<UiTutoNameConfirm>
{
	public static readonly SceneName moniker = (SceneName)"ui_tuto_nameconfirm";
	protected override bool isRequireResident { get { return false; } }

	[SerializeField] UILabel inputEnter_;

	private bool isConnecting_;

	protected override void onStart(Parcels parcels)
	{
		string inputName = string.Empty;

		// Without parcels the label stays empty; otherwise 'name' is read with the empty string as
		// the fallback argument.
		if (parcels != null) {
			inputName = parcels.get("name").obtain<string>(inputName);
		}
		inputEnter_.text = inputName;

		DialogDepthSetter dds = new DialogDepthSetter();
		dds.setup(ngui);
	}

	protected override void onUpdate() {
	}

	protected override void onLeave() {
	}

	public void onYESButtonPressed()
	{
		setupConnectChangeName ();
	}

	public void onNOButtonPressed()
	{
		SceneName nextSceneName = UiTutoNameEntry.moniker;
		Parcels param = new Parcels();
		// The current name goes back to the entry screen so the player can edit it rather than
		// retype it.
		param.add(Parcel.create("name", inputEnter_.text));
		delivery(nextSceneName, param);
		switchDialog(nextSceneName);
	}

	//通信系----------
	private void setupConnectChangeName()
	{
		StartCoroutine(waitSignal(new common.signal.FrameSignal(1), ()=> {
			loading.Loading.showConnecting();
			isConnecting_ = true;

			connectChangeName(() => {
				resultChangeName(() => {
					StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
						loading.Loading.destroy();
						isConnecting_ = false;

						//ここでadventureシーンに移動します

						Parcels parcels = new Parcels();
						parcels.add(Parcel.create("isTutorial1", true));
						parcels.add(Parcel.create<SceneName>
						            ("nextScene", menu.UiLoadScene.moniker));
						delivery(adventure.AdventureScene.moniker, parcels);
						changeScene(adventure.AdventureScene.moniker,false);
					}));
				});

			}, (code, error) => {
				StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
					loading.Loading.destroy();
					isConnecting_ = false;

					// Status 400 is treated as a rejected name: the error dialog receives the name
					// and is told to return to UiTutoNameEntry.
					if(code == 400)
					{
						//名前が不正な場合
						Parcels param = new Parcels();
						param.add(Parcel.create("name", inputEnter_.text));
						param.add(Parcel.create<SceneName>("nextScene", UiTutoNameEntry.moniker));
						delivery(UiTutoNameError.moniker, param);
						switchDialog(UiTutoNameError.moniker);
					}
					else
					{
						string errorStr = string.Empty;
						// Other codes are looked up in Unit.getErrorData, falling back to
						// localized text 8.
						if (game.net.api.Unit.getErrorData.ContainsKey(code)) {
							errorStr = game.net.api.Unit.getErrorData[code];
						} else {
							errorStr = common.language.Language.text(8);
						}
						
						openConnectErrorDialog(errorStr, null);
					}
				}));
			});
		}));
	}

	private void connectChangeName(Action resultFunc, Action<int, string> errorFunc)
	{
		net.WebAPI webApi = new net.WebAPI();
		game.net.api.User user = new game.net.api.User(webApi);

		user.changeName(inputEnter_.text);

		webApi.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			// Both callbacks are deferred until WaitLoadLevelSignal fires, and the caller waits on
			// the same signal again before hiding the loading indicator.
			StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(), ()=> { 
				if (resultFunc != null) {
					resultFunc();
				}
			}));
		}, (code, error, result) => {
			StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(), ()=> { 
				if (errorFunc != null) {
					errorFunc(code, error);
				}
			}));
		});
	}
	
	private void resultChangeName(Action finishFunc)
	{
		//名前をセーブデータに上書き
		ISingleton<save.SaveData>.instance().name = inputEnter_.text;
		// The save runs before finishFunc, so the new name is stored before the callback that
		// changes scene.
		ISingleton<save.SaveData>.instance().save();
		
		if (finishFunc != null) {
			finishFunc ();
		}
	}
}
}
