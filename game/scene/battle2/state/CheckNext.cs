/*
 * Picks where the battle goes after an action. While the stage is not cleared, it advances the
 * turn, changes the active character, marks fever as done once it runs out and goes to
 * RunStageNext. On a clear it branches. A raid quest logs the result and ends the raid. If a
 * special boss emerges, the warning plays and CheckSpecialBoss opens. Otherwise FeverOut or
 * ClearResult follows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{
	/// <summary>
	/// 次の遷移先を判定するステート
	/// </summary>
	public class CheckNext : State
	{
		bool isTurn_;

		public CheckNext(Battle system)
			: base (system)
		{

		}

		protected override void onStart()
		{
			system.StartCoroutine (wait());
		}

		IEnumerator wait()
		{
			if (!system.isStageClear ())
			{
				system.transitionTurn();		//　ターンを遷移させる

				isTurn_ = system.changeActiveCharacter (false);
				
				if (!system.isActiveSkillUsed && isTurn_) {
					yield return system.StartCoroutine (system.stepToImpl ());
				}

				if (system.isFerver && system.isFeverOut())
				{
					// doneFever stays set on the battle, so a later stage clear goes to FeverOut
					// instead of ClearResult.
					system.doneFever = true;
				}
				
				system.changeState (new RunStageNext (system));
			}else {
				if (system.questType == 2) {	//	raid
					Enemy enemy = system.enemies [0];
					// The raid history entry uses the first enemy's id and level with a true flag,
					// tagged with the active quest.
					game.common.ISingleton<game.save.RaidCacheSaveData>.instance ().eventVersion = game.data.PlayerParam.instance ().activeQuest;
					game.common.ISingleton<game.save.RaidCacheSaveData>.instance ().addHistory (enemy.data.id_, enemy.level.level, true);
					system.changeState (new RaidEnd (system));
				}else {
				
					if (system.isSpecialBossEmerge())
					{
						system.setSppedBtnActive(false);
						system.inspector.mainIconRoot.SetActive(false);
						yield return system.StartCoroutine(system.waitTime(0.5f));

						yield return system.StartCoroutine( system.playWarning() );
						system.changeState( new CheckSpecialBoss( system ) );
					}
					else if (system.doneFever)
					{
						system.changeState (new FeverOut (system));
					}else {
						system.changeState(new ClearResult(system));
					}
					
				}
			}
		}
		
		protected override void onUpdate()
		{

		}
	}
}
