/*
 * Runs the player's attack turn in battle. Construction copies the panel history and clears enemy
 * prospection. onStart registers touch handlers, sets the target's damage counts and starts
 * animate on the Battle object's coroutine runner. animate first applies special-blow buffs with
 * blowResult, then computes the chain total with calculateTotalDamage and stores it on the target.
 * It plays the normal or special chain, applies absorption heals and hands control to
 * SpecialBlowResult. Each attacker's share is computed by calculateMainDamage and clamped so the
 * shares never exceed the stored total. Coroutines that check isEnd stop once onExit has run.
 */
namespace game.scene.battle2.state
{
    using expression = game.scene.battle2.expression;
    using game.character;
    using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Linq;

    public partial class PlayerAttack : State
    {
        /// <summary>
        /// A private copy of the panels chained this turn; every damage calculation in this state
        /// reads from it.
        /// </summary>
        private List<Panel> history_;
        private GameObject cutinBackTarget_;
        private GameObject cutinTopTarget_;
        private bool isSpecial_;
        private bool IsCritical_;
        /// <summary>
        /// Incremented once per attack animation started in this state; more than one attack makes
        /// the normal chain show a total-damage font.
        /// </summary>
        private int attackCount_;
        private int totalDamage_;
        /// <summary>
        /// Acts as a counter of special attacks still playing: attackSp adds an entry when it
        /// starts and removes one when it finishes.
        /// </summary>
        private List<bool> spwaitList_;
        private float maxSpeed_ = 1f;
        /// <summary>
        /// Multiplier applied to elapsed time in waitTime and zoomout. At 2 these waits finish in
        /// about half the real time.
        /// </summary>
        private float skipSpeed_ = 1f;
        private bool isTouch_;
        /// <summary>
        /// Set by onExit so that coroutines still running on the Battle object, such as
        /// playingSSAnimate, can stop themselves.
        /// </summary>
        private bool isEnd;

        public PlayerAttack(Battle system, List<Panel> history, bool isSpecial, int attackCount) : base(system)
        {
            this.spwaitList_ = new List<bool>();
            // Copied so that later changes to the caller's list cannot change the damage this
            // state computes.
            this.history_ = new List<Panel>(history);
            this.cutinBackTarget_ = system.inspector.cutinBack;
            this.cutinTopTarget_ = system.inspector.cutinTop;
            this.isSpecial_ = isSpecial;
            // Despite the loop variable's name, this walks the enemies and clears each one's
            // prospection before the attack plays.
            foreach (var player in system.enemies)
            {
                system.clearProspection(player);
            }
        }

        protected override void onExit()
        {
            // Removes the handlers added in onStart; without this the touch object would keep
            // calling into an exited state.
            base.touch.onTouch -= new lib.input.TouchGesture.TouchEvent(this.onTouch);
            base.touch.onUp -= new lib.input.TouchGesture.TouchEvent(this.onUp);
            this.isEnd = true;
        }

        protected override void onUpdate()
        {
            // isTouch_ and maxSpeed_ latch once the speed has gone above 1. skipSpeed_ instead
            // follows the current speed every frame, including a drop back to 1.
            if (base.system.inspector.battleSpeed > 1f)
            {
                this.isTouch_ = true;
                this.maxSpeed_ = base.system.inspector.battleSpeed;
            }
            this.skipSpeed_ = base.system.inspector.battleSpeed;
        }

        private void onTouch(lib.input.Finger finger, int no)
        {
        }

        private void onUp(lib.input.Finger finger, int no)
        {
        }

        /// <summary>
        /// The coroutine runs on the Battle object, not on this state, so it outlives the state
        /// unless it checks isEnd.
        /// </summary>
        private void playSSAnimate(SsSprite sprite)
        {
            base.system.StartCoroutine(this.playingSSAnimate(sprite));
        }

