/*
 * Drives the battle scene's controls and presentation: the cost resource and its footer display,
 * the 6-by-4 panel board, state switching, button handlers, enemy defeat handling and the tweened
 * camera, zoom and fade effects. The board is built whole by resetPanel and refilled row by row by
 * rebornPanel, both rolling random weapon categories with an optional single chain panel. Every
 * button handler moves the scene on through changeState, which exits the current state before
 * starting the next, so states can rely on their predecessor having cleaned up. Most visual work
 * runs as coroutines that ease a transform or alpha each frame and then pin the exact end value.
 * The shared fields (panels_, cost, status_, the toggle flags and the inspector_ references) tie
 * these methods together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using game.common;
using game.common.ngui;
using game.common.delivery;
using game.data;
using game.util;
using game.character;
using game.scene.battle2.state;

namespace game.scene.battle2{
  /**
   * バトルシーン管理クラス.
   */
  public partial class Battle: SceneBase<Battle>
  {
    /** 神力. */
    public ParameterValue<int,IntBasicArithmetic> cost{get {return cost_;}}
    /// <summary>
    /// Adds to the cost and refreshes the footer; every change to cost in this class goes through
    /// healCost or useCost, so the display stays in step with the value.
    /// </summary>
    public void  healCost(int heal){
      cost.heal(heal);
      updateCostValue();
    }

    /// <summary>
    /// Lowers the cost through damage and refreshes the footer display.
    /// </summary>
    public void useCost(int use){
      cost.damage(use);
      updateCostValue();
    }
    public void reserveCost(int reserve){}
    /// <summary>
    /// Looks the cost button up by child name on each call and writes the value without animation.
    /// A single-digit value shifts the "num" child 12 units left, and any other value puts it back
    /// at zero, so 9 puts it at x=-12 and 10 at x=0; the reset matters because the child keeps its
    /// last position.
    /// </summary>
    public void updateCostValue(){
      GameObject footer = inspector_.footer;
      Transform costBtn = footer.transform.FindChild("ui_b_cost_btn");
      SpriteNumber num = costBtn.GetComponent<SpriteNumber>();
      num.setValueImmidiate(cost.current);
      Vector3 pos = Vector3.zero;
      if( cost.current <10 ){
        pos = new Vector3(-12f, 0f, 0f);
      }
      costBtn.FindChild("num").localPosition = pos;
    }

    /** パネル盤面. */
    public Panel[,] panels{get{return panels_;}}

    public void showPopupOnFinger(){
    }
    public void hidePopupOnFinger(){
    }
    /**
     * パネルをリセット.
     */
    public void resetPanel(){
      bool chainFlag = false;
      int chainCount = 0;
      // Stops at the first chain panel it finds, so chainCount here is only ever 0 or 1.
      if( panels_ != null ){
        foreach( Panel panel in panels ){
          if( panel != null ){
            if( panel.weaponCategory == WeaponCategory.kChain ){
              chainCount++;
              break;
            }
          }
        }
      }
      int chainPanel = 0;
      // A chain panel is rolled only when chainPanelMax is positive and not yet reached. The roll
      // is an int in [0,1000), checked against link1 when there is no chain panel and link2 when
      // there is one, so a link1 of 50 gives a 5% chance.
      if( chainPanelMax > 0 && chainCount < chainPanelMax) {
        int random = UnityEngine.Random.Range(0,1000);
        if( chainCount == 0 && random <  panelRate_.link1 ){
          chainFlag = true;
        }
        if( chainCount == 1 && random <  panelRate_.link2 ){
          chainFlag = true;
        }
      }
      if( chainFlag ){
        // Picks one of the 24 board slots, 0 to 23, since the int overload of Random.Range
        // excludes its upper bound.
        chainPanel = UnityEngine.Random.Range(0,24);
      }
      // c walks the board row by row (y outer, x inner), so c equals y*6+x. It indexes both
      // panelObjects_ and the tutorial layout table.
      int c = 0;
      for( int y=0; y<4; ++y ){
        for( int x=0; x<6; ++x ){
          /** ステータスパラメータ. */
          Panel.Parameter parameter = new Panel.Parameter();
          parameter.x     = x;
          parameter.y     = y;
          parameter.obj   = panelObjects_[c];
          /** 溜まる条件. */
          Panel.Condition[] causes = null;
          /** 爆発したときに付与される効果条件. */
          Panel.Condition[] effects = null;
          // Tutorial boards take their layout from TutorialPanelDefine, indexed by the current
          // tutorial board and slot; other boards roll a random category from panelRate_.
          WeaponCategory category = WeaponCategory.kHeal;
          if( !isTutorialQuest_ ){
            category  = WeaponCategoryOperator.random(panelRate_);
          }

          if( isTutorialQuest_ ){
            category = (WeaponCategory)TutorialPanelDefine.panels[tutorialPanelIndex_][c];
          }
          else{
            // The chain category lands on the one slot whose c matches chainPanel, and clearing
            // the flag keeps it to a single panel.
            if( chainFlag && c == chainPanel){
              category = WeaponCategory.kChain;
              chainFlag = false;
            }
            /** 予約中のソートパネルがあれば後から差し込む. */
            if( sortPanelCategories_.Count > 0 ){
               //重力予約
               category = sortPanelCategories_[x*4+y];
            }
          }
          // Each panel is created with null cause and effect conditions and receives its x, y and
          // scene object through parameter.
          panels_[x, y] = new Panel(parameter, category, effects, causes, this);
          ++c;
        }
      }
      // Advancing the index once per reset makes the next tutorial board use the next layout in
      // the table.
      if( isTutorialQuest_ ){
        tutorialPanelIndex_++;
      }

      /** neutralになるのは0番目(まだ入れ替わっていない可能性) */
      for( int x=0; x<4; ++x ){
        // The loop variable is used here as the row index, so this marks the column-0 panel of
        // each of the four rows as next.
        panels_[0,x].setNext();
      }
      // Clearing the reservation means reserved categories replace the rolled ones on one reset
      // only.
      if( sortPanelCategories_.Count > 0 ){
        /** 重力予約freeze*/
        sortPanelCategories_.Clear();
      }
    }

    /**
     * エフェクトを再生.
     * $param effectName 再生するエフェクト名.
     * $param coord 再生座標.
     * $param count 再生回数.
     * $return 再生したエフェクト.
     */
    public SsSprite playEffect(string effectName, Vector2 coord, int count){
      // Spawns the effect on the battle effector layer through the overload that takes a parent.
      SsSprite effect = playEffect(inspector.effector, effectName, coord, count);
      float currentSpeed = effect.Speed;
      effect.Speed = currentSpeed;
      return effect;
    }

    /**
     * UI上にエフェクトを再生.
     * $param effectName 再生するエフェクト名.
     * $param baseRoot 位置の基準となるTransform.
     * $param position 基準からの座標.
     * $return 再生したエフェクト.
     */
    public SsSprite playUiEffect(string effectName, Transform baseRoot, Vector3 position){
      // Deactivating and then reactivating the UI effect root runs the OnDisable and OnEnable
      // handlers of its components before the new effect is added.
      Transform uiEffect = inspector_.uiEffect.transform;
      uiEffect.parent.gameObject.SetActive(false);
      uiEffect.parent.gameObject.SetActive(true);
      // The effect is first parented to baseRoot so that position is taken relative to it, with z
      // at -2000. Moving it under uiEffect afterwards keeps that world placement, because
      // assigning Transform.parent preserves world position.
      SsSprite effect = playEffect(effectName, new Vector2(0f, 0f), 1);
      effect.gameObject.layer = 28;
      effect.transform.parent = baseRoot;
      effect.transform.localPosition = new Vector3(position.x, position.y, -2000f);
      effect.transform.localScale = new Vector3(1f, 1f, 1f);
      effect.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
      effect.transform.parent = uiEffect;
      return effect;
    }

    /// <summary>
    /// Returns two lists, the newly created panels and the panels that were next on entry but are
    /// no longer next afterwards. If the board has never been built, it does a full reset and
    /// returns all 24 panels as new, with an empty second list.
    /// </summary>
    public List<List<Panel>> rebornPanel(){
      if(panels_[0,0] == null ){ //リセット前提場合はResetPanel/.
        resetPanel();
        List<Panel> pans = new List<Panel>(panels_.GetLength(0) * panels_.GetLength(1));
        foreach( Panel p in panels_ ){
          pans.Add(p);
        }
        return new List<List<Panel>>(new List<Panel>[]{pans, new List<Panel>()});
      }

      List<Panel> tmpPanels = new List<Panel>(4);
      List<Panel> newPanels = new List<Panel>();
      int y = 0;
      Dictionary<int, SortedList<int,Panel> > sortedPanels = new Dictionary<int, SortedList<int,Panel>>(4);

      // Chain情報取得.
      bool chainFlag = false;
      int currentChainPanelNum = 0;
      int deletePanelNum = 0;
      // Counts every chain panel on the board, and the deleted panels that are not next, which are
      // the slots about to be refilled.
      if( panels_ != null ){
        foreach( Panel panel in panels ){
          if( panel != null ){
            if( panel.weaponCategory == WeaponCategory.kChain ){
              currentChainPanelNum++;
            }
            if( panel.isDeleted() == true && panel.isNext() == false ){
              deletePanelNum++;
            }
          }
        }
      }

      int chainPanel = 0;
      // Uses the same link1/link2 roll as resetPanel.
      if( chainPanelMax > 0 && currentChainPanelNum < chainPanelMax) {
        int random = UnityEngine.Random.Range(0,1000);
        if( currentChainPanelNum == 0 && random <  panelRate_.link1 ){
          chainFlag = true;
        }
        if( currentChainPanelNum == 1 && random <  panelRate_.link2 ){
          chainFlag = true;
        }
      }
      if( chainFlag == true){
        // The chain slot is chosen among the refilled panels only, because c below counts only
        // replaced panels; with 3 deleted panels the index is 0, 1 or 2.
        chainPanel = UnityEngine.Random.Range(0,deletePanelNum);
      }
      int c = 0;
      for( y=0; y<4; ++y ){
        sortedPanels[y] = new SortedList<int, Panel>(6);
        // Each row gets a SortedList whose keys fix the new left-to-right order. The next panel
        // takes key -1, refilled panels take -2, -3 and so on in the order they are met, and
        // surviving panels keep their current x as key.
        int d = -2;
        for( int x=0; x<6; ++x ){
          if( panels_[x,y].isNext()){
            tmpPanels.Add(panels[x,y]);
            // The panel that was next is activated and remembered, so it can be reported later if
            // it loses its next status.
            sortedPanels[y][-1] =panels_[x,y];
            panels_[x,y].activate();
          }else if( panels_[x,y].isDeleted() ) {
            Panel.Parameter info = panels_[x,y].parameter;
            WeaponCategory category = WeaponCategory.kHeal;
            if( !isTutorialQuest_ ){

// In a tutorial quest refills stay as heal unless a chain or copy category replaces them.
category = WeaponCategoryOperator.random(panelRate_);
            }
            /***
             * チェインパネル
             */
            if( chainFlag == true && c == chainPanel){
              category = WeaponCategory.kChain;
              chainFlag = false;
            }
            /***
             * コピーパネル
             */
            if( copryPanelCategories_.Count > 0 ){
              // Reserved copy categories are read in refill order and override both the random
              // roll and the chain pick.
              category = copryPanelCategories_[c];
            }

            Panel.Condition[] causes  = null;
            Panel.Condition[] effects = null;
            panels_[x,y] = new Panel(info, category, effects, causes, this);
            newPanels.Add(panels_[x,y]);
            sortedPanels[y][d] = panels_[x,y];
            d--;
            ++c;
          }else{
            sortedPanels[y][ panels_[x,y].x ] = panels_[x,y];
          }
        }
      }
      // Ascending key order puts the last-refilled panel first, then earlier refills, then the old
      // next panel, then the survivors by their old x. For a row whose next panel is at x=1 and
      // which has deletions at x=3 and x=4, the order is new(x4), new(x3), old next, x0, x2, x5.
      // Positions are then renumbered from 0, and position 0 becomes next.
      foreach( var pair in sortedPanels ){
        int cnt = 0;
        foreach( var pair2 in pair.Value ){
          // Whether the panel moves is decided before setX overwrites x. Only panels whose slot
          // changed and that are not deleted get a move coroutine.
          bool move = pair2.Value.x != cnt && !pair2.Value.isDeleted();
          if( cnt == 0 ){
            pair2.Value.setNext();
          }
          pair2.Value.setX(cnt++);
          if(move){
            StartCoroutine( pair2.Value.moveTo() );
          }
        }
      }
      // Decrementing i after RemoveAt keeps the loop from skipping the entry that shifts into the
      // freed index.
      for(int i=0; i<tmpPanels.Count; ++i ){
        if(tmpPanels[i].isNext()){
          tmpPanels.RemoveAt(i--);
        }
      }
      return new List<List<Panel>>(new List<Panel>[]{newPanels, tmpPanels});
    }

    /**
     * キャラクタの攻撃力を計算.
     * @param weapon 計算対象武器.
     * @return キャラクタ攻撃力.
     */
    public int calculateWeaponAttack(WeaponKind weapon){
      // Returns 0 when the current CTB actor is an enemy. Otherwise it delegates to the acting
      // character's own weapon attack calculation.
      CTBItem ctbItem = ctb.now;
      if(ctbItem.character.isEnemy()){
        return 0;
      }
      return ctbItem.character.toKajitama().calculateWeaponAttack(weapon);
    }


    /*-----------------------------------------------------------*/

    public void updatePanelLine(){}
    public void reserve(){
      // Moves the CTB turn order on to its next entry.
      ctb.next();
    }
    public void swapReserved(Character character){
      // Hands the character to the CTB as its new first entry.
      ctb.changeFirst(character);
    }
    /*------------------------------------------------------------*/

    /**
     * キャラクタアニメーションを切り替える.
     * @param character アニメーションを切り替えるキャラクタ.
     * @param name アニメーション名.
     */
    public void switchAnimation(CharacterObject character, string name){
      // The callback re-applies the material to the character's sprite after the animation switch.
      switchAnimation(character.sprite, name, delegate(SsSprite sprite){
        setupMaterial(character.sprite);
      });
    }
    public void switchAnimation(SsSprite sprites, string name){
      switchAnimation(sprites, name, delegate(SsSprite sprite){
        setupMaterial(sprites);
      });
    }

    public void setMaterial(SsSprite sprite, string name){
      setupMaterial(sprite, name);
    }

    /**
     * ステートを切り替え.
     * @param next 次のステート.
     */
    public void changeState(game.scene.battle2.state.State next){
      // The old state is exited before the new one starts. The null check covers the first call,
      // when no state is set yet.
      if(status_ != null){
        status_.exit();
      }
      status_ = next;
      status_.startup();
    }

    /**
     * 神化ボタンのActive切り替え.
     * @param flag true表示 false非表示.
     */
    public void setSkillCostBtnActive(bool flag){
      // Tutorial quests always keep the cost button disabled, whatever the caller asks for.
      if(isTutorialQuest_){
        flag = false;
      }
      GameObject footer = inspector_.footer;
      Transform costBtn = footer.transform.FindChild("ui_b_cost_btn");
      // Both the collider and the UIButton are toggled, so the button neither receives touches nor
      // reacts to them.
      costBtn.GetComponent<BoxCollider>().enabled = flag;
      costBtn.GetComponent<UIButton>().enabled = flag;
    }

    public void setForwardKajitamaIcon(){
      noticeIcons_.setForwardKajitamaIcon();
    }

    public void clearForwardKajitamaIcon( bool isFadeOut ){
      // The front-attacker marker is hidden on each notice icon directly. The faded clear through
      // noticeIcons_ runs only when asked for and when that object exists.
      foreach( GameObject icon in inspector_.noticeIconSprites ){
        icon.transform.FindChild("ui_b_front_attacker_icon").gameObject.SetActive(false);

      }
      if( isFadeOut == true && noticeIcons_ != null){
        noticeIcons_.clearForwardKajitamaIcon();
      }

    }

    /**
     *スキル選択ボタン押下時の処理
     */
    public void onNoticeIconPressed(){
      // Acts as a toggle on isOpenSkill_. Opening plays a sound, darkens every panel, turns on the
      // pause filter and enters skill selection. Closing turns the filter off and enters the
      // return state; isOpenSkill_ is set back through waitNoticeIconEnabled.
      if( isOpenSkill_ == false ){
        onSe("sse_0005.akb");
        isOpenSkill_ = true;


        //パネルを暗くする
      foreach( Panel panel in panels_){
        panel.setDark();
      }
      inspector_.bgPauseFilter.enabled = true;

        changeState(new SlillSelect(this));
      }
      else{
        onSe("sse_0006.akb");
        inspector_.bgPauseFilter.enabled = false;
        changeState(new ReturnSlillSelect(this));
      }
    }

    /**
     *スキル枠押下時の処理（キャンセル）
     */
    public void  onSkillClosePressed(){
      // StartCoroutine runs waitNoticeIconEnabled up to its first yield at once, so isOpenSkill_
      // is cleared before the state changes, and the icon colliders come back 0.4 seconds later.
      StartCoroutine(waitNoticeIconEnabled(false));
      changeState(new BattleMain(this));

    }

    /**
     * スキル選択の終了演出.
     */
    public System.Collections.IEnumerator skillSelectend(){
      // Waits for the board to zoom back in, then slides the four active-skill panels out from
      // index 3 down to 0, starting each 0.02 seconds apart, and finally deactivates all four.
      setSkillCostBtnActive(false);


      yield return StartCoroutine(panelZoomin(true));
      for(int i=3; i>=0; --i ){
        GameObject panel = inspector_.activeSkillPanels[i];
        StartCoroutine(activeSkillPanelFadeout(panel));
        yield return new WaitForSeconds(0.02f);
      }
      for(int i=0; i<4; ++i ){
        GameObject panel = inspector_.activeSkillPanels[i];
        panel.SetActive(false);
      }

    }

    public System.Collections.IEnumerator activeSkillPanelFadeout(GameObject panel){
        // Snaps the panel to x=0 and eases it toward x=-300 over 0.1 seconds, keeping y and z. The
        // final assignment pins the exact end position.
        Vector3 pos = panel.transform.localPosition;
        panel.transform.localPosition = new Vector3(0f, pos.y, pos.z);
        float time = 0.1f;
        while( time > 0f ){
          float t =Easing.ease( Easing.time(time, 0.1f) );
          panel.transform.localPosition = new Vector3(-300f*t, pos.y, pos.z);
          yield return new WaitForEndOfFrame();
          time -= Time.deltaTime;
        }
        panel.transform.localPosition = new Vector3(-300f, pos.y, pos.z);
    }

    //早送りボタンのON/OFF
    public void setSppedBtnActive(bool active){
      // Toggles the collider and UIButton of the speed-up button together.
      inspector_.speedUpBtn.GetComponent<BoxCollider>().enabled = active;
      inspector_.speedUpBtn.GetComponent<UIButton>().enabled = active;
    }

    public System.Collections.IEnumerator endFadeOut(SceneName moniker){
      // After a 0.5 second pause, the top fade overlay's alpha rises to 1 over 0.3 seconds; this
      // fade is not scaled by battleSpeed.
      yield return new WaitForSeconds(0.5f);
      inspector_.battleFadeTop.enabled = true;
      float kTime = 0.3f;
      float time = kTime;
      float fadeMax = 1f;
      inspector_.battleFadeTop.alpha = 0f;
      while( time > 0f ){
        float t =Easing.ease(Easing.time(time, kTime));
        inspector_.battleFadeTop.alpha = fadeMax * t;
        yield return new WaitForEndOfFrame();
        time -= Time.deltaTime;
      }
      inspector_.battleFadeTop.alpha = fadeMax;
      Parcels parcels = new Parcels();
      // Routes to the adventure scene with quest data, or to the tutorial list in a tutorial. Any
      // other target scene is passed to GameObjectLoader as nextSceneName, and the loader is
      // changed to instead.
      if( moniker == game.scene.adventure.AdventureScene.moniker ){
        if(!isTutorialQuest_){
          parcels.add(Parcel.create("nextScene", game.scene.loader.GameObjectLoader.moniker));
          parcels.add(Parcel.create("questType", questType_));
          //修復院の場合はシナリオ情報を送る
          if( questType_ == 3 ){
            QuestData quest = MasterParam.instance().GetSubMasterQuestList()[PlayerParam.instance().activeQuest];
            int mikoId = quest.mikoId;
            // For quest id 30205 with mikoId 2 this gives 30205-30100-100 = 5 as the story number.
            int subStoryId = quest.id - 30100 - (mikoId-1)*100;
            parcels.add(Parcel.create("isSubScenario", true));
            parcels.add(Parcel.create("chapter", mikoId));
            parcels.add(Parcel.create("story", subStoryId));
            parcels.add(Parcel.create("part", 1));
          }
        }else{
            parcels.add(Parcel.create("isTutorial2", true));
            parcels.add(Parcel.create("nextScene", game.scene.tuto.UiTutoMikoListScene.moniker));
        }
        delivery(game.scene.adventure.AdventureScene.moniker,parcels );
        changeScene(game.scene.adventure.AdventureScene.moniker, false);
      }
      else{
        parcels.add(game.common.delivery.Parcel.create("nextSceneName",moniker));
        delivery(game.scene.loader.GameObjectLoader.moniker,parcels );
        changeScene(game.scene.loader.GameObjectLoader.moniker, false);
      }
    }

    //バトルが終了するときだとＢGMがオフになるので、そこを制御。
    public void BattleEnd(SceneName moniker, GameObject dialog = null){


      // Without a dialog the fade-out starts directly. With one, PauseDialogEnd runs first, with
      // BattleEndPreload as the state to follow.
      if(dialog == null){
        StartCoroutine(endFadeOut(moniker));
      }
      else{
        changeState(
          new PauseDialogEnd(this, new BattleEndPreload(this,moniker), dialog));
      }
    }

    /**
     *アクティブスキルボタン押下時の処理
     */
    public void onSkillUsePressed(){

      /**タッチモードでの発動用の動き*/
      int i  = int.Parse(UIButton.current.name);
      //取得したキャラクタを返す形
      CharacterObject p = activePlayerCharacter;
      // The pressed button's name is parsed as an int, so button names must be plain integers or
      // int.Parse throws. Name 0 selects the active character, and n selects
      // nextPlayerCharacters[n-1], so "2" gives index 1.
      if(i>0){
        p = nextPlayerCharacters[i-1];
      }
      // All three skill buttons are disabled so a second press cannot start another skill result.
      for(int k=0; k<3; ++k){
        inspector_.activeSkillBtns[k].GetComponent<BoxCollider>().enabled = false;
        inspector_.activeSkillBtns[k].GetComponent<UIButton>().enabled = false;
      }
      changeState(new ActiveSkillResult(this, p));
    }

    /**
    *召喚があるときのボタン処理。
    */
    public void onShokanUsePressed(){
      // Returns without any change while the current cost is below the summon's condition cost.
      if( cost.current < player.summon.conditionCost ){
        return;
      }
      isSummonUsed_ = true;
      // Disables the summon button, closes skill selection, clears the forward icons with a fade
      // and records the active character before entering the panel run-out state, which wraps the
      // special attack.
      inspector_.shokanBtn.GetComponent<BoxCollider>().enabled = false;
      inspector_.shokanBtn.GetComponent<UIButton>().enabled = false;
      StartCoroutine(skillSelectend());
      clearForwardKajitamaIcon(true);

      inspector_.bgPauseFilter.enabled = false;

      skillSelectedPlayer_ = activePlayerCharacter;
      changeState(
        new RunOutPanel(this,
          new PlayerSpecialAttack(this, inspector.effector, 1, null),
          false
        )
      );

    }
    public void onHidePanelPressed(){
      // Toggles on isHidePanel_. Hiding turns off the dark filter, darkens the panels and enters
      // ClosePanel; a second press returns to BattleMain.
      if(!isHidePanel_){
        isHidePanel_ = true;
        inspector_.bgDarkFilter.enabled = false;
        foreach( Panel panel in panels_){
          panel.setDark();
        }
        changeState(new ClosePanel(this, noticeIcons_, targetMarker_));
      }else{
        isHidePanel_ = false;
        changeState(new BattleMain(this));
      }
    }
    public void onBackwardPressed(){
      // Toggles on isConstatationBackward_, entering the backward state or its return state.
      if(!isConstatationBackward_){
        changeState(new ConstatationBackward(this));
        isConstatationBackward_ = true;
      }else{
        changeState(new ReturnConstatationBackward(this));
        isConstatationBackward_ = false;
      }
    }

    //倒された敵の処理
    public System.Collections.IEnumerator enemyDamageCheck(){
        //念のため共通で使用
        bool isArrived = false;

        // isArrived is true if any enemy is still alive, meaning hp above zero and not marked
        // dead.
        foreach( Enemy e in  enemies){
          if( e.hp.current > 0 && !e.isDead ){
            isArrived = true;
          }
        }
        List<bool> endList = new List<bool>();

        foreach( Enemy enemy in enemies ){
          // Handles only enemies at exactly 0 hp that are not yet dead; setDead further down keeps
          // a later call from handling the same enemy twice.
          if( enemy.hp.current == 0 && !enemy.isDead){
            //敵Idをクエストが終わったかどうか判定するために保存しておく完了済かを取る。
            questEnemyIds_.Add(enemy.questEnemyId);

            // enemyCharacters_ is looked up with the enemy's index in enemies, so the two lists
            // are read as parallel.
            int index = enemies.IndexOf(enemy);
            foreach( CharacterObject p in getPlayerCharacters ){
              if(p.subAttackTargets.Contains(enemyCharacters_[index])){
                p.subAttackTargets.Remove(enemyCharacters_ [index]);
              }
              if(p.counterAttackTargets.Contains(enemyCharacters_[index])){
                p.counterAttackTargets.Remove(enemyCharacters_ [index]);
              }
            }

            int exp = enemy.exp;
            Debug.Log("exp1:"+exp);
            // Experience is boosted only when the scale exceeds 1 and is rounded up, so 15 exp at
            // scale 1.5 becomes ceil(22.5) = 23.
            if( player.unitExpBoostScale > 1.0f ){
              exp = Mathf.CeilToInt(exp * player.unitExpBoostScale);
            }
            Debug.Log("exp2:"+exp);
            totalUnitExp_ += exp;

            // Each defeat adds 3 cost, and overkill adds its points on top.
            healCost(3);

            //キャラクタを倒した状態へ
            enemy.setDead();
            //CTBから除外
            ctb.removeCharacter(enemy);
            //アイコンから除外
            noticeIcons_.remove(enemyCharacters_[index].character);
            noticeIcons_.update(this);

            //敵オブジェクトを削除
            StartCoroutine(eraseEnemy(enemy, endList));

            if(!isTutorialQuest_) {
              //ドロップ報酬を入手
              StartCoroutine(addDropReward(enemy,endList));
              //経験値表示
              GameObject expFont = CreateGetExpFont(exp,enemyCharacters_[index]);
              system.StartCoroutine(this.deleteExpFontwait(expFont));

              //オーバーキル処理
              if(enemy.overKillPoint > 0){
                healCost(enemy.overKillPoint);
                system.StartCoroutine(overKill(enemyCharacters_[index]));
              }
            }
          }
        }
        // Only when no enemy is left alive does the coroutine wait, frame by frame, until the list
        // shared with eraseEnemy and addDropReward is empty.
        if( isArrived == false ){
          while(endList.Count > 0 ){
            yield return new WaitForEndOfFrame();
          }
        }
    }

    public System.Collections.IEnumerator deleteExpFontwait(GameObject font){
        // Destroys the experience text 1.5 seconds after it appears.
        yield return new WaitForSeconds(1.5f);
        GameObject.DestroyObject(font);
    }

    public System.Collections.IEnumerator shakeBackground(float range, float kTime){

        float time = kTime;
        // The starting position is saved so it can be restored exactly once the shake ends.
        Vector3 position = inspector_.rearRoot.transform.localPosition;

      while( time > 0f ){
        // Each frame adds a fresh random offset in [-range, range] on x and y, always measured
        // from the saved position rather than piling up.
        inspector_.rearRoot.transform.localPosition = position + new Vector3( UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range), 0f );
        yield return new WaitForEndOfFrame();
        time -= Time.deltaTime;
      }
      inspector_.rearRoot.transform.localPosition = position;
    }

    //ズームアウト処理
    public System.Collections.IEnumerator panelZoomout(bool isActiveSkill){

      // The background and next-panel dimming to 0.3 alpha happens only outside the active-skill
      // zoom.
      if( !isActiveSkill){
        inspector_.bgDarkFilter.alpha = 0.3f;
        inspector_.nextBG.alpha = 0.3f;
      }

      float rearPositionX = inspector_.mainIconRoot.transform.localPosition.x;
      float rearPositionY = inspector_.mainIconRoot.transform.localPosition.y;
      float startPositionX = inspector_.mainIconRoot.transform.localPosition.x;
      float startPositionY = inspector_.mainIconRoot.transform.localPosition.y;
      float startScale = inspector_.mainIconRoot.transform.localScale.x;
      float endScale = 0f;
      float endPositionX = 0f;
      float endPositionY = 0f;
      // The active-skill zoom shrinks the icon root to 0.8 at (155,-70); otherwise it shrinks to
      // 0.35 at (38,43).
      if (isActiveSkill) {
        endScale = 0.8f;
        endPositionX = 155f;
        endPositionY = -70f;
      }else{
        endScale = 0.35f;
        endPositionX = 38f;
        endPositionY = 43f;
      }
      float rearScale = 1f;

      float kTime = 0.2f;
      float time = kTime;
      while( time > 0f ){
        float t =Easing.ease(Easing.time(time, kTime));
        // Each frame blends start and end values as start*(1-t)+end*t.
        rearScale = startScale - startScale * t + endScale * t;
        rearPositionX = startPositionX - startPositionX * t + endPositionX *t ;
        rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
        inspector_.mainIconRoot.transform.localScale = new Vector3(rearScale, rearScale, inspector_.mainIconRoot.transform.localScale.z);
        inspector_.mainIconRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector_.mainIconRoot.transform.localPosition.z);
        yield return new WaitForEndOfFrame();
        // The countdown is scaled by battleSpeed, so at speed 2 the 0.2 second tween takes about
        // 0.1 seconds.
        time -= Time.deltaTime*inspector_.battleSpeed;
      }
      inspector_.mainIconRoot.transform.localPosition = new Vector3(endPositionX, endPositionY ,inspector_.mainIconRoot.transform.localPosition.z);
      inspector_.mainIconRoot.transform.localScale = new Vector3(endScale, endScale, inspector_.mainIconRoot.transform.localScale.z);
    }

