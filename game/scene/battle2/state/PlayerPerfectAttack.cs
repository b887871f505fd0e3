/*
 * Plays a combined player attack built from a recorded panel history. The constructor copies the
 * panels, collects the weapon categories shared by those panels and the forward players, and
 * clears enemy prospection. onStart hooks input, syncs speeds and primes enemy damage counters,
 * then runs animate. animate applies break-blow scales, splits the total damage across living
 * enemies, awaits animateAttack, feeds the summed damage to absorption and changes to
 * SpecialBlowResult. The per-motion coroutines apply damage on sprite user-data keys, and every
 * timed wait scales elapsed time by skipSpeed_, which onUpdate keeps equal to the battle speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game;
using lib;
using game.util;
using lib.input;
using game.character;


namespace game.scene.battle2.state
{
    public partial class PlayerPerfectAttack : State
    {
        /// <summary>
        /// Own copy of the panel history handed to the constructor, so the damage calculations here
        /// use the history as it was when the state was created.
        /// </summary>
        List<Panel> history_;

        /// <summary>
        /// Effect and cut-in roots cached from the inspector when the state is created.
        /// </summary>
        GameObject effectTarget_;
        GameObject cutinBackTarget_;
        GameObject cutinTopTarget_;

        bool isSpecial_;

        // 被ヒット数
        int totalDamage_;

        /// <summary>
        /// Weapon categories found both in the panel history and among the forward players'
        /// weapons, each listed once; filled by the constructor.
        /// </summary>
        List<WeaponCategory> weaponCategories;

        List<bool> damagewaitList_;
        /// <summary>
        /// Holds one entry per special attack playing in attackSp. Each run adds an entry before
        /// playback and removes one afterwards, so a nonzero count after removal means another
        /// special attack is still playing.
        /// </summary>
        List<bool> spwaitList_;

        /// <summary>
        /// Incremented once by each attackSp and animateSubAttack run.
        /// </summary>
        int attackCount_;

        /// <summary>
        /// When true, playingSSAnimate multiplies sprite speed by maxSpeed_. It is set whenever the
        /// battle speed is above 1.
        /// </summary>
        bool isTouch_;
        // 最大
        float maxSpeed_ = 1.8f;
        // 最小
        float skipSpeed_ = 1.0f;

        /// <summary>
        /// Set by onExit. playingSSAnimate checks it every frame and stops adjusting sprite speed
        /// once the state has ended.
        /// </summary>
        bool isEnd;

        public PlayerPerfectAttack(Battle system, List<Panel> history, bool isSpecial) : base(system)
        {

            history_ = new List<Panel>(history);
            damagewaitList_ = new List<bool>();
            spwaitList_ = new List<bool>();

            effectTarget_ = system.inspector.effector;
            cutinBackTarget_ = system.inspector.cutinBack;
            cutinTopTarget_ = system.inspector.cutinTop;

            isSpecial_ = isSpecial;

            weaponCategories = new List<WeaponCategory>();
            // For example, panels with categories A, A and B and forward players holding A and C
            // give [A]. The Contains check keeps a category from being added twice, however many
            // panels or players share it.
            foreach (var panel in history)
            {
                foreach (var player in system.forardTargetPlayerCharacters())
                {
                    var weaponCategory = player.character.toKajitama().weapon.weaponCategory;
                    if (panel.weaponCategory == weaponCategory && !weaponCategories.Contains(weaponCategory))
                    {
                        weaponCategories.Add(weaponCategory);
                    }
                }
            }

            // Prospection is cleared on every enemy, dead or alive, before the attack plays.
            foreach (var enemy in system.enemies)
            {
                system.clearProspection(enemy);
            }
        }

        protected override void onStart()
        {
            maxSpeed_ = system.inspector.battleSpeed;
            touch.onTouch += onTouch;
            touch.onUp += onUp;

            float speed = system.inspector.battleSpeed;

            // A speed above 1 turns on sprite acceleration and makes timed waits run at the same
            // rate. At 1 or below, isTouch_ stays false and skipSpeed_ keeps its value until the
            // first onUpdate.
            if (speed > 1)
            {
                isTouch_ = true;
                maxSpeed_ = speed;
                skipSpeed_ = maxSpeed_;
            }

            // Enemies get a special damage counter only when at least one forward player is making
            // a special attack. The damage and break damage counters are set on every enemy either
            // way.
            bool isSpAttack = false;
            foreach (var player in system.forardTargetPlayerCharacters())
            {
                if (player.isSpAttack)
                {
                    isSpAttack = true;
                    break;
                }
            }
            foreach (var enemy in system.enemies)
            {
                
                enemy.setDamageCount();
                enemy.setBreakDamageCount();

                if (isSpAttack)
                {
                    enemy.setSpDamageCount();
                }
            }

            system.StartCoroutine(animate());
        }

        protected override void onExit()
        {
            touch.onTouch -= onTouch;
            touch.onUp -= onUp;
            isEnd = true;
        }

        /// <summary>
        /// These handlers are subscribed in onStart and removed in onExit but do nothing. Speed
        /// follows the battle speed setting through onUpdate instead.
        /// </summary>
        void onTouch(Finger finger, int no)
        {
        }

        void onUp(Finger finger, int no)
        {
        }

        void playSSAnimate(SsSprite sprite)
        {
            system.StartCoroutine(playingSSAnimate(sprite));
        }

        /// <summary>
        /// Each frame resets the speed to the value the sprite had when the coroutine started, then
        /// applies the multiplier, so the speed-up does not compound. With a base of 1.0 and
        /// maxSpeed_ 2, the speed stays 2.0 rather than doubling every frame. The loop ends when
        /// the sprite compares equal to null, as Unity destroyed objects do, or when the state has
        /// exited.
        /// </summary>
        IEnumerator playingSSAnimate(SsSprite sprite)
        {
            var baseSpeed = sprite.Speed;
            while (sprite != null)
            {
                if (isEnd)
                {
                    yield break;
                }
                sprite.Speed = baseSpeed;
                if (isTouch_)
                {
                    sprite.Speed *= maxSpeed_;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Waits for kTime of scaled time. Each frame subtracts deltaTime times skipSpeed_, so
        /// kTime 0.5 at skipSpeed_ 2 ends after about 0.25 real seconds. A zero or negative kTime
        /// returns without yielding.
        /// </summary>
        IEnumerator waitTime(float kTime)
        {
            float time = kTime;
            while (time > 0.0f)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * skipSpeed_;
            }
        }

        protected override void onUpdate()
        {
            
            
            // Once the battle speed exceeds 1, isTouch_ is set and maxSpeed_ follows the speed.
            // skipSpeed_ is copied every frame, even when the speed is 1 or below.
            if (system.inspector.battleSpeed>1f)
            {
                isTouch_ = true;
                maxSpeed_ = system.inspector.battleSpeed;
            }

            // スキップボタン
            skipSpeed_ = system.inspector.battleSpeed;
        }

        /// <summary>
        /// blowResult runs first, so the attack and critical scales it sets on players are in place
        /// before damage is calculated and the attack plays.
        /// </summary>
        IEnumerator animate()
        {
            foreach (var player in system.forardTargetPlayerCharacters())
            {
                blowResult(player);
            }


            // 被ヒット数
            int total = 0;
            foreach (var c in system.enemyCharacters)
            {
                Enemy enemy = c.character.toEnemy();
                if (!enemy.isDead)
                {
                    // Each living enemy's share is the floored total damage, integer-divided by
                    // the living enemy count: 1000 with 3 living enemies gives 333 each. This
                    // share becomes the enemy's totalHitDamage cap, which the hit callbacks clamp
                    // against, and it is added to total.
                    int damage = Mathf.FloorToInt(PlayerAttack.calculateTotalDamage(system, history_, true, enemy)) / system.arriveEnemyCount();
                    total += damage;
                    c.setTotalHitDamage(damage);
                }
            }
            yield return system.StartCoroutine(animateAttack());

            // The summed damage drives absorption for every player character, not only the forward
            // ones.
            foreach (var player in system.getPlayerCharacters)
            {
                PlayerAttack.absorptionResult(player, total);
            }
            system.changeState(new SpecialBlowResult(system, true, false, false));
        }



        // 特殊攻撃
        IEnumerator attackSp(CharacterObject player, Enemy targetEnemy, CharacterObject targetEnemyCharacter, bool isEnd)
        {
            // Plays attack motion 2 once and deals damage on the sprite's user-data keys whose
            // value contains "hit".
            ++attackCount_;

            var animationName = player.character.getAttackMotion(2);
            system.switchAnimation(player, animationName);
            // Registers this special attack as running. It is paired with the RemoveAt(0) after
            // playback.
            spwaitList_.Add(true);

            player.sprite.PlayCount = 1;
            bool isDamaged = false;

            int keyMax = 0;

            // keyMax counts the motion's "hit" user keys, so the damage number can be shown on the
            // last of them.
            for (int i = 0; i < player.sprite._rootPart._res.UserKeys.Count; i++)
            {
                var keyValue = player.sprite._rootPart._res.UserKeys[i].Value;
                if (keyValue.String.Contains("hit"))
                {
                    keyMax++;
                }
            }

            SsPart.KeyframeCallback c = null;
            int mainDamage = 0;
            int damageCount = 0;
            bool isDoneCritical = false;
            // Damage is applied only during the first callback. isDamaged stays false across that
            // whole enemy loop, so every living enemy is damaged once. Later hit keys only shake
            // enemies and, on the last hit key, show the damage number. isDamaged becomes true
            // after any key, hit or not.
            c = (part, value) =>
            {
                // 特殊専用
                if (!player.sprite.IsPausing() && value.ToString().Contains("hit"))
                {
                    system.playPlayerAttackSe(player, 0, true);

                    for (int i = 0; i < system.enemies.Count; i++)
                    {
                        // 死生を超えるダメージの場合はflashを行わない
                        bool excess = false;


                        if (system.enemies[i].isDead)
                        {
                            continue;
                        }
                        // 一回だけ実行
                        if (!isDamaged)
                        {
                            if(player.character.toKajitama().weapon.data.weaponTypeId_ == 10)
                            {
                                system.onSe("se_0008.akb");
                                system.onSe("se_0016.akb");
                                system.onSe("se_0100.akb");
                            }

                            int totalHitDamage = system.enemyCharacters[i].totalHitDamage;

                            // The damage is divided by the living enemy count and rounded up: 250
                            // over 3 enemies gives 84.
                            mainDamage = Mathf.CeilToInt(PlayerAttack.calculateMainDamage(system, history_, player, true, system.enemies[i]) / (float)system.arriveEnemyCount());
                            int addDamage = system.enemyCharacters[i].hitDamage + mainDamage;

                            // 特殊攻撃で複数回減ることを防ぐために
                            if (addDamage > totalHitDamage)
                            {
                                // This clamp keeps hitDamage plus this hit within totalHitDamage.
                                // With totalHitDamage 100, hitDamage 80 and mainDamage 30,
                                // addDamage is 110, so mainDamage drops to 20.
                                mainDamage -= (addDamage - totalHitDamage);
                            }

                            system.enemyCharacters[i].setHitDamage(mainDamage);



                            // 魔法のフラッシュ                   
                            if (!isDoneCritical)
                            {
                                // The critical flash is considered at most once per attack, even
                                // when several enemies are hit.
                                isDoneCritical = true;
                                if (player.isCritical )
                                {

                                  

                                    system.inspector.criticalFlushRoot.GetComponent<UITexture>().enabled = true;
                                    system.inspector.criticalFlushRoot.GetComponent<Animator>().enabled = true;
                                    system.inspector.criticalFlushRoot.GetComponent<Animator>().Play(0);

                                    // criticalFlashAnimate turns the texture and animator back off
                                    // after 0.3 scaled seconds.
                                    system.StartCoroutine(criticalFlashAnimate());
                                }
                            }

                            // エフェクト
                            if (system.enemies[i].hp.current <= totalHitDamage && !system.player.isLightDamage)
                            {
                                // excess is set when the enemy's current HP is at or below its
                                // allotted total and the player is not in light-damage mode. It is
                                // then passed to damageBoss.
                                excess = true;
                            }

                            system.StartCoroutine(system.damageBoss(system.enemies[i], system.enemyCharacters[i], excess));
                            // When the clamped amount is zero or less, damageEnemy is skipped, but
                            // damageBoss has already been started.
                            if (mainDamage > 0)
                            {
                                system.damageEnemy(system.enemies[i], mainDamage, player);
                            }

                        }

                        system.StartCoroutine(system.shakeEnemy(system.enemies[i], system.enemyCharacters[i], player.character.toKajitama().weapon.weaponCategory, true, true));

                        // damageCount counts the hit keys already handled. With 3 hit keys, the
                        // number appears on the third (damageCount 2 ≥ 2). With no hit keys,
                        // keyMax-1 is -1.
                        if (damageCount >= keyMax-1)
                        {
                            GameObject hitDamageRoot = system.CreateDamageFont(mainDamage, player.isCritical, system.enemyCharacters[i]);
                            system.StartCoroutine(damageFontAnimate(hitDamageRoot));
                        }

                    }
                }

                if (value.ToString().Contains("hit"))
                {
                    damageCount++;
                }

                isDamaged = true;
            };

            player.sprite._rootPart.OnUserDataKey += c;

            // Waits through pauses as well as playback, so a paused special attack is not treated
            // as finished.
            while (player.sprite.IsPlaying() ||
                player.sprite.IsPausing())
            {
                yield return new WaitForEndOfFrame();
            }

            spwaitList_.RemoveAt(0);

            system.switchAnimation(player, player.character.toKajitama().getWaitMotion());

            player.sprite.PlayCount = 0;
            // Unsubscribes the callback, so later motions on this sprite do not run this attack's
            // damage code.
            player.sprite._rootPart.OnUserDataKey -= c;

            PlayerStepper stepper = system.playerSteppers.Find(o => o == player);
            // The special fade step runs only when another special attack is still registered
            // after this one's entry was removed.
            if (spwaitList_.Count > 0)
            {
                yield return system.StartCoroutine(stepper.stepToSpecialFade(true, 800f));
            }
        }

  

        
        /// <summary>
        /// 攻撃モーションを時間で区切りダメージ判定する
        /// </summary>
        /// <param name="player"></param>
        /// <param name="motion">モーション種別 0:left 1:right 2:below</param>
        /// <returns></returns>
        IEnumerator animateSubAttack(CharacterObject player, int motion)
        {
            // Unlike attackSp, the callback reacts to every user-data key, playing the SE and
            // shaking enemies on each one, and the wait below does not cover pauses.
            ++attackCount_;


            float oldZ = player.sprite.transform.localPosition.z;

            var animationName = player.character.getAttackMotion(motion);
            system.switchAnimation(player, animationName);

            player.sprite.PlayCount = 1;
            bool isDamaged = false;

            SsPart.KeyframeCallback c = null;

            int keyMax = 0;

            for (int i = 0; i < player.sprite._rootPart._res.UserKeys.Count; i++)
            {
                var keyValue = player.sprite._rootPart._res.UserKeys[i].Value;
                if (keyValue.String.Contains("hit"))
                {
                    keyMax++;
                }
            }

            // The living enemy count is read once before playback, so every hit divides by the
            // count from the start of the motion.
            int arriveCount = system.arriveEnemyCount();
            
            int mainDamage = 0;

            int damageCount = 0;

            bool isDoneCritical = false;
            c = (part, value) =>
            {
                system.playPlayerAttackSe(player, 0, false);
                for (int i=0;i<system.enemies.Count; i++)
                {
                    // 死生を超えるダメージの場合はflashを行わない
                    bool excess = false;


                    if (system.enemies[i].isDead)
                    {
                        continue;
                    }
                    if (!isDamaged)
                    {
                            int totalHitDamage = system.enemyCharacters[i].totalHitDamage;

                            // 1体分のダメージ
                            mainDamage = Mathf.CeilToInt(PlayerAttack.calculateMainDamage(system, history_, player, true, system.enemies[i]) / (float)arriveCount);
                            int addDamage = system.enemyCharacters[i].hitDamage + mainDamage;

                            // 特殊攻撃で複数回減ることを防ぐために
                            if (addDamage > totalHitDamage)
                            {
                                mainDamage -= (addDamage - totalHitDamage);
                            }

                            system.enemyCharacters[i].setHitDamage(mainDamage);
                            // Plays the normal hit effect on each damaged enemy at the battle
                            // speed.
                            SsSprite hitDamageEffect = system.playBattleEffect(system.enemyCharacters[i], system.inspector.enemyRoot, "hit_damage_normal_ssa");
                            hitDamageEffect.Speed = system.inspector.battleSpeed;



                            if (!isDoneCritical)
                            {
                                if (player.isCritical)
                                {
                                    system.inspector.criticalFlushRoot.GetComponent<UITexture>().enabled = true;
                                    system.inspector.criticalFlushRoot.GetComponent<Animator>().enabled = true;
                                    system.inspector.criticalFlushRoot.GetComponent<Animator>().Play(0);
                                    system.StartCoroutine(criticalFlashAnimate());
                                }
                                isDoneCritical = true;
                            }

                            if (!system.enemies[i].isDead)
                            {
                                // エフェクト
                                if (system.enemies[i].hp.current <= totalHitDamage && !system.player.isLightDamage)
                                {

                                        excess = true;
                                }

                                system.StartCoroutine(system.damageBoss(system.enemies[i], system.enemyCharacters[i], excess));
                                if (mainDamage > 0)
                                {
                                    system.damageEnemy(system.enemies[i], mainDamage, player);
                                }
                            }
                            
                    }
                    // Uses the same last-hit test as attackSp. Because non-hit keys also reach
                    // this point, the number shows on the last hit key and again on any key after
                    // it.
                    if (damageCount >= keyMax-1)
                    {
                        GameObject hitDamageRoot = system.CreateDamageFont(mainDamage, player.isCritical, system.enemyCharacters[i]);
                        system.StartCoroutine(damageFontAnimate(hitDamageRoot));
                    }
                    // Passes player.isCritical where attackSp always passes true.
                    system.StartCoroutine(system.shakeEnemy(system.enemies[i], system.enemyCharacters[i], player.character.toKajitama().weapon.weaponCategory, player.isCritical, true));

                }

                if (value.ToString().Contains("hit"))
                {
                    damageCount++;
                }
                
                isDamaged = true;
            };

            player.sprite._rootPart.OnUserDataKey += c;

            while (player.sprite.IsPlaying())
            {
                yield return new WaitForEndOfFrame();
            }

            system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
            player.sprite.PlayCount = 0;
        }

        /// <summary>
        /// Runs the player 1300 units to the right over 0.3 scaled seconds and plays motion 0 as a
        /// sub-attack. It then starts the special fade step without waiting for it.
        /// </summary>
        IEnumerator runAttack(CharacterObject player)
        {
            system.switchAnimation(player, player.character.toKajitama().getRunMotion());

            var p = player.sprite.transform.localPosition;
            var startPositionX = p.x;
            var endPositionX = p.x + 1300;

            float kTime = 0.3f;
            float time = kTime;

            while (time > 0)
            {
                float t = 1.0f - time / kTime;
                // Linear blend start*(1-t) + end*t. Starting at x = -200, the end is 1100, and
                // halfway (t = 0.5) gives 450.
                player.sprite.transform.localPosition = new Vector3(startPositionX - startPositionX * t + endPositionX * t, p.y, p.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * skipSpeed_;
            }

            // Snaps to the end position, since the loop can stop before t reaches 1.
            player.sprite.transform.localPosition = new Vector3(endPositionX, p.y, p.z);
            system.switchAnimation(player, player.character.toKajitama().getWaitMotion());

            yield return system.StartCoroutine(animateSubAttack(player, 0));

            var stepper = system.playerSteppers.Find(o => o == player);
            system.StartCoroutine(stepper.stepToSpecialFade(true, 1200f));
        }

        /// <summary>
        /// Keeps the damage number for 0.65 scaled seconds, then destroys it.
        /// </summary>
        IEnumerator damageFontAnimate(GameObject fontRoot)
        {


            float kTime = 0.65f;
            float time = kTime;

       

            while (time > 0)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * skipSpeed_;
            }
            system.DestoryObject(fontRoot);
        }

        IEnumerator criticalFlashAnimate()
        {
           
            float kTime = 0.3f;
            float time = kTime;

            while (time > 0)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * skipSpeed_;
            }

            system.inspector.criticalFlushRoot.GetComponent<UITexture>().enabled = false;
            system.inspector.criticalFlushRoot.GetComponent<Animator>().enabled = false;
        }


        /// <summary>
        /// Holds for 0.5 scaled seconds. It then eases rearRoot from its current scale and position
        /// to scale 0.9 at (-40, -10) over 0.3 scaled seconds, leaving z unchanged.
        /// </summary>
        IEnumerator zoomout()
        {

            float kTime = 0.5f;

            float time = kTime;
            while (time > 0)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * skipSpeed_;
            }


            float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;

            float endScale = 0.9f;
            float endPositionX = -40;
            float endPositionY = -10;
            

            float startPositionX = rearPositionX;
            float startPositionY = rearPositionY;

            float rearScale = system.inspector.rearRoot.transform.localScale.x;
            float startScale = rearScale;



            kTime = 0.3f;
            time = kTime;

            while (time > 0)
            {
                // t comes from Easing applied to the remaining time. Scale and position blend as
                // start*(1-t) + end*t.
                float t = Easing.ease(Easing.time(time, kTime));
                rearScale = startScale - startScale * t + endScale * t;
                rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
                rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);

                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * skipSpeed_;
            }

            // 念のため

            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
            // Writes the exact end scale, since the last frame can leave the blend short of it.
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
       
          
        }

        // 最初から加算する
        void blowResult(CharacterObject p)
        {
            // Only a player making a special attack applies a break blow. Entry 1 of each
            // breakBlow array gives the target, parameter, add type and value.
            if (p.isSpAttack == false)
                    return;

                Kajitama kajitama = p.character.toKajitama();
                int target = kajitama.breakBlow.targetUnitType[1];
                int param = kajitama.breakBlow.targetParameter[1];
                int addType = kajitama.breakBlow.addType[1];
                int value = kajitama.breakBlow.addValue[1];
                int id = kajitama.breakBlow.id;

                // Target 1 applies to every player character, target 4 to this player only, and
                // target 0 changes nothing here. Parameter 2 with add type 3 sets an attack scale.
                // Parameter 19 with add type 3 sets a critical scale and turns critical on. A
                // value of 150 becomes a scale of 1.5.
                switch (target)
                {
                    // enemy
                    case 0:
                        break;

                    //player
                    case 1:
                        if (param == 2 && addType == 3)
                        {
                            // Marks the effect as pending, so blowEffect later plays the status-up
                            // animation and clears the mark.
                            p.setisSpecialBlowEffect(true);
                            foreach (CharacterObject c in system.getPlayerCharacters)
                            {
                                float attackScale = value * 0.01f;
                                c.setSpecialBlowAttackScale(attackScale);
                                c.setisSpecialBlowEffect(true);
                            }

                        }
       

                        if (param == 19)
                        {
                            if (addType == 3)
                            {
                                p.setisSpecialBlowEffect(true);
                                foreach (CharacterObject c in system.getPlayerCharacters)
                                {
                                    float criticalScale = value * 0.01f;
                                    c.setCriticalScale(criticalScale);
                                    c.setisCritical(true);
                                }

                            }
                        }
                        break;

                    // self
                    case 4:
                        if (param == 2 && addType == 3)
                        {
                            float attackScale = value * 0.01f;
                            p.setSpecialBlowAttackScale(attackScale);
                            p.setisSpecialBlowEffect(true);
                        }

                        if (param == 19)
                        {
                            if (addType == 3)
                            {
                                float criticalScale = value * 0.01f;
                                p.setCriticalScale(criticalScale);
                                p.setisCritical(true);
                                p.setisSpecialBlowEffect(true);
                            }

                        }

                        break;

                    default:
                        break;
                }
        }

        // 演出だけ
        IEnumerator blowEffect(CharacterObject p)
        {
            // Plays the status-up effect for a pending break blow and clears p's pending mark;
            // targets 1 and 4 share one branch here. The parameter 1 branch does not check the
            // mark and also sets p's absorption heal scale to value × 0.01.
            bool isEffect = false;

            if (p.isSpAttack == false)
                yield break;

            Kajitama kajitama = p.character.toKajitama();
            int target = kajitama.breakBlow.targetUnitType[1];
            int param = kajitama.breakBlow.targetParameter[1];
            int addType = kajitama.breakBlow.addType[1];
            int value = kajitama.breakBlow.addValue[1];
            int id = kajitama.breakBlow.id;

            switch (target)
            {
                // enemy
                case 0:

                    break;

                // self
                case 4:
                //player
                case 1:
                    if (param == 2 && addType == 3)
                    {
                        if (p.isSpecialBlowEffect)
                        {
                            float attackScale = value * 0.01f;
                            p.setisSpecialBlowEffect(false);

                            isEffect = true;
                            SsSprite e = system.playBattleEffect(p, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                            e.Speed = system.inspector.battleSpeed;
                            system.StartCoroutine(system.statusUpAnimating("攻撃力アップ", true));
                        }

                    }

                    if (param == 19)
                    {
                        if (addType == 3)
                        {
                            if (p.isSpecialBlowEffect)
                            {
                                float criticalScale = value * 0.01f;
                                p.setisSpecialBlowEffect(false);

                                isEffect = true;
                                SsSprite e = system.playBattleEffect(p, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                                e.Speed = system.inspector.battleSpeed;
                                system.StartCoroutine(system.statusUpAnimating("クリティカル率アップ", true));
                            }
                            
                        }
                    }
                    else if(param == 1)
                    {
                        isEffect = true;
                        {
                            var effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                            Utility.setTransformZ(effect, p.sprite.transform.localPosition.z+1);
                            effect.Speed = system.inspector.battleSpeed;
                        }
                        float healScale = value * 0.01f;
                        p.setAbsorptionHealScale(healScale);
                        system.StartCoroutine(system.statusUpAnimating("ＨＰ吸収効果アップ", true));
                    }

                    break;

                default:
                    break;
            }
            if (isEffect)
            {
                // Gives the effect 0.5 real seconds, not scaled by skipSpeed_.
                yield return new WaitForSeconds(0.5f);
            }

        }

        IEnumerator waitAttack(CharacterObject character, float oldZ)
        {
            SsSprite sprite = character.sprite;
          
            // Plays the current motion once, then restores the wait motion, PlayCount 0 and the z
            // passed in.
            sprite.PlayCount = 1;
            while (sprite.IsPlaying())
            {
                yield return new WaitForEndOfFrame();
            }

            system.switchAnimation(character, character.character.getWaitMotion());

            sprite.PlayCount = 0;
            Utility.setTransformZ(sprite, oldZ);
        }

        public static int calculateHealAmount(Battle system, int count)
        {
            Kajitama player = system.ctb.now.character.toKajitama();
            // Multiplies the current actor's hp by count and halves the result with the shift: hp
            // 200 and count 3 give 300.
            return (player.hp * count) >> 1;
        }
    }
}
