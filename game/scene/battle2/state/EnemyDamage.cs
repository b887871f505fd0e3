/*
 * After enemies take damage, this state slides the footer with moveFooter(false) and waits until
 * the battle's enemy-damage action reports completion through a callback. It then runs
 * enemyDamageCheck and chooses the next battle state from the surviving enemies. All of this runs
 * in one coroutine on the battle object, so onUpdate has nothing to do.
 */
namespace game.scene.battle2.state {
	public class EnemyDamage : State {

		/// <summary>
		/// Set only by the callback handed to waitEnemyDamgeAction, and polled once per frame by
		/// the coroutine.
		/// </summary>
		private bool isEnd_ = false;

		public EnemyDamage(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate() {
		}
		
		private System.Collections.IEnumerator wait() {

			yield return system.StartCoroutine(system.moveFooter(false));
			system.waitEnemyDamgeAction(onEnd);
			// Poll until onEnd fires, so that enemyDamageCheck never starts before the damage
			// action has finished.
			while (!isEnd_) {
				yield return new UnityEngine.WaitForEndOfFrame();
			}
			yield return system.StartCoroutine(system.enemyDamageCheck());
			checkNextScene();
		}

		private void onEnd() {
			isEnd_ = true;
		}

		private void checkNextScene() {

			// The flags are combined across all enemies. One living enemy with an unmarked zero-HP
			// part is enough to choose parts break, and parts break takes priority over anger.
			var enemyAlive = false;
			var partsbreak = false;
			var isAnger = false;
			foreach (var e in system.enemies) {
				// 敵のHPがゼロじゃない時
				if (e.hp.current > 0 && e.isDead == false) {
					enemyAlive = true;
					// 怒りモードにできるかのチェック
					if (e.isBreakEnemy || e.isDollSpecial) {
						if (e.isAnger == false && e.isChangeAnger()) {
							isAnger = true;
						}
					}
					// パーツブレイクできるかどうかのチェック
					if (e.isBreakEnemy) {
						var parts = e.getParts();
						foreach (var part in parts) {
							if (part.hp.current <= 0 && part.breakMark == false) {
								partsbreak = true;
								break;
							}
						}
					}
				}
			}
			if (enemyAlive) {	// 敵が生きていれば
				if (system.isTutorialQuest == false) {
					if (partsbreak == true) {
						system.changeState(new EnemyPartsBreak(system));
					}
					else if (isAnger == true) {
						system.changeState(new EnemyAnger(system));
					}
					else {
						system.changeState(new PlayerSubAttack(system, false));
					}
				}
				else {
					// Tutorial quests skip the anger check, so a tutorial goes only to parts break
					// or to the sub attack.
					if (partsbreak == true) {
						system.changeState(new EnemyPartsBreak(system));
					}
					else {
						system.changeState(new PlayerSubAttack(system, false));
					}
				}
			}
			else {					// 敵が死んでいれば
				if (system.isTutorialQuest) {
					system.changeState(new TutorialTalk(system, system.tutorialState));	// チュートリアルの会話へ
				}
				else {
					// When no enemy is alive outside a tutorial, the stage count is advanced
					// before CheckNext starts.
					system.updateStageCount();
					system.changeState(new CheckNext(system));
				}
			}
		}
	}
}
