/*
 * Builds a scrollable list of draw banners from master data and runs a two-step server draw when
 * one is bought. Setup is deferred by the wait coroutine: init creates the banners hidden and
 * starts one texture load per banner, and onUpdate shows them once bannerLoadCount_ is back to
 * zero. A single or repeat button press picks the matching set, checks the crystal balance, asks
 * for confirmation and then checks doll capacity. setupConnectBegin then stores the begin
 * response's "n" value in nance_, and setupConnectDoGacha sends that value with the set id. The
 * draw result is merged into player data and drawingDollList_, the local crystal total is reduced,
 * and the dolls are delivered to the result scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.sound;
using game.common.signal;
using game.common.language;
using game.net;
using game.net.api;
using Constant = game.Constant;
using LoadingScene = game.scene.loading.Loading;
using game.data;
using DialogOneButtonWebview = game.dialog.OneButtonWebviewDialog;
using DialogTwoButton = game.dialog.TwoButtonDialog;
using DialogOneButton = game.dialog.OneButtonDialog;
using game.save;
using game.scene;
using game.scene.main;
using game.scene.mainmenu;
using game.scene.doll;
using game.character;

namespace game.scene.gacha
{
	/// <summary>
	/// Its moniker is also the key under which TutorialSaveData records whether this scene's
	/// tutorial has been shown, in setupTutorial and setupConnectTutorial.
	/// </summary>
	public class UiGachaTopScene : SceneBase<UiGachaTopScene>
	{
#region Field
		public UiGachaTopScene() {}
		public new static readonly SceneName moniker = "ui_gacha_top";
		protected override bool isRequireResident { get { return true; } }
		protected override string bgm { get { return "shrine"; } }

		/// <summary>
		/// Sent to the server through Tutorial.view in connectTutorial.
		/// </summary>
		int kTutorialId = 9;
		/// <summary>
		/// Set to true while any server call below is in flight and set back to false in both the
		/// success and the error branch.
		/// </summary>
		bool isConnecting_;
		[SerializeField] GameObject scrollViewParent_;
		[SerializeField] GameObject bannerPrefab_;
		/// <summary>
		/// Stays null until init runs, which is why onUpdate checks it before revealing banners.
		/// </summary>
		List<GameObject> bannerList_;
		[SerializeField] GameObject normalGachaBadgeParent_;
		[SerializeField] GameObject normalGachaBadgeNumParent_;
		[SerializeField] GameObject loading_;
		int selectGachaIndex_;
		/// <summary>
		/// Holds the "n" value from the begin response and is passed to doGacha, so it must be set
		/// by resultBegin before connectDoGacha runs.
		/// </summary>
		string nance_;
		/// <summary>
		/// Created in init and appended by resultDoNormal; the same list object is delivered to the
		/// result scene.
		/// </summary>
		List<Kajitama> drawingDollList_;
		/// <summary>
		/// Ensures the reveal in onUpdate happens only once.
		/// </summary>
		bool bannerLoadEnd_;
		/// <summary>
		/// Number of banner texture loads still pending; each load raises it by one and lowers it
		/// by one when it either finishes or fails.
		/// </summary>
		int bannerLoadCount_;
#endregion // Field

#region MonoBehaviour functions
		/// <summary>
		/// When parcels carry a "drawingDoll", opens the doll detail window for that doll before
		/// the normal delayed setup starts.
		/// </summary>
		protected override void onStart(Parcels parcels)
		{
			//
			// Fテスト用.
			//
			if (parcels != null) {
				Parcel parcel = parcels.get("drawingDoll");
				Kajitama drawingDoll = parcel.obtain<Kajitama>(new Kajitama(1));
				if (drawingDoll != null) {
					DollIconParam iconParam = new DollIconParam();
					iconParam.id_ = 0;
					iconParam.doll_ = drawingDoll;
					iconParam.isEquip_ = false;
					iconParam.isCheck_ = false;
					Parcels newParcels = new Parcels();
					// The icon parameter is added to the incoming parcels, which are the ones
					// delivered to the detail window below.
					parcels.add(Parcel.create<DollIconParam>(
								"selectDollIconParam", // signal:
								iconParam // parameter:
					));

					delivery(
							 UiDollDetailWindow.moniker, // to:
							 parcels // parcels:
					);
					// The callback runs once the window is open: it shows the resident UI and
					// looks the window up by its moniker name so it can attach a back callback.
					openDialog(
								UiDollDetailWindow.moniker, // to:
								() => { // callback:
									UiResidentScene.show();
									GameObject uiDollDetailWindowObj = GameObject.Find(
										UiDollDetailWindow.moniker.name
									);
									UiDollDetailWindow uiDollDetailWindow = uiDollDetailWindowObj.GetComponent<UiDollDetailWindow>();
									uiDollDetailWindow.setCallbackBack(
										() => { // callback:
										}
									);
								}
							);
				}
			}
			// Setup runs in a coroutine so that it can be delayed.
			StartCoroutine( wait() );
		}
		/// <summary>
		/// Waits 0.1 seconds, then builds the banners before the tutorial check, so the tutorial
		/// dialog opens over a list that is already being filled.
		/// </summary>
		public IEnumerator wait()
		{
			yield return new WaitForSeconds(0.1f);
			init();
			setupTutorial();
			yield return new WaitForEndOfFrame();
		}
		protected override void onUpdate()
		{
			// This also fires when no banner qualifies, since the count then stays at 0;
			// bannerLoadEnd_ makes it run once. Before init (wait) there is no banner list yet.
			if (bannerList_ != null && bannerLoadEnd_ == false && bannerLoadCount_ <= 0) { // 全バナーのロード終了.
				foreach (GameObject banner in bannerList_) {
					banner.SetActive( true );
				}
				// Resets the scroll view after the banners are activated, so the view starts from
				// the top of the finished list.
				UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				scrollView.ResetPosition();
				loading_.SetActive( false );
				bannerLoadEnd_ = true;
			}
		}
		protected override void onLeave()
		{
		}
#endregion // MonoBehaviour functions

#region callback
		public void onBackButtonPressed()
		{
			// The second argument is false here, whereas the change to the result scene passes
			// true.
			changeScene( MainScene2.moniker, false );
		}
		public void onNormalTabButtonPressed()
		{
			// Switches to the other tab's scene rather than changing content inside this one.
			changeScene( UiGachaTopBScene.moniker, false );
		}
		public void onCautionInfoButtonPressed()
		{
			// The parcels are delivered to the dialog's moniker before openDialog is called, and
			// the callback only sets the title once the dialog instance exists.
			Parcels parcels = new Parcels();
			parcels.add( Parcel.create<string>(
					"webviewHost", // signal:
					"http://shop-info.example/ingame/tokutei.html" + // parameter:
					""
				)
			);
			delivery(
					 DialogOneButtonWebview.moniker, // to:
					 parcels // parcels:
			);
			openDialog(
						DialogOneButtonWebview.moniker, // to:
						() => { // callback:
							DialogOneButtonWebview ins = DialogOneButtonWebview.instance();
							ins.setTitle( "特定商取引に関する法律" );
						}
					);
		}
		/// <summary>
		/// iconParam.id_ is the draw base id assigned in setupGachaBanner, and it selects the
		/// information page URL.
		/// </summary>
		public void onDetailButtonPressed(IconParam iconParam)
		{
			Debug.Log("detail: id = " + iconParam.id_);

			Parcels parcels = new Parcels();
			parcels.add( Parcel.create<string>(
					"webviewHost", // signal:
					Constant.Net.getGachaInformationURL(iconParam.id_) + // parameter:
					""
				)
			);
			delivery(
					 DialogOneButtonWebview.moniker, // to:
					 parcels // parcels:
			);
			openDialog(
						DialogOneButtonWebview.moniker, // to:
						() => { // callback:
							DialogOneButtonWebview ins = DialogOneButtonWebview.instance();
							ins.setTitle( "詳細" );
						}
					);
		}
		public void onOnePlayGachaButtonPressed(IconParam iconParam)
		{
			Debug.Log("one: id = " + iconParam.id_);
			// Throws KeyNotFoundException if the banner id is missing from the master draw table.
			GachaData gachaData = MasterParam.instance().GetMasterGacha()[iconParam.id_];
			int setId = 0;
			// Picks the set with repeat == 1 for this base; if several match, the last one
			// enumerated wins, and if none matches setId stays 0, which is then looked up as a
			// key.
			foreach (KeyValuePair<int, GachaSetData> pair in MasterParam.instance().GetMasterGechaSet()) {
				if (pair.Value.repeat == 1 && pair.Value.gatyaBaseId == gachaData.id) {
					setId = pair.Value.id;
				}
			}
			GachaSetData gachaSet = MasterParam.instance().GetMasterGechaSet()[setId];
			// Example: with a total of 250 and a ticketCount of 300, the shop dialog opens and
			// nothing is sent to the server.
			if (ISingleton<SaveData>.instance().totalCrystal < gachaSet.ticketCount) { // クリスタル不足.
				openShopDialog();
				return;
			}
			openDialog(
						DialogTwoButton.moniker, // to:
						() => { // callback:
							DialogTwoButton dialog = DialogTwoButton.instance();
							dialog.setTitle( Language.text(3) );
							// The confirmation shows the current total and the total after the
							// draw, e.g. 500 → 200 for a cost of 300.
							dialog.setText( "神晶石を" + gachaSet.ticketCount + "消費して\nガチャをまわします\n\n" + ISingleton<SaveData>.instance().totalCrystal + "神晶石　→　"+ (ISingleton<SaveData>.instance().totalCrystal - gachaSet.ticketCount).ToString()+"神晶石" );
							dialog.setOKButtonLabel("決定");
							dialog.setNGButtonLabel("キャンセル");
							dialog.onOK += (button) => {
								int unitNum = PlayerParam.instance().GetDolls().Count; // ドールの所持数.
								int maxUnitNum = PlayerParam.instance().getHaveMaxDoll(); // 所持できるドールの限界数.
								// Example: holding 30 dolls with a limit of 30 opens the unit
								// dialog instead of drawing, so a draw never starts when inventory
								// is full.
								if (unitNum < maxUnitNum) {
									setupConnectBegin( setId );
								} else {
									openUnitDialog();
								}
							};
						}
					);
		}
		public void onRepeatPlayGachaButtonPressed(IconParam iconParam)
		{
			Debug.Log("repeat: id = " + iconParam.id_);
			GachaData gachaData = MasterParam.instance().GetMasterGacha()[iconParam.id_];
			int setId = 0;
			foreach (KeyValuePair<int, GachaSetData> pair in MasterParam.instance().GetMasterGechaSet()) {
				// Same flow as the single draw, except that the set is chosen with repeat > 1,
				// i.e. the multi-draw set of this base.
				if (pair.Value.repeat > 1 && pair.Value.gatyaBaseId == gachaData.id) {
					setId = pair.Value.id;
				}
			}
			GachaSetData gachaSet = MasterParam.instance().GetMasterGechaSet()[setId];
			if (ISingleton<SaveData>.instance().totalCrystal < gachaSet.ticketCount) { // クリスタル不足.
				openShopDialog();
				return;
			}
			openDialog(
						DialogTwoButton.moniker, // to:
						() => { // callback:
							DialogTwoButton dialog = DialogTwoButton.instance();
							dialog.setTitle( "確認" );
							dialog.setText( "神晶石を" + gachaSet.ticketCount + "消費して\nガチャをまわします\n\n" + ISingleton<SaveData>.instance().totalCrystal + "神晶石　→　"+ (ISingleton<SaveData>.instance().totalCrystal - gachaSet.ticketCount).ToString()+"神晶石" );
							dialog.setOKButtonLabel("決定");
							dialog.setNGButtonLabel("キャンセル");
							dialog.onOK += (button) => {
								int unitNum = PlayerParam.instance().GetDolls().Count; // ドールの所持数.
								int maxUnitNum = PlayerParam.instance().getHaveMaxDoll(); // 所持できるドールの限界数.
								if (unitNum < maxUnitNum) {
									setupConnectBegin( setId );
								} else {
									openUnitDialog();
								}
							};
						}
					);
		}
#endregion // callback

#region function
		private void init()
		{
			// Resets per-visit state before the banners are built.
			isConnecting_ = false;
			drawingDollList_ = new List<Kajitama>();
			setBannerWait();
		}
		private void setBannerWait()
		{
			setupGachaBanner();
		}
		private void setupConnectBegin(int setId)
		{
			// Waits one frame before showing the connecting overlay. On success it waits for the
			// level-load signal, stores nance_, and only then starts the draw call; on error it
			// removes the overlay and shows the message.
			StartCoroutine(waitSignal( new FrameSignal(1), () => {
				LoadingScene.showConnecting();
				isConnecting_ = true;
				connectBegin( (result) => {
					StartCoroutine(waitSignal( new WaitLoadLevelSignal(), () => {
						resultBegin( result, ()  => {
							isConnecting_ = false;
							setupConnectDoGacha( setId );
						});
					}));
				}, (error) => {
					StartCoroutine(waitSignal( new WaitLoadLevelSignal(), () => {
						LoadingScene.destroy();
						isConnecting_ = false;
						openConnectErrorDialog( error, null );
					}));
				});
			}));
		}
		/// <summary>
		/// api.begin prepares the request on webApi, and connect sends it. On failure the code is
		/// mapped through Gacha.getErrorData, falling back to Language.text(8) when the code is not
		/// listed.
		/// </summary>
		private void connectBegin(Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
		{
			WebAPI webApi = new WebAPI();
			Gacha api = new Gacha( webApi );
			api.begin();
			webApi.connect(
				Constant.Net.kAPIURL, // url:
				null, // option:
				(code, result, raw) => { // succeeded:
					if (resultFunc != null) {
						Debug.Log( WebAPI.dump(result) );
						// Only the "begin" part of the response is passed on.
						resultFunc( api.result("begin") );
					}
				},
				(code, error, result) => { // failed:
					string message = string.Empty;
					if (Gacha.getErrorData.ContainsKey( code )) {
						message = Gacha.getErrorData[code];
					} else {
						message = Language.text(8);
					}
					errorFunc(message);
				}
			);
		}
		private void resultBegin(Dictionary<string, object> result, Action finishFunc)
		{
			// The Dictionary indexer throws KeyNotFoundException if "n" is absent, and the cast
			// throws if the value is not a string.
			nance_ = (string)result["n"];
			Debug.Log("nance_:" + nance_);
			if (finishFunc != null) {
				finishFunc();
			}
		}
		/// <summary>
		/// On success the dolls are merged first, then the overlay is removed after the level-load
		/// signal, the crystal total is reduced locally, and the scene changes to the result scene;
		/// on error no local state changes.
		/// </summary>
		private void setupConnectDoGacha(int setId)
		{
			StartCoroutine(waitSignal( new FrameSignal(1), () => {
				LoadingScene.showConnecting();
				isConnecting_ = true;
				connectDoGacha( setId, (result) => {
					resultDoNormal( result, ()  => {
						StartCoroutine(waitSignal( new WaitLoadLevelSignal(), () => {
							LoadingScene.destroy();
							isConnecting_ = false;
							GachaSetData gachaSet = MasterParam.instance().GetMasterGechaSet()[setId];
							// Only crystal-cost sets (costId 1) reduce the local balance; the free
							// crystal is used before the paid crystal.
							if (gachaSet.costId == 1) {
								int reduceNum = gachaSet.ticketCount;
								if (ISingleton<SaveData>.instance().freeCrystal > 0) {
									// Example with a cost of 300: free 500 leaves free 200. Free
									// 100 sets free to 0 and reduces crystal by 200. Free exactly
									// 300 takes the else branch: reduceNum becomes 0 and free
									// becomes 0.
									if (ISingleton<SaveData>.instance().freeCrystal > reduceNum) {
										ISingleton<SaveData>.instance().freeCrystal = ISingleton<SaveData>.instance().freeCrystal - reduceNum;
									} else {
										reduceNum -= ISingleton<SaveData>.instance().freeCrystal;
										ISingleton<SaveData>.instance().freeCrystal = 0;
										ISingleton<SaveData>.instance().crystal = ISingleton<SaveData>.instance().crystal - reduceNum;
									}
								} else {
									ISingleton<SaveData>.instance().crystal = ISingleton<SaveData>.instance().crystal - reduceNum;
								}
								// Saved before the scene change so the new balance persists, and
								// the resident header is refreshed if it exists.
								ISingleton<SaveData>.instance().save();
								UiResidentScene residentScene = SceneBase<UiResidentScene>.instance();
								if (residentScene != null) {
									residentScene.updateCrystal();
								}
								GachaData gachaData = MasterParam.instance().GetMasterGacha()[gachaSet.gatyaBaseId];
								// Only time-limited draws (time > 0) record a play, and this count
								// is what setupGachaBanner compares against the limit.
								if (gachaData.time > 0) {
									PlayerParam.instance().GetGachaItemData().addPlayCount( gachaSet.id );
								}
							}
							UiResidentScene.hide( false );
							Parcels parcels = new Parcels();
							// Flags the result scene as a premium draw and passes the accumulated
							// doll list.
							parcels.add( Parcel.create<bool>(
									"isPremium", // signal:
									true // parameter:
								)
							);
							parcels.add( Parcel.create<List<Kajitama> >(
									"dolls", // signal:
									drawingDollList_ // parameter:
								)
							);
							delivery(
									 GachaResultScene.moniker, // to:
									 parcels // parcels:
							);
							changeScene( GachaResultScene.moniker, true );
						}));
					 });
				}, (error) => {
					StartCoroutine(waitSignal( new WaitLoadLevelSignal(), () => {
						LoadingScene.destroy();
						isConnecting_ = false;
						openConnectErrorDialog( error, null );
					}));
				});
			}));
		}
		/// <summary>
		/// Sends nance_ from the begin step together with the chosen set id, then reads the
		/// "doNormal" part of the response.
		/// </summary>
		private void connectDoGacha(int setId, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
		{
			WebAPI webApi = new WebAPI();
			Gacha api = new Gacha( webApi );
			api.doGacha(nance_, setId);
			webApi.connect(
				Constant.Net.kAPIURL, // url:
				null, // option:
				(code, result, raw) => { // succeeded:
					if (resultFunc != null) {
						resultFunc( api.result("doNormal") );
					}
				},
				(code, error, result) => { // failed:
					string message = string.Empty;
					if (Gacha.getErrorData.ContainsKey( code )) {
						message = Gacha.getErrorData[code];
					} else {
						message = Language.text(8);
					}
					errorFunc(message);
				}
			);
		}
		private void resultDoNormal(Dictionary<string, object> result, Action finishFunc)
		{
			Debug.Log("result = " + WebAPI.dump(result));
			// Each entry of "us" is one drawn doll; the casts throw InvalidCastException if the
			// server's types differ (long id, int sid, int e, long exp).
			Dictionary<string, object>[] useDollDataList = (Dictionary<string, object>[])result["us"];
			foreach (Dictionary<string, object> useDollData in useDollDataList) {
				//
				// サーバー保存データ更新.
				//
				long id = (long)useDollData["id"]; // ドールID.
				int sid = (int)useDollData["sid"]; // マスタID.
				if (id == 0L) { // 既に所持しているドールを入手した場合(id == 0).
					//
					// 強化.
					//
					int effort = (int)useDollData["e"]; // 強化値(業).
					// The new effort value is written both to the unit returned by getUnitKajitama
					// and to the first saved doll with the same master id.
					Kajitama kajitama = PlayerParam.instance().getUnitKajitama( sid );
					kajitama.extend = effort;
					foreach (Kajitama savedDoll in PlayerParam.instance().GetDolls()) {
						if (savedDoll.data.id_ == sid) {
							savedDoll.extend = effort;
							break;
						}
					}
					// A copy with its weapon cleared is shown in the results, so the owned doll
					// itself is not placed in the result list.
					Kajitama dupDoll = new Kajitama(kajitama);
					dupDoll.equipWeapon( 0L );
					drawingDollList_.Add(dupDoll);
				} else {
					//
					// 所持.
					//
					PlayerParam.instance().addUnit(id, sid);
					Kajitama kajitama = new Kajitama(sid);
					if (useDollData.ContainsKey("exp")) { // exp.
						long exp = (long)useDollData["exp"];
						kajitama.level.setExperience( exp );
					}
					drawingDollList_.Add(kajitama);
				}
			}
			if (finishFunc != null) {
				finishFunc();
			}
		}
		private void setupGachaDataList()
		{
		}
		private void setupGachaBanner()
		{
			//
			// マスターデータを元にバナーを複数配置.
			//
			bannerList_ = new List<GameObject>();
			// Every entry of the master draw table is considered, but a banner is created only if
			// it passes the cost, time-window and play-limit checks.
			Dictionary<int, GachaData> gachas = MasterParam.instance().GetMasterGacha();
			int bannerOffsetCount = 0;
			foreach (KeyValuePair<int, GachaData> gacha in gachas) {
				//
				// 対象となるガチャデータを取得.
				//
				Dictionary<int, GachaSetData> gachaSets = MasterParam.instance().GetMasterGechaSet();
				bool isCrystalCost = true;
				GachaSetData gachaSet = null;
				// A banner is shown only if every set of this draw costs crystal; gachaSet ends up
				// as the last matching set.
				foreach (KeyValuePair<int, GachaSetData> pair in gachaSets) {
					if (pair.Value.gatyaBaseId == gacha.Value.id) {
						gachaSet = pair.Value;
						if (pair.Value.costId != 1) { // 神晶石以外.
							isCrystalCost = false;
						}
					}
				}
				if (isCrystalCost == false) {
					continue;
				}
				//
				// 一定時間経過後に再取得が可能になるガチャかどうか
				//
				long startDate = gacha.Value.startDate;
				// endDate is treated as a number of hours added to startDate in milliseconds; e.g.
				// an endDate of 24 gives startDate + 86,400,000, and the banner shows while
				// startDate < now <= that value.
				long endDate = startDate + (gacha.Value.endDate * 1000L * 60L * 60L);
				if (!(startDate < ServerTime.current && ServerTime.current <= endDate)) {
					continue;
				}
				int time = gacha.Value.time;
				// A time of 0 means no play limit; otherwise play counts are summed over every set
				// of this base, e.g. counts of 2 and 1 against a time of 3 hide the banner.
				if (time != 0) {
					Dictionary<int, int> playCountList = PlayerParam.instance().GetGachaItemData().playCountList_;
					int playCount = 0;
					foreach (KeyValuePair<int, GachaSetData> pair in gachaSets) {
						if (pair.Value.gatyaBaseId == gacha.Value.id && playCountList.ContainsKey(pair.Value.id)) {
							playCount += playCountList[pair.Value.id];
						}
					}
					if (time <= playCount) {
						continue;
					}
				}
				// Banners are placed under the scroll view parent on its layer, 400 units apart
				// vertically, so the third banner sits at y = -800.
				GameObject bannerObj = UnityEngine.Object.Instantiate(bannerPrefab_, Vector3.zero, Quaternion.identity) as GameObject;

				bannerObj.layer = scrollViewParent_.layer;
				bannerObj.transform.parent = scrollViewParent_.transform;
				bannerObj.transform.localPosition = new Vector3( -133, (-400 * bannerOffsetCount), 0.0f );
				bannerObj.transform.localScale = new Vector3( 1.15f, 1.15f, 1.15f );
				bannerList_.Add(bannerObj);
				// Kept inactive until onUpdate sees every load finished.
				bannerObj.SetActive( false );
				bannerOffsetCount++;
				IconParam bannerIconParam = bannerObj.AddComponent<IconParam>();
				bannerIconParam.id_ = gacha.Value.id;
				GachaBannerItem item = bannerObj.GetComponent<GachaBannerItem>();
				// The texture number is zero-padded to four digits, e.g. 7 gives
				// banner_gacha_0007.
				string textureName = "banner_gacha_" + string.Format("{0:0000}", gacha.Value.texture);
				Debug.Log("name = " + textureName);
				// Declared inside the loop, so each load callback captures its own banner's item,
				// textureName and gachaBaseId.
				int gachaBaseId = gacha.Value.id;
				Debug.Log("gachaBaseId:" + gachaBaseId);
				// The counter is raised before the load starts so onUpdate cannot see zero while a
				// load is still pending. A failed load lowers it too.
				bannerLoadCount_++;
				loadTextureURL(
					Constant.Net.kResourceURL + "banner/" + textureName + ".png", // url
					textureName, // textureName
					() => { // finished
						bannerLoadCount_--;
						// The sprite is cut from a fixed sub-rectangle of the loaded texture,
						// which TextureHolder finds under textureName.
						Sprite bannerSprite = createSprite(
							TextureHolder.instance().find(textureName), // image assigned to sprite.
							new UnityEngine.Rect(1.0f, 175.0f, 510.0f, 336.0f), // bounds within your texture that define the area encompassed by the sprite.
							new UnityEngine.Vector2(0.0f, 0.0f), // The location of the sprite's center point in the Rect on the original texture.
							100.0f, // num of pixels in the sprite that correspond to one unit in world space.
							0, // extrude the borders of the rectangle that defines the sprite.
							true // whether PNG is now a Tex2D
						);
						// The button handlers are bound by method name, so renaming the public
						// handlers above would break these bindings.
						item.setup(gachaBaseId, bannerSprite,
							(button, iconParam) => { // onDetailPressed
								setButtonCallback(button, "onDetailButtonPressed", iconParam, 1, 0);
							},
							(button, iconParam) => { // onOnePlayPressed
								setButtonCallback(button, "onOnePlayGachaButtonPressed", iconParam, 1, 0);
							},
							(button, iconParam) => { // onRepeatPlayPressed
								setButtonCallback(button, "onRepeatPlayGachaButtonPressed", iconParam, 1, 0);
							}
						);
						// Hidden after each successful load, so the indicator can disappear before
						// onUpdate reveals the whole list.
						loading_.SetActive( false );
					},
					(error) => { // failed
						// A failed load still lowers the counter, so the remaining banners are
						// still revealed, and each failure opens its own error dialog.
						bannerLoadCount_--;
						string reason = Language.text(8);
						openConnectErrorDialog(reason, null);
					}
				);
			}
		}
#endregion // function

#region tutorial
		private void setupConnectTutorial()
		{
			// Uses the same frame-wait and overlay pattern as the draw calls. Only on success is
			// the tutorial marked as seen and saved, followed by the explanation dialog; on error
			// the flag is left unset, so the tutorial is tried again on a later visit.
			StartCoroutine(waitSignal( new FrameSignal(1), () => {
				LoadingScene.showConnecting();
				isConnecting_ = true;
				connectTutorial( () => {
					StartCoroutine(waitSignal( new WaitLoadLevelSignal(), () => {
						LoadingScene.destroy();
						isConnecting_ = false;
						ISingleton<TutorialSaveData>.instance().updateNewTutorial( moniker );
						ISingleton<TutorialSaveData>.instance().save();
						openDialog(
							DialogOneButton.moniker,
							() => {
								string chapterText = "ガチャを回してドールを入手できます。\n\n"+
																"すでに所持しているドールを入手した場合\n自動強化により、ステータスが強化されます。";
								DialogOneButton dialog = DialogOneButton.instance();
								dialog.setTitle( "ガチャ" );
								dialog.setText( chapterText );
								dialog.setOKButtonLabel( Language.text(2) );
							}
						);
					}));
				}, (error) => {
					StartCoroutine(waitSignal( new WaitLoadLevelSignal(), () => {
						LoadingScene.destroy();
						isConnecting_ = false;
						openConnectErrorDialog( error, null );
					}));
				});
			}));
		}
		/// <summary>
		/// The success callback is null-checked but errorFunc is called directly; the error text
		/// comes from Tutorial.getErrorData or Language.text(8).
		/// </summary>
		private void connectTutorial(Action resutlFunc, Action<string> errorFunc)
		{
			WebAPI webApi = new WebAPI();
			Tutorial api = new Tutorial( webApi );
			api.view( kTutorialId );
			webApi.connect(
				Constant.Net.kAPIURL, // url:
				null, // option:
				(code, result, raw) => { // succeeded:
					if (resutlFunc != null) {
						resutlFunc();
					}
				},
				(code, error, result) => { // failed:
					string message = string.Empty;
					if (Tutorial.getErrorData.ContainsKey( code )) {
						message = Tutorial.getErrorData[code];
					} else {
						message = Language.text(8);
					}
					errorFunc(message);
				}
			);
		}
		private void setupTutorial()
		{
			// Runs the tutorial flow only while TutorialSaveData still reports it as new for this
			// scene.
			if (ISingleton<TutorialSaveData>.instance().getNewTutorial( moniker )) {
				setupConnectTutorial();
			}
		}
#endregion // tutorial
	}
}
