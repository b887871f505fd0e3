/*
 * Resolves the battle state after the player party takes a hit. When the player's hp is at or
 * below zero, it clears stone and poison and starts the lose animations. It then waits and either
 * rolls a chance to revive with 1 hp, or advances the turn and hands over to PlayerDie. Otherwise,
 * and also after a revive, it checks living enemies for a pending anger change and moves to
 * EnemyAnger or PlayerSubAttack. Both zoom coroutines tween the same rearRoot transform, so zoomin
 * must finish before zoomout runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.scene;
using game.character;
using game.util;

namespace game.scene.battle2.state {
    public class PlayerDamage : State {
        public PlayerDamage(Battle system) : base(system) { }
        override protected void onStart() {
            // All the work runs in a coroutine on the Battle system, because onUpdate is empty and
            // the sequence needs timed waits. Every path through animate ends in a changeState
            // call, either directly or through Survive.
            system.StartCoroutine(animate());
        }
        IEnumerator animate() {
            // Zero or less counts as defeat; any positive hp takes the else branch and only checks
            // enemy anger.
            if (system.player.hp.current <= 0) {
                // A stoned player is unpetrified before the lose motion: the stone flag and turn
                // count are reset, the _Stone shader value goes to 0 on each non-null material of
                // every forward-target sprite, and Play restarts the sprite.
                if(system.player.isStone){
                    system.player.isStone = false;
                    system.player.stoneTurn = 0;
                    foreach(CharacterObject p in system.forardTargetPlayerCharacters()) {
                        SsSprite sprite = p.sprite;
                        Material[] mats = sprite._materials;
                        foreach(Material m in mats){
                            if(m!=null){
                                m.SetFloat("_Stone", 0);
                            }
                        }
                        sprite.Play();
                    }
                }
                // The poison flag, turn counter and damage scale are all zeroed, so a revive
                // starts without poison.
                if(system.player.isPoison){
                    system.player.isPoison = false;
                    system.player.poisonTurn = 0;
                    system.player.poisonDamageScale = 0;
                }
                // Each character's LoseMotion runs as its own coroutine, in parallel; this loop
                // does not wait for any of them to finish.
                foreach(CharacterObject p in system.getPlayerCharactersAll) {
                    game.character.Kajitama kajitama = p.character.toKajitama();
                    system.StartCoroutine(LoseMotion(p));
                }
                // WaitForSeconds uses scaled game time, so battleSpeed does not shorten this 1.5 s
                // pause before the revive roll or the hand-off to PlayerDie.
                yield return new WaitForSeconds(1.5f);
                // A revive needs oldPlayerHp above 1, a positive surviveScale, and a roll under
                // it. With surviveScale 0.25, a draw of 0.1 revives and 0.6 does not, so the
                // chance is about 25%. With oldPlayerHp at 1, a revive can never happen. On
                // success, Survive takes over and this coroutine stops.
                if (system.player.oldPlayerHp > 1 && system.player.surviveScale > 0 && Random.Range(0f, 1f) < system.player.surviveScale){
                    system.StartCoroutine(Survive());
                    yield break;
                }
                // The turn is advanced before entering PlayerDie.
                system.transitionTurn();
                system.changeState(new game.scene.battle2.state.PlayerDie(system));
            } else {
                // Anger is checked only on living enemies flagged isBreakEnemy or isDollSpecial
                // that are not already angry. The loop never breaks early, so isChangeAnger is
                // called for every such enemy, and one true result is enough.
                var isAnger = false;
                foreach (var e in system.enemies){
                    if (e.hp.current > 0){
                        if(e.isBreakEnemy || e.isDollSpecial){
                            if (!e.isAnger && e.isChangeAnger()){
                                isAnger = true;
                            }
                        }
                    }
                }
                // A pending anger change takes priority over the player's sub-attack;
                // PlayerSubAttack always gets true here, just as in Survive.
                if (isAnger) {
                    system.changeState(new game.scene.battle2.state.EnemyAnger(system));
                } else {
                    system.changeState(new game.scene.battle2.state.PlayerSubAttack(system,true));
                }
            }
        }
        /// <summary>
        /// Revive sequence: zoom in, return characters to their wait motions, show the status text,
        /// play the sound and recovery effects, heal 1 hp, pause, zoom back out, then run the same
        /// enemy anger check as the surviving branch of animate.
        /// </summary>
        IEnumerator Survive(){
            yield return system.StartCoroutine(zoomin());
            // Only getPlayerCharacters are switched back to the wait motion, whereas the lose
            // motions were started on getPlayerCharactersAll.
            foreach(CharacterObject p in system.getPlayerCharacters) {
                system.switchAnimation(p, p.character.toKajitama().getWaitMotion());
            }
            system.StartCoroutine(system.statusUpAnimating("復活", true));
            system.onSe("SE_B04");
            foreach(CharacterObject p in system.forardTargetPlayerCharacters()) {
                Vector3 pos = p.sprite.transform.localPosition;
                Vector3 scale = p.sprite.transform.localScale;
                // Each recovery effect is placed at its character's x,y with z 100 less, at 0.7 of
                // the sprite's scale, and plays at battleSpeed.
                SsSprite effect = system.playEffect(system.inspector.playerRoot, "other_bafu_recovery_ssa", new Vector2(pos.x,pos.y),1);
                effect.transform.localPosition = new Vector3(pos.x,pos.y,pos.z - 100);
                effect.transform.localScale = scale * 0.7f;
                effect.Speed = system.inspector.battleSpeed;
            }
            // Exactly 1 hp is restored, after the status text and effects have started.
            system.player.hp.heal(1);
            yield return system.StartCoroutine(system.waitTime(1));
            yield return system.StartCoroutine(zoomout());
            // This check repeats the one in animate, so any change to the anger rule must be made
            // in both places.
            var isAnger = false;
            foreach (var e in system.enemies){
                if (e.hp.current > 0){
                    if(e.isBreakEnemy || e.isDollSpecial){
                        if (!e.isAnger && e.isChangeAnger()){
                            isAnger = true;
                        }
                    }
                }
            }
            if (isAnger) {
                system.changeState(new game.scene.battle2.state.EnemyAnger(system));
            } else {
                system.changeState(new game.scene.battle2.state.PlayerSubAttack(system,true));
            }
        }
        /// <summary>
        /// Waits each frame until the current animation's name contains "wait", so the lose motion
        /// only starts from a wait animation; if the name never contains it, this coroutine keeps
        /// waiting. It then plays the lose motion once, waits until the sprite stops, and switches
        /// to the lose loop with PlayCount set back to 0.
        /// </summary>
        IEnumerator LoseMotion(CharacterObject player){
            while (player.sprite.Animation.name.IndexOf("wait")<0 ) {
                yield return new WaitForEndOfFrame();
            }
            system.switchAnimation(player, player.character.toKajitama().getLoseMotion());
            player.sprite.PlayCount = 1;
            while (player.sprite.IsPlaying()) {
                yield return new WaitForEndOfFrame();
            }
            system.switchAnimation(player, player.character.toKajitama().getLoseLoopMotion());
            player.sprite.PlayCount = 0;
        }
        /// <summary>
        /// Tweens rearRoot from its current scale and position to scale 1.2 at (10, 90) over 0.5 s
        /// of battle time. Each frame lerps with the eased t, and the final assignment after the
        /// loop snaps to the exact end values. Time falls by deltaTime times battleSpeed, so at
        /// battleSpeed 2 the zoom takes 0.25 s of real time.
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
            float rearScale = startScale;
            float kTime = 0.5f;
            float time = kTime;
            // A scale of exactly 1.2 means the view is already zoomed in; returning here skips the
            // tween and leaves the position unchanged.
            if (startScale == endScale){
                yield break;
            }
            while (time > 0){
                float t = Easing.ease(Easing.time(time,kTime));
                // start - start*t + end*t equals start + (end - start)*t: from scale 1 at t 0.5,
                // this gives 1.1.
                rearScale = startScale - startScale*t + endScale*t;
                rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
                rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale,rearScale,system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY,system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * system.inspector.battleSpeed;
            }
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale,endScale,system.inspector.rearRoot.transform.localScale.z);
            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY,system.inspector.rearRoot.transform.localPosition.z);
            yield break;
        }
        /// <summary>
        /// The reverse of zoomin, tweening back to scale 1 at (0, 0). It exits at once when the
        /// scale is already exactly 1, without resetting the position.
        /// </summary>
        IEnumerator zoomout() {
            float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startScale = system.inspector.rearRoot.transform.localScale.x;
            float endScale = 1f;
            float endPositionX = 0f;
            float endPositionY = 0f;
            float rearScale = 1.2f;
            float kTime = 0.5f;
            float time = kTime;
            if (startScale == endScale){
                yield break;
            }
            while (time > 0){
                float t = Easing.ease(Easing.time(time,kTime));
                rearScale = startScale - startScale*t + endScale*t;
                rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
                rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale,rearScale,system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY ,system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * system.inspector.battleSpeed;
            }
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale,endScale,system.inspector.rearRoot.transform.localScale.z);
            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY,system.inspector.rearRoot.transform.localPosition.z);
            yield break;
        }
        override protected void onUpdate() { }
    }
}
