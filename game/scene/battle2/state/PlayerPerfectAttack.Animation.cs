using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.util;
using game.character;

namespace game.scene.battle2.state
{
    public partial class PlayerPerfectAttack
    {
        /// <summary>
        /// Perfect (break) attack on every living enemy. The eye cut-ins of the forward characters
        /// whose category was cleared play over the special background, then every party member
        /// of those categories attacks, 0.2 s apart: forward special attackers with the skill
        /// motion, other forward members with the normal motion, and back-row members run in
        /// first. When all motions end, the total is shown and each hit enemy plays its damage
        /// reaction; the state waits for those reactions.
        /// </summary>
        IEnumerator animateAttack()
        {
            List<CharacterObject> forwards = system.forardTargetPlayerCharacters();
            List<CharacterObject> attackers = new List<CharacterObject>();
            foreach (var player in system.getPlayerCharacters)
            {
                if (weaponCategories.Contains(player.character.toKajitama().weapon.weaponCategory))
                {
                    attackers.Add(player);
                }
            }

            // カットイン
            SsSprite bg = system.playEffect(cutinBackTarget_, "askill_sp_bg_bg_ssa", new Vector2(0f, -70f), 1);
            Utility.setTransformZ(bg, 0f);
            bg.DestroyAtEnd = true;
            playSSAnimate(bg);
            foreach (var player in forwards)
            {
                if (!attackers.Contains(player))
                {
                    continue;
                }
                Kajitama kajitama = player.character.toKajitama();
                if (player.isSpAttack)
                {
                    system.setSpecialBolowText(kajitama.breakBlow.name, true);
                }
                system.onSe("se_0067.akb");
                SsSprite cutin = system.playEffect(cutinTopTarget_, kajitama.getChainCutinEffect(), new Vector2(0f, 320f), 1);
                cutin.DestroyAtEnd = true;
                system.setMaterial(cutin, kajitama.uid);
                playSSAnimate(cutin);
                yield return system.StartCoroutine(waitTime(0.4f));
                yield return system.StartCoroutine(blowEffect(player));
            }
            system.StartCoroutine(zoomout());
            yield return system.StartCoroutine(waitTime(0.5f));

            // 攻撃
            List<bool> attackWaitList = new List<bool>();
            foreach (var player in attackers)
            {
                if (!forwards.Contains(player))
                {
                    system.StartCoroutine(waitAttacking(runAttack(player), attackWaitList));
                }
                else if (player.isSpAttack)
                {
                    system.StartCoroutine(attackSp(player, system.targetEnemy, system.targetEnemyCharacter, false));
                }
                else
                {
                    system.StartCoroutine(waitAttacking(animateSubAttack(player, 0), attackWaitList));
                }
                yield return system.StartCoroutine(waitTime(0.2f));
            }
            // attackSp holds an entry in spwaitList_ while its motion plays.
            while (spwaitList_.Count > 0 || attackWaitList.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }
            system.clearSpecialBolowText();

            // 合計ダメージと被ダメージ演出
            for (int i = 0; i < system.enemies.Count; i++)
            {
                Enemy enemy = system.enemies[i];
                CharacterObject enemyCharacter = system.enemyCharacters[i];
                if (enemy.isDead)
                {
                    continue;
                }
                enemy.checkOverKill(enemyCharacter.totalHitDamage);
                totalDamage_ += enemyCharacter.totalHitDamage;
                if (attackCount_ > 1)
                {
                    GameObject totalDamageFont = system.CreateTotalDamageFont(enemyCharacter.totalHitDamage, enemyCharacter);
                    system.StartCoroutine(damageFontAnimate(totalDamageFont));
                }
                system.StartCoroutine(system.damageEnemy(enemy, enemyCharacter, true, damagewaitList_));
            }
            while (damagewaitList_.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }
            system.stepFromBack();
        }

        /// <summary>
        /// Holds one entry in waitList while the attack coroutine runs.
        /// </summary>
        IEnumerator waitAttacking(IEnumerator attack, List<bool> waitList)
        {
            waitList.Add(true);
            yield return system.StartCoroutine(attack);
            waitList.RemoveAt(0);
        }
    }
}