        private IEnumerator playingSSAnimate(SsSprite sprite)
        {
            // The sprite's own speed is captured once. Each frame resets it to that base before
            // scaling, so the multiplier never compounds: a base of 1 at battleSpeed 3 stays at 3,
            // not 3, 9, 27.
            float baseSpeed = sprite.Speed;
            // Unity objects compare equal to null once destroyed, so the loop also ends when the
            // sprite is destroyed.
            while (sprite != null)
            {
                if (this.isEnd)
                {
                    yield break;
                }
                sprite.Speed = baseSpeed;
                if (base.system.inspector.battleSpeed > 1f)
                {
                    sprite.Speed *= base.system.inspector.battleSpeed;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        protected override void onStart()
        {
            // Starts from the current speed. The block below also copies it into skipSpeed_ so
            // that waits are shortened from the first frame.
            this.maxSpeed_ = base.system.inspector.battleSpeed;
            base.touch.onTouch += new lib.input.TouchGesture.TouchEvent(this.onTouch);
            base.touch.onUp += new lib.input.TouchGesture.TouchEvent(this.onUp);
            float battleSpeed = base.system.inspector.battleSpeed;
            if (battleSpeed > 1f)
            {
                this.isTouch_ = true;
                this.maxSpeed_ = battleSpeed;
                this.skipSpeed_ = this.maxSpeed_;
            }
            Enemy targetEnemy = base.system.targetEnemy;
            bool flag = false;
            // Checks whether any forward target is performing a special attack. Only then does the
            // enemy get its special damage count as well as the normal one.
            foreach (CharacterObject obj in base.system.forardTargetPlayerCharacters())
            {
                if (obj.isSpAttack)
                {
                    flag = true;
                    break;
                }
            }
            targetEnemy.setDamageCount();
            if (flag)
            {
                targetEnemy.setSpDamageCount();
            }
            // animate runs on the Battle object's coroutine runner and drives the rest of the
            // turn.
            base.system.StartCoroutine(this.animate());
        }
        private IEnumerator animate()
        {
            // Must run before calculateTotalDamage: blowResult sets the attack and critical scales
            // that calculateMainDamage reads.
            foreach (var player in base.system.forardTargetPlayerCharacters())
            {
                this.blowResult(player);
            }
            // The total for the whole chain, computed once with isPerfect false. Each attack
            // animation later clamps its own share so the shares add up to at most this value.
            int damage = calculateTotalDamage(base.system, this.history_, false, base.system.targetEnemy);
            base.system.targetEnemyCharacter.setTotalHitDamage(damage);
            if (!this.isSpecial_)
            {
                yield return base.system.StartCoroutine(this.animateChainNormalAttack(this.IsCritical_));
            }
            else
            {
                yield return base.system.StartCoroutine(this.animateChainSpecialAttack(damage, this.IsCritical_));
            }
            // Every player character is passed the full chain total. absorptionResult itself
            // filters out characters that did not attack or have no heal scale.
            foreach (var player in base.system.getPlayerCharacters)
            {
                absorptionResult(player, damage);
            }
            // Runs only after the chosen chain coroutine has fully completed, because the chain is
            // awaited with yield return.
            base.system.changeState(new SpecialBlowResult(base.system, false, false, false));
        }
        private IEnumerator animateChainNormalAttack(bool isCritical)
        {
            // Collects each distinct weapon category in the chained panels. An attacker joins the
            // chain only if its weapon category appears here.
            List<WeaponCategory> categories = new List<WeaponCategory>();
            foreach (Panel history in this.history_)
            {
                if (!categories.Contains(history.weaponCategory))
                {
                    categories.Add(history.weaponCategory);
                }
            }
            bool isChain = false;
            // Only the first two queued characters are checked. Any match, for example the second
            // of two, turns on the chain follow-up.
            for (int i = 0; i < 2; i++)
            {
                if (base.system.nextPlayerCharacters.Count <= i)
                {
                    break;
                }
                CharacterObject target = base.system.nextPlayerCharacters[i];
                if (categories.Contains(target.character.toKajitama().weapon.weaponCategory))
                {
                    isChain = true;
                }
            }
            CharacterObject player = base.system.activePlayerCharacter;
            if (isChain)
            {
                // Each matching queued character starts its sub attack without waiting for it to
                // finish; the 0.2 s waits only stagger the starts. Unity runs a new coroutine up
                // to its first yield at once, so each sub attack records its clamped share before
                // the active player's share is computed below.
                for (int i = 0; i < 2; i++)
                {
                    if (base.system.nextPlayerCharacters.Count <= i)
                    {
                        break;
                    }
                    CharacterObject target = base.system.nextPlayerCharacters[i];
                    if (categories.Contains(target.character.toKajitama().weapon.weaponCategory))
                    {
                        base.system.StartCoroutine(
                            this.animateSubAttack(base.system.targetEnemy, target, base.system.targetEnemyCharacter));
                        yield return base.system.StartCoroutine(this.waitTime(0.2f));
                    }
                }
                // Adds a further pause after the last staggered start, before the active player's
                // own attack begins.
                yield return base.system.StartCoroutine(this.waitTime(0.2f));
            }
            Enemy targetEnemy = base.system.targetEnemy;
            CharacterObject targetEnemyCharacter = base.system.targetEnemyCharacter;
            int damage = targetEnemyCharacter.totalHitDamage;
            // The active player attacks only if its weapon category was chained. Otherwise the 0.5
            // s wait in the else branch stands in for its animation.
            if (categories.Contains(player.character.toKajitama().weapon.weaponCategory))
            {
                // Motion 0 is the regular attack animation and motion 3 the critical one, both
                // taken from the character's attack motions.
                int motion = 0;
                if (player.isCritical)
                {
                    motion = 3;
                }
                this.attackCount_++;
                string animationName = player.character.getAttackMotion(motion);
                base.system.switchAnimation(player, animationName);
                // Plays the attack animation once, so that IsPlaying turns false and the wait loop
                // below can end.
                player.sprite.PlayCount = 1;
                bool isDamaged = false;
                SsPart.KeyframeCallback c = null;
                int keyMax = 0;
                // Counts the animation's user-data keys whose string contains "hit". The callback
                // uses this count to tell when the last hit is reached.
                for (int j = 0; j < player.sprite._rootPart._res.UserKeys.Count; j++)
                {
                    SsUserDataKeyValue value2 = player.sprite._rootPart._res.UserKeys[j].Value;
                    if (value2.String.Contains("hit"))
                    {
                        keyMax++;
                    }
                }
                int damageCount = 0;
                // The critical multiplier is already inside calculateMainDamage. Ceiling here only
                // matters if that result is not whole.
                int mainDamage = Mathf.CeilToInt((float) calculateMainDamage(base.system, this.history_, player, false, targetEnemy));
                int damageFontNum = mainDamage;
                // Clamps this attacker's share to what is left of the chain total. Example: total
                // 500, 400 already recorded, share 150 gives 550, so the share becomes 150 - 50 =
                // 100.
                int nowTotal = targetEnemyCharacter.hitDamage + mainDamage;
                if (nowTotal > damage)
                {
                    mainDamage -= nowTotal - damage;
                }
                targetEnemyCharacter.setHitDamage(mainDamage);
                // Called on every user-data key of the root part. Damage, sound, effect and
                // critical flash happen once, guarded by isDamaged. The shake runs on every key.
                c = (part, value) =>
                {
                    if (!isDamaged)
                    {
                        base.system.playPlayerAttackSe(player, 0, false);
                        isDamaged = true;
                        SsSprite effect = base.system.playBattleEffect(targetEnemyCharacter, base.system.inspector.enemyRoot, "hit_damage_normal_ssa");
                        effect.Speed = base.system.inspector.battleSpeed;
                        if (player.isCritical)
                        {
                            base.system.inspector.criticalFlushRoot.GetComponent<UITexture>().enabled = true;
                            base.system.inspector.criticalFlushRoot.GetComponent<Animator>().enabled = true;
                            base.system.inspector.criticalFlushRoot.GetComponent<Animator>().Play(0);
                            base.system.StartCoroutine(this.criticalFlashAnimate());
                        }
                        bool isDead = false;
                        // The kill test compares current HP against the whole chain total, not
                        // this share, unless the player is in light-damage mode. The result is
                        // only passed to damageBoss.
                        if ((targetEnemy.hp.current <= damage) && !base.system.player.isLightDamage)
                        {
                            isDead = true;
                        }
                        base.system.StartCoroutine(base.system.damageBoss(targetEnemy, targetEnemyCharacter, isDead));
                        // A share clamped down to zero or below deals no damage, but the hit
                        // effect and shake still play.
                        if (mainDamage > 0)
                        {
                            base.system.damageEnemy(targetEnemy, mainDamage);
                        }
                    }
                    // Shows the font once damageCount reaches keyMax - 1. Example: keyMax 3, so
                    // the font appears on the third hit key. With keyMax 1 or 0 the threshold is 0
                    // or below, so it appears from the first callback.
                    if (damageCount >= (keyMax - 1))
                    {
                        GameObject fontRoot = base.system.CreateDamageFont(mainDamage, player.isCritical, targetEnemyCharacter);
                        base.system.StartCoroutine(this.damageFontAnimate(fontRoot));
                    }
                    base.system.StartCoroutine(base.system.shakeEnemy(targetEnemy, targetEnemyCharacter, player.character.toKajitama().weapon.weaponCategory, false, false));
                    if (value.ToString().Contains("hit"))
                    {
                        damageCount++;
                    }
                };
                // The handler must be removed after the wait. Otherwise it would fire on this
                // sprite's later animations and deal damage again.
                player.sprite._rootPart.OnUserDataKey += c;
                while (player.sprite.IsPlaying())
                {
                    yield return new WaitForEndOfFrame();
                }
                player.sprite._rootPart.OnUserDataKey -= c;
            }
            else
            {
                yield return base.system.StartCoroutine(this.waitTime(0.5f));
            }
            // Uses the chain total, not the sum of shares actually dealt.
            base.system.targetEnemyCharacter.character.toEnemy().checkOverKill(damage);
            // The total-damage font appears only when more than one attack ran, for example the
            // main attack plus one chained sub attack.
            if (this.attackCount_ > 1)
            {
                GameObject totalDamageFont =
                    base.system.CreateTotalDamageFont(damage, base.system.targetEnemyCharacter);
                base.system.StartCoroutine(this.damageFontAnimate(totalDamageFont));
            }
            base.system.switchAnimation(player, player.character.getWaitMotion());
            // Resets the play count set to 1 for the attack, so the wait motion plays with play
            // count 0.
            player.sprite.PlayCount = 0;
            base.system.stepFromBack();
            // The state waits on this final enemy damage sequence before animate continues to
            // absorption and the state change.
            yield return
                base.system.StartCoroutine(base.system.damageEnemy(targetEnemy, targetEnemyCharacter, true, null));
        }
        /// <summary>
        /// A chained character's follow-up attack. It uses the same share clamp and key counting as
        /// the main attack, but skips hit effects and damage if the enemy is already dead when its
        /// first key fires.
        /// </summary>
        private IEnumerator animateSubAttack(Enemy targetEnemy, CharacterObject player,
            CharacterObject targetEnemyCharacter)
        {
            this.attackCount_++;
            float oldZ = player.sprite.transform.localPosition.z;
            int motion = 0;
            if(player.isCritical)
            {
                motion = 3;
            }
            string animationName = player.character.getAttackMotion(motion);
            base.system.switchAnimation(player, animationName);
            player.sprite.PlayCount = 1;
            bool isDamaged = false;
            int damageCount = 0;
            int keyMax = 0;
            for (int j = 0; j < player.sprite._rootPart._res.UserKeys.Count; j++)
            {
                SsUserDataKeyValue value2 = player.sprite._rootPart._res.UserKeys[j].Value;
                if (value2.String.Contains("hit"))
                {
                    keyMax++;
                }
            }
            // The chain total stored by animate. The clamp below keeps this attacker's share
            // within what remains of it.
            int damage = targetEnemyCharacter.totalHitDamage;
            int mainDamage = Mathf.CeilToInt((float) calculateMainDamage(base.system, this.history_, player, false, targetEnemy));
            int damageFontNum = mainDamage;
            // Same clamp as the main attack. Because sub attacks start first, they claim their
            // shares before the active player's share is computed.
            int nowTotal = targetEnemyCharacter.hitDamage + mainDamage;
            if(nowTotal > damage)
            {
                mainDamage -= nowTotal - damage;
            }
            targetEnemyCharacter.setHitDamage(mainDamage);
            SsPart.KeyframeCallback c = null;
            c = (part, value) =>
            {
                if(!isDamaged)
                {
                    isDamaged = true;
                    // The dead check runs when the first key fires, not when the sub attack
                    // starts. An enemy killed in between gets no hit effect or damage from this
                    // attacker.
                    if(!targetEnemy.isDead)
                    {
                        base.system.playPlayerAttackSe(player, 0, false);
                        SsSprite effect = base.system.playBattleEffect(targetEnemyCharacter, base.system.inspector.enemyRoot, "hit_damage_normal_ssa");
                        effect.Speed = base.system.inspector.battleSpeed;
                        if (player.isCritical)
                        {
                            base.system.inspector.criticalFlushRoot.GetComponent<UITexture>().enabled = true;
                            base.system.inspector.criticalFlushRoot.GetComponent<Animator>().enabled = true;
                            base.system.inspector.criticalFlushRoot.GetComponent<Animator>().Play(0);
                            base.system.StartCoroutine(this.criticalFlashAnimate());
                        }
                        bool isDead = false;
                        if ((targetEnemy.hp.current <= damage) && !base.system.player.isLightDamage)
                        {
                            isDead = true;
                        }
                        base.system.StartCoroutine(base.system.damageBoss(targetEnemy, targetEnemyCharacter, isDead));
                        if (mainDamage > 0)
                        {
                            base.system.damageEnemy(targetEnemy, mainDamage);
                        }
                    }
                }
                // The damage font and the shake are outside the isDamaged guard, so they run even
                // when the enemy was already dead.
                if (damageCount >= (keyMax - 1))
                {
                    GameObject fontRoot = base.system.CreateDamageFont(mainDamage, player.isCritical, targetEnemyCharacter);
                    base.system.StartCoroutine(this.damageFontAnimate(fontRoot));
                }
                base.system.StartCoroutine(base.system.shakeEnemy(targetEnemy, targetEnemyCharacter, player.character.toKajitama().weapon.weaponCategory, false, false));
                if (value.ToString().Contains("hit"))
                {
                    damageCount++;
                }
            };
            player.sprite._rootPart.OnUserDataKey += c;
            // The handler stays attached for the whole animation and is removed only after it
            // stops playing.
            while (player.sprite.IsPlaying())
            {
                yield return new WaitForEndOfFrame();
            }
            player.sprite._rootPart.OnUserDataKey -= c;
            base.system.switchAnimation(player, player.character.getWaitMotion());
            player.sprite.PlayCount = 0;
        }

        /// <summary>
        /// A special-attack animation, motion 1. Unlike the normal attacks, its callback reacts
        /// only to keys containing "hit" while the sprite is not paused, and it plays the attack
        /// sound on every such key.
        /// </summary>
        IEnumerator attackSp(CharacterObject player, CharacterObject targetEnemyCharacter, Enemy targetEnemy, bool isEnd)
        {
            attackCount_++;
            string animationName = player.character.getAttackMotion(1);
            base.system.switchAnimation(player, animationName);
            player.sprite.PlayCount = 1;
            // Registers this attack as in flight. It is removed when the animation ends, and the
            // count decides whether the step-to-special fade runs.
            spwaitList_.Add(true);
            bool isDamaged = false;
            int keyMax = 0;
            for (int j = 0; j < player.sprite._rootPart._res.UserKeys.Count; j++)
            {
                SsUserDataKeyValue value2 = player.sprite._rootPart._res.UserKeys[j].Value;
                if (value2.String.Contains("hit"))
                {
                    keyMax++;
                }
            }
            int damage = targetEnemyCharacter.totalHitDamage;
            int mainDamage = Mathf.CeilToInt((float)calculateMainDamage(base.system, history_, player, false, targetEnemy));
            // The unclamped share, kept for the damage font: the number shown can be larger than
            // the clamped damage actually applied.
            int damageFontNum = mainDamage;

            int nowTotal = targetEnemyCharacter.hitDamage + mainDamage;
            if (nowTotal > damage)
            {
                mainDamage -= nowTotal - damage;
            }
            targetEnemyCharacter.setHitDamage(mainDamage);

            SsPart.KeyframeCallback c = null;
            int damageCount = 0;
            c = (part, value) =>
            {
                // Keys that arrive while the sprite is paused are ignored here but still counted
                // below when they contain "hit", so the font threshold keeps advancing.
                if (!player.sprite.IsPausing() && value.ToString().Contains("hit"))
                {
                    base.system.playPlayerAttackSe(player, 0, false);
                    if (!isDamaged)
                    {
                        isDamaged = true;
                        if (player.isCritical)
                        {

                            base.system.inspector.criticalFlushRoot.GetComponent<UITexture>().enabled = true;
                            base.system.inspector.criticalFlushRoot.GetComponent<Animator>().enabled = true;
                            base.system.inspector.criticalFlushRoot.GetComponent<Animator>().Play(0);
                            base.system.StartCoroutine(this.criticalFlashAnimate());
                        }
                        bool isDead = false;
                        if ((targetEnemy.hp.current <= damage) && !base.system.player.isLightDamage)
                        {
                            isDead = true;
                        }
                        base.system.StartCoroutine(base.system.damageBoss(targetEnemy, targetEnemyCharacter, isDead));
                        if (mainDamage > 0)
                        {
                            base.system.damageEnemy(targetEnemy, mainDamage);
                        }
                    }
                    // The true flag passed to shakeEnemy is the one difference from the
                    // normal-attack shake call.
                    base.system.StartCoroutine(base.system.shakeEnemy(targetEnemy, targetEnemyCharacter, player.character.toKajitama().weapon.weaponCategory, true, false));
                    if (damageCount >= (keyMax - 1))
                    {
                        GameObject fontRoot = base.system.CreateDamageFont(damageFontNum, player.isCritical, targetEnemyCharacter);
                        base.system.StartCoroutine(this.damageFontAnimate(fontRoot));
                    }
                }
                if (value.ToString().Contains("hit"))
                {
                    damageCount++;
                }
            };

            player.sprite._rootPart.OnUserDataKey += c;
            // Unlike the normal attacks, this also keeps waiting while the sprite is paused, so a
            // paused special attack is not treated as finished.
            while (player.sprite.IsPlaying() || player.sprite.IsPausing())
            {
                yield return new WaitForEndOfFrame();
            }
            // Removes one entry, not this call's own, since the list holds only true values. The
            // count that remains is the number of special attacks still running.
            spwaitList_.RemoveAt(0);
            base.system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
            player.sprite.PlayCount = 0;

            player.sprite._rootPart.OnUserDataKey -= c;
            PlayerStepper stepper = base.system.playerSteppers.Find((o) =>
            {
                return o == player;
            });
            // If other special attacks are still in flight, this character's stepper runs
            // stepToSpecialFade with true and 800, and this coroutine waits for it.
            if (spwaitList_.Count > 0)
            {
                yield return base.system.StartCoroutine(stepper.stepToSpecialFade(true, 800f));
            }
        }

        /// <summary>
        /// Keeps a damage font alive for 0.65 s of unscaled time, then destroys it through the
        /// battle. Battle speed does not shorten this wait.
        /// </summary>
        private IEnumerator damageFontAnimate(GameObject fontRoot)
        {
            float kTime = 0.65f;
            float time = kTime;
            while (time > 0f)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            base.system.DestoryObject(fontRoot);
        }

        /// <summary>
        /// Turns the critical flash off after 0.3 s of unscaled time. The hit callbacks turn it on
        /// and restart its Animator.
        /// </summary>
        private IEnumerator criticalFlashAnimate()
        {
            float kTime = 0.3f;
            float time = kTime;
            while (time > 0f)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            base.system.inspector.criticalFlushRoot.GetComponent<UITexture>().enabled = false;
            base.system.inspector.criticalFlushRoot.GetComponent<Animator>().enabled = false;
        }

        /// <summary>
        /// Waits 0.5 s of unscaled time, then over 0.3 s of time scaled by skipSpeed_ eases the
        /// rear root from its current scale and position to scale 0.9 at (-40, -10).
        /// </summary>
        private IEnumerator zoomout()
        {
            float kTime = 0.5f;
            float time = kTime;
            while (time > 0f)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            float rearPositionX = base.system.inspector.rearRoot.transform.localPosition.x;
            float rearPositionY = base.system.inspector.rearRoot.transform.localPosition.y;
            float endScale = 0.9f;
            float endPositionX = -40f;
            float endPositionY = -10f;
            float startPositionX = rearPositionX;
            float startPositionY = rearPositionY;
            float rearScale = base.system.inspector.rearRoot.transform.localScale.x;
            float startScale = rearScale;
            kTime = 0.3f;
            time = kTime;
            while (time > 0f)
            {
                float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
                // Linear blend start·(1 − t) + end·t with eased t. Example: start 1, end 0.9, t
                // 0.5 gives 0.95.
                rearScale = (startScale - (startScale * t)) + (endScale * t);
                rearPositionX = (startPositionX - (startPositionX * t)) + (endPositionX * t);
                rearPositionY = (startPositionY - (startPositionY * t)) + (endPositionY * t);
                base.system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale,
                    base.system.inspector.rearRoot.transform.localScale.z);
                base.system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, base.system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * this.skipSpeed_;
            }
            // Snaps to the exact end values, because the loop stops on elapsed time and its last
            // eased t may not reach 1.
            base.system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY,
                base.system.inspector.rearRoot.transform.localPosition.z);
            base.system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale,
                base.system.inspector.rearRoot.transform.localScale.z);
        }

