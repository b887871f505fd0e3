/*
 * Drives the partner miko screen: it loads the partner's state from the server, shows the miko
 * with a love-level gauge, and plays voiced, typed-out reactions when she is tapped or given a
 * present. Startup runs init, then either a one-time tutorial call or the shrine fetch, and the
 * fetch result leads to setupMikoIn. Each server call follows the same chain: wait a frame, show
 * the connecting overlay, call WebAPI, apply the result, then setupConnectEnd. Giving a present
 * starts a coroutine sequence: reaction, gauge fill and level-ups (skippable), a second reaction,
 * then one item dialog per returned item. The flags isConnecting_ and isProduction_ block the menu
 * buttons while any of this is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.data;
using game.dialog;
using game.net;
using game.net.api;
using game.save;
using game.scene.coach;
using game.scene.loading;
using game.scene.main;
using game.util;
using daltalor;

namespace game.scene.miko {
	/// <summary>
	/// Scene for the partner miko; it is not usable until the server data arrives, because the
	/// image, touch data and menu buttons are all set up in setupMikoIn.
	/// </summary>
	public class MikoTopScene : SceneBase<MikoTopScene> {
		/// <summary>
		/// Level cap. At this level the gauge is shown full, thresholds stop being queued during a
		/// present, and the second menu button is disabled.
		/// </summary>
		public const int kMikoLevelMax_ = 50;

		/// <summary>
		/// Also used as the key when checking and recording whether this screen's tutorial has been
		/// seen.
		/// </summary>
		public static readonly SceneName moniker = "mikoTopScene"; // 巫女画面

		/// <summary>
		/// Id sent to the server in connectTutorial when the tutorial is viewed.
		/// </summary>
		private int kTutorialId = 6;

		/// <summary>
		/// True from the start of a server call until setupConnectEnd (or the tutorial handler)
		/// clears it; every menu handler ignores input while it is set.
		/// </summary>
		private bool isConnecting_;

		[SerializeField]
		private List<GameObject> mikoParent_;

		[SerializeField]
		private List<GameObject> menuButtonList_;

		[SerializeField]
		private GameObject balloonParent_;

		[SerializeField]
		private UILabel messageLabel_;

		[SerializeField]
		private GameObject mikoLoveLevelParent_;

		[SerializeField]
		private GameObject mikoLevelUpAnimeParent_;

		[SerializeField]
		private GameObject mikoGaugeSpriteParent_;

		[SerializeField]
		private GameObject productionSkipButtonParent_;

		/// <summary>
		/// Full reaction text. messageLabel_ holds only the part typed so far, and comparing their
		/// lengths tells a tap whether typing is still in progress.
		/// </summary>
		private string messageText_;

		private GameObject mikoImage_;

		private List<GameObject> mikoFaceList_;

		private List<GameObject> mikoTapRectList_;

		private Gauge expGauge_;

		private Dictionary<int, ShrineTouchData> mikoTouchDataList_;

		/// <summary>
		/// Runs on across taps and across both tap areas, and is reduced modulo the eligible
		/// reaction count before each use, so repeated taps step through the matching lines.
		/// </summary>
		private int reactionIndex_;

		/// <summary>
		/// Name of the voice clip now playing. It is kept so the next voice can stop it and
		/// waitEndVoice can poll it.
		/// </summary>
		private string voiceName_;

		/// <summary>
		/// True while the present gauge sequence runs; it blocks menu input, and setupPresentReturn
		/// waits for it to turn false.
		/// </summary>
		private bool isProduction_;

		private bool skipFlg_;

		/// <summary>
		/// Total experience reported by the present result; the production and the skip both end by
		/// setting the level to this value.
		/// </summary>
		private long mikoUpAmity_;

		private bool isCoachIn_;

		/// <summary>
		/// True while a reaction balloon is up. Clearing it makes waitEndVoice end early.
		/// </summary>
		private bool isReaction_;

		private game.common.ngui.UI2DSpriteModifier expModifier_;

		public MikoTopScene () : base () { }
		/// <summary>
		/// 常駐シーンが必要かを取得
		/// </summary>
		/// <value>常駐シーンが必要なら true.</value>
		protected override bool isRequireResident { get { return true; } }
		/// <summary>
		/// BGMファイル名を取得
		/// </summary>
		/// <value>BGMファイル名.</value>
		protected override string bgm { get { return "coach"; } }

		/// <summary>
		/// 開始.
		/// </summary>
		protected override void onStart(Parcels parcels) {
			// Set before the parcel is read, so a scene opened without parcels never plays the
			// greeting in setupMikoIn.
			isCoachIn_ = false;
			if (parcels != null) {
				Parcel parcel = parcels.get("isCoachIn");
				isCoachIn_ = parcel.obtain(false);
			}
			// Menu buttons start hidden and are faded in by setupMikoIn once the shrine data has
			// arrived.
			foreach (GameObject obj in menuButtonList_) {
				obj.SetActive(false);
			}
			init();
		}

		/// <summary>
		/// 実行.
		/// </summary>
		protected override void onUpdate() {
			// The gauge is built in init, so this guard only skips frames before init has run.
			if (expGauge_ != null) {
				expGauge_.update ();
				// The gauge is drawn by narrowing the sprite's UV width: rate 0.5 gives 54 × 0.5 =
				// 27, rate 1 gives the full 54.
				Rect expRect = expModifier_.uv;
				expRect.width = 54f * expGauge_.rate;
				expModifier_.uv = expRect;
			}
		}

		/// <summary>
		/// 終了.
		/// </summary>
		protected override void onLeave() {
		}

		/// <summary>
		/// 戻るボタンを押下
		/// </summary>
		public void onBackButtonPressed() {
			if (!isConnecting_ && !isProduction_) {
				changeScene (CoachTop.moniker, false);
			}
		}

		/// <summary>
		/// 巫女リストボタンを押下
		/// </summary>
		public void onMikoListButtonPressed() {
			if (!isConnecting_ && !isProduction_) {
				int mikoId = PlayerParam.instance().getPartnerMikoId();
				// Voice clip handed to the next scene, e.g. partner id 2 gives "mv02_4_0001.akb".
				// The parcel is delivered before the scene change so the list scene can read it.
				string voiceName = string.Format("mv{0:D2}_4_0001.akb", mikoId);
				Parcels parcels = new Parcels();
				parcels.add(Parcel.create("voiceName", voiceName));
				delivery(MikoListScene.moniker, parcels);
				changeScene(MikoListScene.moniker, false);
			}
		}

		/// <summary>
		/// プレゼントボタンを押下
		/// </summary>
		public void onPresentButtonPressed() {
			if (!isConnecting_ && !isProduction_) {
				// Callbacks are wired once the dialog has opened, by finding its GameObject by
				// name. Buying goes through setupConnectBuy, which then sends the bought item as a
				// present, while passing an owned item goes straight to setupConnectPresent.
				this.openDialog(MikoPresentListWindow.moniker, () => {
					GameObject dialog = GameObject.Find(MikoPresentListWindow.moniker.name);
					MikoPresentListWindow window = dialog.GetComponent<MikoPresentListWindow>();
					window.setCallBackBuy((int shopID) => {
						this.setupConnectBuy(shopID);
					});
					window.setCallBackPass((int itemID) => {
						setupConnectPresent(itemID);
					});
					window.setCallBackBack(() => {
						// do nothing.
					});
				});
			}
		}

		/// <summary>
		/// 巫女ノートボタンを押下
		/// </summary>
		public void onMikoNoteButtonPressed() {
			if (!isConnecting_ && !isProduction_) {
				int mikoId = PlayerParam.instance().getPartnerMikoId();
				string voiceName = string.Format("mv{0:D2}_4_0002.akb", mikoId);
				Parcels parcels = new Parcels();
				parcels.add(Parcel.create("voiceName", voiceName));
				delivery(MikoScenarioListScene.moniker, parcels);
				changeScene(MikoScenarioListScene.moniker, false);
			}
		}

		/// <summary>
		/// 研究所ボタンを押下
		/// </summary>
		public void onLaboratoryButtonPressed() {
			if (!isConnecting_ && !isProduction_) {
				int mikoId = PlayerParam.instance().getPartnerMikoId();
				// The laboratory scene receives two clips, e.g. partner id 1 gives
				// "mv01_4_0007.akb" and "mv01_4_0008.akb".
				string voiceName7 = string.Format("mv{0:D2}_4_0007.akb", mikoId);
				string voiceName8 = string.Format("mv{0:D2}_4_0008.akb", mikoId);
				Parcels parcels = new Parcels();
				parcels.add(Parcel.create("voiceName1", voiceName7));
				parcels.add(Parcel.create("voiceName2", voiceName8));
				delivery(UiMikoLaboScene.moniker, parcels);
				changeScene(UiMikoLaboScene.moniker, false);
			}
		}

		/// <summary>
		/// 巫女タブボタン押下
		/// </summary>
		public void onMikoTapRectButtonPressed(IconParam iconParam) {
			if (!isConnecting_ && !isProduction_) {
				// A tap while the text is still typing only completes it, and messageWriter then
				// stops because the label has reached full length.
				if (messageLabel_.text.Length != messageText_.Length) {
					messageLabel_.text = messageText_;
					return;
				} else if (isReaction_) {
					isReaction_ = false;
					return;
				}
				int mikoId = PlayerParam.instance().getPartnerMikoId();
				// Love level decides which lines are unlocked, since an entry is used only when
				// its mikoLv is at or below the current level.
				Level level = PlayerParam.instance().getMikoLove()[mikoId];
				List<ShrineTouchData> reactionList = new List<ShrineTouchData>();
				foreach (int key in mikoTouchDataList_.Keys) {
					// The tap area's IconParam id (1 or 2, set in setupMikoImage) is matched
					// against partId, so each area has its own set of lines.
					if (mikoTouchDataList_[key].partId == iconParam.id_ && mikoTouchDataList_[key].mikoLv <= level.level) {
						reactionList.Add(mikoTouchDataList_[key]);
					}
				}
				if (reactionList.Count > 0) {
					reactionIndex_ = reactionIndex_ % reactionList.Count;
					ShrineTouchData reaction = reactionList[reactionIndex_];
					setupMikoReaction(reaction.text, () => {
						// The face is reset to the plain image when the reaction finishes.
						setupMikoFace(0);
					});
					setupMikoFace(reaction.faceId);
					setupMikoVoice(reaction.vioceId, reaction.partId);
					reactionIndex_++;
				} else {
					return;
				}
				return;
			}
		}

		/// <summary>
		/// 生産スキップボタン押下
		/// </summary>
		public void onProductionSkipButtonPressed() {
			Debug.Log("skip");
			// Only raises the flag; setupPresentProduction polls it between steps and hands over
			// to setupProductionSkip.
			skipFlg_ = true;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void init() {
			// Resets all per-visit state, so each visit starts with no balloon, no voice and no
			// production running.
			isConnecting_ = false;
			balloonParent_.SetActive(false);
			messageLabel_.text = string.Empty;
			messageText_ = string.Empty;
			reactionIndex_ = 0;
			voiceName_ = string.Empty;
			isProduction_ = false;
			productionSkipButtonParent_.SetActive(false);
			skipFlg_ = false;
			mikoUpAmity_ = 0;
			isReaction_ = false;
			foreach (GameObject mikoParent in mikoParent_) {
				mikoParent.SetActive(false);
			}
			// The gauge and its UV modifier are created once and kept if init runs again.
			if (expGauge_ == null) {
				UI2DSprite sprite = mikoGaugeSpriteParent_.GetComponent<UI2DSprite>();
				expGauge_ = new Gauge(sprite, sprite.width, 3f, 3f, false, false);
				expModifier_ = mikoGaugeSpriteParent_.GetComponent<game.common.ngui.UI2DSpriteModifier>();
				expGauge_.setRateInstantly (0);
			}
			// Fills the level label and gauge from values already held in PlayerParam before the
			// server data arrives.
			setupMikoLoveLevel();
			// Starts either the tutorial call or the shrine fetch; server loading begins from
			// here.
			setupTutorial();
		}

		/// <summary>
		/// コネクト：巫女情報取得。
		/// </summary>
		private void setupConnectGetShrines() {
			// Waits one frame, then shows the overlay. A success runs resultGetShrines, then
			// setupConnectEnd, then setupMikoIn; an error runs setupConnectEnd and then the error
			// dialog.
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();
				isConnecting_ = true;
				connectGetShrines((Dictionary<string, object> result) => {
					resultGetShrines(result, () => {
						setupConnectEnd(() => {
							setupMikoIn();
						});
					});
				}, (string error) => {
					setupConnectEnd(() => {
						openConnectErrorDialog(error, null);
					});
				});
			}));
		}

		/// <summary>
		/// コネクト：巫女情報取得。（実際の処理）
		/// </summary>
		/// <param name="resultFunc">結果関数.</param>
		/// <param name="errorFunc">エラー関数.</param>
		private void connectGetShrines(System.Action<Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
			WebAPI api = new WebAPI();
			Shrine shrine = new Shrine(api);
			// Both requests are queued on the same WebAPI and sent in one connect; only the
			// getShrines result is passed on.
			shrine.getShrines();
			shrine.visit();
			
			api.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
				if (resultFunc != null) {
					resultFunc(shrine.result("getShrines"));
				}
			}, delegate(int code, string error, Dictionary<string, object> result) {
				string message = string.Empty;
				// The error text comes from the Shrine error table for that code, or
				// Language.text(8) when the code is not listed.
				if (Shrine.getErrorData.ContainsKey(code)) {
					message = Shrine.getErrorData[code];
				} else {
					message = Language.text(8);
				}
				errorFunc(message);
			});
		}

		/// <summary>
		/// コネクト：巫女情報取得。（結果）
		/// </summary>
		/// <param name="result">結果情報.</param>
		private void resultGetShrines(Dictionary<string, object> result, System.Action finishFunc) {
			// The data is applied one frame later, and finishFunc runs only after setupMikoData
			// has stored the partner id and levels.
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				setupMikoData(result);
				if (finishFunc != null) {
					finishFunc();
				}
			}));
		}

		/// <summary>
		/// コネクト：プレゼント購入。
		/// </summary>
		/// <param name="shopID">ショップID.</param>
		private void setupConnectBuy(int shopID) {
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();
				isConnecting_ = true;
				// A successful purchase runs resultBuy, which ends the connection and then sends
				// the bought item as a present.
				connectBuy(shopID, (int shopId, Dictionary<string, object> result) => {
					resultBuy(shopId, result, () => {
						setupConnectEnd(null);
					});
				}, (string error) => {
					setupConnectEnd(() => {
						openConnectErrorDialog(error, null);
					});
				});
			}));
		}

		/// <summary>
		/// コネクト：プレゼント購入。（実際の処理）
		/// </summary>
		/// <param name="shopId">ショップID.</param>
		/// <param name="resultFunc">結果関数.</param>
		/// <param name="errorFunc">エラー関数.</param>
		private void connectBuy(int shopId, System.Action<int, Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
			WebAPI api = new WebAPI();
			Purchase purchase = new Purchase(api);
			purchase.buy(shopId);
			
			api.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
				if (resultFunc != null) {
					resultFunc(shopId, purchase.result("buy"));
				}
			}, delegate(int code, string error, Dictionary<string, object> result) {
				string message = string.Empty;
				// Same fallback as the shrine calls, but using Purchase's error table.
				if (Purchase.getErrorData.ContainsKey(code)) {
					message = Purchase.getErrorData[code];
				} else {
					message = Language.text(8);
				}
				errorFunc(message);
			});
		}

		/// <summary>
		/// コネクト：プレゼント購入。（結果）
		/// </summary>
		/// <param name="shopId">ショップID.</param>
		/// <param name="result">結果情報.</param>
		/// <param name="finishFunc">完了関数.</param>
		private void resultBuy(int shopId, Dictionary<string, object> result, System.Action finishFunc) {
			// Keys "mm", "a" and "fa" are read with direct casts, so the response must contain
			// them with exactly these types.
			long balance = (long)result["mm"];
			int crystal = (int)result["a"];
			int freeCrystal = (int)result["fa"];
			PlayerParam.instance().setMoney(balance);
			UiResidentScene.instance().updateMoneyNum();
			ISingleton<SaveData>.instance().crystal = crystal;
			ISingleton<SaveData>.instance().freeCrystal = freeCrystal;
			// Crystal counts are saved locally before the resident UI is refreshed.
			ISingleton<SaveData>.instance().save();
			UiResidentScene.instance().updateCrystal();
			// Each returned entry is wrapped as a UserPresentItemData and added to the player's
			// present list.
			Dictionary<string, object>[] itemDatas = (Dictionary<string, object>[])result["is"];
			foreach (Dictionary<string, object> itemData in itemDatas) {
				int iid = (int)itemData["iid"];
				int ttt = (int)itemData["ttt"];
				int am = (int)itemData["am"];
				UserPresentItemData data = new UserPresentItemData(itemData);
				PlayerParam.instance().getPresentItem().Add(data);
			}
			// This closes the purchase connection before the present send starts.
			if (finishFunc != null) {
				finishFunc();
			}
			// Finds which item the bought shop ID gives by searching every shop's item list; the
			// inner break leaves only the inner loop, so the itemId check stops the outer loop.
			Dictionary<string, object>[] shops = (Dictionary<string, object>[])ISingleton<DefineCache>.instance().defines.shops["shd"];
			int itemId = 0;
			foreach (Dictionary<string, object> element in shops) {
				Dictionary<string, object>[] items = (Dictionary<string, object>[])element["items"];
				if (items != null) {
					foreach (Dictionary<string, object> value in items) {
						if (value.ContainsKey("id") && (int)value["id"] == shopId) {
							itemId = (int)value["itemid"];
							break;
						}
					}
				}
				if (itemId > 0) {
					break;
				}
			}
			// If no shop entry matches, nothing is sent and the purchase ends here.
			if (itemId > 0) {
				setupConnectPresent(itemId);
			}
		}

		/// <summary>
		/// コネクト：プレゼント送信。
		/// </summary>
		/// <param name="itemID">ItemI.</param>
		private void setupConnectPresent(int itemID) {
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();
				isConnecting_ = true;
				// A success runs resultPresent, which ends the connection and starts
				// setupPresentProduction with the server result.
				connectPresent(itemID, delegate(Dictionary<string, object> result) {
					resultPresent(result, () => {
						setupConnectEnd(null);
					});
				}, (string error) => {
					setupConnectEnd(() => {
						openConnectErrorDialog(error, null);
					});
				});
			}));
		}

		/// <summary>
		/// コネクト：プレゼント送信。（実際の処理）
		/// </summary>
		/// <param name="itemID">ItemI.</param>
		/// <param name="resultFunc">結果関数.</param>
		/// <param name="errorFunc">エラー関数.</param>
		private void connectPresent(int itemID, System.Action<Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
			WebAPI api = new WebAPI();
			Shrine shrine = new Shrine(api);
			int mikoId = PlayerParam.instance().getPartnerMikoId();
			// The present always goes to the current partner miko.
			shrine.present(mikoId, itemID);
			
			api.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
				if (resultFunc != null) {
					resultFunc(shrine.result("present"));
				}
			}, delegate(int code, string error, Dictionary<string, object> result) {
				string message = string.Empty;
				if (Shrine.getErrorData.ContainsKey(code)) {
					message = Shrine.getErrorData[code];
				} else {
					message = Language.text(8);
				}
				errorFunc(message);
			});
		}

		/// <summary>
		/// コネクト：プレゼント送信。（結果）
		/// </summary>
		/// <param name="result">結果情報.</param>
		private void resultPresent(Dictionary<string, object> result, System.Action finishFunc) {
			// The connection is closed first so the overlay is gone before the production starts.
			if (finishFunc != null) {
				finishFunc();
			}
			StartCoroutine (setupPresentProduction(result, null));
		}

		/// <summary>
		/// コネクト：通信終了。
		/// </summary>
		/// <param name="finishFunc">完了関数.</param>
		private void setupConnectEnd(System.Action finishFunc) {
			// Waits for WaitLoadLevelSignal, then clears isConnecting_ and hides the overlay;
			// callers chain their next step through finishFunc.
			StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
				isConnecting_ = false;
				Loading.hide();
				if (finishFunc != null) {
					finishFunc();
				}
			}));
		}

		/// <summary>
		/// 巫女データ情報をセットアップ。
		/// </summary>
		private void setupMikoData(Dictionary<string, object> result) {
			// Stores the partner id from "i" and the per-shrine levels from "ss"; later steps that
			// read the partner id depend on this running first.
			int mikoNo = (int)result["i"];
			PlayerParam.instance().setPartnerMikoId(mikoNo);
			Dictionary<string, object>[] shrinesData = (Dictionary<string, object>[])result["ss"];
			PlayerParam.instance().setupMikoLevel(shrinesData);
			Level level = PlayerParam.instance().getMikoLove()[mikoNo];
			// At max level the second menu button gets no taps and is greyed, as
			// setupMikoLoveLevel also does.
			if (level.level >= kMikoLevelMax_) {
				var boxCol = menuButtonList_[1].GetComponent<BoxCollider>();
				boxCol.enabled = false;
				UI2DSprite menuSprite = menuButtonList_[1].GetComponent<UI2DSprite>();
				menuSprite.color = Color.gray;
			}
		}

		/// <summary>
		/// 巫女タッチ情報をセットアップ。
		/// </summary>
		private void setupMikoTouchData() {
			// Rebuilt on every call and holds only the current partner's entries, keyed by their
			// master key; later lookups by key use this dictionary.
			mikoTouchDataList_ = new Dictionary<int, ShrineTouchData>();
			Dictionary<int, ShrineTouchData> touchList = MasterParam.instance().GetMasterShrineData().touch;
			int mikoId = PlayerParam.instance().getPartnerMikoId();
			foreach (int key in touchList.Keys) {
				if (touchList[key].mikoId == mikoId) {
					mikoTouchDataList_.Add(key, touchList[key]);
				}
			}
		}

		/// <summary>
		/// 巫女侵入エフェクトをセットアップ。
		/// </summary>
		private void setupMikoIn() {
			// Menu buttons slide in from 200 units to the right while the miko appears.
			StartCoroutine(fadeInObjects(menuButtonList_, new Vector2(200f, 0f), 0.2f, 0f, 0.05f));
			setupMikoImage();
			setupMikoLoveLevel();
			// Needs the partner id set by setupMikoData, and must run before the greeting below
			// reads the entries.
			setupMikoTouchData();
			if (isCoachIn_) {
				int partId = 3;
				// The hour is taken from server time shifted by nine hours, not from the device
				// clock.
				DateTime now = new DateTime(ServerTime.convertSecondToDotNet(ServerTime.current));
				now = now.AddHours(9f);
				int nowHour = now.Hour;
				// Hours 5–10 give part 3, 11–16 part 4, 17–22 part 5, and 23 or 0–4 part 6; for
				// example 13:00 gives part 4.
				if (5 <= nowHour && nowHour < 11) {
					partId = 3;
				} else if (11 <= nowHour && nowHour < 17) {
					partId = 4;
				} else if (17 <= nowHour && nowHour < 23) {
					partId = 5;
				} else {
					partId = 6;
				}
				// Plays the first entry for that part in dictionary order; if none matches, no
				// greeting plays and the face is left as set by setupMikoImage.
				foreach (int key in mikoTouchDataList_.Keys) {
					ShrineTouchData reaction = mikoTouchDataList_[key];
					if (reaction.partId == partId) {
						setupMikoReaction(reaction.text, () => {
							setupMikoFace(0);
						});
						setupMikoFace(reaction.faceId);
						setupMikoVoice(reaction.vioceId, reaction.partId);
						break;
					}
				}
			} else {
				setupMikoFace(0);
			}
		}

		/// <summary>
		/// 巫女イメージをセットアップ。
		/// </summary>
		private void setupMikoImage() {
			string[] faceList = {"b", "c", "d", "e", "f"};
			int mikoNo = PlayerParam.instance().getPartnerMikoId();
			string name = string.Format("miko_char_{0:D2}", mikoNo);
			// Partner ids start at 1: id 1 uses mikoParent_[0] and the child "miko_char_01".
			GameObject mikoPatent = mikoParent_[mikoNo - 1];
			mikoImage_ = mikoPatent.transform.FindChild (name).gameObject;
			mikoFaceList_ = new List<GameObject>();
			mikoTapRectList_ = new List<GameObject>();
			// Five face overlays, suffixes b to f, are collected in that order, and setupMikoFace
			// indexes them by faceID - 2.
			for (int i = 0; i < 5; i++) {
				string faceName = name + "_face_" + faceList[i];
				GameObject face = mikoPatent.transform.FindChild (faceName).gameObject;
				face.SetActive(false);
				mikoFaceList_.Add(face);
			}
			// The tap areas tap_sprite01 and tap_sprite02 become parts 1 and 2 for the touch
			// lookup.
			for (int i = 0; i < 2; i++) {
				string tapName = string.Format("tap_sprite{0:D2}", i + 1);
				GameObject tapRect = mikoPatent.transform.FindChild (tapName).gameObject;
				tapRect.SetActive(true);
				mikoTapRectList_.Add(tapRect);
			}

			// テクスチャ内に画像が切り張りされているので切り出す。
			UI2DSprite sprite = mikoImage_.GetComponent<UI2DSprite>();
			string textureName  = name;
			Texture2D texture = createSceneTexture2d(1024, textureName, textureName);
            // The body image is the 640×870 region at (1, 153) of the loaded texture.
            Sprite newSprite = Sprite.Create(texture, new Rect(1f, 153f, 640f, 870f), Vector2.zero);
			sprite.sprite2D = newSprite;

			for (int i = 0; i < 5; i++) {
				UI2DSprite faceSprite = mikoFaceList_[i].GetComponent<UI2DSprite>();
				// Faces are 122×121 cells stacked down at x = 900: i = 0 starts at y 901, i = 1 at
				// 777, and i = 4 at 405.
				Sprite newFaceSprite = Sprite.Create(texture, new Rect(900f, 901 - 124 * i, 122f, 121f), Vector2.zero);
				faceSprite.sprite2D = newFaceSprite;
			}

			for (int i = 0; i < 2; i++) {
				UIButton button = mikoTapRectList_[i].GetComponent<UIButton>();
				// The IconParam carries the part id that setButtonCallback passes to
				// onMikoTapRectButtonPressed.
				IconParam iconParam = mikoTapRectList_[i].AddComponent<IconParam>();
				iconParam.id_ = i + 1;
				setButtonCallback(button, "onMikoTapRectButtonPressed", iconParam, 1, 0);
			}
			mikoPatent.SetActive(true);
			// The body and all five faces fade in together from 100 units left; the faces are
			// hidden again when setupMikoFace runs.
			StartCoroutine(fadeInObject(mikoImage_, new Vector2(-100f, 0f), 0.6f));
			for (int i = 0; i < 5; i++) {
				StartCoroutine(fadeInObject(mikoFaceList_[i], new Vector2(-100f, 0f), 0.6f));
			}
		}

		/// <summary>
		/// オブジェクトフェードインする(コルーチン用)。
		/// </summary>
		/// <param name="obj">GameObject.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="kTime">時間.</param>
		private IEnumerator fadeInObject(GameObject obj, Vector2 offset, float kTime) {
			float time = kTime;
			obj.SetActive(true);
			var panel = obj.GetComponent<UI2DSprite>();
			panel.alpha = 0.0f;
			var position = obj.transform.localPosition;
			// The object starts shifted by offset and moves back by offset × (1 − t), so it is at
			// its home position when t reaches 1.
			obj.transform.localPosition = new Vector3 (position.x + offset.x, position.y + offset.y, position.z);
			while (time > 0f) {
				float t = Easing.ease(Easing.time(time, kTime));
				panel.alpha = t;
				obj.transform.localPosition = new Vector3 (position.x + offset.x * (1 - t), position.y + offset.y * (1 - t), position.z);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			// The final alpha and position are forced after the loop, so the end state does not
			// depend on the last eased value.
			panel.alpha = 1f;
			obj.transform.localPosition = position;
		}

		/// <summary>
		/// 巫女リアクションをセットアップ。
		/// </summary>
		private void setupMikoReaction(string text, System.Action FinishFunc) {
			// The flag is set before the coroutines start, because waitEndVoice ends at once if it
			// is false.
			isReaction_ = true;
			balloonParent_.SetActive(true);
			messageText_ = text;
			messageLabel_.text = string.Empty;
			// Typing and the voice wait run side by side; the balloon stays until waitEndVoice
			// finishes.
			StartCoroutine(messageWriter());
			StartCoroutine(waitEndVoice(() => {
				isReaction_ = false;
				messageText_ = string.Empty;
				messageLabel_.text = string.Empty;
				balloonParent_.SetActive(false);
				if (FinishFunc != null) {
					FinishFunc();
				}
			}));
		}

		/// <summary>
		/// 巫女表情を更新。
		/// </summary>
		/// <param name="faceID">顔ID.</param>
		private void setupMikoFace(int faceID) {
			foreach (GameObject face in mikoFaceList_) {
				face.SetActive(false);
			}
			// Face ids 0 and 1 show only the base image; ids 2–6 map to overlays b–f, e.g. faceID
			// 4 shows index 2, "d".
			if (faceID > 1) {
				mikoFaceList_[faceID - 2].SetActive(true);
			}
		}

		/// <summary>
		/// 巫女ボイスをセットアップ。
		/// </summary>
		/// <param name="voiceID">ボイスID.</param>
		/// <param name="partID">パートID.</param>
		private void setupMikoVoice(int voiceID, int partID) {
			// Any voice still playing is stopped first, so voices never overlap.
			if (voiceName_ != string.Empty) {
				sound_.stop(voiceName_, 0);
			}
			int mikoId = PlayerParam.instance().getPartnerMikoId();
			// Parts below 7 use the "_3_" clip set and others "_4_", e.g. partner 3, voice 12,
			// part 2 gives "mv03_3_0012.akb".
			if (partID < 7) {
				voiceName_ = string.Format("mv{0:D2}_3_{1:D4}.akb", mikoId, voiceID);
			} else {
				voiceName_ = string.Format("mv{0:D2}_4_{1:D4}.akb", mikoId, voiceID);
			}
			// The saved voice setting is divided by 5 to give the volume, so a setting of 5 plays
			// at 1.0.
			daltalor.SDSoundManager.PlayingParameter param = new daltalor.SDSoundManager.PlayingParameter().setVolume(ISingleton<SaveData>.instance().voice / 5f).setTag(voiceName_);
			playExternalSound(voiceName_, param);
		}

		/// <summary>
		/// 巫女愛情レベルをセットアップ。
		/// </summary>
		private void setupMikoLoveLevel() {
			Dictionary<int, Level> mikoLoveLevel = PlayerParam.instance().getMikoLove();
			UILabel loveText = mikoLoveLevelParent_.GetComponent<UILabel>();
			int mikoId = PlayerParam.instance().getPartnerMikoId();
			// With no level entry for the partner the label shows "-" and the gauge is empty.
			if (mikoLoveLevel != null && mikoLoveLevel.ContainsKey(mikoId)) {
				Level getLevel = mikoLoveLevel[mikoId];
				if (getLevel != null) {
					loveText.text = getLevel.level.ToString();

					float par = 0f;
					long beforeExp = getLevel.calculateLevelToExperience(getLevel.level);
					long totalExp  = getLevel.totalExperience;
					long afterExp  = getLevel.calculateLevelToExperience(getLevel.level + 1);
					long nextExp   = afterExp - beforeExp;
					// Gauge fraction within the current level: thresholds 100 and 250 with 175
					// total give 75 / 150 = 0.5; at the cap it is shown full.
					if (getLevel.level < kMikoLevelMax_) {
						float par1 = (float)totalExp - (float)beforeExp;
						float par2 = (float)afterExp - (float)beforeExp;
						par = par1 / par2;
					} else {
						par = 1f;
					}
					expGauge_.setRate (par);

					if (getLevel.level >= kMikoLevelMax_) {
						var boxCol = menuButtonList_[1].GetComponent<BoxCollider>();
						boxCol.enabled = false;
						UI2DSprite menuSprite = menuButtonList_[1].GetComponent<UI2DSprite>();
						menuSprite.color = Color.gray;
					}
				}
			} else {
				loveText.text = "-";
				expGauge_.setRate (0f);
			}
		}

		/// <summary>
		/// 巫女リアクションメッセージ表示。（コルーチン用）
		/// </summary>
		private IEnumerator messageWriter() {
			int messageTextCount = 0;
			// Reveals one step every 0.05 s until the label is as long as the full text; a tap
			// that fills the label, or a reset that empties the text, also ends the loop.
			while (messageLabel_.text.Length < messageText_.Length) {
				if (messageText_.Length > messageTextCount) {
					char ch = messageText_[messageTextCount];
					// A bracketed section is skipped up to its ']', so the whole tag appears in
					// one step instead of as visible characters.
					if (ch == '[') {
						// '[' ～ ']'
						for (;;) {
							++messageTextCount;
							ch = messageText_[messageTextCount];
							if (ch == ']') {
								break;
							}
						}
					}
					
					// A backslash moves the cursor three places, so the backslash and the two
					// characters after it appear together.
					if (ch == '\\') {
						// 改行
						messageTextCount += 2;
					}
					++messageTextCount;
					messageLabel_.text = messageText_.Substring(0, messageTextCount);
					yield return new WaitForSeconds(0.05f);
				} else {
					break;
				}
			}
			// Makes sure the label ends on the full text however the loop exited.
			messageLabel_.text = messageText_;
		}

		/// <summary>
		/// 巫女プレゼント生産演出をセットアップ。
		/// </summary>
		private IEnumerator setupPresentProduction(Dictionary<string, object> result, System.Action finishFunc) {
			// Blocks menu input, shows the skip button and disables the resident UI's buttons
			// until the return sequence re-enables them.
			isProduction_ = true;
			productionSkipButtonParent_.SetActive(true);
			UiResidentScene.instance().setEnableButton(false);
			mikoUpAmity_ = (long)result["a"];
			int reaction = (int)result["rn"];
			Dictionary<string, object> returns = (Dictionary<string, object>)result["r"];
			int[] itemIds = (int[])returns["ii"];
			int[] types = (int[])returns["t"];
			int[] amounts = (int[])returns["am"];
			// "rn" is used as a key into the partner's touch data, so it must name one of those
			// entries.
			ShrineTouchData touchData = mikoTouchDataList_[reaction];
			setupMikoReaction(touchData.text, () => {
				// When this first reaction closes, the return sequence starts; it waits for the
				// gauge sequence to finish before going on.
				StartCoroutine(setupPresentReturn(itemIds, types, amounts));
			});
			setupMikoFace(touchData.faceId);
			setupMikoVoice(touchData.vioceId, touchData.partId);

			List<long> expList_ = new List<long>();
			int mikoId = PlayerParam.instance().getPartnerMikoId();
			Level mikoLevel = PlayerParam.instance().getMikoLove()[mikoId];
			// Builds the list of experience steps: the threshold of each level crossed, then the
			// final total. From level 5 with thresholds 100 and 200 for levels 6 and 7 and a total
			// of 250, the list is [100, 200, 250]. Reaching level 50 stops queuing thresholds and
			// adds the total instead.
			for (;;) {
				int levelAfter = mikoLevel.level + 1 + expList_.Count;
				long expAfter = mikoLevel.calculateLevelToExperience(levelAfter);
				if (mikoUpAmity_ >= expAfter && levelAfter != kMikoLevelMax_) {
					expList_.Add(expAfter);
				} else {
					expList_.Add(mikoUpAmity_);
					break;
				}
			}
			for (int i = 0; i < expList_.Count; i++) {
				mikoLevel.setExperience(expList_[i]);
				// Skip is checked after each step's experience is set, so setupProductionSkip
				// starts from a level that is already partly applied.
				if (skipFlg_) {
					setupProductionSkip(finishFunc);
					yield break;
				}
				// The last step below the cap fills the gauge to the new fraction and waits that
				// many seconds, e.g. 0.4 waits 0.4 s.
				if (i == (expList_.Count - 1) && mikoLevel.level < kMikoLevelMax_) {
					long expBefore = mikoLevel.calculateLevelToExperience(mikoLevel.level);
					long expNow = mikoLevel.totalExperience;
					long expAfter = mikoLevel.calculateLevelToExperience(mikoLevel.level + 1);
					long expNext = expAfter - expBefore;
					float par1 = (float)expNow - (float)expBefore;
					float par2 = (float)expAfter - (float)expBefore;
					float par = par1 / par2;
					expGauge_.setRate (par);
					yield return new WaitForSeconds(par);
				} else {
					// Other steps fill the gauge to full, waiting for the share that was missing,
					// then play the level-up animation.
					float waitTime = 1f - expGauge_.rate;
					expGauge_.setRate (1f);
					yield return new WaitForSeconds(waitTime);
					mikoLevelUpAnimeParent_.SetActive(true);
					Animator animator = mikoLevelUpAnimeParent_.GetComponent<Animator>();
					animator.Play(0);
					// The level-up sounds play 0.4 s into the animation while the loop below keeps
					// polling.
					StartCoroutine(waitSignal(new SecondsSignal(0.4f), () => {
						playMetaSe("se_0050");
						playMetaSe("sse_0024");
						playMetaSe("sse_0025");
					}));
					for (;;) {
						if (skipFlg_) {
							setupProductionSkip(finishFunc);
							yield break;
						}
						AnimatorStateInfo animInfo = animator.GetCurrentAnimatorStateInfo(0);
						// The animation counts as done at 95 % of its normalized time, then is
						// hidden; skip is also checked every frame.
						if (animInfo.normalizedTime >= 0.95f) {
							mikoLevelUpAnimeParent_.SetActive(false);
							break;
						}
						yield return new WaitForEndOfFrame();
					}
					// The gauge empties for the next level unless the cap was reached, where it
					// stays full.
					if (mikoLevel.level < kMikoLevelMax_) {
						expGauge_.setRateInstantly (0f);
					}
				}
				setupMikoLoveLevel();
				yield return new WaitForEndOfFrame();
			}
			// Clearing this flag lets setupPresentReturn continue past its wait.
			isProduction_ = false;
			if (finishFunc != null) {
				finishFunc();
			}
		}

		/// <summary>
		/// スキップ：巫女アップ生産。
		/// </summary>
		private void setupProductionSkip(System.Action finishFunc) {
			mikoLevelUpAnimeParent_.SetActive(false);
			int mikoId = PlayerParam.instance().getPartnerMikoId();
			Level mikoLevel = PlayerParam.instance().getMikoLove()[mikoId];
			// Jumps straight to the final total and shows the gauge at its end fraction with no
			// animation.
			mikoLevel.setExperience(mikoUpAmity_);
			long expBefore = mikoLevel.calculateLevelToExperience(mikoLevel.level);
			long expNow = mikoLevel.totalExperience;
			long expAfter = mikoLevel.calculateLevelToExperience(mikoLevel.level + 1);
			long expNext = expAfter - expBefore;
			float par1 = (float)expNow - (float)expBefore;
			float par2 = (float)expAfter - (float)expBefore;
			float par = par1 / par2;
			expGauge_.setRateInstantly (par);
			setupMikoLoveLevel();
			// The skip button and resident UI stay as they are here; the return sequence resets
			// them when it finishes.
			isProduction_ = false;
			if (finishFunc != null) {
				finishFunc();
			}
		}

		/// <summary>
		/// 巫女プレゼント生産：回答演出をセットアップ。
		/// </summary>
		private IEnumerator setupPresentReturn(int[] itemIds, int[] types, int[] amounts) {
			// An empty return list ends the sequence here and restores the skip button, skip flag
			// and resident buttons.
			if (itemIds.Length > 0) {
				List<int> addAmounts = new List<int>();
				for (int i = 0; i < itemIds.Length; i++) {
					int itemId = itemIds[i];
					int type = types[i];
					int amount = amounts[i];
					// The item is granted when it does not go past the cap. Otherwise nothing is
					// granted and a placeholder amount is still shown, so the dialog can open.
					bool enable = !PlayerParam.instance().getIsItemAmountOver(itemId, type, 1);
					if (enable) {
						// プレゼントBOXがいっぱいなのでマネーで受け取る
						if (type == 2) {
							long totalMoney = amount + PlayerParam.instance().GetMoney();
							if (PlayerParam.instance().getIsItemAmountOver(0, 2, amount)) {
								amount = amounts[i] + (int)(9999999 - totalMoney);
								totalMoney = 9999999;
							}
							addAmounts.Add(amount);
							PlayerParam.instance().updateItemAmountTotal(itemId, type, totalMoney);
						} else {
							// Other types show the amount reported by getAddItemAmount, and the
							// total is updated with the raw amount.
							addAmounts.Add((int)(PlayerParam.instance().getAddItemAmount(itemId, type, amount)));
							PlayerParam.instance().updateItemAmountTotal(itemId, type, amount);
						}
					} else {
						// オーバー分の受け取れなかったアイテムがある場合、ダイアログ表示さえできればいい。
						if (type == 2) {
							addAmounts.Add(500);
						} else {
							addAmounts.Add(10);
						}
					}
				}
				// Waits until the gauge sequence or the skip has cleared isProduction_.
				for (;;) {
					if (isProduction_ == false) {
						break;
					}
					yield return new WaitForEndOfFrame();
				}
				yield return new WaitForSeconds(0.5f);
				// The thank-you line is looked up at key partner id × 22 − 2, e.g. 64 for partner
				// 3, which must exist in the partner's touch data.
				ShrineTouchData touchData = mikoTouchDataList_[PlayerParam.instance().getPartnerMikoId() * 22 - 2];
				setupMikoReaction(touchData.text, () => {
					// The per-item dialogs start only after this second reaction closes.
					StartCoroutine(setupPresentReturnDialog(itemIds, types, addAmounts.ToArray(), 0));
				});
				setupMikoFace(touchData.faceId);
				setupMikoVoice(touchData.vioceId, touchData.partId);
			} else {
				productionSkipButtonParent_.SetActive(false);
				skipFlg_ = false;
				UiResidentScene.instance().setEnableButton(true);
			}
		}

		/// <summary>
		/// 巫女プレゼント生産：回答演出ダイアログをセットアップ。
		/// </summary>
		private IEnumerator setupPresentReturnDialog(int[] itemIds, int[] types, int[] amounts, int count) {
			while (true) {
				// Waits until any item dialog still open has gone, so the dialogs are shown one at
				// a time.
				if (SceneBase<UiMikoGetItemWindow>.instance() == null) {
					break;
				}
				yield return new WaitForEndOfFrame();
			}
			// Shows item number count and schedules count + 1 when it is closed; once all items
			// are shown, the skip button, skip flag and resident buttons are reset.
			if (itemIds.Length > count) {
				int itemId = itemIds[count];
				int type = types[count];
				int partnerMikoId = PlayerParam.instance().getPartnerMikoId();
				var shrineData = MasterParam.instance().GetMasterShrineData().shrine[partnerMikoId];
				// The message holds the miko's name, the item's name and the amount shown, which
				// may be the placeholder amount for a capped item.
				string message = shrineData.mikoName + "からお返しに" + MasterParam.instance().GetItemName(type, itemId) + "x" + amounts[count] + "をもらいました！";
				setupPresentReturnDialog(itemId, type, message, () => {
					StartCoroutine(setupPresentReturnDialog(itemIds, types, amounts, count + 1));
				});
			} else {
				productionSkipButtonParent_.SetActive(false);
				skipFlg_ = false;
				UiResidentScene.instance().setEnableButton(true);
			}
		}

		/// <summary>
		/// 巫女プレゼント生産：回答演出ダイアログをセットアップ（本体）。
		/// </summary>
		private void setupPresentReturnDialog(int itemId, int type, string message, System.Action finishFunc) {
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create("itemId", itemId));
			parcels.add(Parcel.create("type", type));
			parcels.add(Parcel.create("message", message));
			// Parcels are delivered before the dialog opens so the window can read the item and
			// message.
			delivery(UiMikoGetItemWindow.moniker, parcels);
			openDialog(UiMikoGetItemWindow.moniker, () => {
				GameObject dialog = GameObject.Find(UiMikoGetItemWindow.moniker.name);
				UiMikoGetItemWindow window = dialog.GetComponent<UiMikoGetItemWindow>();
				window.setCallbackBack(() => {
					Debug.Log("setCallBackBack");
					if (finishFunc != null) {
						finishFunc();
						// The callback clears itself after its first run, so a second close cannot
						// move the chain on twice.
						window.setCallbackBack(null);
					}
				});
			});
		}

		/// <summary>
		/// 巫女セリフ。（コルーチン用）
		/// </summary>
		private IEnumerator waitEndVoice(System.Action finishFunc) {
			float time = 1f;
			// Waits one frame so the voice started right after this coroutine has time to begin
			// before isPlaying is polled.
			yield return new WaitForEndOfFrame();
			// Stays at least 1 s and for as long as the voice plays, then 2 s more; either wait
			// ends early if isReaction_ is cleared, e.g. by a tap.
			while (time > 0f || sound_.isPlaying(voiceName_)) {
				if (isReaction_ == false) {
					break;
				}
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			time = 2f;
			while (time > 0f) {
				if (isReaction_ == false) {
					break;
				}
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			// The voice is stopped even when the reaction was cut short, before the caller's
			// cleanup runs.
			sound_.stop(voiceName_, 0);
			if (finishFunc != null) {
				finishFunc();
			}
		}

		/// <summary>
		/// コネクト: チュートリアル。
		/// </summary>
		private void setupConnectTutorial() {
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();
				isConnecting_ = true;
				connectTutorial(() => {
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
						// On success the overlay is destroyed rather than hidden, and the tutorial
						// is marked seen and saved only after the server accepts the view.
						Loading.destroy();
						isConnecting_ = false;
						ISingleton<TutorialSaveData>.instance().updateNewTutorial(moniker);
						ISingleton<TutorialSaveData>.instance().save();
						openDialog(OneButtonDialog.moniker, () => {
							string text = "ここではパートナー巫女と\nコミュニケーションができます\n\n巫女との信愛レベルが一定に達すると、\n関連するサブシナリオが開放されます。\n\n一部サブシナリオの開放には、\n他条件が必要です。";
							OneButtonDialog dialog = SceneBase<OneButtonDialog>.instance();
							dialog.setTitle("巫女画面");
							dialog.setText(text);
							dialog.setOKButtonLabel(Language.text(2));
							// The shrine fetch starts only when the tutorial dialog is confirmed,
							// so the screen stays empty until then.
							dialog.onOK += (button) => {
								setupConnectGetShrines();
							};
						});
					}));
				}, (string error) => {
					// On error the tutorial is not marked seen, so it is tried again on the next
					// visit.
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
						Loading.destroy();
						isConnecting_ = false;
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		/// <summary>
		/// コネクト：チュートリアル実行。
		/// </summary>
		private void connectTutorial(System.Action resutlFunc, System.Action<string> errorFunc) {
			WebAPI api = new WebAPI();
			Tutorial tutorial = new Tutorial(api);
			// Only the tutorial view is sent; its result is not read.
			tutorial.view(kTutorialId);
			api.connect(Constant.Net.kAPIURL, null, delegate(int code,  Dictionary<string, object> result, byte[] raw) {
				if (resutlFunc != null) {
					resutlFunc();
				}
			}, delegate(int code, string error, Dictionary<string, object> result) {
				string message = string.Empty;
				if (Tutorial.getErrorData.ContainsKey(code)){
					message = Tutorial.getErrorData[code];
				} else {
					message = Language.text(8);
				}
				errorFunc(message);
			});
		}

		/// <summary>
		/// 遊び方をセットアップ。
		/// </summary>
		private void setupTutorial() {
			// The first visit goes through the tutorial call, and later visits fetch the shrine
			// data straight away.
			if (ISingleton<TutorialSaveData>.instance().getNewTutorial(moniker)) {
				setupConnectTutorial();
			} else {
				setupConnectGetShrines();
			}
		}
	}
}
