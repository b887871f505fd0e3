/*
 * Runs the options screen where the player sets three volume levels, a push-notification toggle
 * and a new name, then applies them. Each volume is a step from 0 to 5, kept in bgmNum_, seNum_ or
 * voiceNum_. onUpdate derives the step every frame from the x position of a draggable bar. The
 * arrow button handlers set the step directly and move the bar to match, so both paths share the
 * layout x = 50 + step × 84. Nothing is stored until OK, when setupOptionData runs the local
 * volume save, the notification request and the name request as a chain, each step calling the
 * next, while isConnecting_ blocks every button during a request.
 */
using System.Collections.Generic;
using UnityEngine;
using daltalor;

using game.data;
using game.dialog;
using game.save;
using game.net;
using game.net.api;
using game.scene.loading;
using game.common.ngui;
using game.common;
using game.common.language;
using game.common.delivery;
using game.common.signal;
using game.scene.tuto;
using game.scene.main;

namespace game.scene.menu {
	/// <summary>オプションの設定変更シーン</summary>
	public class UiOptionScene : SceneBase<UiOptionScene> {

		public static readonly SceneName moniker = "ui_option"; /// <summary>シーン名</summary>

		protected override bool isRequireResident { get { return true; } } //!< 常駐型シーン

		/// <summary>
		/// Set while a notification or name request is running. Every button handler returns at
		/// once while it is true, and it is cleared only after the request's success or error path
		/// has waited for WaitLoadLevelSignal.
		/// </summary>
		private bool isConnecting_;

		/// <summary>
		/// Name entry field. init empties it and limits it to 8 characters, so an untouched field
		/// counts as no name change.
		/// </summary>
		[SerializeField] private UIInput inputField_;



		/// <summary>
		/// Only one of the two notice parents is active at a time: this one is shown when isNotice_
		/// is true, and the off-parent when it is false.
		/// </summary>
		[SerializeField] private GameObject noticeOnButtonParent_;

		[SerializeField] private GameObject noticeOffButtonParent_;

		/// <summary>
		/// Draggable BGM bar whose local x encodes the step, from 50 at step 0 to 470 at step 5.
		/// Its UIPanel clip offset is kept at 50 minus that x.
		/// </summary>
		[SerializeField] private GameObject bgmBarParent_;

		[SerializeField] private GameObject bgmGaugeSpriteParent_;

		/// <summary>
		/// One arrow per step, indexed by step. setupSoundGaugeNumberButton gives each arrow its
		/// index as IconParam.id_, and the step code indexes up to 5, so each arrow list needs at
		/// least six entries.
		/// </summary>
		[SerializeField] private List<GameObject> bgmBarArrow_;

		[SerializeField] private GameObject seBarParent_;

		[SerializeField] private GameObject seGaugeSpriteParent_;

		[SerializeField] private List<GameObject> seBarArrow_;

		[SerializeField] private GameObject voiceBarParent_;

		[SerializeField] private GameObject voiceGaugeSpriteParent_;

		[SerializeField] private List<GameObject> voiceBarArrow_;



		/// <summary>
		/// Created in setupSoundGauge from the saved level and null until init runs.
		/// </summary>
		private Gauge bgmGauge_;

		private Gauge seGauge_;

		private Gauge voiceGauge_;



		/// <summary>
		/// Modifiers on the gauge sprites; their uv width is set to 2.0 after every gauge update.
		/// </summary>
		private UI2DSpriteModifier bgmModifier_;

		private UI2DSpriteModifier seModifier_;

		private UI2DSpriteModifier voiceModifier_;

		

		/// <summary>
		/// Working volume steps from 0 to 5. They are compared against SaveData to detect unsaved
		/// changes and written there only by setupOptionData1. Volumes passed to sound code are
		/// step / 5, so step 3 gives 0.6.
		/// </summary>
		private int bgmNum_;

		private int seNum_;

		private int voiceNum_;



		/// <summary>
		/// Pending notification choice. It stays apart from SaveData.notice until the server
		/// accepts the request in resultNotice.
		/// </summary>
		private bool isNotice_;



