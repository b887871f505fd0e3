/*
 * This state runs while the command panel is zoomed out. It re-enables the change button, places a
 * target marker under the current target enemy, and lets touches pick a new target. onExit zooms
 * the panel back in, hides the marker and removes the touch handlers that onStart added.
 */
using UnityEngine;

using game.common.language;
using lib.input;
using game.character;
using game.util;

namespace game.scene.battle2.state{
	public class ClosePanel : State {
    public ClosePanel(Battle system, NoticeIcons noticeIcons, SsSprite targetMarker) : base(system) {
      // Notice icon colliders are switched off here at construction, not in onStart, and nothing
      // in this class switches them back on.
      noticeIcons.SetIconColider(false);
      targetMarker_ = targetMarker;
    }
    
    SsSprite targetMarker_;
    
    protected override void onStart() {
      system.inspector.changeBtnSprite.GetComponent<BoxCollider>().enabled = true;
      system.inspector.changeBtnSprite.GetComponent<UIButton>().enabled = true;
      system.StartCoroutine(system.panelZoomout(false));
      targetMarker_.gameObject.SetActive(true);
      
      var enemyPosition = system.targetEnemyCharacter.sprite.transform.localPosition;
      var enemyCenter = system.targetEnemyCharacter.sprite.GetComponent<CircleCollider2D>().center;
      // The marker's x follows the enemy, its y is lowered by the collider's center y, and its own
      // z is kept.
      targetMarker_.transform.localPosition = new Vector3(enemyPosition.x, enemyPosition.y - enemyCenter.y, targetMarker_.transform.localPosition.z);
	    
      targetMarker_.transform.localScale = new Vector3(system.targetEnemy.baseScale, system.targetEnemy.baseScale, targetMarker_.transform.localScale.z);
      
      // These handlers must be removed in onExit, or touches would keep retargeting after the
      // state ends.
      touch.onTouch += onTouch;
      touch.onUp += onUp;
    }
    
    protected override void onExit() {
      system.StartCoroutine(system.panelZoomin(false));
      targetMarker_.gameObject.SetActive(false);
      
      touch.onTouch -= onTouch;
      touch.onUp -= onUp;
    }
    
    protected override void onUpdate() {
      
    }
    
    void onTouch(Finger finger, int no) {
      var position = finger.getPosition().now;

      foreach(Enemy enemy in system.enemies)
      {
        if(enemy.isDead)
          continue;
        
        // IndexOf maps the enemy to its character object, which relies on enemies and
        // enemyCharacters sharing the same order.
        var index = system.enemies.IndexOf(enemy);
        var enemyCharacter = system.enemyCharacters[index];
        var enemyCircle = enemyCharacter.sprite.GetComponent<CircleCollider2D>();
        var enemyRoot = system.inspector.enemyRoot.transform.localPosition;
        var enemyPosition = enemyCharacter.sprite.transform.localPosition;
        // The sprite position is converted into touch space by halving it and shifting by
        // enemyRoot. For example, a sprite x of 200 with a root x of 100 gives 200.
        enemyPosition = new Vector3(enemyPosition.x/2 + enemyRoot.x, enemyPosition.y/2 - enemyRoot.y - enemyCircle.center.y, enemyPosition.z);
        var circle = new Circle(enemyPosition, enemyCircle.radius);

        // There is no break, so where hit circles overlap, every hit enemy is targeted in turn and
        // the last one in list order wins.
        if(circle.isCross(position))
        {
          var enemyPosition2 = enemyCharacter.sprite.transform.localPosition;
          var enemyCenter = enemyCharacter.sprite.GetComponent<CircleCollider2D>().center;
          targetMarker_.transform.localPosition = new Vector3(enemyPosition2.x, enemyPosition2.y - enemyCenter.y, targetMarker_.transform.localPosition.z);
          system.setTargetEnemy(enemy);
          system.setEnemyHpTarget();
        }
      }
      
    }

    void onUp(Finger finger, int no) {
    }
  }
}