//ズームイン処理
    public System.Collections.IEnumerator panelZoomin(bool isActiveSkill){
      // Alphas return to 1 at once, and the icon root eases back to scale 1 at the origin.
      inspector_.bgDarkFilter.alpha = 1.0f;
      inspector_.nextBG.alpha = 1.0f;
      float rearPositionX = inspector_.mainIconRoot.transform.localPosition.x;
      float rearPositionY = inspector_.mainIconRoot.transform.localPosition.y;
      float startPositionX = inspector_.mainIconRoot.transform.localPosition.x;
      float startPositionY = inspector_.mainIconRoot.transform.localPosition.y;
      float startScale = inspector_.mainIconRoot.transform.localScale.x;
      float endScale = 1.0f;
      float endPositionX = 0f;
      float endPositionY = 0f;
      float rearScale = 1f;


      float kTime = 0.2f;
      float time = kTime;
      while( time > 0f ){
        float t =Easing.ease(Easing.time(time, kTime));
        rearScale = startScale - startScale * t + endScale * t;
        rearPositionX = startPositionX - startPositionX * t + endPositionX *t ;
        rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
        inspector_.mainIconRoot.transform.localScale = new Vector3(rearScale, rearScale, inspector_.mainIconRoot.transform.localScale.z);
        inspector_.mainIconRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector_.mainIconRoot.transform.localPosition.z);
        yield return new WaitForEndOfFrame();
        time -= Time.deltaTime*inspector_.battleSpeed;
      }

      inspector_.mainIconRoot.transform.localPosition = new Vector3(endPositionX, endPositionY ,inspector_.mainIconRoot.transform.localPosition.z);
      inspector_.mainIconRoot.transform.localScale = new Vector3(endScale, endScale, inspector_.mainIconRoot.transform.localScale.z);
    }

