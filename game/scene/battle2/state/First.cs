/*
 * Chooses the first battle state. Quest type 2 checks the BP boost and other quest types check
 * fever; if neither applies, tutorials start their talk at step 0 and other quests go to
 * CheckEnemy.
 */
namespace game.scene.battle2.state {
	public class First : State {
		public First(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {

			// フィーバー継続をセット
			if (system.questType == 2) {
				if (system.isRaidBpBoost == true) {
					system.changeState(new RaidBpBoost(system));
					// The early return keeps this to a single state change.
					return;
				}
			}
			else {
				if (system.isFeverIn()) {
					system.changeState(new FeverIn(system));
					return;
				}
			}
			if (system.isTutorialQuest == false) {
				system.changeState(new CheckEnemy(system));
			}
			else {
				system.changeState(new TutorialTalk(system, 0));
			}

		}
		
		protected override void onUpdate() {
		}
	}
}
