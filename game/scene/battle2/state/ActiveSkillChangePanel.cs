/*
 * A battle State for an active skill that recolours panels. On start it launches one coroutine on
 * the Battle system. That coroutine highlights every panel and, unless sorting was requested,
 * converts up to max_ panels to the origin weapon category. It then shows the skill name, calls
 * changePanel and waits for the panel zoom before switching to BattleMain. Nothing happens per
 * frame; all progress lives in that coroutine.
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
    public class ActiveSkillChangePanel : State {
        /// <summary>
        /// These are category numbers compared against (int)Panel.weaponCategory. A target of -1
        /// means any panel whose category differs from the origin.
        /// </summary>
        int targetCategory_;
        int originCategory_;
        int max_;
        
        bool isSort_;

        CharacterObject player_;

        public ActiveSkillChangePanel(Battle system, CharacterObject player, int targetCategory, int originCategory, int max, bool isSort) : base(system) {
            targetCategory_ = targetCategory;
            originCategory_ = originCategory;
            max_ = max;
            player_ = player;
            isSort_ = isSort;
        }

        override protected void onStart() {
            system.StartCoroutine(change());
        }

        protected override void onUpdate() {
        }

        IEnumerator change() {
            Panel[,] panels = system.panels;
            
            int length1 = panels.GetLength(0);
            int length2 = panels.GetLength(1);
            
            for (int i = 0; i < length1; i++) {
                for (int j = 0; j < length2; j++) {
                    Panel p = panels[i, j];
                    p.setBlight();
                }
            }
            // When isSort_ is set, no panel is converted here; only the highlight, the name text,
            // changePanel and the zoom run.
            if (!isSort_) {
                int count = 0;
                Panel[,] panels2 = system.panels;
                int length = panels2.GetLength(0);
                int length3 = panels2.GetLength(1);
                for (int k = 0; k < length; k++) {
                    for (int l = 0; l < length3; l++) {
                        Panel p = panels2[k, l];
                        // Once max_ panels have changed, this break leaves only the inner loop.
                        // Each later cell hits the same check, so no further panel changes.
                        if (count >= max_) {
                            break;
                        }
                        // Panels for which isNext() is true are never converted.
                        if (!p.isNext()) {
                            if (targetCategory_ == -1) {
                                if ((int) p.weaponCategory != originCategory_) {
                                    p.changeOtherWeaponCategory((WeaponCategory) originCategory_);
                                    count++;
                                }
                            } else if ((int) p.weaponCategory == targetCategory_) {
                                p.changeOtherWeaponCategory((WeaponCategory) originCategory_);
                                count++;
                            }
                        }
                    }
                }
            }
            // The banner shows the skill's name, read from the player's Kajitama.
            string name = player_.character.toKajitama().activeSkill.name;
            system.setSpecialBolowText(name, true);
            yield return new WaitForSeconds(0.5f);
            system.changePanel();
            yield return new WaitForSeconds(0.7f);

            yield return system.StartCoroutine(system.panelZoomin(true));
            system.clearSpecialBolowText();
            // The switch happens only after panelZoomin has been yielded on to completion.
            system.changeState(new BattleMain(system));
        }
    }
}