		/// <summary>開始時</summary>
		/// <param name="parcels">開始時に受け取る引継ぎデータ</param>
		protected override void onStart(Parcels parcels) {
			// All setup lives in init, which also clears isConnecting_.
			init();
		}

		/// <summary>更新時</summary>
		protected override void onUpdate() {
			//! 音量系
			{
				// Maps the bar position to a step: rate = (x − 50) / 420, then step = round(rate ×
				// 5). For x = 302, rate is 0.6 and the step is 3; x = 330 gives 0.667, and 3.33
				// rounds to step 3.
				float bgmBarX = bgmBarParent_.transform.localPosition.x;
				float rate = (bgmBarX - 50f) / 420f;
				bgmNum_ = (int)Mathf.Round(rate * 5);
				bgmGauge_.setRateInstantly((float)bgmNum_ / 5f);

				UnityEngine.Rect rect = bgmModifier_.uv;
				rect.width = 2.0f;
				bgmModifier_.uv = rect;

				// Clamps the step to 0..5 so the arrow list index below stays in range when the
				// bar has been dragged past either end.
				if(bgmNum_ < 0) {
					bgmNum_ = 0;
				} else if(bgmNum_ > 5) {
					bgmNum_ = 5;
				}

				// Every arrow is first dimmed to alpha 2/255 and made clickable. Then the current
				// step's arrow is made fully opaque with its collider off, so the selected step
				// cannot be pressed again.
				foreach(var arrow in bgmBarArrow_) {
					UI2DSprite sprite = arrow.GetComponent<UI2DSprite>();
					sprite.alpha = 2f / 255f;

					BoxCollider collider = arrow.GetComponent<BoxCollider>();
					collider.enabled=true;
				}

				{
					UI2DSprite sprite = bgmBarArrow_[bgmNum_].GetComponent<UI2DSprite>();
					sprite.alpha = 255f / 255f;

					BoxCollider collider = bgmBarArrow_[bgmNum_].GetComponent<BoxCollider>();
					collider.enabled=false;
				}

				// SE and voice repeat the same mapping, clamping and arrow highlighting against
				// their own bar, gauge and arrow list.
				float seBarX = seBarParent_.transform.localPosition.x;
				rate = (seBarX - 50f) / 420f;
				seNum_ = (int)Mathf.Round(rate * 5);
				seGauge_.setRateInstantly((float)seNum_ / 5f);

				rect = seModifier_.uv;
				rect.width = 2.0f;
				seModifier_.uv = rect;

				if(seNum_ < 0) {
					seNum_ = 0;
				} else if(seNum_ > 5) {
					seNum_ = 5;
				}

				foreach(var arrow in seBarArrow_) {
					UI2DSprite sprite = arrow.GetComponent<UI2DSprite>();
					sprite.alpha = 2f / 255f;

					BoxCollider collider = arrow.GetComponent<BoxCollider>();
					collider.enabled=true;
				}
				
				{
					UI2DSprite sprite = seBarArrow_[seNum_].GetComponent<UI2DSprite>();
					sprite.alpha = 255f / 255f;

					BoxCollider collider = seBarArrow_[seNum_].GetComponent<BoxCollider>();
					collider.enabled=false;
				}

				float voiceBarX = voiceBarParent_.transform.localPosition.x;
				rate = (voiceBarX - 50f) / 420f;
				voiceNum_ = (int)Mathf.Round(rate * 5);
				voiceGauge_.setRateInstantly((float)voiceNum_ / 5f);

				rect = voiceModifier_.uv;
				rect.width = 2.0f;
				voiceModifier_.uv = rect;

				if(voiceNum_ < 0) {
					voiceNum_ = 0;
				} else if(voiceNum_ > 5) {
					voiceNum_ = 5;
				}

				foreach(var arrow in voiceBarArrow_) {
					UI2DSprite sprite = arrow.GetComponent<UI2DSprite>();
					sprite.alpha = 2f / 255f;

					BoxCollider collider = arrow.GetComponent<BoxCollider>();
					collider.enabled=true;
				}
				
				{
					UI2DSprite sprite = voiceBarArrow_[voiceNum_].GetComponent<UI2DSprite>();
					sprite.alpha = 255f / 255f;

					BoxCollider collider = voiceBarArrow_[voiceNum_].GetComponent<BoxCollider>();
					collider.enabled=false;
				}
			}
		}

