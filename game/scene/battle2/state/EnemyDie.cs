/*
 * A battle state whose start and update hooks do nothing.
 */
namespace game.scene.battle2.state {
	public class EnemyDie : State {
		public EnemyDie(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
		}
		
		protected override void onUpdate() {
		}
	}
}
