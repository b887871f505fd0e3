/*
 * Starts the end-of-battle fade-out toward the given scene as soon as the state is constructed;
 * its lifecycle hooks are empty.
 */
using game.scene.battle2;
using game.common;

namespace game.scene.battle2.state {
	public class BattleEndPreload : State {
		public BattleEndPreload (Battle system, game.common.SceneName moniker) : base (system) {
			system.StartCoroutine (system.endFadeOut (moniker));
		}

		protected override void onStart () {
		}

		protected override void onUpdate () {

		}

		protected override void onExit () {
		}
	}
}