//次のバトルへすすむ時のカメラ移動処理　→移動後に、状態遷移
    public System.Collections.IEnumerator panLeft(){
      float rearPositionX = inspector_.rearRoot.transform.localPosition.x;
      float rearPositionY = inspector_.rearRoot.transform.localPosition.y;
      //起点
      float startPositionX = inspector_.rearRoot.transform.localPosition.x;
      float startPositionY = inspector_.rearRoot.transform.localPosition.y;

      float endPositionX = 300f;
      float endPositionY = 0f;
      float kTime = 0.5f;
      float time = kTime;

      // Only next characters from index 2 on are moved. backWardPlayers[i] travels from
      // playerCoords[i+3] to playerBackWardCoords[i], so nextPlayerCharacters[2] uses
      // playerCoords[3] and playerBackWardCoords[0].
      List<CharacterObject> backWardPlayers = new List<CharacterObject>();
      for( int i=0; i<nextPlayerCharacters.Count; i++ ){
        if( i > 1 ){
          backWardPlayers.Add(nextPlayerCharacters[i]);
        }
      }
      // Slides the rear root to x=300 over 0.5 seconds, not scaled by battleSpeed, while moving
      // the back-row characters.
      while( time > 0f ){
        float t =Easing.ease(Easing.time(time, kTime));
        rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
        rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
        inspector_.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector_.rearRoot.transform.localPosition.z);
        for(int i=0; i<backWardPlayers.Count; ++i){
          backWardPlayers[i].sprite.transform.localPosition = playerCoords[i+3] -playerCoords[i+3] * t + playerBackWardCoords[i] * t;
        }
        yield return new WaitForEndOfFrame();
        time -= Time.deltaTime;
      }
      for(int i=0; i<backWardPlayers.Count; ++i){
          backWardPlayers[i].sprite.transform.localPosition = playerBackWardCoords[i];
      }
      inspector_.rearRoot.transform.localPosition = new Vector3(endPositionX, rearPositionY, inspector_.rearRoot.transform.localPosition.z);
    }
