/*
 * Battle state whose start and update do nothing; its constructor only passes the battle system to
 * the base State.
 */
using UnityEngine;
using game.character;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{
	/// <summary>
	/// チェインアタックのステート
	/// </summary>
	public class ChainAttack : State
	{
		public ChainAttack(Battle system	)
			: base (system)
		{

		}

		protected override void onStart()
		{
		}

		protected override void onUpdate()
		{

		}
	}
}
