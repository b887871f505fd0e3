/*
 * Runs the party into a new stage, then hands control to First. onStart enables the speed button,
 * holds isUpdateBattleSpeed false, zooms out and places every player 800 units left of its slot.
 * wait then fades the screen in, switches everyone to the run motion, slides each sprite in with
 * fadeIn(int) and scrolls the background. After the scroll, battle speed updating is turned back
 * on and the back-row characters step into place first. Half a second later, the active character
 * and the first two next characters follow.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using game.data;
using game.util;
using game.character;
using game.scene.mainmenu;

namespace game.scene.battle2.state
{
	public class RunStageFirst : State
	{
		public RunStageFirst(Battle system) : base (system){}
		
		
		protected override void onStart()
		{	
			system.setSppedBtnActive(true);
			system.isUpdateBattleSpeed = false;
			
			system.inspector.bgDarkFilter.enabled = false;
			system.inspector.nextBG.gameObject.SetActive(false);
			
			system.zoomOut();
			
			
			foreach(var player in system.getPlayerCharacters){
				
				var cp = player;
				
				// The slot comes from the character's place in the lineup: the active character is
				// 0 and nextPlayerCharacters[i] is i + 1. A character in neither list keeps -1,
				// which is out of range for the playerScales lookup below.
				var _positionNumber = -1;
				if(cp.Equals(system.activePlayerCharacter)){
					_positionNumber = 0;
				}else{
					for(int i = 0; i < system.nextPlayerCharacters.Count; i++){
						if(cp.Equals(system.nextPlayerCharacters[i])){
							_positionNumber = i+1;
							break;
						}
					}
				}
				
				cp.setPositionNumver(_positionNumber);
				
				float _scale = Battle.playerScales[_positionNumber] * cp.character.baseScale;
				var _pScale = new Vector3(_scale, _scale, 1f);
				
				
				var _pCoord = new Vector3();
				
				// Slots 0 to 2 use playerCoords. Slot 3 and up use playerBackWardCoords starting
				// from index 0, so nextPlayerCharacters[2], which is slot 3, starts at
				// playerBackWardCoords[0].
				if(_positionNumber < 3){
					_pCoord = Battle.playerCoords[_positionNumber];
				}else{
					_pCoord = Battle.playerBackWardCoords[_positionNumber-3];
				}
				
				cp.sprite.transform.localPosition = _pCoord;
				cp.sprite.transform.localScale = _pScale;
				var po = cp.sprite.transform.localPosition;
				
				cp.sprite.transform.localPosition = new Vector3(po.x - 800f,
				                                                po.y,
				                                                po.z);
			}
			
			
			system.StartCoroutine(wait());
		}
			
		protected override void onExit() {}

		protected override void onUpdate() {}
		
		
		private IEnumerator wait(){
			
			yield return system.StartCoroutine(fadeIn());
			
			foreach(var character in system.getPlayerCharacters){
				system.switchAnimation(character, character.character.toKajitama().getRunMotion());
			}
			
			for(var i = 0; i < system.getPlayerCharacters.Count; i++){
				system.StartCoroutine(fadeIn(i));
			}
			
			yield return system.StartCoroutine(scroll());
			
			system.isUpdateBattleSpeed = true;
			
			system.setCharacterBattleSpeed();
			
			var nextPlayers = new List<CharacterObject>();
			var isBaks = new List<bool>();
			// Characters in next slots 2 to 4 form the back row. They step first, and get a
			// half-second head start only when at least one of them exists.
			if(system.nextPlayerCharacters.Count > 2){
				
				if(system.nextPlayerCharacters.Count > 2){
					nextPlayers.Add(system.nextPlayerCharacters[2]);
				}
				
				if(system.nextPlayerCharacters.Count > 3){
					nextPlayers.Add(system.nextPlayerCharacters[3]);
				}
				
				if(system.nextPlayerCharacters.Count > 4){
					nextPlayers.Add(system.nextPlayerCharacters[4]);
				}
				
				foreach(var c in nextPlayers){
					var player = system.playerSteppers.Find(o => o == c);
					system.StartCoroutine(player.stepToImpl(isBaks));
				}
				
				yield return system.StartCoroutine(system.waitTime(0.5f));
			}
			
			
			
			
			nextPlayers.Clear();
			
			// The front row is the active character plus up to two next characters.
			nextPlayers.Add(system.activePlayerCharacter);
			
			if(system.nextPlayerCharacters.Count > 0){
				nextPlayers.Add(system.nextPlayerCharacters[0]);
			}
			
			if(system.nextPlayerCharacters.Count > 1){
				nextPlayers.Add(system.nextPlayerCharacters[1]);
			}
			
			foreach(var c in nextPlayers){
				var player = system.playerSteppers.Find(o => o == c);
				system.StartCoroutine(player.stepToImpl(isBaks));
			}
			
			yield return system.StartCoroutine(system.waitTime(0.5f));
			
			system.changeState(new First(system));
			
		}
		
		private IEnumerator fadeIn(){
			
			float kTime = 0.2f;
			float time = kTime;
			
			while (time > 0) {
				
				float t = Easing.ease(Easing.time(time, kTime));
				
				// Alpha is 1 - t. The sprite is disabled afterward, so any alpha left by the last
				// frame is not seen.
				system.inspector.fadeSprite.alpha = 1 -1f*t;
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			
			
			system.inspector.fadeSprite.enabled = false;

			
		}
		
		private IEnumerator startWait(){

			float kTime = 0.5f;
			float time = kTime;
			
			while (time > 0) {
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			
			for(var index = 0; index < system.getPlayerCharacters.Count; index++){
				system.StartCoroutine(fadeIn(index));
			}
		}
		
		
		private IEnumerator scroll(){
			
			var scrollBack = system.backgroundMain.transform.FindChild("battle_bg_loop");
			
			if(system.isBossBattle){
				
				(scrollBack.FindChild("battle_bg_loop_right")).transform.gameObject.SetActive(false);
                scrollBack.FindChild("battle_bg_boss").gameObject.SetActive(true);
				
				scrollBack.FindChild("battle_bg_boss").transform.localPosition = new Vector3(640, 0, 0);
			}
			
			if(system.questType != (int)game.scene.quest.QuestConfirm.QUEST_TYPE.SCENARIO_ST_QUEST){
				system.StartCoroutine(system.roundVisible());
			}
			
			if(system.isBossBattle){
				system.StartCoroutine(system.bgmFadeOut(2f));
			}
			
			scrollBack.GetComponent<Animator>().speed = system.inspector.battleSpeed;
			scrollBack.GetComponent<Animator>().enabled = true;
			
			scrollBack.GetComponent<Animator>().SetTrigger("Play");
			
			// The loop keeps waiting while the loop root is right of X -300 or the animator's
			// current state is still bgloop. It stops only when both are false.
			while(scrollBack.localPosition.x > -300 || scrollBack.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("bgloop")){
				yield return new WaitForEndOfFrame();
			}
			
			
			// The loop is put back at X 0 after the scroll. In a boss battle, the boss background,
			// which started at X 640, is also set to 0 and the loop sprite is hidden.
			scrollBack.GetComponent<UI2DSprite> ().transform.localPosition = new Vector3 (0, 0, 0);
			
			if(system.isBossBattle){
                scrollBack.FindChild("battle_bg_boss").transform.localPosition = new Vector3(0, 0, 0);
				scrollBack.GetComponent<UI2DSprite> ().enabled = false;
			}
			
			foreach(var character in system.getPlayerCharacters){
				system.switchAnimation(character, character.character.toKajitama().getWaitMotion());
			}
		}
		
		
		
		public IEnumerator fadeIn(int index) {
			
			var player = system.getPlayerCharacters[index];

			var startOffset = -800;
			
			var position = player.sprite.transform.localPosition;
			// For example, take a slot at X 100. onStart left the sprite at -700, so position.x
			// becomes 600. The slide then runs linearly from -200 to 600 over 0.5 seconds of
			// unscaled frame time.
			position.x += 1300f;
			
			
			
			
			float rearPositionX = position.x + startOffset;
			
			float kTime = 0.5f;
			float time = kTime;
			
			
			while (time > 0) {
				float t = 1 - time / kTime;
				
				rearPositionX = position.x + startOffset * (1-t);
				
				player.sprite.transform.transform.localPosition = new Vector3(rearPositionX, position.y, position.z);
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			
			player.sprite.transform.transform.localPosition = new Vector3(position.x, position.y, position.z);
		}
		
		
	}
}
