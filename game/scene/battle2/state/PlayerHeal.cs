/*
 * Plays a heal on the player and picks the next battle state. When started as a skill, it first
 * shows the skill name from the given character's active skill and zooms in on rearRoot. It then
 * plays the recovery sound and effects, adds heal hp, and shows a floating number that is removed
 * after 0.65 s. It also clears the danger display once isDanager is false. A skill heal zooms back
 * out and returns to BattleMain; any other heal continues to EnemyDamage.
 */
using UnityEngine;
using game.util;
using System.Collections;
using game.character;
using game.common;
using game.scene;

namespace game.scene.battle2.state {
    //プレイヤー回復
    public class PlayerHeal : State {
        /// <summary>
        /// The amount passed both to hp.heal and to the recovery number.
        /// </summary>
        private int heal_;
        private bool isSkill_;
        /// <summary>
        /// Used only to read the active skill name when isSkill_ is true; the recovery number is
        /// shown on activePlayerCharacter instead.
        /// </summary>
        private CharacterObject player_;
        public PlayerHeal( Battle system, int heal, bool isSkill, CharacterObject player) : base(system) {
            this.heal_ = heal;
            this.isSkill_ = isSkill;
            this.player_ = player;
        }
        override protected void onStart() {
            system.StartCoroutine(heal());
        }
        override protected void onUpdate() {}
        IEnumerator heal() {
            if(isSkill_){
                Kajitama kajitama = this.player_.character.toKajitama();
                string skillName =  kajitama.activeSkill.name;
                system.setSpecialBolowText(skillName, true);
                yield return system.StartCoroutine(zoomin());
            }
            // A short 0.1 s pause before the sound and effects, on both the skill and non-skill
            // paths.
            yield return system.StartCoroutine(system.waitTime(0.1f));
            system.onSe ("sse_0009.akb");
            // Each effect sits at its character's x,y with z 100 less, at 0.7 of the sprite scale,
            // playing at battleSpeed.
            foreach(CharacterObject p in system.forardTargetPlayerCharacters()) {
                Vector3 pos = p.sprite.transform.localPosition;
                Vector3 scale = p.sprite.transform.localScale;
                SsSprite effect = system.playEffect(system.inspector.playerRoot, "other_bafu_recovery_ssa", new Vector2(pos.x,pos.y),1);
                effect.transform.localPosition = new Vector3(pos.x, pos.y, pos.z - 100);
                effect.transform.localScale = scale * 0.7f;
                effect.Speed = system.inspector.battleSpeed;
            }
            this.system.player.hp.heal(this.heal_);
            // The number is created at activePlayerCharacter, and its own coroutine removes it
            // after 0.65 s; this coroutine does not wait for that.
            this.system.StartCoroutine(this.recoveryFontAnimate(this.system.CreateRecoveryFont(this.heal_,this.system.activePlayerCharacter)));
            yield return system.StartCoroutine(system.waitTime(0.5f));
            // Danger is only switched off here, never on; if isDanager still returns true after
            // the heal, the display is left untouched.
            if(!system.isDanager()){
                system.setDanagerEnabled(false);
            }
            // Skill heals undo the zoom and run panelZoomin before returning to BattleMain, and
            // each of these waits finishes before the state changes.
            if(isSkill_){
                system.clearSpecialBolowText();
                yield return system.StartCoroutine(system.waitTime(0.1f));
                yield return system.StartCoroutine(zoomout());
                yield return system.StartCoroutine(system.panelZoomin(true));
                this.system.changeState(new game.scene.battle2.state.BattleMain(this.system));
            }else{
                this.system.changeState(new game.scene.battle2.state.EnemyDamage(this.system));
            }
        }
        /// <summary>
        /// Tweens rearRoot to scale 1.2 at (10, 90) over 0.5 s of battle time (deltaTime times
        /// battleSpeed), then snaps to the end values. Unlike the zoom in PlayerDamage, it has no
        /// early exit, so it always spends the full duration even when already zoomed in.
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
            while (time > 0){
                float t = Easing.ease(Easing.time(time,kTime));
                rearScale = startScale - startScale*t + endScale*t;
                rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
                rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale,rearScale,system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * system.inspector.battleSpeed;
            }
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY,system.inspector.rearRoot.transform.localPosition.z);
            yield break;
        }
        /// <summary>
        /// Tweens rearRoot back to scale 1 at (0, 0) the same way and with no early exit; from
        /// scale 1.2 at t 0.5, the mid-tween scale is 1.1.
        /// </summary>
        IEnumerator zoomout() {
            float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startScale = system.inspector.rearRoot.transform.localScale.x;
            float endScale = 1f;
            float endPositionX = 0;
            float endPositionY = 0;
            float rearScale = 1.2f;
            float kTime = 0.5f;
            float time = kTime;
            while (time > 0){
                float t = Easing.ease(Easing.time(time,kTime));
                rearScale = startScale - startScale*t + endScale*t;
                rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
                rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale,rearScale,system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * system.inspector.battleSpeed;
            }
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale,endScale,system.inspector.rearRoot.transform.localScale.z);
            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY,system.inspector.rearRoot.transform.localPosition.z);
            yield break;
        }
        /// <summary>
        /// WaitForSeconds runs on scaled game time, so battleSpeed does not shorten how long the
        /// number stays on screen.
        /// </summary>
        IEnumerator recoveryFontAnimate(GameObject fontRoot) {
            yield return new WaitForSeconds(0.65f);
            system.DestoryObject(fontRoot);
            system.DestoryObject(fontRoot);
            yield break;
        }
    }
}
