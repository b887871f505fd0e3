/*
 * This shows the main icon root and brings the panel back in, calling onEnd at once if the panel
 * is already shown or as the doIn callback otherwise. onEnd goes through ChangePanel when any
 * panel reports a pending change, and to next_ directly otherwise.
 */
using UnityEngine;

using game.common.language;
using lib.input;

using game.util;
using game.save;


namespace game.scene.battle2.state{
	public class CombackPanel : State {
    public CombackPanel(Battle system, State next) : base(system) {
      next_ = next;
    }
    
    State next_;
    
    protected override void onStart() {
      system.inspector.mainIconRoot.SetActive(true);
      
      if(system.panelZoomer.isShowPanel){
        onEnd();
      }else{
        var atokesi = true;
        // atokesi is true unless the icon root's x scale is exactly 1.
        if(system.inspector.mainIconRoot.transform.localScale.x == 1.0f){
          atokesi = false;
        }
        system.StartCoroutine(system.panelZoomer.doIn(onEnd, atokesi));
      }
    }

    protected override void onUpdate() {
    }
    
    void onEnd() {
      bool kakuteiFlag = false;
      //変形する予定があれば専用の処理に飛ばす
      foreach(var item in system.panels)
      {
        if(item == null)
          continue;
        // Null slots are skipped. The || short-circuits, so later checks on a panel are not called
        // once an earlier one returns true.
        if(item.changeToSpecial() || item.changeToDefault() || item.changeToOherWeaponCategory())
          kakuteiFlag = true;
      }
      
      if(kakuteiFlag)
        system.changeState(new ChangePanel(system, next_));
      else
        system.changeState(next_);
    }
  }
}
