/*
 * Closes the active skill selection and returns to BattleMain. end hides the skill cost buttons
 * and starts panelZoomin without waiting for it. It then slides the four active skill panels off
 * to the left, from index 3 down to 0, starting each one 0.02 seconds after the previous. Finally
 * it deactivates all four.
 */
using UnityEngine;
using game.util;
using System.Collections;
using System.Collections.Generic;

using game.data;

using game.scene.mainmenu;
using game.character;

namespace game.scene.battle2.state
{
	public class ReturnSlillSelect : State
	{

		public ReturnSlillSelect(Battle system) : base(system) {}

		protected override void onStart() {
			system.StartCoroutine(wait());
		}

		protected override void onExit() {}
		protected override void onUpdate() {}
		

		private IEnumerator wait()
		{
			
			yield return system.StartCoroutine(end());
			
			
			system.changeState(new BattleMain(system));
		}
		
		private IEnumerator end(){
			
			system.setSkillCostBtnActive(false);
			
			system.StartCoroutine(system.panelZoomin(true));
			
			for (int i = 3; i >= 0; i--) {
				var panel = system.inspector.activeSkillPanels[i];
				system.StartCoroutine(activeSkillPanelFadeout(panel));
				yield return new WaitForSeconds(0.02f);
			}
			
			for (int i = 0; i < 4; i++){
				var panel = system.inspector.activeSkillPanels[i];
				panel.SetActive(false);
			}
			
			yield break;
		}
		
		private IEnumerator activeSkillPanelFadeout(GameObject panel){
			
			var position = panel.transform.localPosition;
			// Each slide starts from X 0, whatever the panel's current X, and keeps Y and Z. Over
			// 0.1 seconds it moves to X -300, where the panel is snapped after the loop.
			panel.transform.localPosition = new Vector3(0, position.y,position.z);
			
			float time = 0.1f;
			
			while (time > 0) {
				
				var t = Easing.ease(Easing.time(time, 0.1f));
				
				panel.transform.localPosition = new Vector3(-300f*t, position.y,position.z);
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			
			panel.transform.localPosition = new Vector3(-300f, position.y,position.z);
			
		}

		
	}
}
