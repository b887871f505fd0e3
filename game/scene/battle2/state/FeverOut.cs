/*
 * Leaves fever: resets the round counter, clears the fever flag, waits for the fever background to
 * go out, then moves to ClearResult.
 */
namespace game.scene.battle2.state {
	public class FeverOut : State {
		public FeverOut(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
			system.feverRound = 0;
			system.setFever(false);
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate() {
		}
		
		protected override void onExit() {
		}

		private System.Collections.IEnumerator wait() {
			yield return system.StartCoroutine(system.feverBgOut());
			system.changeState(new ClearResult(system));
		}
	}
}
