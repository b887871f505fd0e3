/*
 * This hides the panels and background layers, then eases the rear root to (300, 0) over half a
 * second while moving the back-row players from their playerCoords slots to the backward
 * coordinates. After that it waits for the backward button's move and only then enables the
 * button. onExit disables the button again and removes the touch handlers, which do nothing here.
 */
using System.Collections;
using UnityEngine;

using game.data;
using lib.input;
using game.character;
using game.util;


namespace game.scene.battle2.state{
	
	public class ConstatationBackward : State {
    public ConstatationBackward(Battle system) : base(system) {
    }
    
    protected override void onStart() {
      touch.onTouch += onTouch;
      touch.onUp += onUp;
      
      system.inspector.bgDarkFilter.enabled = false;
      system.inspector.nextBG.gameObject.SetActive(false);
      foreach(var panel in system.panels){
        panel.hidePanel();      
        panel.HideBackEffect();
      }
      
      system.StartCoroutine(panLeft());
    }
    
    protected override void onExit() {
      touch.onTouch -= onTouch;
      touch.onUp -= onUp;
      
      system.inspector.rearBtnSprite.GetComponent<BoxCollider>().enabled = false;
      system.inspector.rearBtnSprite.GetComponent<UIButton>().enabled = false;
    }
    
    protected override void onUpdate() {
    }
    
    void onTouch(Finger finger, int no) {
    }

    void onUp(Finger finger, int no) {
    }
    
    IEnumerator panLeft() {
      float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
      float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
      
      float startPositionX = system.inspector.rearRoot.transform.localPosition.x; 
      float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
      
      float endPositionX = 300;
      float endPositionY = 0;

      float kTime = 0.5f;
      float time = kTime;
      
      // Only next player characters from index 2 onward are collected, so nextPlayerCharacters[2]
      // becomes backWardPlayers[0].
      var backWardPlayers = new System.Collections.Generic.List<CharacterObject>();
      for(var i = 0;i < system.nextPlayerCharacters.Count;i ++){
        if(i > 1){
          backWardPlayers.Add(system.nextPlayerCharacters[i]);
        }
      }
      
      while (time > 0f) {
        // t runs from 0 toward 1 over kTime through the Easing helpers. Each position is then
        // start*(1 - t) + end*t.
        float t = Easing.ease(Easing.time(time, kTime));
        rearPositionX = (startPositionX - (startPositionX * t)) + (endPositionX * t);
        rearPositionY = (startPositionY - (startPositionY * t)) + (endPositionY * t);
        
        system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
        
        for(var i = 0;i < backWardPlayers.Count;i ++){
        // List entry i moves from playerCoords[i + 3] to playerBackWardCoords[i]. For example,
        // nextPlayerCharacters[2] starts at playerCoords[3].
        backWardPlayers[i].sprite.transform.localPosition = (Battle.playerCoords[i+3] - (Battle.playerCoords[i+3] * t)) + (Battle.playerBackWardCoords[i] * t);
        }
        
        yield return new WaitForEndOfFrame();
        time -= Time.deltaTime;
      }
      
      // The loop may stop before t reaches 1, so players and the root are snapped to their end
      // positions. The root's y keeps its last interpolated value rather than endPositionY.
      for(var i = 0;i < backWardPlayers.Count;i ++){
        backWardPlayers[i].sprite.transform.localPosition = Battle.playerBackWardCoords[i];
      }
      
      system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
      
      // The button colliders are enabled only after moveBackwardBtn finishes, so the button cannot
      // be tapped while it is still moving.
      yield return system.StartCoroutine(system.moveBackwardBtn(false));
      
      system.inspector.rearBtnSprite.GetComponent<BoxCollider>().enabled = true;
      system.inspector.rearBtnSprite.GetComponent<UIButton>().enabled = true;
    }
  }
}
