/*
 * Enters fever: resets the fever round, counts one more fever entry, sets the fever flag, plays
 * the fever coroutine to its end, then hands over to CheckEnemy.
 */
namespace game.scene.battle2.state {
	public class FeverIn : State {
		public FeverIn(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
			system.feverRound = 0;
			system.feverCount++;
			system.setFever(true);
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate() {
		}
		
		protected override void onExit() {
		}
		
		
		private System.Collections.IEnumerator wait() {

			yield return system.StartCoroutine(system.ferver());
			system.changeState(new CheckEnemy(system));
		}
	}
}
