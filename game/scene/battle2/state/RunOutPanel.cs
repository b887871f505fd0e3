/*
 * Closes the zoomed panel if it is showing, then switches to the state passed in. When no panel is
 * shown, the switch happens at once. A false isNormal turns the dark filter off first and is also
 * passed on to doOut, which gets onEnd as its callback.
 */
using UnityEngine;

using game.data;
using game.util;
using game.character;
using game.scene.mainmenu;

namespace game.scene.battle2.state
{
	public class RunOutPanel : State
	{
		private State next_;
		private bool isNormal_;
		
		public RunOutPanel(Battle system, State next, bool isNormal) : base(system) {
			
			next_ = next;
			isNormal_ = isNormal;
		}
		
		protected override void onStart(){
			
			if(!isNormal_){
				system.inspector.bgDarkFilter.enabled = false;
			}
			
			if(system.panelZoomer.isShowPanel){
				system.StartCoroutine(system.panelZoomer.doOut(onEnd, isNormal_));
			}else{
				onEnd();
			}
		}
		
		protected override void onUpdate(){}
		
		private void onEnd(){
			system.changeState(next_);
		}
	}
}
