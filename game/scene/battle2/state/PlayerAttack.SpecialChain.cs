namespace game.scene.battle2.state
{
    using game.character;
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    public partial class PlayerAttack
    {
        /// <summary>
        /// Chain attack in which at least one forward character fires its special blow. The blow
        /// name and the eye cut-ins of the special attackers play first, the characters that do not
        /// attack step out, and the camera pulls back. Then every matched forward character attacks
        /// the target, 0.2 s apart: special attackers with their special motion, the others with
        /// the normal one. When all motions end, the total is shown, the characters that stepped
        /// out come back and the enemy plays its damage reaction.
        /// </summary>
        private IEnumerator animateChainSpecialAttack(int damage, bool isCritical)
        {
            Enemy targetEnemy = base.system.targetEnemy;
            CharacterObject targetEnemyCharacter = base.system.targetEnemyCharacter;

            List<WeaponCategory> categories = new List<WeaponCategory>();
            foreach (Panel history in this.history_)
            {
                if (!categories.Contains(history.weaponCategory))
                {
                    categories.Add(history.weaponCategory);
                }
            }
            List<CharacterObject> attackers = new List<CharacterObject>();
            foreach (CharacterObject p in base.system.forardTargetPlayerCharacters())
            {
                if (categories.Contains(p.character.toKajitama().weapon.weaponCategory))
                {
                    attackers.Add(p);
                }
            }

            // 必殺技名とカットイン
            SsSprite bg = base.system.playEffect(this.cutinBackTarget_, "askill_sp_bg_bg_ssa", new Vector2(0f, -70f), 1);
            game.util.Utility.setTransformZ(bg, 0f);
            bg.DestroyAtEnd = true;
            this.playSSAnimate(bg);
            foreach (CharacterObject p in attackers)
            {
                if (!p.isSpAttack)
                {
                    continue;
                }
                Kajitama kajitama = p.character.toKajitama();
                base.system.setSpecialBolowText(kajitama.specialBlow.name, true);
                base.system.onSe("se_0067.akb");
                SsSprite cutin = base.system.playEffect(this.cutinTopTarget_, kajitama.getChainCutinEffect(), new Vector2(0f, 320f), 1);
                cutin.DestroyAtEnd = true;
                base.system.setMaterial(cutin, kajitama.uid);
                this.playSSAnimate(cutin);
                while (cutin != null && cutin.IsPlaying())
                {
                    yield return new WaitForEndOfFrame();
                }
                yield return base.system.StartCoroutine(this.blowEffect(p));
            }

            // 攻撃しないキャラクタは退場
            List<CharacterObject> stepped = new List<CharacterObject>();
            foreach (CharacterObject p in base.system.getPlayerCharacters)
            {
                if (!attackers.Contains(p))
                {
                    stepped.Add(p);
                    PlayerStepper stepper = base.system.playerSteppers.Find(o => o == p);
                    base.system.StartCoroutine(stepper.stepToSpecialFade(true, 800f));
                }
            }
            base.system.StartCoroutine(this.zoomout());
            yield return base.system.StartCoroutine(this.waitTime(0.5f));

            // 攻撃
            List<bool> normalWaitList = new List<bool>();
            for (int i = 0; i < attackers.Count; i++)
            {
                CharacterObject p = attackers[i];
                if (p.isSpAttack)
                {
                    base.system.StartCoroutine(this.attackSp(p, targetEnemyCharacter, targetEnemy, i == attackers.Count - 1));
                }
                else
                {
                    base.system.StartCoroutine(this.waitSubAttack(targetEnemy, p, targetEnemyCharacter, normalWaitList));
                }
                yield return base.system.StartCoroutine(this.waitTime(0.2f));
            }
            // attackSp and waitSubAttack each hold one entry while their motion plays.
            while (this.spwaitList_.Count > 0 || normalWaitList.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }
            base.system.clearSpecialBolowText();

            targetEnemy.checkOverKill(damage);
            if (this.attackCount_ > 1)
            {
                GameObject totalDamageFont = base.system.CreateTotalDamageFont(damage, targetEnemyCharacter);
                base.system.StartCoroutine(this.damageFontAnimate(totalDamageFont));
            }

            // 退場したキャラクタを戻す
            foreach (CharacterObject p in stepped)
            {
                PlayerStepper stepper = base.system.playerSteppers.Find(o => o == p);
                base.system.StartCoroutine(stepper.stepToSpecialFade(false, 800f));
            }
            base.system.stepFromBack();
            yield return base.system.StartCoroutine(base.system.damageEnemy(targetEnemy, targetEnemyCharacter, true, null));
        }

        /// <summary>
        /// Normal attack of a matched character during a special chain; holds one entry in
        /// waitList until its motion has ended.
        /// </summary>
        private IEnumerator waitSubAttack(Enemy targetEnemy, CharacterObject player, CharacterObject targetEnemyCharacter, List<bool> waitList)
        {
            waitList.Add(true);
            yield return base.system.StartCoroutine(this.animateSubAttack(targetEnemy, player, targetEnemyCharacter));
            waitList.RemoveAt(0);
        }
    }
}
