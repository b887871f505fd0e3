/*
 * This starts the boss encounter animation: large bosses fade in through fadeInBoss, and others
 * through advancePlayerCharacter, both given isFirst. This state does not change state itself.
 */
using UnityEngine;

using game.common.language;
using lib.input;
using lib.sound;

using game.data;
using game.character;

using game.util;
using game.common;
using WeaponCategory = game.character.WeaponCategory;

namespace game.scene.battle2.state{
	public class EncountBoss : State {
    
    private bool isFirst_;
    private bool isLarge_;
    
    public EncountBoss(Battle system, bool isFirst, bool isLearge) : base(system) {
      isFirst_ = isFirst;
      isLarge_ = isLearge;
    }
    
    protected override void onStart() {
      if(isLarge_){
        system.StartCoroutine(system.fadeInBoss(isFirst_));
      }else{
        // Both trailing flags are always passed as true here.
        system.StartCoroutine(system.advancePlayerCharacter(isFirst_, true, true));
      }
    }
    
    protected override void onExit() {
    }

    protected override void onUpdate() {
    }
  }
}
