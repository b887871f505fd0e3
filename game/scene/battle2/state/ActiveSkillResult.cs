/*
 * Resolves a chosen active skill as a battle State. onStart removes fix_effect children from the
 * player sprites, plays a sound, clears the forward icons and starts the wait coroutine. wait
 * reads the first entry of the Kajitama's active-skill arrays and charges the cost unless a
 * noCostScale roll waives it. It then branches on target unit type and target parameter to apply
 * attack or defense buffs, a heal, a poison cure, enemy anger or status clears, or panel changes.
 * Most branches start end() to slide the four active skill panels away, drive rearRoot zooms, and
 * finish with a changeState. A combination with no branch reaches the final yield break without
 * changing state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.character;
using game.data;
using game.scene.battle2.expression;
using game.common;
using game.util;
using game.scene.quest;
using game.scene.battle2.state;

namespace game.scene.battle2.state {
    public class ActiveSkillResult :  State {
        /// <summary>
        /// Set only when the no-cost roll succeeds. end() reads it to show the zero-cost banner,
        /// and wait sets it before any end() is started.
        /// </summary>
        bool isNoCost_;

		CharacterObject player_;
		
        public ActiveSkillResult(Battle system, CharacterObject player) : base(system) {
			player_ = player;
		}

        override protected void onStart() {
            foreach (CharacterObject obj in system.getPlayerCharacters) {
                // Each player sprite is searched for a child named fix_effect, and sprites without
                // one are skipped.
                Transform t = obj.sprite.transform.FindChild("fix_effect");
                if (t != null) {
                    system.DestoryObject(t.gameObject);
                }
            }

            system.onSe("sse_0026.akb");
            system.clearForwardKajitamaIcon(true);
            // Resolution runs in this coroutine on the Battle system's MonoBehaviour, which is why
            // onUpdate stays empty.
            system.StartCoroutine(wait());
        }
        
        override protected void onExit() {
        }

        protected override void onUpdate() {
        }

        IEnumerator wait() {
            CharacterObject p = player_;
            // The skill is marked as used this round before any branch runs, so even a combination
            // that matches no branch counts as used.
            p.setisRoundSkillUsed(true);
            Kajitama kajitama = p.character.toKajitama();
            // Only index 0 of each per-effect array is read, except targetElementType[1] in the
            // attack-up branch.
            int target = kajitama.activeSkill.targetUnitType[0];
            int origin = kajitama.activeSkill.originUnitType[0];
            int targetParam = kajitama.activeSkill.targetParameter[0];
            int originParam = kajitama.activeSkill.originParameter[0];
            int addType = kajitama.activeSkill.addType[0];
            int value = kajitama.activeSkill.addValue[0];
            int id = kajitama.activeSkill.id;
            int cost = kajitama.activeSkill.conditionCost;
            // Element numbers start at 1. The branches subtract 1 to get a category index, so
            // element 0 becomes -1, meaning no specific category.
            int element = kajitama.activeSkill.targetElementType[0];
			
            // No cost

            bool isNoCost = false;
            // noCostScale works as a probability. With 0.25, a uniform roll below 0.25 (about one
            // use in four) waives the cost, and with 0 the roll is never made.
            if (system.player.noCostScale > 0 && Random.Range(0.0f, 1.0f) < system.player.noCostScale) {
                isNoCost = true;
            }

            if (isNoCost) {
                isNoCost_ = true;
            } else {
                system.useCost(cost);
            }
            
            // Target 0 has no effect and falls through to the final yield break.
            if (target == 0) {

            } else if (target == 4) { // 攻撃力アップ
                // end(false) is started without waiting, so the skill-panel slide-out overlaps the
                // zoom below. A targetParam other than 2 makes no state change.
                if (targetParam == 2) {
					// 行動終了
                    system.StartCoroutine(end(false));
					// Zoom
					string name= player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);
					yield return system.StartCoroutine(zoomin());					
                    // targetElementType[1] picks the kind of buff: 0 sets a general or
                    // per-category attack scale, and any other value sets a per-category motion
                    // attack scale.
                    int targetType = kajitama.activeSkill.targetElementType[1];
                    if (targetType == 0) {
                        int index = element - 1;
                        // value is a percent, so 150 becomes a scale of 1.5. Element 0 gives index
                        // -1 and buffs all attacks.
                        float scale = value * 0.01f;
                        if (index < 0) {
                            system.player.setAttackScale(scale);
                        } else {
                            system.player.setZokuseiAttackScale(index, scale);
                        }
                        foreach (CharacterObject obj in system.forardTargetPlayerCharacters()) {
                            WeaponCategory category = obj.character.toKajitama().weapon.weaponCategory;
                            // The effect plays only on forward characters whose weapon category
                            // equals the buffed index, or on all of them when the buff is general.
                            if ((int) category == index || index < 0) {
                                var effect = system.playBattleEffect(obj, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                                effect.transform.parent = obj.sprite.transform;
                                // Once parented to the sprite, the effect's position and scale are
                                // reset in the sprite's local space, so it follows the character.
                                effect.transform.localPosition = new Vector3(0, 0, 1);
                                effect.transform.localScale = new Vector3(1, 1, 1);
                                effect.Speed = system.inspector.battleSpeed;
                            }
                        }
                    } else {
                        int index = element - 1;
                        float scale = value * 0.01f;
                        if (index >= 0) {
                            // Nothing is set when the element index is -1, yet the effect still
                            // plays on every forward character.
                            system.player.setMotionAttackScale(index, value);
                        }
                        foreach (CharacterObject obj in system.forardTargetPlayerCharacters()) {
                            var effect = system.playBattleEffect(obj, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                            effect.transform.parent = obj.sprite.transform;
                            effect.transform.localPosition = new Vector3(0, 0, 1);
                            effect.transform.localScale = new Vector3(1, 1, 1);
                            effect.Speed = system.inspector.battleSpeed;
                        }
                    }
					system.statusUpSe();
					// The status banner is started without waiting; the fixed 1.0 s waitTime below
					// paces it.
					system.StartCoroutine(system.statusUpAnimating("攻撃力アップ", true));
					yield return system.StartCoroutine(system.waitTime(1.0f));
					system.clearSpecialBolowText();			
					// After the text clears, rearRoot zooms back out, then the panels zoom in
					// before the state changes.
					yield return system.StartCoroutine(zoomout());
					yield return system.StartCoroutine(system.panelZoomin(true));
                    // In a tutorial quest, control goes to TutorialTalk with system.tutorialState
                    // instead of BattleMain.
                    if (system.isTutorialQuest) {
                        system.changeState(new TutorialTalk(system, system.tutorialState));
                    } else {
                        system.changeState(new BattleMain(system));
                    }
                }
            } else if (target == 6) { // 自払い
                if (targetParam == 1) {
                    if (originParam == 14) {
                        int heal = 0;
                        // Only addType 3 computes a heal; any other addType passes 0 to
                        // PlayerHeal. Example: a heal stat of 250 with value 30 gives
                        // CeilToInt(75) = 75.
                        if (addType == 3) {
                            float scale = value * 0.01f;
                            heal = Mathf.CeilToInt(kajitama.heal * scale);
                        }
                        system.StartCoroutine(end(false));
                        // end runs as its own coroutine on the system, so the panel slide-out
                        // keeps going after the state has already become PlayerHeal.
                        system.changeState(new PlayerHeal(system, heal, true, p));
                        yield break;
                    }
                } else if (targetParam == 35) { // 毒解除
                    system.StartCoroutine(end(false));
					string name= player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);
                    var effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                    // The effect's z is set one greater than the player sprite's local z.
                    Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                    effect.Speed = system.inspector.battleSpeed;
                    // The poison flag, turn count and damage scale are reset together, so no
                    // leftover turns or scale remain.
                    system.player.isPoison = false;
                    system.player.poisonTurn = 0;
                    system.player.poisonDamageScale = 0;
					system.statusUpSe();
					system.StartCoroutine(system.statusUpAnimating("毒効果解除", true));
					yield return system.StartCoroutine(system.waitTime(1.0f));
					system.clearSpecialBolowText();				
					yield return system.StartCoroutine(zoomout());
					yield return system.StartCoroutine(system.panelZoomin(true));					
					system.changeState(new BattleMain(system));
                } else if (targetParam == 45) { // 低ダメージ
                    system.StartCoroutine(end(false));
					string name= player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);
                    var effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                    Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                    effect.Speed = system.inspector.battleSpeed;
                    // Only sets the player's flag; nothing in this method clears it.
                    system.player.isLightDamage = true; 
					system.statusUpSe();
					system.StartCoroutine(system.statusUpAnimating("てかげん", true));
					yield return system.StartCoroutine(system.waitTime(1.0f));
					system.clearSpecialBolowText();				
					yield return system.StartCoroutine(zoomout());
					yield return system.StartCoroutine(system.panelZoomin(true));					
					system.changeState(new BattleMain(system));
                }
            } else if (target == 2) { // debuff 
                if (targetParam == 3) { // ステータスダウン
                    if (addType == 3) { //ゲームオーバーパネル
                        system.StartCoroutine(end(false));
                        // Only addType 3 is handled. Any other addType reaches the final yield
                        // break with no state change.
                        system.changeState(new RunOutPanel(system, new ActiveSkillStatusDown(system, p, targetParam, value), false));
                        yield break;
                    }
                } else if (targetParam == 46) { // 効果継続
                    // end(true) runs panelZoomin inside end before sliding the skill panels away,
                    // so this branch never calls panelZoomin itself and hands off at once.
                    system.StartCoroutine(end(true));
					string name= player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);                    
                    system.changeState(new RunOutPanel(system, new PlayerSpecialAttack(system, system.inspector.effector, 2, player_), false));
                    yield break;
                } else if (targetParam == 11) { // 防御力アップ
                    system.StartCoroutine(end(false));
					string name= player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);
					yield return system.StartCoroutine(zoomin());					
                    foreach (CharacterObject obj in system.forardTargetPlayerCharacters()) {
                        var effect = system.playBattleEffect(obj, system.inspector.playerRoot, "skill_effect_damage_guard_ssa");
                        effect.transform.parent = obj.sprite.transform;
                        effect.transform.localPosition = new Vector3(-150, 0, 1);
                        effect.transform.localScale = new Vector3(1, 1, 1);
                        effect.Speed = system.inspector.battleSpeed;
                    }
                    // Element 0 maps to -1 and sets the overall damage scale; elements 1–3 set a
                    // per-category scale. Example: element 2 with value 50 calls
                    // setZokuseiDamageScale(1, 0.5).
                    int index = element - 1;
                    float scale = value * 0.01f; 
                    if (index < 0) {
                        system.player.setDamageScale(scale);
                    } else {
                        system.player.setZokuseiDamageScale(index, scale);
                    }
					// Indexes 0–2 add one of three category prefixes to the banner, and any other
					// index leaves it empty.
					string zokuseiName = string.Empty;
					if (index == 0) {
						zokuseiName = "対斬 ";
					} else if (index == 1) {
						zokuseiName = "対打 ";
					} else if (index == 2) {
						zokuseiName = "対突 ";
					}
					system.statusUpSe();
					system.StartCoroutine(system.statusUpAnimating(zokuseiName + "防御力アップ", true));
					yield return system.StartCoroutine(system.waitTime(1.0f));
					system.clearSpecialBolowText();					
					yield return system.StartCoroutine(zoomout());
					yield return system.StartCoroutine(system.panelZoomin(true));					
					system.changeState(new BattleMain(system));
                } else if (targetParam == 25) { // 次に受けた攻撃ダメージアップ
                    if (addType == 3) { //ゲームオーバーパネル
                        system.StartCoroutine(end(false));
                        system.changeState(new RunOutPanel(system, new ActiveSkillStatusDown(system, p, targetParam, value), false));
                        yield break;
                    }
                } else if (targetParam == 44) { // アンガー 解除
                    // The main icons stay hidden during the enemy-side sequence and come back just
                    // before zooming out.
                    system.inspector.mainIconRoot.SetActive(false);
                    system.StartCoroutine(end(true));
					string name= player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);	
					yield return system.StartCoroutine(zoominEnemy());
                    // Dead or 0 HP enemies are skipped. Angered enemies are calmed one at a time,
                    // each taking about 0.5 s of fade plus a 0.5 s pause.
                    foreach (CharacterObject obj in system.enemyCharacters) {
                        Enemy enemy = obj.character.toEnemy();
                        if (enemy.isDead || enemy.hp.current <= 0) {
                            continue;
                        }
                        if (enemy.isAnger) {
                            enemy.clearAnger();
                            SsSprite sprite = obj.sprite;
                            // After anger is cleared, the sprite speed is set again from
                            // motionSpeed and battleSpeed.
                            sprite.Speed = enemy.motionSpeed * system.inspector.battleSpeed;
                            float redMax = 0.3f;
                            float kTime = 0.5f;
                            float time = kTime;
                            // The red offset is 0.3 − 0.3t for the eased t. Unlike the zooms, this
                            // loop counts plain Time.deltaTime, unscaled by battleSpeed.
                            while(time > 0) {
                                float t = Easing.ease(Easing.time(time, kTime));
                                ColorOffset color = new ColorOffset(redMax - (redMax * t), 0.0f, 0.0f);
                                SceneBase<Battle>.changeAnimationColor(sprite, color);
                                yield return new WaitForEndOfFrame();
                                time -= Time.deltaTime;
                            }
                            // The offset is forced to zero after the loop, so the last eased
                            // frame's tint does not linger.
                            SceneBase<Battle>.changeAnimationColor(sprite, new ColorOffset(0.0f, 0.0f, 0.0f));
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
					yield return system.StartCoroutine(system.waitTime(0.5f));
					system.clearSpecialBolowText();
                    system.inspector.mainIconRoot.SetActive(true);
					yield return system.StartCoroutine(zoomout());
					yield return system.StartCoroutine(system.panelZoomin(true));
					system.changeState(new BattleMain(system));
                } else if (targetParam == 47) { // 浄化
                    system.inspector.mainIconRoot.SetActive(false);
                    system.StartCoroutine(end(true));
					string name = player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);
					yield return system.StartCoroutine(zoominEnemy());
					system.statusDownSe();
					// The status-down banner is started without waiting, so it plays while the
					// enemies' states are cleared.
					system.StartCoroutine(system.statusDownAnimating("浄化", false));
                    // Every living enemy has its status and damage scale cleared, whether or not
                    // it is angered.
                    foreach (CharacterObject obj in system.enemyCharacters) {
                        Enemy enemy = obj.character.toEnemy();
                        if (enemy.isDead || enemy.hp.current <= 0) {
                            continue;
                        }
                        enemy.clearStatus();
                        enemy.clearDamageScale();
                        enemy.clearDamageScale();
                    }
					yield return system.StartCoroutine(system.waitTime(0.5f));
					system.clearSpecialBolowText();
                    system.inspector.mainIconRoot.SetActive(true);
					yield return system.StartCoroutine(zoomout());
					yield return system.StartCoroutine(system.panelZoomin(true));
					system.changeState(new BattleMain(system));
                }
            } else if (target == 5) { // パネル変化
                if (targetParam == 31) { // 次に配置されるパネルが被りにくい + animation play ( ssa )
                    system.StartCoroutine(end(false));
					string name = player_.character.toKajitama().activeSkill.name;
					system.setSpecialBolowText(name, true);
                    var effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                    Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                    effect.Speed = system.inspector.battleSpeed;
                    // This branch has no zoomin or zoomout pair; it only shows the effect, calls
                    // setCopyPanel and runs panelZoomin before BattleMain.
                    system.setCopyPanel();
                    yield return system.StartCoroutine(system.waitTime(1.0f));
					system.clearSpecialBolowText();
                    yield return system.StartCoroutine(system.panelZoomin(true));
                    system.changeState(new BattleMain(system));
                } else if (targetParam == 29) { // すべてのパネルがランダムに変わる
                    system.StartCoroutine(end(false));
                    string name = player_.character.toKajitama().activeSkill.name;
                    system.setSpecialBolowText(name, true);
                    Panel[,] panels = system.panels;
                    int length = panels.GetLength(0);
                    int length2 = panels.GetLength(1);
                    // Every panel is highlighted, then after 0.2 s deleted. SetupPanels is handed
                    // a new BattleMain to go to once the board is rebuilt.
                    for (int i = 0; i < length; i++) {
                        for (int j = 0; j < length2; j++) {
                            Panel p2 = panels[i, j];
                            p2.setBlight();
                        }
                    }
                    yield return system.StartCoroutine(system.waitTime(0.2f));
                    
                    Panel[,] panels2 = system.panels;
                    int length3 = panels2.GetLength(0);
                    int length4 = panels2.GetLength(1);
                    for (int i = 0; i < length3; i++) {
                        for (int j = 0; j < length4; j++) {
                            Panel p2 = panels2[i, j];
                            p2.delete();
                        }
                    }
                    system.changeState(new SetupPanels(system, new BattleMain(system), true));
                } else if (targetParam == 30) { // 重複しているパネルが別のパネルに変わる 
                    system.StartCoroutine(end(false));
                    string name = player_.character.toKajitama().activeSkill.name;
                    system.setSpecialBolowText(name, true);
                    // There are five buckets in a fixed order: slash, hit, pierce, heal, chain.
                    // Panels of any other category are not counted.
                    List<List<int>> categories = new List<List<int>>();
                    categories.Add(new List<int>());
                    categories.Add(new List<int>());
                    categories.Add(new List<int>());
                    categories.Add(new List<int>());
                    categories.Add(new List<int>());
                    Panel[,] panels = system.panels;
                    int length = panels.GetLength(0);
                    int length2 = panels.GetLength(1);
                    for (int i = 0; i < length; i++) {
                        for (int j = 0; j < length2; j++) {
                            Panel p2 = panels[i, j];
                            if (p2.weaponCategory == WeaponCategory.kSlash) {
                                categories[0].Add((int) p2.weaponCategory);
                            } else if (p2.weaponCategory == WeaponCategory.kHit) {
                                categories[1].Add((int) p2.weaponCategory);
                            } else if (p2.weaponCategory == WeaponCategory.kPierce) {
                                categories[2].Add((int) p2.weaponCategory);
                            } else if (p2.weaponCategory == WeaponCategory.kHeal) {
                                categories[3].Add((int) p2.weaponCategory);
                            } else if (p2.weaponCategory == WeaponCategory.kChain) {
                                categories[4].Add((int) p2.weaponCategory);
                            }
                        }
                    }
                    // Each pass takes the bucket with the fewest panels (the first on a tie) and
                    // feeds its entries to addSortPanelCategories, so categories go in ascending
                    // count order. Example: slash 6, hit 2, pierce 2, heal 0, chain 1 drops heal,
                    // then adds chain ×1, hit ×2, pierce ×2, slash ×6.
                    while (categories.Count > 0) {
                        // The large starting value lets the first bucket always become the current
                        // minimum.
                        int max = 9999999;
                        int index = -1;
                        List<int> minCategories = new List<int>();
                        for (int i = 0; i < categories.Count; i++) {
                            if (categories[i].Count < max) {
                                max = categories[i].Count;
                                minCategories = categories[i];
                                index = i;
                            }
                        }
                        // An empty bucket is removed without adding anything; every pass removes
                        // one bucket, so the loop ends after five passes.
                        if (minCategories.Count <= 0) {
                            categories.RemoveAt(index);
                        } else {
                            foreach (int i in minCategories) {
                                system.addSortPanelCategories((WeaponCategory) i);
                            }
                            categories.RemoveAt(index);
                        }
                    }
                    Panel[,] panels2 = system.panels;
                    int length3 = panels2.GetLength(0);
                    int length4 = panels2.GetLength(1);
                    for (int i = 0; i < length3; i++) {
                        for (int j = 0; j < length4; j++) {
                            Panel p2 = panels2[i, j];
                            p2.setBlight();
                        }
                    }
                    yield return system.StartCoroutine(system.waitTime(0.2f));
                    // Here the board is cleared through clearPanels_ rather than by deleting each
                    // panel, before SetupPanels rebuilds it.
                    system.clearPanels_();
                    system.changeState(new SetupPanels(system, new BattleMain(system), true));
                } else {
                    // Subtracting 1 turns element 0 into -1, which ActiveSkillChangePanel takes as
                    // a target of any category other than the origin.
                    int targetElement = kajitama.activeSkill.targetElementType[0] - 1;
                    int originElement = kajitama.activeSkill.originElementType[0] - 1;
                    system.StartCoroutine(end(false));
                    // value is reused as the maximum number of panels to convert, and isSort is
                    // false, so the conversion loop runs.
                    system.changeState(new ActiveSkillChangePanel(system, p, targetElement, originElement, value, false));
                    yield break;
                }
            }
            
            // Combinations with no matching branch end here without a state change.
            yield break;
        }

		/// <summary>
		/// Eases rearRoot from its current position and scale toward (-110, 90) at scale 1.2, over
		/// 0.5 s scaled by battleSpeed.
		/// </summary>
		IEnumerator zoominEnemy() {

		    float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
		    float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;

            float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
		    
		    float startScale = system.inspector.rearRoot.transform.localScale.x;
		    float endScale = 1.2f;
		    
		    float endPositionX = -110;
		    float endPositionY = 90;

		    float rearScale = startScale;

		    float kTime = 0.5f;
		    float time = kTime;

            // An x already at -110 counts as already zoomed, so nothing moves, even if y or scale
            // differ.
            if (startPositionX == endPositionX) {
                yield break;
            }

		    while(time > 0)
		    {
		        float t = Easing.ease(Easing.time(time, kTime));
		        // Each value is a linear blend of start × (1 − t) + end × t, so the easing curve
		        // shapes the motion.
		        rearScale = (startScale - (startScale * t)) + (endScale * t);

		        rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
		        rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);

				system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame ();
				// A higher battleSpeed shortens the zoom: at speed 2 the 0.5 s tween takes about
				// 0.25 s.
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}

			// The exact end values are written after the loop, since the last eased frame may stop
			// short.
			system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
		}

		/// <summary>
		/// Same tween as zoominEnemy but toward (10, 90), and with no early exit when already
		/// there.
		/// </summary>
		IEnumerator zoomin() {

		    float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
		    float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;

            float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
		    
		    float startScale = system.inspector.rearRoot.transform.localScale.x;
		    float endScale = 1.2f;
		    
		    float endPositionX = 10;
		    float endPositionY = 90;

		    float rearScale = 1;

		    float kTime = 0.5f;
		    float time = kTime;

		    while(time > 0)
		    {
		        float t = Easing.ease(Easing.time(time, kTime));
		        rearScale = (startScale - (startScale * t)) + (endScale * t);

		        rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
		        rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);

				system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}

			system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
		}

		/// <summary>
		/// Returns rearRoot to the origin at scale 1.0, using the same battleSpeed-scaled 0.5 s
		/// timing.
		/// </summary>
		IEnumerator zoomout() {

		    float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
		    float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;

            float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
		    
		    float startScale = system.inspector.rearRoot.transform.localScale.x;
		    float endScale = 1.0f;
		    
		    float endPositionX = 0;
		    float endPositionY = 0;

		    float rearScale = 1.2f;

		    float kTime = 0.5f;
		    float time = kTime;

		    while(time > 0)
		    {
		        float t = Easing.ease(Easing.time(time, kTime));
		        rearScale = (startScale - (startScale * t)) + (endScale * t);

		        rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
		        rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);

				system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}

			system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
		}

        /// <summary>
        /// Turns off the pause filter and, when isPanelOut is set, first waits for the panel zoom.
        /// It then starts the slide-out of the four active skill panels and hides them. If the cost
        /// was waived, it finally shows the zero-cost banner for 0.5 s.
        /// </summary>
        IEnumerator end(bool isPanelOut) {
            system.inspector.bgPauseFilter.enabled = false;
            if (isPanelOut) {
                yield return system.StartCoroutine(system.panelZoomin(true));
			}
			// activeSkillPanels needs at least four entries. Their slide-outs start from index 3
			// down to 0, 0.02 s apart.
			for (int i = 3; i >= 0; i--) {
				GameObject panel = system.inspector.activeSkillPanels[i];
				system.StartCoroutine(activeSkillPanelFadeout(panel));
                yield return new WaitForSeconds(0.02f);
			}
			for (int i = 0; i < 4; i++) {
				GameObject panel = system.inspector.activeSkillPanels[i];
				panel.SetActive(false);
			}
            if (isNoCost_) {
				system.StartCoroutine(system.statusUpAnimating("スキルコスト０", true));
                yield return new WaitForSeconds(0.5f);
            }
		}

		/// <summary>
		/// Snaps the panel to x 0, then eases it to x -300 over 0.1 s of unscaled frame time,
		/// keeping y and z.
		/// </summary>
		IEnumerator activeSkillPanelFadeout(GameObject panel) {
			Vector3 position = panel.transform.localPosition;
			
			panel.transform.localPosition = new Vector3(0, position.y, position.z);
			
            const float kTime = 0.1f;
            float time = kTime;
            while (time > 0) {
                float t = Easing.ease(Easing.time(time, kTime));
                panel.transform.localPosition = new Vector3(-300 * t, position.y, position.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            // Pins x at exactly -300 once the loop ends.
            panel.transform.localPosition = new Vector3(-300, position.y, position.z);
        }
    }
}
