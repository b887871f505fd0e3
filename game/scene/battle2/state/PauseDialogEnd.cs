/*
 * Closes a pause dialog and then enters the state it was given. The dialog's panel and the battle
 * backdrop fade out over 0.3 seconds, the dialog is deactivated, and only then does next_ start.
 */
namespace game.scene.battle2.state {
	public class PauseDialogEnd : State {

		private State next_;
		private UnityEngine.GameObject dialog_;

		public PauseDialogEnd(Battle system, State state, UnityEngine.GameObject dialog) : base(system) {
			// Held until the fade-out has finished; the change to it is the last step of wait.
			next_ = state;
			dialog_ = dialog;
		}
		
		protected override void onStart() {
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate() {
		}

		protected override void onExit() {
		}

		public System.Collections.IEnumerator wait() {
			initializeWindow();
			yield return system.StartCoroutine(windowOut());
			system.changeState(next_);
		}

		private void initializeWindow() {

			var window = dialog_.transform.FindChild("LeftTop");
		}

		private System.Collections.IEnumerator windowOut() {
			
			UIPanel panel = dialog_.GetComponent<UIPanel>();
			var fade  = system.inspector.battleFadeTop;
			UIRoot  root  = panel.GetComponent<UIRoot>();
			var kTime = 0.3f;
			var time = kTime;
			var fadeMax = 0.5f;
			// The backdrop starts at 0.5, the level to which the windows in these states fade it
			// in, and it falls to 0 as the panel fades.
			fade.alpha = fadeMax;
			while (time > 0.0f) {
				var t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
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
	}
}
