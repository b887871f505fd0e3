/*
 * Shows the friend-request window after a battle. Half a second after start it fills the window
 * with the friend's doll icon, rarity frame, level, name and rank. It then fades the window and a
 * backdrop in, and only after that enables the OK and back buttons. onExit disables both buttons
 * again and fades the window out, so the buttons respond only while the window is fully shown. The
 * button fields are filled by initializeWindow, which runs after that half-second wait.
 */
using game.character;

namespace game.scene.battle2.state {
	public class FriendRequest : State {

		private UnityEngine.GameObject okBtn_;
		private UnityEngine.GameObject noBtn_;

		public FriendRequest(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate() {
		}

		protected override void onExit() {
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			okBtn_.GetComponent<UIButton>().enabled = false;
			noBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			noBtn_.GetComponent<UIButton>().enabled = false;
			system.StartCoroutine(windowOut());
		}

		private void initializeWindow() {
			var window = system.inspector.friendWindow.transform.FindChild("LeftTop");

			okBtn_ = window.FindChild("btn_ok").gameObject;
			noBtn_ = window.FindChild("btn_back").gameObject;

			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			okBtn_.GetComponent<UIButton>().enabled = false;
			noBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			noBtn_.GetComponent<UIButton>().enabled = false;

			// The first player character that is not the main unit is shown, and the break stops
			// the loop there.
			foreach (var o in system.getPlayerCharacters) {

				var doll = o.character.toKajitama();
				if (doll.isMainUnit == false) {

					var icon = window.FindChild("ui_quest_friend_app_item").FindChild("doll_icon2").GetComponent<UI2DSprite>();
					icon.sprite2D = doll.iconSprite;
					var weapon = (int)doll.weapon.weaponCategory;

					// 武器系統に合ったレアリティ設定
					int index = weapon * 6 + doll.data.rare_- 1;
					var frame = icon.transform.FindChild("d_icon_zan_sr").GetComponent<UI2DSprite>();
					frame.sprite2D = system.inspector.rareritySprites[index];

					// レベル
					var lv = doll.level.level;
					var lvName = frame.transform.FindChild("Lv_num").GetComponent<UILabel>();
					lvName.text = lv.ToString();
					// The level text is written both to this label and to a child label with the
					// same name.
					lvName.transform.FindChild("Lv_num").GetComponent<UILabel>().text = lv.ToString();
					break;
				}
			}

			// ユーザー名の取得
			var friend = game.data.PlayerParam.instance().activeFriend;
			var userName = window.FindChild("ui_quest_friend_app_item").FindChild("user_name").GetComponent<UILabel>();
			var rankNum = window.FindChild("ui_quest_friend_app_item").FindChild("rank_num").GetComponent<UILabel>();
			userName.text = friend.name;
			rankNum.text = friend.rank.ToString();
		}

		private System.Collections.IEnumerator windowIn() {
			
			UIPanel panel = system.inspector.friendWindow.GetComponent<UIPanel>();
			panel.gameObject.SetActive(true);
			var fade = system.inspector.battleFadeTop;
			fade.enabled = true;
			var kTime = 0.3f;
			var time = kTime;
			var fadeMax = 0.5f;
			// Fades in over 0.3 seconds, raising the window alpha to 1 and the backdrop to 0.5.
			// The exact end values are set after the loop, because the last frame can stop short
			// of t = 1.
			panel.alpha = 0.0f;
			var max = 1.0f;
			fade.alpha = 0.0f;
			while (time > 0.0f) {
				var t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
				panel.alpha = max * t;
				fade.alpha = fadeMax * t;
				yield return new UnityEngine.WaitForEndOfFrame();
				time -= UnityEngine.Time.deltaTime;
			}
			panel.alpha = 1.0f;
			fade.alpha = fadeMax;
		}

		private System.Collections.IEnumerator windowOut() {
			
			UIPanel panel = system.inspector.friendWindow.GetComponent<UIPanel>();
			var fade = system.inspector.battleFadeTop;
			var kTime = 0.3f;
			var time = kTime;
			var fadeMax = 0.5f;
			panel.alpha = 1.0f;
			fade.alpha = fadeMax;
			while (time > 0.0f) {
				var t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
				// Mirror of windowIn. After the loop the backdrop is disabled and the window
				// deactivated.
				panel.alpha = 1.0f - t;
				fade.alpha = fadeMax * (1.0f - t);
				yield return new UnityEngine.WaitForEndOfFrame();
				time -= UnityEngine.Time.deltaTime;
			}
			panel.alpha = 0.0f;
			fade.alpha = 0.0f;
			fade.enabled = false;
			panel.gameObject.SetActive(false);
		}

		private System.Collections.IEnumerator wait() {

			yield return new UnityEngine.WaitForSeconds(0.5f);
			initializeWindow();
			yield return system.StartCoroutine(windowIn());
			// The buttons are enabled only once the fade-in is complete.
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = true;
			okBtn_.GetComponent<UIButton>().enabled = true;
			noBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = true;
			noBtn_.GetComponent<UIButton>().enabled = true;
		}
	}
}
