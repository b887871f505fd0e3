/*
 * Battle state whose start, update and exit hooks do nothing, leaving the battle idle until
 * changed.
 */
using UnityEngine;
using lib.input;

namespace game.scene.battle2.state {
public class WaitState : State {
	
	public WaitState(Battle system) : base(system) {
	}
	
	protected override void onStart()
	{
	}
	
	protected override void onUpdate()
	{
	}
		
	protected override void onExit()
	{
	}	


		
	private void initializeWindow() {
	}
}
}
