/*
 * Sets up the enemies for a stage and starts the player's entrance. A normal stage advances the
 * player at once, with the first flag true only on stage 0. A boss or special boss stage records
 * the boss id, plays the warning and looks for a break enemy. Without one the battle becomes a
 * normal battle; with one, EncountBoss takes over.
 */
using UnityEngine;
using game.character;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{
	public class CheckEnemy : State
	{
		public CheckEnemy(Battle system)
			: base (system)
		{
		}
		
		protected override void onStart()
		{
			system.setEnemies ();

			if (system.isBossBattle == false && system.isSpecialBossBattle == false)
			{
				if (system.stageCount == 0) {
					system.StartCoroutine (system.advancePlayerCharacter(true,false,false));
				} else {
					system.StartCoroutine (system.advancePlayerCharacter(false,false,false));
				}
			}
			else
			{
				// ボスintro & warning
				system.questBossID = system.targetEnemy.data.id_;
				system.StartCoroutine( system.playWarningSound( system.isSpecialBossBattle ) );
				
				system.StartCoroutine( system.playWarning()); //警告

				bool isPlayeyMove = false;
				if (system.stageCount == 0) {
					isPlayeyMove = true;
				}
				// エネミーの配列
				var enemies = system.enemies;
				bool existsBreakBoss = false;
				bool hasLargeBoss = false;

				// ボス戦か検査
				for( int i = 0; i < enemies.Count; ++i )
				{
					// Only the first break enemy is inspected, so hasLargeBoss reflects that enemy
					// alone.
					var enemy = enemies[i];
					if( enemy.isBreakEnemy )
					{
						// ブレイクボス発見
						existsBreakBoss = true;
						if (enemy.isLearge) {
							hasLargeBoss = true;
						}
						break;
					}
				}
				
				// ブレイクボスがいない
				if( existsBreakBoss == false )
				{
					// 通常の敵として登場
					system.setNotBossBattle();
					system.StartCoroutine (system.advancePlayerCharacter(isPlayeyMove,true,false));
				}else {
					system.changeState(new EncountBoss(system, isPlayeyMove, hasLargeBoss));
				}
			}
		}

		protected override void onUpdate()
		{

		}
	}
}
