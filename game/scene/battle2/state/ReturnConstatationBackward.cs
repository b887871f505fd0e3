/*
 * Returns the party from the backward view to the normal battle view, then hands control to
 * BattleMain. panRight first runs moveBackwardBtn. Over 0.5 seconds it then eases the rear root's
 * X back to 0 while sliding each character from nextPlayerCharacters index 2 onward from its
 * backward coordinate to its normal rear slot. onExit removes the touch handlers added in onStart,
 * re-enables the dark background filter, hides the next background and shows every panel again.
 */
using UnityEngine;
using game.util;
using System.Collections;
using System.Collections.Generic;

using game.data;

using game.scene.mainmenu;
using game.character;
using lib.input;

namespace game.scene.battle2.state
{
	public class ReturnConstatationBackward : State
	{
		public ReturnConstatationBackward(Battle system) : base(system){}
		
		protected override void onStart(){
			touch.onTouch += onTouch;
			touch.onUp += onUp;
			system.StartCoroutine(panRight());
		}
		
		protected override void onExit() {
			touch.onTouch -= onTouch;
			touch.onUp -= onUp;
			
			system.inspector.bgDarkFilter.enabled = true;
			system.inspector.nextBG.gameObject.SetActive(false);
			
			
			foreach(var panel in system.panels){
				panel.ShowPanel();
			}
		}
	
		protected override void onUpdate() {}
		
		private void onTouch(Finger finger, int no){
		}
		
		private void onUp(Finger finger, int no){
		}
		
		private IEnumerator panRight()
		{
			
			yield return system.StartCoroutine(system.moveBackwardBtn(true));
			
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			
			float endPositionX = 0;
			float endPositionY = 0;
			
			float kTime = 0.5f;
			float time = kTime;
			
			var backWardPlayers = new List<CharacterObject>();
			for(int i = 0; i < system.nextPlayerCharacters.Count;i++){
				// Indices 0 and 1 are front slots and do not move. Index 2 becomes
				// backWardPlayers[0], which the loop below carries from playerBackWardCoords[0] to
				// playerCoords[3].
				if(i <= 1)continue;
				backWardPlayers.Add(system.nextPlayerCharacters[i]);
			}
			
			while (time > 0) {
				
				float t = Easing.ease(Easing.time(time, kTime));
				
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				
				system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				for(int i = 0; i < backWardPlayers.Count;i++){
					backWardPlayers[i].sprite.transform.localPosition = Battle.playerBackWardCoords[i] - Battle.playerBackWardCoords[i] * t + Battle.playerCoords[i+3] * t;
				}
				yield return new WaitForEndOfFrame();
				
				// The countdown uses plain frame time, not battleSpeed, so the pan always lasts
				// about 0.5 seconds.
				time -= Time.deltaTime;
			}
			
			// Characters are snapped to their final slots after the loop, so easing that stops
			// short of t = 1 leaves no gap.
			for(int i = 0; i < backWardPlayers.Count;i++){
				backWardPlayers[i].sprite.transform.localPosition = Battle.playerCoords[i+3];
			}
			
			system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);

			system.changeState(new BattleMain(system));
			
		}
	}
}