        /// <summary>
        /// Waits for the character's current animation to stop, then puts it back in its wait
        /// motion with play count 0.
        /// </summary>
        private IEnumerator waitAttack(CharacterObject character)
        {
            SsSprite sprite = character.sprite;
            while (sprite.IsPlaying())
            {
                yield return new WaitForEndOfFrame();
            }
            base.system.switchAnimation(character, character.character.getWaitMotion());
            sprite.PlayCount = 0;
        }

        /// <summary>
        /// Sums calculateMainDamage over characters whose weapon category appears among the chained
        /// panels. With isPerfect the outer loop runs over all player characters, and each counts
        /// at most once: it needs a forward target sharing its category, then the inner loop
        /// breaks. Special attackers go to spDamage and the rest to damage. Without isPerfect only
        /// forward targets are summed. An empty panel list gives 0.
        /// </summary>
        public static int calculateTotalDamage(Battle system, List<Panel> panels, bool isPerfect, Enemy enemy)
        {
            CharacterObject player = system.activePlayerCharacter;
            int damage = 0;
            WeaponCategory category = system.activePlayerCharacter.character.toKajitama().weapon.weaponCategory;
            List<WeaponCategory> categories = new List<WeaponCategory>();
            foreach (Panel panel in panels)
            {
                if (!categories.Contains(panel.weaponCategory))
                {
                    categories.Add(panel.weaponCategory);
                }
            }
            int spDamage = 0;
            if (isPerfect)
            {
                foreach (CharacterObject characterObject1 in system.getPlayerCharacters)
                {
                    foreach (CharacterObject characterObject2 in system.forardTargetPlayerCharacters())
                    {
                        if ((characterObject1.character.toKajitama().weapon.weaponCategory == characterObject2.character
                                                                                                 .toKajitama()
                                                                                                 .weapon.weaponCategory) &&
                            categories.Contains(characterObject1.character.toKajitama().weapon.weaponCategory))
                        {
                            if (!characterObject1.isSpAttack)
                            {
                                damage += calculateMainDamage(system, panels, characterObject1, isPerfect, enemy);
                            }
                            else
                            {
                                spDamage += calculateMainDamage(system, panels, characterObject1, isPerfect, enemy);
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (CharacterObject characterObject in system.forardTargetPlayerCharacters())
                {
                    if (categories.Contains(characterObject.character.toKajitama().weapon.weaponCategory))
                    {
                        spDamage += calculateMainDamage(system, panels, characterObject, isPerfect, enemy);
                    }
                }
            }
            return spDamage + damage;
        }

        /// <summary>
        /// Applies the second entry of the special blow's arrays, and only for a character
        /// performing a special attack. Target 4 changes only this character, while target 1
        /// changes every player character. Parameter 2 sets the attack scale and parameter 19 the
        /// critical scale with critical forced on. Both require add type 3. The value is a
        /// percentage: 150 becomes 1.5.
        /// </summary>
        private void blowResult(CharacterObject p)
        {
            if (!p.isSpAttack){ return; }
            game.character.Kajitama kajitama = p.character.toKajitama();
            int target = kajitama.specialBlow.targetUnitType[1];
            int param = kajitama.specialBlow.targetParameter[1];
            int addType = kajitama.specialBlow.addType[1];
            int value = kajitama.specialBlow.addValue[1];
            int id = kajitama.specialBlow.id;
            if (target != 0)
            {
                if (target == 4)
                {
                    if (param == 2)
                    {
                        if (addType == 3)
                        {
                            float attackScale = value * 0.01f;
                            p.setSpecialBlowAttackScale(attackScale);
                            p.setisSpecialBlowEffect(true);
                        }
                    }
                    else if (param == 19)
                    {
                        if(addType == 3)
                        {
                            float criticalScale = value * 0.01f;
                            p.setCriticalScale(criticalScale);
                            p.setisCritical(true);
                            p.setisSpecialBlowEffect(true);
                        }
                    }
                }
                else if (target == 1)
                {
                    // For target 1 both parameter cases are tested separately, so each can apply.
                    // Only the attack-scale case marks every character for the blow effect; the
                    // critical case marks only the caster.
                    if (param == 2 && addType == 3)
                    {
                        p.setisSpecialBlowEffect(true);
                        foreach (CharacterObject player in base.system.getPlayerCharacters)
                        {
                            float attackScale = value * 0.01f;
                            player.setSpecialBlowAttackScale(attackScale);
                            player.setisSpecialBlowEffect(true);
                        }
                    }
                    if (param == 19 && addType == 3)
                    {
                        p.setisSpecialBlowEffect(true);
                        foreach (CharacterObject player in base.system.getPlayerCharacters)
                        {
                            float criticalScale = value * 0.01f;
                            player.setCriticalScale(criticalScale);
                            player.setisCritical(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The visual side of blowResult, using the same second-entry data. An attack or critical
        /// buff plays its effect and status text once, clearing the flag set by blowResult so it is
        /// not shown twice. Parameter 1 sets the absorption heal scale with no flag check. If any
        /// effect played, a 0.5 s scaled wait follows.
        /// </summary>
        private IEnumerator blowEffect(CharacterObject p)
        {
            bool isEffect = false;
            if (!p.isSpAttack)
            {
                yield break;
            }
            game.character.Kajitama kajitama = p.character.toKajitama();
            int target = kajitama.specialBlow.targetUnitType[1];
            int param = kajitama.specialBlow.targetParameter[1];
            int addType = kajitama.specialBlow.addType[1];
            int value = kajitama.specialBlow.addValue[1];
            int id = kajitama.specialBlow.id;
            if (target != 0)
            {
                if ((target == 4) || (target == 1))
                {
                    if (param == 2 && addType == 3)
                    {
                        if (p.isSpecialBlowEffect)
                        {
                            float attackScale = value * 0.01f;
                            p.setisSpecialBlowEffect(false);
                            isEffect = true;
                            SsSprite effect = base.system.playBattleEffect(p, base.system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                            effect.Speed = base.system.inspector.battleSpeed;
                            base.system.StartCoroutine(base.system.statusUpAnimating("攻撃力アップ", true));
                        }
                    }
                    // The heal branch is an else of the parameter-19 test, so a parameter-2 blow
                    // is first checked by the attack branch above and then reaches this else
                    // branch, which only acts on parameter 1.
                    if (param == 19)
                    {
                        if (addType == 3)
                        {
                            if (p.isSpecialBlowEffect)
                            {
                                float criticalScale = value * 0.01f;
                                p.setisSpecialBlowEffect(false);
                                isEffect = true;
                                SsSprite effect = base.system.playBattleEffect(p, base.system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                                effect.Speed = base.system.inspector.battleSpeed;
                                base.system.StartCoroutine(base.system.statusUpAnimating("クリティカル率アップ", true));
                            }
                        }
                    }
                    else if (param == 1)
                    {
                        isEffect = true;
                        SsSprite effect = base.system.playBattleEffect(p, base.system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                        // Puts the effect one unit beyond the character's local z so the two layer
                        // in a fixed order.
                        game.util.Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1f);
                        effect.Speed = base.system.inspector.battleSpeed;
                        // A value of 20 gives a heal scale of 0.2, which absorptionResult later
                        // applies to the chain total.
                        float healScale = value * 0.01f;
                        p.setAbsorptionHealScale(healScale);
                        base.system.StartCoroutine(base.system.statusUpAnimating("ＨＰ吸収効果アップ", true));
                    }
                }
            }
            if (isEffect)
            {
                yield return base.system.StartCoroutine(this.waitTime(0.5f));
            }
        }

        /// <summary>
        /// Waits kTime seconds of game time sped up by skipSpeed_, which is read every frame, so a
        /// change in battle speed takes effect mid-wait. Example: 0.5 s at speed 2 ends after about
        /// 0.25 s.
        /// </summary>
        private IEnumerator waitTime(float kTime)
        {
            float time = kTime;
            while (time > 0f)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * this.skipSpeed_;
            }
        }

        /// <summary>
        /// Heals only a character that attacked and has a positive absorption scale. The heal is
        /// rounded up: damage 1000 at scale 0.15 gives 150, and damage 7 at 0.15 gives ceil(1.05) =
        /// 2.
        /// </summary>
        public static void absorptionResult(CharacterObject p, int damage)
        {
            if (!p.isAttack || !(p.AbsorptionHealScale > 0f))
            {
                return;
            }
            float heal = damage * p.AbsorptionHealScale;
            p.setAbsorptionHeal(Mathf.CeilToInt(heal));
        }

        /// <summary>
        /// Builds one attacker's damage. The base attack is scaled by the player's element, overall
        /// and enemy-motion multipliers, then by the panel scale, sub scale, blow attack scale and
        /// attribute match, plus any flat special value. Raid boost and tutorial overrides follow,
        /// and the critical multiplier is applied last. Example: base 100, panel scale 3.15, other
        /// factors 1, critical 1.5 gives floor(472.5) = 472.
        /// </summary>
        public static int calculateMainDamage(Battle system, List<Panel> panels, CharacterObject player, bool isBreak, Enemy enemy) 
        {
            float criticalScale = 1f;
            if (player.isCritical)
            {
                // A non-critical hit keeps 1. A critical uses the weapon's critical damage
                // multiplier, which is applied at the very end, after any tutorial override.
                criticalScale = player.character.toKajitama().weapon.criticalDamage;
            }
            int param = expression.Expression.calculatePlayerAttack(player.character.toKajitama(), enemy);
            int category = game.character.WeaponCategoryOperator.toInt(player.character.toKajitama().weapon.weaponCategory);
            // motionType_ is treated as 1-based. A value of 0 would index -1 and throw.
            int motion = enemy.data.motionType_ - 1;
            // Rounded up after multiplying the three player scales, before any panel or special
            // scaling.
            param = Mathf.CeilToInt((float)param * system.player.zokuseiAttackScales[category] * system.player.attackScale * system.player.motionAttackScales[motion]);
            float damageScale = calculateMainDamageScale(system, panels, player.character.toKajitama(), player.isSpAttack, player.isCritical);
            float subDamageScale = calculateSubDamageScale(system, player, panels, isBreak);
            int specialValue = 0;
            float attributeScale = 1;
            if (player.isSpAttack)
            {
                // The first entry of the special blow's arrays drives damage, whereas blowResult
                // uses the second. A stored element type of 0 or less becomes a negative index
                // here and selects the flat-bonus branch.
                int specialElementTypes = player.character.toKajitama().specialBlow.targetElementType[0] - 1;
                if (specialElementTypes < 0)
                {
                    int addValue = player.character.toKajitama().specialBlow.addValue[0];
                                  // The flat bonus is the base attack times the add value, added
                                  // after all multipliers. Example: param 200 and addValue 3 add
                                  // 600.
                                  specialValue = param * addValue;
                }
                else
                {
                    int specialOriginType = player.character.toKajitama().specialBlow.originElementType[0];
                    // Origin type 0 matches the blow's element against the enemy's weapon category
                    // id. Any other origin type matches it against the enemy's 0-based motion
                    // type.
                    if(specialOriginType == 0)
                    {
                        int elementType = (int)enemy.data.weaponCategoryId_;
                        if(specialElementTypes == elementType)
                        {
                            int addValue = player.character.toKajitama().specialBlow.addValue[0];
                            // A match turns the add value into a multiplier: 150 gives 1.5. A
                            // mismatch leaves attributeScale at 1.
                            attributeScale = (float)addValue / 100;
                        }
                    }
                    else
                    {
                        int motionType = enemy.data.motionType_ - 1;
                        if(specialElementTypes == motionType)
                        {
                            int addValue = player.character.toKajitama().specialBlow.addValue[0];
                            attributeScale = (float) addValue / 100;
                        }
                    }
                }
            }
            float result = param * damageScale * subDamageScale * player.specialBlowAttackScale * attributeScale + specialValue;

            if(system.isRaidBpBoost)
            {
                // Raid BP boost multiplies everything so far by 5, before tutorial overrides and
                // the critical multiplier.
                result = result * 5;
            }
            // In tutorial quests some states replace the computed damage outright, either with a
            // fixed amount or a fraction of the current target's HP. Other states keep the
            // computed value.
            if (system.isTutorialQuest)
            {
                if(system.tutorialState == 2)
                {
                    result = system.targetEnemy.hp.current * 0.4f;
                }
                if(system.tutorialState == 4)
                {
                    result = 5000;
                }
                if (system.tutorialState == 6)
                {
                    result = system.targetEnemy.hp.current * 0.8f;
                }
                if (system.tutorialState == 7)
                {
                    result = 4000;
                }
                if (system.tutorialState == 10)
                {
                    result = system.targetEnemy.hp.current * 0.3f;
                }
                if (system.tutorialState == 11)
                {
                    result = 5000;
                }
                if (system.tutorialState == 12)
                {
                    result = 11000;
                }
                if (system.tutorialState == 18)
                {
                    result = system.targetEnemy.hp.current * 0.4f;
                }
                if (system.tutorialState == 22)
                {
                    result = system.targetEnemy.hp.current + 10000;
                }
            }
            // Floors after the critical multiplier. Example: 315 × 1.5 = 472.5 becomes 472.
            return Mathf.FloorToInt(result * criticalScale);
        }

        /// <summary>
        /// Adds the attack scale of each panel matching the character's weapon category, each
        /// successive match weighted 5% more. Example: three matches at 1.0 give 1.0 + 1.05 + 1.10
        /// = 3.15. No matches give 0, which zeroes the multiplied part of the damage.
        /// </summary>
        public static float calculateMainDamageScale(Battle system, List<Panel> panels,
            game.character.Kajitama kajitama, bool isSpecial, bool isCritical)
        {
            int num = 0;
            float zero = 0f;
            foreach (Panel panel in panels)
            {
                if (panel.weaponCategory == kajitama.weapon.weaponCategory)
                {
                    num++;
                    float attackScale = panel.parameter.attackScale;
                    zero += attackScale * (1f + ((num - 1)*0.05f));
                }
            }
            return zero;
        }

        /// <summary>
        /// Same accumulation for heal panels, each successive one weighted 20% more. Three panels
        /// at 1.0 give 1.0 + 1.2 + 1.4 = 3.6; none give 0.
        /// </summary>
        public static float calculateMainHealScale(Battle system, List<Panel> panels)
        {
            int num = 0;
            float zero = 0f;
            foreach (Panel panel in panels)
            {
                if (panel.weaponCategory == game.character.WeaponCategory.kHeal)
                {
                    num++;
                    float attackScale = panel.parameter.attackScale;
                    zero += attackScale * (1f + ((num - 1)*0.2f));
                }
            }
            return zero;
        }

        public static float calculateSubDamageScale(Battle system, CharacterObject character, List<Panel> history, bool isBreak)
        {
            float pi = 1f;
            return pi;
        }
    }
}
