/*
 * This plays the anger sequence, one enemy after another, for each living enemy that qualifies. It
 * zooms the rear root to scale 1.2 at (-110, 90), switches the enemy to anger and copies its
 * attack and speed into the unit parameters, plays sounds and a banner, shakes the enemy and root
 * for one second while effects spawn, then zooms back to scale 1 at the origin. When all enemies
 * are done, tutorials advance the turn and go to CheckAttacker, and other quests go to
 * PlayerSubAttack.
 */
using System.Collections;
using UnityEngine;

using game.data;
using lib.input;
using game.character;
using game.util;
using game.common.language;

namespace game.scene.battle2.state{
	
	public class EnemyAnger : State {
    public EnemyAnger(Battle system) : base(system) {
    }
    
    protected override void onStart() {
      system.StartCoroutine(animate());
    }
    
    protected override void onUpdate() {
    }

    IEnumerator animate() {
      foreach(var enemyObject in system.enemyCharacters)
      {
        var enemy = enemyObject.character.toEnemy();
        
        // Dead enemies and those with zero or less HP are skipped.
        if(enemy.isDead){
          continue;
        }
        if(enemy.hp.current <= 0){
          continue;
        }
        
        var enemyCharacter = enemyObject;
        
        // In a tutorial every living enemy plays the sequence. Otherwise an enemy needs
        // isChangeAnger true and must not already be angry.
        if(!system.isTutorialQuest){
          var isChange = enemy.isChangeAnger();
          if(!isChange){
            continue;
          }
          if(enemy.isAnger){
            continue;
          }
        }
        
        float kTime = 0.3f;
        float time = kTime;
        
        // Each qualifying enemy waits 0.3 seconds before its zoom starts.
        yield return new WaitForSeconds(0.3f);
        
        float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
        float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
        
        float startPositionX = system.inspector.rearRoot.transform.localPosition.x; 
        float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
        
        float startScale = system.inspector.rearRoot.transform.localScale.x; 
        float endScale = 1.2f;
        
        float endPositionX = -110;
        float endPositionY = 90;
        float rearScale = 1f;

        kTime = 0.5f;
        time = kTime;
        
        while (time > 0) {
          float t = Easing.ease(Easing.time(time, kTime));
          // Each value is start*(1 - t) + end*t. With a start scale of 1 and t at 0.5, the scale
          // is 1.1.
          rearScale = (startScale - (startScale * t)) + (endScale * t);
          rearPositionX = (startPositionX - (startPositionX * t)) + (endPositionX * t);
          rearPositionY = (startPositionY - (startPositionY * t)) + (endPositionY * t);
          
          system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
          system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
          
          
          yield return new WaitForEndOfFrame();
          // The zoom loops are scaled by battleSpeed, so at speed 2 this 0.5 second zoom takes
          // about 0.25 seconds. The shake loop below uses plain deltaTime and always lasts about
          // one second.
          time -= Time.deltaTime * system.inspector.battleSpeed;
        }
        
        // The loop may end before t reaches 1, so scale and position are pinned to their exact end
        // values.
        system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
        system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
        
        system.switchAnimation(enemyCharacter, enemy.getWaitMotion());
        enemy.setAnger();
        
        var index = system.enemies.IndexOf(enemy);
        // The parameters are copied after setAnger, so they take the values the enemy has once
        // anger is set. The index relies on enemies and enemyParamters sharing the same order.
        var enemyParam = system.unitParameter.enemyParamters[index];
        enemyParam.attack = enemy.attack;
        enemyParam.speed = enemy.speed;
        
        enemy.checkBrokenParts(enemyCharacter.sprite,system);
        
        system.onSe("se_0037.akb");
        system.onSe("se_0042.akb");
        system.onSe("sse_0014.akb");
        system.setSpecialBolowText("怒りモード発動！", false);
        
        // Both positions are captured after the zoom so the shake can offset around them and
        // restore them exactly afterward.
        var charaPosition = enemyCharacter.sprite.transform.localPosition;
        var rearPosition = system.inspector.rearRoot.transform.localPosition;
        
        // The effects coroutine is not awaited, so the effects appear 0.3 seconds into the shake.
        system.StartCoroutine(startAngerEffect(enemyCharacter, charaPosition));
        
        kTime = 1.0f;
        time = kTime;
        
        while (time > 0) {
          float t = Easing.ease(Easing.time(time, kTime));
          
          // The integer overload of Random.Range excludes the maximum, so each offset is from -10
          // to 9.
          enemyCharacter.sprite.transform.localPosition = charaPosition + new Vector3(Random.Range(-10, 10), Random.Range(-10, 10), 0);
          system.inspector.rearRoot.transform.localPosition = rearPosition + new Vector3(Random.Range(-10, 10), Random.Range(-10, 10), 0);
          yield return new WaitForEndOfFrame();
          time -= Time.deltaTime;
        }
        
        enemyCharacter.sprite.transform.localPosition = charaPosition;
        system.inspector.rearRoot.transform.localPosition = rearPosition;
       
        
        system.clearSpecialBolowText();
        
        system.switchAnimation(enemyCharacter, enemy.getWaitMotion());
        enemyCharacter.sprite.PlayCount = 0;
        
        enemy.checkBrokenParts(enemyCharacter.sprite,system);
        
        // The zoom-out starts from wherever the zoom-in and shake left the root, which is (-110,
        // 90) at scale 1.2.
        rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
        rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
        
        startPositionX = system.inspector.rearRoot.transform.localPosition.x; 
        startPositionY = system.inspector.rearRoot.transform.localPosition.y;
        
        startScale = system.inspector.rearRoot.transform.localScale.x; 
        endScale = 1f;
        
        endPositionX = 0f;
        endPositionY = 0f;
        
        rearScale = 1.2f;
        
        kTime = 0.5f;
        time = kTime;
        
        while (time > 0) {
          float t = Easing.ease(Easing.time(time, kTime));
          
          rearScale = (startScale - (startScale * t)) + (endScale * t);
          rearPositionX = (startPositionX - (startPositionX * t)) + (endPositionX * t);
          rearPositionY = (startPositionY - (startPositionY * t)) + (endPositionY * t);
          
          
          system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
          system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
          
      yield return new WaitForEndOfFrame();
          time -= Time.deltaTime * system.inspector.battleSpeed;
        }
        
        system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
        system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
      }
      
      if(system.isTutorialQuest){
        // The tutorial advances the turn before handing control to CheckAttacker.
        system.transitionTurn();
      
        system.changeState(new CheckAttacker(system));
      }else{
        system.changeState(new PlayerSubAttack(system,false));
      }
    }
    
    System.Collections.IEnumerator startAngerEffect(CharacterObject enemyCharacter, Vector3 charaPosition){
      yield return new WaitForSeconds(0.3f);
      
      // The back effect is centred on enemyRoot at z 1 and doubled in size.
      var backEffect = system.playEffect("mode_anger_back_back_ssa", new Vector2(0, 0), 1);
      backEffect.transform.parent = system.inspector.enemyRoot.transform;
      backEffect.transform.localPosition = new Vector3(0, 0, 1);
      backEffect.transform.localScale = new Vector3(2, 2, 2);
      
      var forwardEffect = system.playEffect("mode_anger_anger_ssa", new Vector2(0, 0), 1);
      forwardEffect.transform.parent = system.inspector.enemyRoot.transform;
      forwardEffect.transform.localScale = new Vector3(2, 2, 2);
      // The front effect sits below the enemy by 150 times its sprite's y scale at z -1, so a y
      // scale of 0.5 lowers it by 75.
      forwardEffect.transform.localPosition = charaPosition + new Vector3(0, -150 * enemyCharacter.sprite.transform.localScale.y, -1);
    }
  }
}
