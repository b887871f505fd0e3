/*
 * Battle state that swaps the panels and then moves on. On start it runs a coroutine that waits
 * 0.2 s, calls changePanel, waits 0.5 s more, and then switches to the state given to the
 * constructor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{
	/// <summary>
	/// パネル入れ替えのステート
	/// </summary>
	public class ChangePanel : State
	{
		State next_;

		public ChangePanel(Battle system, State next)
			: base (system)
		{
			next_ = next;
		}

		protected override void onStart()
		{
			system.StartCoroutine (change ());
		}

		protected override void onUpdate()
		{
		}

		IEnumerator change()
		{
			yield return new WaitForSeconds (0.2f);
			system.changePanel ();
			yield return new WaitForSeconds (0.5f);
			system.changeState (next_);
		}
	}
}