		///<summary>終了時</summary>
		protected override void onLeave() {}

		/// <summary>戻るボタンが押された</summary>
		public void onBackButtonPressed() {
			// Ignored while a request is running, so the scene cannot be left in the middle of a
			// request.
			if(isConnecting_) {
				return;
			}
			//! 設定値が変更しているか
			bool isChange = 
				SaveData.instance().bgm != bgmNum_ ||
				SaveData.instance().se != seNum_ ||
				SaveData.instance().voice != voiceNum_ ||
				SaveData.instance().notice != isNotice_;

			//! フリガナが変更しているか
			bool isNameChange = inputField_.value != PlayerParam.instance().GetName() && inputField_.value != string.Empty && inputField_.value != "タップで入力";

			// Any difference in volumes, the notice flag or the name asks for confirmation, and OK
			// in that dialog leaves for the menu top without writing anything. A name counts as
			// changed only when it differs from the player's current name and is neither empty nor
			// the placeholder text.
			if(isChange || isNameChange) {
				openDialog(TwoButtonDialog.moniker, () => {
					var dialog = SceneBase<TwoButtonDialog>.instance();
					dialog.setTitle(Language.text(3));
					dialog.setText("変更内容が破棄されますが\nよろしいですか？");
					dialog.setOKButtonLabel(Language.text(0));
					dialog.setNGButtonLabel(Language.text(2));
					dialog.onOK += (MonoBehaviour button) => {
						changeScene(UiMenuTopScene.moniker, false);
					};
				});
			} else {
				changeScene(UiMenuTopScene.moniker, false);
			}
		}

		/// <summary>OKボタンが押された</summary>
		public void onOKButtonPressed() {
			// setupOptionData is the only path that stores the settings.
			if(isConnecting_) {
				return;
			}
			//! 設定を決める
			setupOptionData();
		}
		
		/// <summary>ジェム確認画面</summary>
		public void onJewelDetailButtonPressed() {
			if(isConnecting_) {
				return;
			}
			// Finds the opened window by the moniker's name to register its back callback, which
			// does nothing here.
			openDialog(UiOptionJewelWindow.moniker, ()=> {
				GameObject obj = GameObject.Find(UiOptionJewelWindow.moniker.name);
				UiOptionJewelWindow window = obj.GetComponent<UiOptionJewelWindow>();
				window.setCallbackBack(()=> {
				});
			});
		}

		/// <summary>プッシュ通知OFFを押された</summary>
		public void onNoticeOnButtonPressed() {
			if(isConnecting_) {
				return;
			}
			//! 設定値が変更しているか
			isNotice_ = false;
			// Handler of the on-side button: it switches the pending choice off and swaps which
			// button parent is visible. Nothing is saved until OK.
			noticeOnButtonParent_.SetActive(isNotice_);
			noticeOffButtonParent_.SetActive(!isNotice_);
		}
		
		/// <summary>プッシュ通知ONを押された</summary>
		public void onNoticeOffButtonPressed() {
			if(isConnecting_) {
				return;
			}
			//! 設定値が変更しているか
			isNotice_ = true;
			// Also called by setupNoticeButton to draw the initial state when the saved flag is
			// true.
			noticeOnButtonParent_.SetActive(isNotice_);
			noticeOffButtonParent_.SetActive(!isNotice_);
		}

