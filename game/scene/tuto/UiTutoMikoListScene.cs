/*
 * Runs the tutorial step where the player picks a partner shrine maiden and the account is first
 * set up. After a one-button intro dialog, it fetches shrine master data and the player's shrine
 * state. It makes sure an amity entry exists for each maiden id from 1 to 12, then lays out one
 * card per maiden in a two-column scroll view. Tapping a card opens UiTutoMikoDetail, whose OK
 * callback starts a chain of server calls, initializeUser then setPartner. That chain seeds local
 * party data and finally moves to the download scene or the main menu loader. Each server step is
 * split into a setup method that handles loading UI and follow-up, and a connect method that
 * builds and sends the request.
 */
using game.common;
using game.common.delivery;
using game.data;
using game.net;
using game.net.api;
using daltalor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.save;

namespace game.scene.tuto {

public class UiTutoMikoListScene : SceneBase<UiTutoMikoListScene>
{
	public static readonly SceneName moniker = (SceneName)"ui_tuto_miko_list";
	protected override bool isRequireResident { get { return false; } }
	protected override string bgm { get { return "coach"; } }

	[SerializeField] GameObject mikoWakuPrefab_;
	[SerializeField] GameObject scrollViewParent_;
	[SerializeField] GameObject scrollViewInPanelParent_;

	private bool isConnecting_;
	/// <summary>
	/// The id sent to initializeUser and setPartner: 1 until a card is tapped, then the id of the
	/// last tapped card.
	/// </summary>
	private int selectMikoId_;

	/// <summary>
	/// Top-left card position in the scroll panel. setupMikoWakuAll overwrites x per column and
	/// offsets y per row from this value.
	/// </summary>
	private Vector3 kMikoWakuObjStart = new Vector3(-146f, 90f, 0f);

	/// <summary>
	/// Sound port used both to play the external BGM and to set its volume.
	/// </summary>
	private int activeBGMPort_ = 1;

	protected override void onStart(Parcels parcels)
	{
		onBGM("sound/bgm/03_Spirit_ed_long_OK_01_eq.akb", 500);

		init();
	}

	public void onBGM(string file , int timeMillSec)
	{
		SDSoundManager.PlayingParameter bgmparam = new SDSoundManager.PlayingParameter ();
		bgmparam.setPriority (100);
		
		playExternalBgm(file, activeBGMPort_, null);
		
		// The saved bgm setting is divided by 5 to get the volume, so a setting of 3 gives 0.6.
		// The float divisor keeps the division fractional.
		float volume = ISingleton<SaveData>.instance().bgm/5f;
		sound_.setBGMVolume(activeBGMPort_, volume, 0);
	}


	protected override void onUpdate() {
		UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
		BoxCollider boxCol = scrollViewInPanelParent_.GetComponent<BoxCollider>();
		// Every frame the collider centre is moved by the panel's clip offset so it follows the
		// scroll position: a clip offset y of -100 puts its centre at y -302.
		float clampOffsetY = panel.clipOffset.y;

		Vector3 boxColCenter = new Vector3(156f,-202f+clampOffsetY,0f);
		boxCol.center = boxColCenter;
	}

	protected override void onLeave() {
	}

	public void onMikoWakuButtonPressed(IconParam iconParam)
	{
		// The OK callback later reads selectMikoId_ for initializeUser and setPartner. Backing out
		// and tapping another card simply overwrites it.
		selectMikoId_ = iconParam.id_;

		Parcels param = new Parcels();
		// The parcel is delivered before the dialog opens so the detail scene's onStart can read
		// 'selectMikoID'.
		param.add(Parcel.create("selectMikoID", selectMikoId_));
		delivery(UiTutoMikoDetail.moniker, param);

		openDialog(UiTutoMikoDetail.moniker,() => {
			// The dialog is found by its scene name, so the detail scene's root GameObject must
			// carry that name.
			GameObject obj = GameObject.Find(UiTutoMikoDetail.moniker.name);
			UiTutoMikoDetail scr = obj.GetComponent<UiTutoMikoDetail>();
			scr.setCallbackOK(()=> {
				setupConnectInitializeUser();
			});
			// Back has an empty callback: the detail window closes itself and the player stays on
			// the list to pick again.
			scr.setCallbackBack(()=>{
			});
		});
	}