//ひとつ前のバトルへ戻る時の、カメラ移動処理
    public System.Collections.IEnumerator panRight(){
      float rearPositionX = inspector_.rearRoot.transform.localPosition.x;
      float rearPositionY = inspector_.rearRoot.transform.localPosition.y;
      //起点
      float startPositionX = inspector_.rearRoot.transform.localPosition.x;
      float startPositionY = inspector_.rearRoot.transform.localPosition.y;

      float endPositionX = 0;
      float endPositionY = 0f;
      float kTime = 0.5f;
      float time = kTime;

      List<CharacterObject> backWardPlayers = new List<CharacterObject>();
      for( int i=0; i<nextPlayerCharacters.Count; i++ ){
        if( i > 1 ){
          backWardPlayers.Add(nextPlayerCharacters[i]);
        }
      }
      // Reverses panLeft: the rear root returns to x=0, and the back-row characters go from their
      // backward coordinates to playerCoords[i+3].
      while( time > 0f ){
        float t =Easing.ease(Easing.time(time, kTime));
        rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
        rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
        inspector_.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector.rearRoot.transform.localPosition.z);
        for(int i=0; i<backWardPlayers.Count; ++i){
          backWardPlayers[i].sprite.transform.localPosition = playerBackWardCoords[i] - playerBackWardCoords[i] * t + playerCoords[i+3] * t;
        }
        yield return new WaitForEndOfFrame();
        time -= Time.deltaTime;
      }
      for(int i=0; i<backWardPlayers.Count; ++i){
          backWardPlayers[i].sprite.transform.localPosition = playerCoords[i+3];
      }
      inspector_.rearRoot.transform.localPosition = new Vector3(endPositionX, rearPositionY, inspector_.rearRoot.transform.localPosition.z);
    }

    public System.Collections.IEnumerator waitNoticeIconEnabled(bool isOpen){
      // The flag is set at once, and the notice icon colliders are re-enabled only after 0.4
      // seconds.
      isOpenSkill_ = isOpen;
      yield return new WaitForSeconds(0.4f);
      noticeIcons_.SetIconColider(true);

    }
  }
}
