/*
 * Exercises EnemyRoutine. onStart parses command_ once and creates three level-1 enemies. Each
 * frame copies the inspector HP values into the player and the enemies, and any key press runs the
 * routine for the first enemy and logs the chosen skill and target.
 */
using UnityEngine;
using System.Collections.Generic;
using game.common;
using game.character;
using game.character.routine;

namespace game.scene.debug
{
	public class EnemyRoutineTest : SceneBase<EnemyRoutineTest>
	{
		public static readonly SceneName moniker = "enemyRoutineTest";
		
		private EnemyRoutine routine_;

		private List<Enemy> enemies_;
		
		[SerializeField]
		private int playerCurrentHp_ = 100;

		private ParameterValue<int, IntBasicArithmetic> playerHp_ = new ParameterValue<int, IntBasicArithmetic> (100);
		
		[SerializeField]
		private	int playerCost_ = 20;

		[SerializeField]
		private	int turn_ = 3;					// ターン

		[SerializeField]
		private	List<int> enemyHp_ = new List<int> (new int[]{ 100 , 200 , 300 });
		
		/// <summary>
		/// Parsed only in onStart, so runtime edits change the logged text but not the routine.
		/// </summary>
		[SerializeField]
		private string	command_
			= "always will 75 25, always will 25 26, exception use 25";
		
		protected override bool isRequireResident
		{
			get { return false; }
		}

		protected override void onStart(game.common.delivery.Parcels parcels)
		{
			routine_ = EnemyRoutine.build(command_);

			enemies_ = new List<Enemy> ();
			enemies_.Add (new Enemy (1));
			enemies_.Add (new Enemy (2));
			enemies_.Add (new Enemy (3));
			// An enemy's HP exists once its level is set, as the battle sets it.
			enemies_.ForEach (o => o.setLevel (1));
		}
		
		protected override void onUpdate()
		{
			playerHp_.set (playerCurrentHp_);

			enemies_ [0].hp.set (enemyHp_[0]);
			enemies_ [1].hp.set (enemyHp_[1]);
			enemies_ [2].hp.set (enemyHp_[2]);
			
			if( Input.anyKeyDown )
			{
				EnemyRoutine.Parameter param = new EnemyRoutine.Parameter();

				param.enemies = enemies_;

				param.self = enemies_[0];

				// Fixed at 1 on every run, as are self and the enemy list.
				param.previousSkill = 1;

				param.playerHP = playerHp_;

				param.turn = turn_;

				param.playerCost = playerCost_;
				
				EnemyRoutine.Result result = routine_.work (param);
				
				Debug.LogWarning (command_);

				Debug.Log("Skill:" + result.skillId);

				Debug.Log("Target:" + result.targetId);
			}
		}
		
		protected override void onLeave()
		{
			
		}
	}
}