		/// <summary>BGMゲージ番号を押された</summary>
		public void onBgmNumberButtonPressed(IconParam iconParam) {
			if(isConnecting_) {
				return;
			}

			// The step comes from the IconParam that setupSoundGaugeNumberButton attached, which
			// equals the arrow's list index; it is not clamped here.
			bgmNum_ = iconParam.id_;

			bgmGauge_.setRateInstantly((float)bgmNum_ / 5f);

			UnityEngine.Rect rect = bgmModifier_.uv;
			rect.width = 2.0f;
			bgmModifier_.uv = rect;

			foreach(var arrow in bgmBarArrow_) {
				UI2DSprite sprite = arrow.GetComponent<UI2DSprite>();
				sprite.alpha = 2f / 255f;

				BoxCollider collider = arrow.GetComponent<BoxCollider>();
				collider.enabled=true;
			}

			{
				UI2DSprite sprite = bgmBarArrow_[bgmNum_].GetComponent<UI2DSprite>();
				sprite.alpha = 255f / 255f;

				BoxCollider collider = bgmBarArrow_[bgmNum_].GetComponent<BoxCollider>();
				collider.enabled=false;
			}

			Vector3 pos = bgmBarParent_.transform.localPosition;
			// Moves the bar to the exact step position 50 + step × 84, where 84 = 420 / 5, so
			// onUpdate reads the same step back next frame. Step 3 puts the bar at x = 302.
			pos.x = 50 + bgmNum_ * 84;
			bgmBarParent_.transform.localPosition = pos;

			UIPanel arrow1 = bgmBarParent_.GetComponent<UIPanel>();
			// The clip offset is 50 minus x, i.e. −step × 84, which is −252 for step 3.
			Vector2 clipOffset1 = new Vector2(-pos.x+50, 0f);
			arrow1.clipOffset = clipOffset1;

			// Previews three sound effects at the chosen level, with volume = step / 5; step 0
			// plays them at volume 0.
			float volume = (float)bgmNum_ / 5f;
			//! サウンド
			{
				string tag = "se_0011";
				var parameter = new SDSoundManager.PlayingParameter().setVolume(volume).setTag(tag);
				playSe(tag, parameter, true);
			}
			{
				string tag = "sse_0018";
				var parameter = new SDSoundManager.PlayingParameter().setVolume(volume).setTag(tag);
				playSe(tag, parameter, true);
			}
			{
				string tag = "sse_0032";
				var parameter = new SDSoundManager.PlayingParameter().setVolume(volume).setTag(tag);
				playSe(tag, parameter, true);
			}
		}
		
		/// <summary>SEゲージ番号を押された</summary>
		public void onSeNumberButtonPressed(IconParam iconParam) {
			if(isConnecting_) {
				return;
			}

			// Same flow as the BGM handler, but driving the SE bar, gauge and arrows.
			seNum_ = iconParam.id_;

			seGauge_.setRateInstantly((float)seNum_ / 5f);

			UnityEngine.Rect rect = seModifier_.uv;
			rect.width = 2.0f;
			seModifier_.uv = rect;

			foreach(var arrow in seBarArrow_) {
				UI2DSprite sprite = arrow.GetComponent<UI2DSprite>();
				sprite.alpha = 2f / 255f;

				BoxCollider collider = arrow.GetComponent<BoxCollider>();
				collider.enabled=true;
			}

			{
				UI2DSprite sprite = seBarArrow_[seNum_].GetComponent<UI2DSprite>();
				sprite.alpha = 255f / 255f;

				BoxCollider collider = seBarArrow_[seNum_].GetComponent<BoxCollider>();
				collider.enabled=false;
			}

			Vector3 pos = seBarParent_.transform.localPosition;
			pos.x = 50 + seNum_ * 84;
			seBarParent_.transform.localPosition = pos;

			UIPanel arrow1 = seBarParent_.GetComponent<UIPanel>();
			Vector2 clipOffset1 = new Vector2(-pos.x+50, 0f);
			arrow1.clipOffset = clipOffset1;

			float volume = (float)seNum_ / 5f;
			//! サウンド
			{
				string tag = "se_0011";
				var parameter = new SDSoundManager.PlayingParameter().setVolume(volume).setTag(tag);
				playSe(tag, parameter, true);
			}
			{
				string tag = "sse_0018";
				var parameter = new SDSoundManager.PlayingParameter().setVolume(volume).setTag(tag);
				playSe(tag, parameter, true);
			}
			{
				string tag = "sse_0032";
				var parameter = new SDSoundManager.PlayingParameter().setVolume(volume).setTag(tag);
				playSe(tag, parameter, true);
			}
		}
		
