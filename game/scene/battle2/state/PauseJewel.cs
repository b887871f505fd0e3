/*
 * Opens the jewel window during a pause. It fills in the three crystal counts from save data,
 * fades the window and backdrop in over 0.3 seconds, and enables the back button's collider once
 * the fade has finished. onExit disables that collider again but does not fade the window itself.
 */
namespace game.scene.battle2.state {
	public class PauseJewel : State {
		
		private UnityEngine.GameObject okBtn_;

		public PauseJewel(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate() {
		}
		
		protected override void onExit() {
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;
		}

		public System.Collections.IEnumerator wait() {
			initializeWindow();
			yield return system.StartCoroutine(windowIn());
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = true;
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = true;
		}
		
		private void initializeWindow() {

			var window = system.inspector.jewelWindow.transform.FindChild("LeftTop");

			// The back button's collider stays off until windowIn ends, so it cannot be pressed
			// mid-fade.
			okBtn_ = window.FindChild("btn_back").gameObject;
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;
			okBtn_.GetComponent<UnityEngine.BoxCollider>().enabled = false;

			var gemLabel = window.FindChild("ui_header_barline_sm1").FindChild("icon_charge").FindChild("num_txt").GetComponent<UILabel>();
			var freeGemLabel = window.FindChild("ui_header_barline_sm2").FindChild("icon_charge").FindChild("num_txt").GetComponent<UILabel>();
			var totalGemLabel = window.FindChild("ui_header_barline_sm3").FindChild("icon_charge").FindChild("num_txt").GetComponent<UILabel>();

			// The counts are read once when the window opens and are not refreshed while it stays
			// open.
			gemLabel.text = game.common.ISingleton<game.save.SaveData>.instance().crystal.ToString();
			freeGemLabel.text = game.common.ISingleton<game.save.SaveData>.instance().freeCrystal.ToString();
			totalGemLabel.text = game.common.ISingleton<game.save.SaveData>.instance().totalCrystal.ToString();
		}

		private System.Collections.IEnumerator windowIn() {
			
			UIPanel panel = system.inspector.jewelWindow.GetComponent<UIPanel>();
			panel.gameObject.SetActive(true);
			var fade  = system.inspector.battleFadeTop;
			fade.enabled  = true;
			var kTime = 0.3f;
			var time = kTime;
			var fadeMax = 0.5f;
			panel.alpha = 0.0f;
			var max = 1.0f;
			fade.alpha  = 0.0f;
			// The window alpha eases to 1 and the backdrop to 0.5, with the exact end values set
			// after the loop.
			while (time > 0.0f) {
				var t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
				panel.alpha = max * t;
				fade.alpha  = fadeMax * t;
				yield return new UnityEngine.WaitForEndOfFrame();
				time -= UnityEngine.Time.deltaTime;
			}
			panel.alpha = 1.0f;
			fade.alpha  = fadeMax;
		}
	}
}
