/*
 * Runs the login bonus scene. onStart fills six milestone slots, marks the ones already reached
 * and remembers the slot for today, if any. onUpdate runs two states. BonusGet shows a dialog for
 * today's milestone and then switches to SelectDaily. SelectDaily lets the player pick as many
 * tiles as there are granted daily items, reveals the items, and shows each granted one in turn in
 * a get-item window. When none are left it flags the login data, destroys the scene and calls the
 * callback from setupFinishFunc.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.data;
using game.data.types;
using game.dialog;
using game.scene.miko;
using UnityEngine;
namespace game.scene.login {
	public class UiLoginBonus : game.common.SceneBase<UiLoginBonus> {
		private enum State {
			BonusGet,
			SelectDaily,
		}

		public static readonly game.common.SceneName moniker = "ui_loginbonus";
		protected override bool isRequireResident { get { return false; } }

		[SerializeField]
		private UILabel loginDays_;
		[SerializeField]
		private UILabel loginText_;
		[SerializeField]
		private UI2DSprite loginCheck1_;
		[SerializeField]
		private UI2DSprite loginCheck2_;
		[SerializeField]
		private UI2DSprite loginCheck3_;

		[SerializeField]
		private LoginItemWaku[] loginItemWaku_;
		[SerializeField]
		private LoginItemDaily[] loginItemDaily_;
		[SerializeField]
		private UIButton okButton_;

		[SerializeField]
		private GameObject charaImageParent_;

		private State state_;
		/// <summary>
		/// A step counter within the current state rather than a time; each state begins at 0.
		/// </summary>
		private int timer_;
		private LoginItemWaku bonusItem_ = null;	// 本日のログインボーナス
		/// <summary>
		/// Set by the OK handler and checked only while the selection is full.
		/// </summary>
		private bool okButtonPressed_ = false;

		private Action finishFunc_;

		protected override void onStart(Parcels parcels) {
			// ログインのデータから日数を取得してセットする
			var loginDays = PlayerParam.instance ().GetLoginData ().loginDays_;
			this.loginDays_.text = loginDays.ToString ();

			// ログイン日数チェック
			loginCheck1_.gameObject.SetActive (loginDays >= 1);
			// Check marks stand for days 1 to 3.
			loginCheck2_.gameObject.SetActive (loginDays >= 2);
			loginCheck3_.gameObject.SetActive (loginDays >= 3);

			var specialBonusItemList = PlayerParam.instance ().GetLoginData ().specialBonusItemList_;
			// Exactly six entries are read, so both the special list and loginItemWaku_ need at
			// least six.
			for (int i = 0; i < 6; i++) {
				var specialBonusItem = specialBonusItemList [i];
				// Each entry maps "t", "i" and "a" to type, id and amount. The casts unbox, so the
				// values must be boxed ints.
				var itemType = (int)specialBonusItem ["t"];
				var itemId = (int)specialBonusItem ["i"];
				var itemAmount = (int)specialBonusItem ["a"];
				// Slot i stands for day 5*(i+1), that is 5, 10 and so on up to 30, and is checked
				// once that day is reached. With 10 days, slots 0 and 1 are checked.
				loginItemWaku_ [i].setInfo (itemType, itemId, itemAmount, loginDays >= (5 * (i + 1)), createTexAndSprite);
				// 本日のログインボーナスのアイテムを保存してガイドメッセージの表示に使う
				if (loginDays == (5 * (i + 1))) {
					// Only the slot whose milestone equals today's count is kept: with 10 days
					// this is slot 1.
					bonusItem_ = loginItemWaku_ [i];
				}
				if (i == 5) {
					// ガイドメッセージ
					string format = "30日連続ログインで{0}を{1}個ゲット！";
					// The guide message uses the last, day-30 entry.
					string name = MasterParam.instance ().GetItemName (itemType, itemId);
					loginText_.text = string.Format (format, name, itemAmount);
				}
			}

			for (int i = 0; i < loginItemDaily_.Length; i++) {
				loginItemDaily_ [i].id = i;
				loginItemDaily_ [i].setSelect (false);
				// Clicks call onItemPressed with the tile. Buttons stay inactive until
				// SelectDaily's first step.
				loginItemDaily_ [i].setCallback (this, "onItemPressed");
				loginItemDaily_ [i].setButtonActive (false);
			}
			okButton_.isEnabled = false;

			// 立ち絵の設定
			var charaImage = charaImageParent_.GetComponent<UI2DSprite>();
			string name_doll = "doll_0183_real";
			Sprite body = createTexAndSprite (1024, name_doll,
				new Rect (383f, 193f, 640f, 799f));
			charaImage.sprite2D = body;

			// BonusGet runs only on a milestone day; on other days the scene goes straight to
			// selection.
			state_ = this.bonusItem_ != null ? State.BonusGet : State.SelectDaily;
			timer_ = 0;

			// DialogのDepthを調整
			var dialogDepthSetter = new DialogDepthSetter();
			dialogDepthSetter.setup(ngui);
			createButtonGuarderToBack();
		}

		protected override void onUpdate() {
			switch (state_) {
				case State.BonusGet:
					stateBonusGet ();
					break;
				case State.SelectDaily:
					stateSelectDaily ();
					break;
			}
		}

		protected override void onLeave() {

		}

		public void onOKButtonPressed() {
			playMetaSe("se_0049", true);

			this.okButtonPressed_ = true;
		}

		public void onItemPressed(LoginItemDaily item) {
			playMetaSe("sse_0011", true);
			playMetaSe("sse_0032", true);

			// A new selection is refused once as many tiles are chosen as there are granted items;
			// removing a selection is always allowed.
			if (!item.selected) {
				// 決められた数しか選択させない
				var maxCount = PlayerParam.instance().GetLoginData().dailyBonusGetItems_.Length;
				if (countupSelected () >= maxCount) {
					return;
				}
				item.setSelect (true);
			} else {
				item.setSelect (false);
			}
		}

		private int countupSelected() {
			int count = 0;
			for (int i = 0; i < loginItemDaily_.Length; i++) {
				count += loginItemDaily_ [i].selected ? 1 : 0;
			}
			return count;
		}

		private void stateBonusGet() {
			// Moving timer_ to 1 opens the dialog only once. The OK handler then resets it to 0,
			// so SelectDaily starts at its first step.
			if (timer_ == 0) {
				timer_ = 1;

				var loginDays = PlayerParam.instance ().GetLoginData ().loginDays_;

				var itemId = bonusItem_.itemId_;
				var itemType = bonusItem_.itemType_;
				var amount = bonusItem_.amount_;

				// loginDays and amount are read now, and the action builds the dialog's title,
				// text and OK handler.
				var runnable = new Action (() => {
					// サーバー側がメッセージの受信を勝手にしてしまうのでこの方法にする
					var message = string.Format ("連続ログイン{0}日達成！\n{1}を{2}個獲得しました！\nメッセージから受け取ってください",
						loginDays, this.bonusItem_.getItemName(), amount.ToString());
					var dialog = OneButtonDialog.instance();
					dialog.setTitle("連続ログイン");
					dialog.setText(message);
					dialog.setOKButtonLabel (Language.text (2));
					dialog.onOK += (MonoBehaviour arg) => {
						this.state_ = State.SelectDaily;
						this.timer_ = 0;
					};
				});
					
				this.openDialog(OneButtonDialog.moniker, runnable);
			}
		}

		private void stateSelectDaily() {
			// The first step resets OK and enables every tile.
			if (timer_ == 0) {
				// 初期化
				okButtonPressed_ = false;
				okButton_.isEnabled = false;
				for (int i = 0; i < this.loginItemDaily_.Length; i++) {
					loginItemDaily_ [i].setButtonActive (true);
					loginItemDaily_ [i].setButtonEnable (true);
				}
				timer_ = 1;
			}
			if (timer_ == 1) {
				var count = PlayerParam.instance ().GetLoginData ().dailyBonusGetItems_.Length;

				// Below the limit, every tile stays enabled and OK is off. At the limit, the
				// unchosen tiles are disabled so the player can only deselect, and OK turns on.
				if (countupSelected () < count) {
					okButton_.isEnabled = false;
					for (int i = 0; i < this.loginItemDaily_.Length; i++) {
						this.loginItemDaily_ [i].setButtonEnable (true);
					}
				} else {
					okButton_.isEnabled = true;
					for (int i = 0; i < this.loginItemDaily_.Length; i++) {
						if (!this.loginItemDaily_ [i].selected) {
							this.loginItemDaily_ [i].setButtonEnable (false);
						}
					}

					// The reveal starts only when OK has been pressed with the selection full.
					if (okButtonPressed_) {
						timer_ = 2;
					}
				}
			}

			// 選択したアイテムをダブらないようにランダムに選択済みと非選択から取ってきて表示する
			if (timer_ == 2) {
				// Moving straight to 3 makes the reveal run once.
				timer_ = 3;

				int getItemIndex = 0;
				int notGetItemIndex = 0;

				var notGetItems = PlayerParam.instance().GetLoginData().dailyBonusItemList_;
				for (int i = 0; i < notGetItems.Length; i++) {
					// Each position is swapped with a random one from the whole array, which
					// shuffles the items that were not granted.
					var rand = UnityEngine.Random.Range (0, notGetItems.Length);
					var tmp = notGetItems [rand];
					notGetItems [rand] = notGetItems [i];
					notGetItems [i] = tmp;
				}

				for (int i = 0; i < loginItemDaily_.Length; i++) {
					// Chosen tiles take the granted items in order, and the others take the
					// shuffled items. The index wraps with the modulo, so 3 items over 4 tiles go
					// 0, 1, 2, 0.
					if (loginItemDaily_ [i].selected) {
						var getItems = PlayerParam.instance().GetLoginData().dailyBonusGetItems_;
						var item = getItems [getItemIndex];
						var itemId = (int)item ["i"];
						var itemType = (int)item ["t"];
						loginItemDaily_ [i].setItem (itemType, itemId, createTexAndSprite);
						getItemIndex++;
					} else {
						var item = notGetItems [notGetItemIndex];
						var itemId = (int)item ["i"];
						var itemType = (int)item ["t"];
						loginItemDaily_ [i].setItem (itemType, itemId, createTexAndSprite);
						notGetItemIndex++;
						notGetItemIndex %= notGetItems.Length;
					}
					// Tiles stay inactive after the reveal.
					loginItemDaily_ [i].setButtonActive (false);
				}
			}
				
			if (timer_ == 3) {
				setupGetDailyBonusItem ();
				// Step 4 does nothing more, so the queue is started once.
				timer_ = 4;
			}
		}

		private void setupGetDailyBonusItem() {
			var getItems = PlayerParam.instance().GetLoginData().dailyBonusGetItems_;
			// Waits for a SecondsSignal(1), then starts on a copy of the granted list so removals
			// do not change the login data.
			StartCoroutine(waitSignal(new SecondsSignal(1), () => {
				StartCoroutine(setupGetDailyBonusItem(new List<Dictionary<string, object>>(getItems)));
			}));
		}

		private IEnumerator setupGetDailyBonusItem(List<Dictionary<string, object>> itemList) {
			// Each pass shows the first item and starts a new pass with that item removed when its
			// window closes. An empty list ends the scene.
			if (itemList.Count > 0) {
				// ウインドウが存在するなら終了するまで待つ
				while (true) {
					if (UiMikoGetItemWindow.instance() == null) {
						break;
					}
					// Polls once per frame until no get-item window is open.
					yield return new WaitForEndOfFrame ();
				}

				var item = itemList[0];
				var itemType = (int)(item["t"]);
				var itemId = (int)(item["i"]);
				var amount = (int)(item["a"]);
				var message = MasterParam.instance().GetItemName(itemType, itemId) + "x" + amount + "を獲得しました！\nメッセージから受け取ってください";

				setupGetItemDialog(itemId, itemType, message,
					() => {
						// 成功が確認できたらリストから削除して再度実行
						itemList.Remove(item);
						StartCoroutine(setupGetDailyBonusItem(itemList));
					});
			} else {
				// ログインデータのフラグを立てる
				PlayerParam.instance().GetLoginData().setGetBonusItem();

				// 続けてダイアログを表示するのでDestroyしない(前のダイアログ)
				removeDestroySceneObject ();
				destroySceneObject ();

				if (finishFunc_ != null) {
					// The callback is optional; a null one is skipped.
					finishFunc_ ();
				}
			}
		}

		private void setupGetItemDialog(int itemId, int type, string message, Action finishFunc) {
			// アイテム受け取り時に表示するダイアログをデリバリーしてから表示する
			var parcels = new Parcels();
			parcels.add(Parcel.create<int>("itemId", itemId));
			parcels.add(Parcel.create<int>("type", type));
			parcels.add(Parcel.create<string>("message", message));
			// The item values go to the window under the keys itemId, type and message before it
			// opens.
			delivery(UiMikoGetItemWindow.moniker, parcels);

			// アイテムウィンドウが消えたらfinishFuncを実行
			this.openDialog (UiMikoGetItemWindow.moniker, () => {				
				// Finds the window by the moniker's name, so the opened panel's GameObject must
				// carry that name.
				var panel = GameObject.Find(UiMikoGetItemWindow.moniker.name);
				var window = panel.GetComponent<UiMikoGetItemWindow>();
				window.setCallbackBack(() => {
					if (finishFunc != null) {
						finishFunc();
						// The callback is cleared after it first runs, so finishFunc runs once per
						// window.
						window.setCallbackBack (null);
					}
				});
			});
		}

		// ログインボーナスチェック後のコールバックを登録
		public void setupFinishFunc(Action finishFunc) {
			// Called only when the queue of granted items is empty.
			this.finishFunc_ = finishFunc;
		}
	}
}
