using System.Collections.Generic;
using UnityEngine;
using game.common;

namespace game.character.routine
{
	/// <summary>
	/// An enemy's action routine, parsed from an EnemyAIs row, e.g.
	/// "always will 75 25, always will 25 26, exception use 25".
	/// Rules are separated by commas and tried in order; the first one that picks a skill wins.
	/// A rule is a condition followed by an action:
	///   always          always holds
	///   exception       holds only when no earlier rule picked a skill
	///   turn N          the battle turn is a multiple of N
	///   hp N            the player's HP is at or below N percent
	///   cost N          the player's cost is at least N
	///   life N          this enemy's HP is at or below N percent
	///   ally N          another living enemy's HP is at or below N percent (it becomes the target)
	///   after S         the previous skill was S
	///   use S           picks skill S
	///   will P S        picks skill S with a P percent roll
	/// With no rule picking, the first skill of the routine is used.
	/// </summary>
	public class EnemyRoutine
	{
		public class Parameter
		{
			public List<Enemy> enemies;
			public Enemy self;
			public int previousSkill;
			public ParameterValue<int, IntBasicArithmetic> playerHP;
			public int turn;
			public int playerCost;
		}

		public class Result
		{
			public int skillId;
			/// <summary>
			/// Index in Parameter.enemies of the enemy the skill is aimed at, or -1 for the player.
			/// </summary>
			public int targetId = -1;
		}

		private class Rule
		{
			public string condition;
			public int conditionValue;
			public int rate = 100;
			public int skill;
		}

		private List<Rule> rules_ = new List<Rule>();
		private List<int> skills_ = new List<int>();

		/// <summary>
		/// Every skill the routine can pick, each once, in the order written.
		/// </summary>
		public IEnumerable<int> skills
		{
			get { return skills_; }
		}

		public static EnemyRoutine build( string source )
		{
			EnemyRoutine routine = new EnemyRoutine();
			foreach( string text in source.Split( ',' ) )
			{
				string[] words = text.Trim().Split( new char[]{ ' ' }, System.StringSplitOptions.RemoveEmptyEntries );
				if( words.Length == 0 )
				{
					continue;
				}
				Rule rule = new Rule();
				int i = 0;
				rule.condition = words[ i++ ];
				if( rule.condition != "always" && rule.condition != "exception" )
				{
					rule.conditionValue = int.Parse( words[ i++ ] );
				}
				string action = words[ i++ ];
				if( action == "will" )
				{
					rule.rate = int.Parse( words[ i++ ] );
				}
				rule.skill = int.Parse( words[ i++ ] );
				routine.rules_.Add( rule );
				if( !routine.skills_.Contains( rule.skill ) )
				{
					routine.skills_.Add( rule.skill );
				}
			}
			return routine;
		}

		public Result work( Parameter parameter )
		{
			Result result = new Result();
			bool isPicked = false;
			foreach( Rule rule in rules_ )
			{
				int target = -1;
				if( rule.condition == "exception" )
				{
					if( isPicked )
					{
						continue;
					}
				}
				else if( !check( rule, parameter, out target ) )
				{
					continue;
				}
				if( Random.Range( 0, 100 ) < rule.rate )
				{
					result.skillId = rule.skill;
					result.targetId = target;
					isPicked = true;
					break;
				}
			}
			if( !isPicked && skills_.Count > 0 )
			{
				result.skillId = skills_[ 0 ];
			}
			return result;
		}

		private static bool check( Rule rule, Parameter parameter, out int target )
		{
			target = -1;
			switch( rule.condition )
			{
			case "always":
				return true;
			case "turn":
				return rule.conditionValue > 0 && parameter.turn % rule.conditionValue == 0;
			case "hp":
				return parameter.playerHP.current * 100 <= parameter.playerHP.max * rule.conditionValue;
			case "cost":
				return parameter.playerCost >= rule.conditionValue;
			case "life":
				target = parameter.enemies.IndexOf( parameter.self );
				return parameter.self.hp.current * 100 <= parameter.self.hp.max * rule.conditionValue;
			case "ally":
				for( int i = 0; i < parameter.enemies.Count; ++i )
				{
					Enemy enemy = parameter.enemies[ i ];
					if( enemy != parameter.self && !enemy.isDead && enemy.hp.current > 0 &&
					    enemy.hp.current * 100 <= enemy.hp.max * rule.conditionValue )
					{
						target = i;
						return true;
					}
				}
				return false;
			case "after":
				return parameter.previousSkill == rule.conditionValue;
			default:
				return false;
			}
		}
	}
}
