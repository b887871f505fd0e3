/*
 * After a one-second pause, this starts a dash coroutine for every player character and then ends
 * the battle 0.1 seconds later, choosing the next scene from the quest type and the tutorial and
 * adventure-end flags. The dash coroutines are started but not awaited, so BattleEnd is called
 * while the characters are still moving.
 */
using System.Collections;
using UnityEngine;

using game.common.language;
using lib.input;

namespace game.scene.battle2.state{
	
	public class ClearResultEnd : State {
    public ClearResultEnd(Battle system) : base(system) {
    }
    
    protected override void onStart() {
      system.StartCoroutine(wait());
    }
    
    protected override void onUpdate() {
      
    }
    
    protected override void onExit() {
    }

    IEnumerator wait() {
      yield return new WaitForSeconds(1.0f);
      
      // Each player gets its own coroutine with its slot index, so all of them run together rather
      // than one after another.
      for(var i = 0;i < system.getPlayerCharacters.Count;i ++){
        system.StartCoroutine(dush(system.getPlayerCharacters[i], i));
      }
      
      yield return new WaitForSeconds(0.1f);
      
      // questType 2 leads to the raid check scene. Otherwise tutorial quests and finished
      // adventures return to the adventure scene, and everything else goes to the map area.
      if(system.questType == 2){
        system.BattleEnd(game.scene.raid.RaidCheck.moniker, null);          
      }else{
        if(system.isTutorialQuest){
          system.BattleEnd(game.scene.adventure.AdventureScene.moniker, null);
          yield break;
        }
        
        if( system.isAdventureEnd){
          system.BattleEnd(game.scene.adventure.AdventureScene.moniker, null);
        }else{
          system.BattleEnd(game.scene.map.UiMapArea.moniker, null);
        }    
      }
    }
    
    void run(CharacterObject player) {
      system.switchAnimation(player, player.character.toKajitama().getRunMotion());
    }
    
    public IEnumerator dush(CharacterObject p, int index) {
      CharacterObject player = p;
      
      run(player);
      
      Vector3 position = player.sprite.transform.localPosition;
      
      var startPositionX = 0f;
      
      // Indices 0 to 2 start from the front-row table. Index 3 and above map into the backward
      // table from 0, so index 4 reads playerBackWardCoords[1].
      if(index < 3){
        startPositionX = Battle.playerCoords[index].x;
      }else{
        startPositionX = Battle.playerBackWardCoords[index - 3].x;
      }
      
      float endPositionX = startPositionX + 2500;

      float kTime = 1.0f;
      float time = kTime;
      
      while (time > 0) {
        float t = 1.0f - (time / kTime);
        // This is a linear move over one second from the slot x, not from the sprite's current x.
        // With a start of 100 and t at 0.5, x is 100 - 50 + 1300 = 1350.
        float rearPositionX = startPositionX - (startPositionX * t) + endPositionX * t;
        
        player.sprite.transform.transform.localPosition = new Vector3(rearPositionX, position.y, position.z);
        
        yield return new WaitForEndOfFrame();
        time -= Time.deltaTime;
      }
      
      // The loop can end before t reaches 1, so this pins x exactly at start + 2500.
      player.sprite.transform.transform.localPosition = new Vector3(endPositionX, position.y, position.z);
    } 
  }
}