		/// <summary>voiceゲージ番号を押された</summary>
		public void onVoiceNumberButtonPressed(IconParam iconParam) {
			if(isConnecting_) {
				return;
			}

			// Same flow as the BGM handler, except the preview plays one voice file from
			// sound/voice at volume step / 5.
			voiceNum_ = iconParam.id_;

			voiceGauge_.setRateInstantly((float)voiceNum_ / 5f);

			UnityEngine.Rect rect = voiceModifier_.uv;
			rect.width = 2.0f;
			voiceModifier_.uv = rect;

			foreach(var arrow in voiceBarArrow_) {
				UI2DSprite sprite = arrow.GetComponent<UI2DSprite>();
				sprite.alpha = 2f / 255f;

				BoxCollider collider = arrow.GetComponent<BoxCollider>();
				collider.enabled=true;
			}

			{
				UI2DSprite sprite = voiceBarArrow_[voiceNum_].GetComponent<UI2DSprite>();
				sprite.alpha = 255f / 255f;

				BoxCollider collider = voiceBarArrow_[voiceNum_].GetComponent<BoxCollider>();
				collider.enabled=false;
			}

			Vector3 pos = voiceBarParent_.transform.localPosition;
			pos.x = 50 + voiceNum_ * 84;
			voiceBarParent_.transform.localPosition = pos;

			UIPanel arrow1 = voiceBarParent_.GetComponent<UIPanel>();
			Vector2 clipOffset1 = new Vector2(-pos.x + 50, 0f);
			arrow1.clipOffset = clipOffset1;

			float volume = (float)voiceNum_ / 5f;
			//! サウンド
			{
				string tag = ("mv01_1_0039.akb");
				var parameter = new SDSoundManager.PlayingParameter().setVolume(volume).setTag(tag);
				playExternalSound("sound/voice/" + tag, parameter);
			}
		}

		/// <summary>初期化する</summary>
		private void init() {
			// Cleared first because setupNoticeButton calls the notice handlers, which return
			// early while it is true.
			isConnecting_ = false;

			//! オプションゲージの設定
			setupSoundGauge();

			//! サウンドゲージ番号設定
			setupSoundGaugeNumberButton();

			//! push通知設定
			setupNoticeButton();

			// On every change and on submit, strips newlines and half- and full-width spaces, then
			// writes the cleaned text back into the field.
			var callback = new EventDelegate(() => {
				string str = inputField_.value;
				str = str.Replace("\n", string.Empty);
				str = str.Replace(" ", string.Empty);
				str = str.Replace("　", string.Empty);
				inputField_.value = str;
			});
			inputField_.onChange.Add(callback);
			inputField_.onSubmit.Add(callback);
			inputField_.characterLimit = 8;
			// Starting empty means the name check sees no change until the player types.
			inputField_.value = string.Empty;
			inputField_.savedAs = string.Empty;
		}