	private void init()
	{
		// Default selection until a card is tapped.
		selectMikoId_ = 1;

		openDialog(game.dialog.OneButtonDialog.moniker,() => {
			string partnerMes = "物語を共にするパートナー巫女を\r\n12人の中から1人選択してください。\r\n    \r\n選んだ巫女のドールを入手し、\r\n最初のパーティーリーダーになります。\r\n    \r\nプレイ開始後、パートナーは\r\nいつでも変更可能です。";
			game.dialog.OneButtonDialog dlg = SceneBase<game.dialog.OneButtonDialog>.instance();
			dlg.setTitle(common.language.Language.text(3));
			dlg.setText(partnerMes);
			dlg.setOKButtonLabel(common.language.Language.text(0));
			// Nothing is fetched until the player accepts the intro dialog.
			dlg.onOK += (button) => {
				setupConnectGetShrines();
			};
		});
	}

	private void setupConnectGetShrines()
	{
		loading.Loading.showConnecting();
		isConnecting_ = true;

		// Waits 10 frames before connecting. On error the reconnect dialog calls this method
		// again, repeating the whole fetch.
		StartCoroutine(waitSignal(new common.signal.FrameSignal(10), ()=> {
			connectGetShrines((result1, result2) => {
				resultGetShrines(result1, result2, () => {
					StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
						loading.Loading.destroy();
						isConnecting_ = false;

						// Fewer than 12 amity entries means some maidens have none yet, so those
						// are created before the cards are built; with 12 present the cards are
						// built directly.
						if (PlayerParam.instance().getMikoLove().Count < 12) {
							setupConnectIncreaseAmity();
						} else {
							setupMikoWakuAll();
						}
					}));
				});
			}, error => {
				StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
					loading.Loading.destroy();
					isConnecting_ = false;

					openConnectErrorDialogReconnect(error, () => {
						setupConnectGetShrines();
					});
				}));
			});
		}));
	}

	private void connectGetShrines(Action<Dictionary<string, object>, Dictionary<string, object>> resultFunc, Action<string> errorFunc)
	{
		WebAPI webApi = new WebAPI();
		net.api.Define define = new net.api.Define(webApi);
		Shrine shrine = new Shrine(webApi);

		// All three requests are queued on one WebAPI and sent together by the single connect
		// call; the cached shrines version is passed with getShrineData.
		define.getShrineData(ISingleton<DefineCache>.instance().versions.shrines);
		shrine.getShrines();
		shrine.visit();

		webApi.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			if (resultFunc != null) {
				// Each result is read by request name from the object that queued it.
				Dictionary<string, object> defineRes = define.result("getShrineData");
				Dictionary<string, object> mikoRes = shrine.result("getShrines");
				resultFunc(defineRes, mikoRes);
			}
		}, (code, error, result) => {
			// Codes listed in Shrine.getErrorData map to their message; any other code falls back
			// to localized text 8.
			string errorStr = string.Empty;
			if (Shrine.getErrorData.ContainsKey(code)) {
				errorStr = Shrine.getErrorData[code];
			} else {
				errorStr = common.language.Language.text(8);
			}
			errorFunc(errorStr);
		});
	}

	private void resultGetShrines(Dictionary<string, object> result1, Dictionary<string, object> result2, Action finishFunc)
	{
		// Master shrine data is replaced only when getShrineData returned a result; otherwise the
		// existing master data stays.
		if (result1 != null) {
			MasterParam.instance().setShrineData(result1);
		}

		// The direct casts require 'i' to hold a boxed int and 'ss' an array of dictionaries; any
		// other shape throws.
		int selectPartner_mikoId = (int)result2["i"];
		PlayerParam.instance().setPartnerMikoId(selectPartner_mikoId);
		Dictionary<string, object>[] mikoLevels = (Dictionary<string, object>[])result2["ss"];
		PlayerParam.instance().setupMikoLevel(mikoLevels);

		if (finishFunc != null) {
			finishFunc();
		}
	}

	private void setupConnectIncreaseAmity()
	{
		// Waits 10 frames, then keeps the loading indicator up for the whole batch of amity
		// requests.
		StartCoroutine(waitSignal(new common.signal.FrameSignal(10), ()=> {
			loading.Loading.showConnecting();
			isConnecting_ = true;

			StartCoroutine (setupConnectIncreaseAmity12(() => {
				loading.Loading.destroy();
				isConnecting_ = false;
				setupMikoWakuAll();
			}));
		}));
	}
	/// <summary>
	/// Sends increaseAmity for each maiden id from 1 to 12 that has no entry yet, one request at a
	/// time, and records a zero-amity entry for each success. If entries exist for ids 1 to 10,
	/// only 11 and 12 are requested, and setupMikoLevel receives two entries.
	/// </summary>
	private IEnumerator setupConnectIncreaseAmity12(Action finishFunc)
	{
		List<Dictionary<string, object>> loves = new List<Dictionary<string, object>>();

		// Locals captured by the network callbacks and polled by the loop below; they carry the
		// outcome of the current request into the wait.
		bool isConnectEnd = false;
		bool isError = false;

		for (int mikoId = 1; mikoId <= 12; mikoId++)
		{
			//既に持っているならスルー
			if(PlayerParam.instance().getMikoLove().ContainsKey(mikoId))
			{
				continue;
			}

			connectIncreaseAmity(mikoId, (result)=>{
				StartCoroutine(
					waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
						isConnectEnd = true;
					})
				); 
			},(error)=>{
				StartCoroutine(
					waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
						// On error nothing moves on until the player picks reconnect. Only then
						// are the flags set, and the loading indicator is shown again for the
						// retry.
						openConnectErrorDialogReconnect(error, () => {
							loading.Loading.showConnecting();

							isConnectEnd = true;
							isError = true;
						});
					})
				);
			});

			// Polls once per frame until the current request finishes, so requests never overlap.
			while(true)
			{
				if(isConnectEnd)
				{
					if (isError) {
						// Decrementing mikoId makes the for loop's increment land on the same id,
						// so that id is requested again.
						mikoId--;
						isError = false;
					} else {
						Dictionary<string, object> love = new Dictionary<string, object> ();
						love.Add("i", mikoId);
						// New entries start at 0 amity as a long, matching the 0 passed to
						// increaseAmity.
						love.Add("a", 0L);
						loves.Add (love);
					}
					isConnectEnd = false;
					break;
				}
				yield return new WaitForEndOfFrame();
			}
		}
		// Only entries created in this run are passed; the list is empty when every id already had
		// an entry.
		PlayerParam.instance().setupMikoLevel(loves.ToArray());

		if (finishFunc != null) {
			finishFunc ();
		}
	}

	private void connectIncreaseAmity(int mikoId, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
	{
		WebAPI webApi = new WebAPI();
		Shrine shrine = new Shrine(webApi);

		// Requests an amity increase of 0 for the given id; the result is read back under
		// 'increaseAmity'.
		shrine.increaseAmity(mikoId, 0);

		webApi.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			if (resultFunc != null) {
				resultFunc(shrine.result("increaseAmity"));
			}
		}, (code, error, result) => {
			string errorStr = string.Empty;
			if (Shrine.getErrorData.ContainsKey(code)) {
				errorStr = Shrine.getErrorData[code];
			} else {
				errorStr = common.language.Language.text(8);
			}
			errorFunc(errorStr);
		});
	}

	private void setupConnectInitializeUser()
	{
		// Waits one frame. On failure a plain error dialog is shown with no retry callback.
		StartCoroutine(waitSignal(new common.signal.FrameSignal(1), ()=> {
			loading.Loading.showConnecting();
			isConnecting_ = true;

			connectInitializeUser((result) => {
				resultInitializeUser(result, () => {
					StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
						loading.Loading.destroy();
						isConnecting_ = false;
					}));
				});
			}, error => {
				StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
					loading.Loading.destroy();
					isConnecting_ = false;

					openConnectErrorDialog(error, null);
				}));
			});
		}));
	}

	private void connectInitializeUser(Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
	{
		WebAPI webApi = new WebAPI();
		net.api.User user = new net.api.User(webApi);

		// Sends the currently selected maiden id.
		user.initializeUser(selectMikoId_);

		webApi.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			if (resultFunc != null) {
				resultFunc(user.result("initializeUser"));
			}
		}, (code, error, result) => {
			string errorStr = string.Empty;
			if (net.api.User.getErrorData.ContainsKey(code)) {
				errorStr = net.api.User.getErrorData[code];
			} else {
				errorStr = common.language.Language.text(8);
			}
			errorFunc(errorStr);
		});
	}

	private void resultInitializeUser(Dictionary<string, object> result, Action finishFunc)
	{
		//unitsの処理
		Dictionary<string, object>[] units = (Dictionary<string, object>[])result["unit"];
		// Every unit id is collected, zeros included, so party 0's member list keeps the server's
		// slot positions.
		List<long> menberIDs = new List<long> ();
		foreach (var unitObj in units) {
			long unitId = (long)unitObj ["id"];
			// Only nonzero ids become owned units, after the three default fields below are added.
			// Add throws if the server already sent one of those keys.
			if (unitId != 0L) {
				unitObj.Add("e", 0); //装備を追加
				unitObj.Add("fav", false); //お気に入りを追加
				unitObj.Add("ew2", 0L);  //二刀流を追加
				PlayerParam.instance ().addUnit (unitObj);
			}
			menberIDs.Add (unitId);
		}

		//partiesの処理
		List<Dictionary<string, object>> dungeons = new List<Dictionary<string, object>> ();
		// Builds five empty party records, each with slots '1' to '5' and 's' set to 0L, wrapped
		// under 'ds' for setupParties.
		for (int i = 0; i < 5; ++i) {
			Dictionary<string, object> dungeonsSer = new Dictionary<string, object> ();
			dungeonsSer.Add ("1", 0L);
			dungeonsSer.Add ("2", 0L);
			dungeonsSer.Add ("3", 0L);
			dungeonsSer.Add ("4", 0L);
			dungeonsSer.Add ("5", 0L);
			dungeonsSer.Add ("s", 0L);
			dungeons.Add (dungeonsSer);
		}

		Dictionary<string, object> dungeonSer = new Dictionary<string, object> ();
		dungeonSer.Add ("ds", dungeons.ToArray ());
		PlayerParam.instance().setupParties (dungeonSer);

		// The first unit's id becomes the leader of parties 1 to 4, so the unit array needs at
		// least one element.
		long roleId = (long)units [0] ["id"];

		//パーティの半固定メンバー設定
		PlayerParam.instance().setPartyMenber(0, menberIDs);
		// Parties 1 to 4 get roleId in slot 0 and 0L in slots 1 to 4, while party 0 takes the
		// server's member ids in order.
		PlayerParam.instance().setPartyMenber(1, 0, roleId);
		PlayerParam.instance().setPartyMenber(1, 1, 0L);
		PlayerParam.instance().setPartyMenber(1, 2, 0L);
		PlayerParam.instance().setPartyMenber(1, 3, 0L);
		PlayerParam.instance().setPartyMenber(1, 4, 0L);
		PlayerParam.instance().setPartyMenber(2, 0, roleId);
		PlayerParam.instance().setPartyMenber(2, 1, 0L);
		PlayerParam.instance().setPartyMenber(2, 2, 0L);
		PlayerParam.instance().setPartyMenber(2, 3, 0L);
		PlayerParam.instance().setPartyMenber(2, 4, 0L);
		PlayerParam.instance().setPartyMenber(3, 0, roleId);
		PlayerParam.instance().setPartyMenber(3, 1, 0L);
		PlayerParam.instance().setPartyMenber(3, 2, 0L);
		PlayerParam.instance().setPartyMenber(3, 3, 0L);
		PlayerParam.instance().setPartyMenber(3, 4, 0L);
		PlayerParam.instance().setPartyMenber(4, 0, roleId);
		PlayerParam.instance().setPartyMenber(4, 1, 0L);
		PlayerParam.instance().setPartyMenber(4, 2, 0L);
		PlayerParam.instance().setPartyMenber(4, 3, 0L);
		PlayerParam.instance().setPartyMenber(4, 4, 0L);

		// finishFunc only starts a coroutine that hides the loading indicator, so setPartner is
		// queued right after it rather than waiting for it.
		if (finishFunc != null) {
			finishFunc ();
		}

		setupConnectSetPartner ();
	}

	private void setupConnectSetPartner()
	{
		StartCoroutine(waitSignal(new common.signal.FrameSignal(1), ()=> {
			loading.Loading.showConnecting();
			isConnecting_ = true;

			connectSetPartner(selectMikoId_, () => {
				StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
					loading.Loading.destroy();
					isConnecting_ = false;
					// The partner is stored locally only after the server accepted setPartner.
					PlayerParam.instance().setPartnerMikoId(selectMikoId_);

					// A resource version different from the client constant leads to the download
					// scene after the dialog. The early return skips the main menu path.
					if (ISingleton<DefineCache>.instance().versions.resources != Constant.Net.KResourceVersion)
					{
						//リソースのバージョンが異なる場合
						openDialog(game.dialog.OneButtonDialog.moniker, () => {
							game.dialog.OneButtonDialog dlg = SceneBase<game.dialog.OneButtonDialog>.instance();
							dlg.setTitle("更新データがあります。");
							dlg.setText("リソースのダウンロードを開始します。\n通信環境の良い場所で行ってください。");
							dlg.setOKButtonLabel("OK");
							dlg.onOK += (button) => {
								changeScene(scene.download.UiDownloading.moniker, true);
							};
						});

						return;
					}

					//リソースのバージョンが最新の場合は通常通りメイン画面へ
					Parcels parcels = new Parcels();
					// The loader learns which scene to open next from a parcel delivered before
					// the scene change.
					parcels.add(Parcel.create<SceneName>
					            ("nextSceneName", game.scene.mainmenu.MainScene2.moniker));
					delivery(game.scene.loader.GameObjectLoader.moniker, parcels);
					changeScene(loader.GameObjectLoader.moniker,true);

				}));
			}, error => {
				StartCoroutine(waitSignal(new common.signal.WaitLoadLevelSignal(),()=>{
					loading.Loading.destroy();
					isConnecting_ = false;

					openConnectErrorDialog(error, null);
				}));
			});
		}));
	}

	private void connectSetPartner(int mikoID, Action resultFunc, Action<string> errorFunc)
	{
		WebAPI webApi = new WebAPI();
		Shrine shrine = new Shrine(webApi);

		shrine.setPartner(mikoID);

		webApi.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			if (resultFunc != null) {
				// Success carries no data because nothing from the setPartner result is used.
				resultFunc();
			}
		}, (code, error, result) => {
			string errorStr = string.Empty;
			if (Shrine.getErrorData.ContainsKey(code)) {
				errorStr = Shrine.getErrorData[code];
			} else {
				errorStr = common.language.Language.text(8);
			}
			errorFunc(errorStr);
		});
	}

	private void setupMikoWakuAll()
	{
		int objIndex = 0;

		ShrineDataSet shrineDataSet = MasterParam.instance().GetMasterShrineData ();

		// With no master shrine data loaded, no cards are built.
		if (shrineDataSet != null) {
			foreach (int id in shrineDataSet.shrine.Keys) {
				GameObject obj = Instantiate (mikoWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				// The position is set after reparenting, so it is local to the scroll view; scale
				// and layer are made to match the parent.
				obj.transform.parent = scrollViewParent_.transform;
				Vector3 localPos = kMikoWakuObjStart;
				localPos.x = objIndex % 2 == 0 ? -146f : 158f;
				// Cards are placed in enumeration order. Index 3 is odd, so it goes to the right
				// column at x 158. The integer division 3/2 gives row 1, so y is 90 - 176 = -86.
				localPos.y += (objIndex / 2) * -176f;
				obj.transform.localPosition = localPos;
				obj.transform.localScale = Vector3.one;
				util.Utility.setLayer (obj, scrollViewParent_.layer);

				objIndex++;

				//セットアップ
				setupMikoWaku (obj, shrineDataSet.shrine[id]);
			}

			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			// Reset after all cards are added, so the view starts from its reset position with
			// every card in place.
			scrollView.ResetPosition();
		}
	}

	private void setupMikoWaku(GameObject obj, ShrineData shrineData)
	{
		// The prefab must contain children named leader_w, miko_01 and ui_txt_underline_left, with
		// miko_name_txt and weapon_type/name under the last one, or these lookups fail.
		GameObject miko_w = obj.transform.FindChild ("leader_w").gameObject;
		IconParam iconParam = miko_w.AddComponent<IconParam> ();
		// The IconParam carries the maiden id to onMikoWakuButtonPressed when the button fires.
		iconParam.id_ = shrineData.id;

		UIButton dollBtn = miko_w.GetComponent<UIButton>();
		setButtonCallback(dollBtn, "onMikoWakuButtonPressed", iconParam, 1, 0);

		//巫女画像
		GameObject miko_icon = obj.transform.FindChild ("miko_01").gameObject;
		UI2DSprite miko_iconSprite = miko_icon.GetComponent<UI2DSprite>();
		string mikoIconTexPath = "textures/ui_miko/miko_list_thumb";
		// Ids are padded to at least two digits: id 5 gives miko_05 and id 12 gives miko_12,
		// looked up in the miko_list_thumb texture.
		string mikoIconName = "miko_" + string.Format("{0:D2}", shrineData.id);
		miko_iconSprite.sprite2D = CommonSceneFunc.loadSprite(mikoIconTexPath, mikoIconName);

		//巫女情報
		GameObject miko_info = obj.transform.FindChild ("ui_txt_underline_left").gameObject;
		//miko名
		GameObject miko_name = miko_info.transform.FindChild ("miko_name_txt").gameObject;
		UILabel miko_nameLabel = miko_name.GetComponent<UILabel> ();
		miko_nameLabel.text = shrineData.mikoName;
		//オノの種類
		GameObject onoType = miko_info.transform.FindChild ("weapon_type").gameObject;
		GameObject onoTypeName = onoType.transform.FindChild ("name").gameObject;
		WeaponParamSetter weaponSetter = new WeaponParamSetter ();
		weaponSetter.setupWeaponTypeNameLabel (onoTypeName, shrineData.weaponType);
	}
}
}
