/*
 * Handles a player revival. onStart enables the speed button and runs wait, which puts every
 * player in the wait motion and calls setDanagerEnabled(false). It then plays a recovery effect on
 * each forward player, returns them to their formation coordinates, heals the shared player HP by
 * its maximum and, after 1.5 seconds, changes to CheckAttacker.
 */
using game.character;
using lib;
using lib.input;
using game.util;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace game.scene.battle2.state
{
    public class PlayerResurrection : State
    {
        public PlayerResurrection(Battle system) : base(system)
        {
        }

        protected override void onStart()
        {
            system.setSppedBtnActive(true);
            system.StartCoroutine(wait());
        }

        protected override void onUpdate()
        {
        }

        protected override void onExit()
        {
        }

        /// <summary>
        /// Plays the lose motion backwards once, then restores the wait motion, forward direction
        /// and PlayCount 0, so later motions play normally.
        /// </summary>
        IEnumerator reverseLoseMotion(CharacterObject player)
        {
            var animationName = player.character.toKajitama().getLoseMotion();
            system.switchAnimation(player, animationName);


            player.sprite.PlayDirection = SsAnimePlayDirection.Reverse;
            player.sprite.PlayCount = 1;

            while (player.sprite.IsPlaying())
            {
                yield return new WaitForEndOfFrame();
            }

            system.switchAnimation(player, player.character.toKajitama().getWaitMotion());

            player.sprite.PlayDirection = SsAnimePlayDirection.Forward;
            player.sprite.PlayCount = 0;
        }

        IEnumerator wait()
        {
            // 念のため
            foreach (var player in system.getPlayerCharacters)
            {
                system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
            }

            system.setDanagerEnabled(false);

            system.onSe("sse_0009.akb");

            foreach (var player in system.forardTargetPlayerCharacters())
            {
                Vector3 target_pos = player.sprite.transform.localPosition;
                Vector3 target_scale = player.sprite.transform.localScale;

                // The effect sits 100 lower in z than the player, at 70% of the player's scale. A
                // player at z 0 gets the effect at z -100.
                var effect = system.playEffect(system.inspector.playerRoot, "other_bafu_recovery_ssa", new Vector2(target_pos.x, target_pos.y), 1);

                effect.transform.localPosition = new Vector3(target_pos.x, target_pos.y, target_pos.z - 100);
                effect.transform.localScale = target_scale*0.7f;
                effect.Speed = system.inspector.battleSpeed;
            }

            // 元の位置に戻す
            foreach (var player in system.forardTargetPlayerCharacters())
            {
                var sprite = player.sprite;
                // Positions come from Battle.playerCoords, indexed by each player's
                // positionNumber.
                sprite.transform.localPosition = Battle.playerCoords[player.positionNumber];
            }

            Player player2 = system.player;

            // プレイヤーのHP回復
            player2.hp.heal(player2.hp.max);

            // This is a real-time wait and does not follow the battle speed, though the recovery
            // effects play at that speed.
            yield return new WaitForSeconds(1.5f);

            system.changeState(new CheckAttacker(system));
        }
    }
}