		/// <summary>ニックネームの変更通信</summary>
		/// <param name="finishFunc">終了時に呼び出す関数</param>
		private void setupConnectChangeName(System.Action finishFunc) {
			// Waits one frame before showing the connecting overlay and raising isConnecting_.
			StartCoroutine(waitSignal(new FrameSignal(1), ()=> {
				Loading.showConnecting();
				isConnecting_ = true;
				// On success the name is saved first. The overlay is removed only after
				// WaitLoadLevelSignal, and only then is isConnecting_ cleared and finishFunc
				// called.
				connectChangeName((Dictionary<string, object> result)=> {
					resultChangeName(result, ()=> {
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
							Loading.destroy();
							isConnecting_ = false;
							if(finishFunc != null) {
								finishFunc();
							}
						}));
					});
				}, (int code, string error)=> {
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
						Loading.destroy();
						isConnecting_ = false;
						// Neither error branch calls finishFunc, so later steps and the applied
						// dialog are skipped. Code 400 passes the entered name to the name error
						// dialog through delivery before opening it. Other codes look up
						// User.getErrorData, falling back to Language.text(8).
						if(code == 400) {
							//! 不正なプレイヤー名
							Parcels p = new Parcels();
							p.add(Parcel.create<string>("name", inputField_.value));
							delivery(UiTutoNameError.moniker, p);					
							openDialog(UiTutoNameError.moniker, null);
						} else {
							string errorMessage = string.Empty;
							if(User.getErrorData.ContainsKey(code)) {
								errorMessage = User.getErrorData[code];
							} else {
								errorMessage = Language.text(8);
							}
							openConnectErrorDialog(errorMessage, null);
						}
					}));
				});
			}));
		}

		/// <summary>ニックネームの変更通信</summary>
		/// <param name="resultFunc">結果を受けた場合に呼び出す関数</param>
		/// <param name="errorFunc">エラーの場合に呼び出す関数</param>
		private void connectChangeName(System.Action<Dictionary<string, object>> resultFunc, System.Action<int, string> errorFunc) {
			// Queues the changeName call on a fresh WebAPI and sends it. The success callback
			// ignores its own arguments and passes api.result("changeName") instead.
			WebAPI web = new WebAPI();
			User api = new User(web);
			api.changeName(inputField_.value);
			web.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw)=> {
				if(resultFunc != null) {
					resultFunc(api.result("changeName"));
				}
			}, (int code, string error, Dictionary<string, object> result)=>{
				if(errorFunc != null) {
					errorFunc(code, error);
				}
			});
		}

		/// <summary>ニックネームの変更の結果</summary>
		/// <param name="result">結果</param>
		/// <param name="finishFunc">終了時に行う関数</param>
		private void resultChangeName(Dictionary<string, object> result, System.Action finishFunc) {
			// Runs only after the server accepted the name: it stores the name in SaveData, saves,
			// and refreshes the name shown by the resident scene.
			SaveData.instance().name = inputField_.value;
			SaveData.instance().save();
			SceneBase<UiResidentScene>.instance().updateUserName();
			if(finishFunc != null) {
				finishFunc();
			}
		}
		
		/// <summary>push通知設定の変更通信</summary>
		/// <param name="finishFunc">終了時に呼び出す関数</param>
		private void setupConnectNotice(System.Action finishFunc) {
			// Same flow as setupConnectChangeName, but its error path only shows the message
			// already resolved by connectNotice and does not call finishFunc.
			StartCoroutine(waitSignal(new FrameSignal(1), ()=> {
				Loading.showConnecting();
				isConnecting_ = true;
				connectNotice((Dictionary<string, object> result)=> {
					resultNotice(result, ()=> {
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
							Loading.destroy();
							isConnecting_ = false;
							if(finishFunc != null) {
								finishFunc();
							}
						}));
					});
				}, (string error)=> {
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
						Loading.destroy();
						isConnecting_ = false;
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		/// <summary>push通知設定の変更通信</summary>
		/// <param name="resultFunc">結果を受けた場合に呼び出す関数</param>
		/// <param name="errorFunc">エラーの場合に呼び出す関数</param>
		private void connectNotice(System.Action<Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
			// Sends the stored notification id from SaveData.noticeId, not isNotice_. The on/off
			// choice is written locally only in resultNotice.
			Loading.showConnecting();
			string noticeId = SaveData.instance().noticeId;
			WebAPI web = new WebAPI();
			User api = new User(web);
			api.setNotificationId(noticeId);
			web.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw)=> {
				if(resultFunc != null) {
					resultFunc(api.result("setNotificationId"));
				}
			}, (int code, string error, Dictionary<string, object> result)=>{
				// Error codes are resolved here against Unit.getErrorData, with Language.text(8)
				// as the fallback, so the callback receives a ready message.
				string errorMessage = string.Empty;
				if(Unit.getErrorData.ContainsKey(code)) {
					errorMessage = Unit.getErrorData[code];
				} else {
					errorMessage = Language.text(8);
				}
				errorFunc(errorMessage);
			});
		}

		/// <summary>push通知設定の変更の結果</summary>
		/// <param name="result">結果</param>
		/// <param name="finishFunc">終了時に行う関数</param>
		private void resultNotice(Dictionary<string, object> result, System.Action finishFunc) {
			// Saves the pending choice only after the request succeeded, so a failed request
			// leaves SaveData.notice unchanged and OK can try again.
			SaveData.instance().notice = isNotice_;
			SaveData.instance().save();
			if(finishFunc != null) {
				finishFunc();
			}
		}
		
		/// <summary>オプションゲージの設定</summary>
		private void setupSoundGauge() {
			//! BGM
			{
				// Saved levels are steps 0 to 5, so rate is step / 5, and the bar is placed at 50
				// + rate × 420. A saved 2 gives rate 0.4 and x = 218, which onUpdate reads back as
				// step 2.
				float rate = (float)SaveData.instance().bgm / 5f;
				
				UI2DSprite bgmSprite = bgmGaugeSpriteParent_.GetComponent<UI2DSprite>();
				bgmGauge_ = new Gauge(bgmSprite, bgmSprite.width, 40f, 40f, false, false);
				bgmGauge_.setRateInstantly(rate);
				bgmModifier_ = bgmGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();

				Vector3 pos = bgmBarParent_.transform.localPosition;
				pos.x = 50f + rate * 420f;
				bgmBarParent_.transform.localPosition = pos;

				// The UIPanel clip offset follows the bar at 50 − x, matching what the arrow
				// handlers set.
				UIPanel arrow = bgmBarParent_.GetComponent<UIPanel>();
				Vector2 clipOffset = new Vector2(-pos.x + 50f, 0f);
				arrow.clipOffset = clipOffset;
			}

			//! SE
			{
				float rate = (float)SaveData.instance().se / 5f;
				
				UI2DSprite seSprite = seGaugeSpriteParent_.GetComponent<UI2DSprite>();
				seGauge_ = new Gauge(seSprite, seSprite.width, 40f, 40f, false, false);
				seGauge_.setRateInstantly(rate);
				seModifier_ = seGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();

				Vector3 pos = seBarParent_.transform.localPosition;
				pos.x = 50f + rate * 420f;
				seBarParent_.transform.localPosition = pos;

				UIPanel arrow = seBarParent_.GetComponent<UIPanel>();
				Vector2 clipOffset = new Vector2(-pos.x + 50f, 0f);
				arrow.clipOffset = clipOffset;
			}

			//! VOICE
			{
				float rate = (float)SaveData.instance().voice / 5f;
				
				UI2DSprite voiceSprite = voiceGaugeSpriteParent_.GetComponent<UI2DSprite>();
				voiceGauge_ = new Gauge(voiceSprite, voiceSprite.width, 40f, 40f, false, false);
				voiceGauge_.setRateInstantly(rate);
				voiceModifier_ = voiceGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();

				Vector3 pos = voiceBarParent_.transform.localPosition;
				pos.x = 50f + rate * 420f;
				voiceBarParent_.transform.localPosition = pos;

				UIPanel arrow = voiceBarParent_.GetComponent<UIPanel>();
				Vector2 clipOffset = new Vector2(-pos.x + 50f, 0f);
				arrow.clipOffset = clipOffset;
			}
		}

		/// <summary>サウンドゲージ番号設定</summary>
		private void setupSoundGaugeNumberButton() {
			// Ids are assigned in list order from 0, so an arrow's id equals its index in the list
			// that onUpdate and the handlers highlight.
			int num = 0;
			foreach(var arrow in bgmBarArrow_) {
				UIButton bgmButton = arrow.GetComponent<UIButton>();
				IconParam iconParam = arrow.AddComponent<IconParam>();
				iconParam.id_ = num;
				// Handlers are bound by method name, so renaming onBgmNumberButtonPressed or its
				// siblings breaks these buttons.
				setButtonCallback(bgmButton, "onBgmNumberButtonPressed", iconParam, 0, 0);
				num++;
			}

			num = 0;
			foreach(var arrow in seBarArrow_) {
				UIButton bgmButton = arrow.GetComponent<UIButton>();
				IconParam iconParam = arrow.AddComponent<IconParam>();
				iconParam.id_ = num;
				setButtonCallback(bgmButton, "onSeNumberButtonPressed", iconParam, 0, 0);
				num++;
			}

			num = 0;
			foreach(var arrow in voiceBarArrow_) {
				UIButton bgmButton = arrow.GetComponent<UIButton>();
				IconParam iconParam = arrow.AddComponent<IconParam>();
				iconParam.id_ = num;
				setButtonCallback(bgmButton, "onVoiceNumberButtonPressed", iconParam, 0, 0);
				num++;
			}
		}

		/// <summary>push通知ボタンの設定</summary>
		private void setupNoticeButton() {
			// Loads the saved flag, then reuses the button handlers to show the matching parent. A
			// saved true calls the off-button handler, which sets isNotice_ back to true.
			isNotice_ = SaveData.instance().notice;
			if(isNotice_) {
				onNoticeOffButtonPressed();
			} else {
				onNoticeOnButtonPressed();
			}
		}
		
		/// <summary>オプションの設定を決める</summary>
		private void setupOptionData() {
			//! 設定値が変更しているか
			bool isChange = 
				SaveData.instance().bgm != bgmNum_ ||
				SaveData.instance().se != seNum_ ||
				SaveData.instance().voice != voiceNum_;
			// The notice flag is tracked apart from the volumes because it needs a network
			// request, while volumes are only stored locally.
			bool isChangeNotice = SaveData.instance().notice != isNotice_;

			//! フリガナが変更しているか
			bool isNameChange = inputField_.value != PlayerParam.instance().GetName() && inputField_.value != string.Empty && inputField_.value != "タップで入力";

			// When nothing differs, OK does nothing and no dialog opens.
			if(isChange || isChangeNotice || isNameChange) {
				System.Action action = () => {
					openDialog(OneButtonDialogS.moniker, () => {
						var dialog = SceneBase<OneButtonDialogS>.instance();
						dialog.setTitle(Language.text(3));
						dialog.setText("設定を適用しました。");
						dialog.setOKButtonLabel(Language.text(0));
					});
				};
				// Starts at the first changed step. Each step rechecks the later ones and passes
				// action down, so the applied dialog opens once, after the last step has
				// succeeded.
				if(isChange) {
					setupOptionData1(action);
				} else if(isChangeNotice) {
					setupOptionData2(action);
				} else if(isNameChange) {
					setupOptionData3(action);
				}
			}
		}

		/// <summary>オプションの設定を決める1</summary>
		/// <param name="finishFunc">終了時に呼び出す関数</param>
		private void setupOptionData1(System.Action finishFunc) {
			//! 保存するセーブデータを呼び出して変更する
			SaveData.instance().bgm = bgmNum_;
			SaveData.instance().se = seNum_;
			SaveData.instance().voice = voiceNum_;
			SaveData.instance().save();

			float volume = (float)SaveData.instance().bgm / 5f;
			// Only the BGM volume is applied to the sound manager here, using the saved step / 5.
			sound_.setBGMVolume(0, volume, 0);

			//! 設定値が変更しているか
			bool isChangeNotice = SaveData.instance().notice != isNotice_;

			//! フリガナが変更しているか
			bool isNameChange = inputField_.value != PlayerParam.instance().GetName() && inputField_.value != string.Empty && inputField_.value != "タップで入力";

			// The notification request runs before the name request, in the same order as
			// setupOptionData.
			if(isChangeNotice) {
				setupOptionData2(finishFunc);
			} else if(isNameChange) {
				setupOptionData3(finishFunc);
			} else {
				if(finishFunc != null) {
					finishFunc();
				}
			}
		}

		/// <summary>オプションの設定を決める2</summary>
		/// <param name="finishFunc">終了時に呼び出す関数</param>
		private void setupOptionData2(System.Action finishFunc) {
			// The name check runs after the notice request has succeeded, against the field's
			// value at that moment.
			setupConnectNotice(()=> {
				//! フリガナが変更しているか
				bool isNameChange = inputField_.value != PlayerParam.instance().GetName() && inputField_.value != string.Empty && inputField_.value != "タップで入力";
				if(isNameChange) {
					setupOptionData3(finishFunc);
				} else {
					if(finishFunc != null) {
						finishFunc();
					}
				}
			});
		}

		/// <summary>オプションの設定を決める3</summary>
		/// <param name="finishFunc">終了時に呼び出す関数</param>
		private void setupOptionData3(System.Action finishFunc) {
			// Last link of the chain: finishFunc runs only after a successful name change.
			setupConnectChangeName(()=> {
				if(finishFunc != null) {
					finishFunc();
				}
			});
		}
	}
}
