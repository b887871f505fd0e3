/*
 * Applies the follow-up effects of special blows, break blows, summons and active skills after an
 * attack, then hands control to the EnemyDamage state. onStart clears leftover hit damage and
 * attack and damage scales, then starts one coroutine, wait, which runs moveFooter, result,
 * absorption and zoomout in that order before changing state. result walks the forward player
 * characters and reads one effect record per character, chosen by the three constructor flags. It
 * dispatches on the record's target unit type and parameter to buff players, raise panel
 * multipliers, heal, debuff enemies or roll instant kills, each with a camera zoom, sound, banner
 * and sprite effect. absorption then heals the shared player HP by the summed absorption values.
 * Every camera move interpolates the same rearRoot transform, so each zoom starts from wherever
 * the previous one left it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using game.util;
using game.character;

namespace game.scene.battle2.state
{
    /// <summary>
    /// A battle State whose whole lifetime is one coroutine chain: onUpdate does nothing, and the
    /// state ends only when wait calls changeState.
    /// </summary>
    public class SpecialBlowResult : State
    {
        /// <summary>
        /// When true, breakBlow data is used and enemy effects reach every enemy instead of only
        /// the target. result may also force it true for some summon effects and then sets it to
        /// false.
        /// </summary>
        bool isBreak_;
        /// <summary>
        /// When true and isBreak_ is false, the summon record of system.player is used. Every
        /// forward character is processed, not only those with isSpAttack, and the loop stops after
        /// the first character whose target is 1, 5 or 6.
        /// </summary>
        bool isSummon_;
        /// <summary>
        /// Selects activeSkill data, but only when neither isBreak_ nor isSummon_ is set.
        /// </summary>
        bool isSkillAttack_;

        /// <summary>
        /// Only stores the three flags; they are read later, when the coroutine started in onStart
        /// reaches result.
        /// </summary>
        public SpecialBlowResult(Battle system, bool isBreak, bool isSummon, bool isSkillAttack)
            : base(system)
        {
            isBreak_ = isBreak;
            isSummon_ = isSummon;
            isSkillAttack_ = isSkillAttack;
        }

        protected override void onStart()
        {
            // Clears leftover hit damage on every enemy character before any new effect is
            // applied.
            foreach (CharacterObject c in system.enemyCharacters)
            {
                c.clearHitDamage();
            }
            // Resets the player's attack scale before result runs; summon attack effects then set
            // fresh per-character values through setSpecialBlowAttackScale.
            system.player.clearAttackScale();
            // For a break blow the damage scale is cleared on every enemy, matching the all-enemy
            // scope of break effects; otherwise only the current target is cleared.
            if (isBreak_)
                foreach (Enemy e in system.enemies)
                    e.clearDamageScale();
            else
                system.targetEnemy.clearDamageScale();
            // The coroutine is started on system and runs across frames, which is how this state
            // advances while onUpdate stays empty.
            system.StartCoroutine(wait());
        }

        /// <summary>
        /// Left empty: all progress comes from the wait coroutine started in onStart.
        /// </summary>
        protected override void onUpdate()
        {
        }

        /// <summary>
        /// Keeps a recovery number on screen for 0.65 seconds of scaled time, then destroys it
        /// through system.DestoryObject. Callers start it without awaiting, so the flow continues
        /// while the number is visible.
        /// </summary>
        IEnumerator recoveryFontAnimate(GameObject fontRoot)
        {
            yield return new WaitForSeconds(0.65f);
            system.DestoryObject(fontRoot);
        }

        /// <summary>
        /// Counts 0.65 seconds down by Time.deltaTime, once per end of frame, then destroys the
        /// font root. Unlike the zoom coroutines, battleSpeed does not shorten this delay.
        /// </summary>
        IEnumerator damageFontAnimate(GameObject fontRoot)
        {
            float kTime = 0.65f;
            float time = kTime;
            while (time > 0)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            system.DestoryObject(fontRoot);
        }

        /// <summary>
        /// Processes the forward player characters one at a time, reading the chosen effect record
        /// and yielding through each animation so the effects play one after another rather than
        /// together.
        /// </summary>
        IEnumerator result()
        {
            // isArrive becomes true if any enemy has HP above zero. In a boss battle where every
            // enemy is at zero or below, the coroutine ends here and no effect is applied, though
            // absorption and zoomout still run from wait.
            bool isArrive = false;
            foreach (Enemy e in system.enemies)
                if (e.hp.current > 0)
                    isArrive = true;
            if (!isArrive && system.isBossBattle)
                yield break;
            // Each character gets its own isEffect flag and record. Characters that did not use a
            // special attack are skipped unless this is a summon.
            foreach (CharacterObject p in system.forardTargetPlayerCharacters())
            {
                // With isSummon_ set this test never skips, so every forward character reaches the
                // dispatch below until the summon break at the end of the loop.
                if (!p.isSpAttack && !isSummon_)
                    continue;
                bool isEffect = false;
                // The special blow record is read first as the default. Each array is read only at
                // index 1, and targetElementType is lowered by one, so a stored 3 is passed on as
                // 2.
                Kajitama kajitama = p.character.toKajitama();
                int target = kajitama.specialBlow.targetUnitType[1];
                int param = kajitama.specialBlow.targetParameter[1];
                int addType = kajitama.specialBlow.addType[1];
                int value = kajitama.specialBlow.addValue[1];
                int id = kajitama.specialBlow.id;
                int time = kajitama.specialBlow.time[1];
                int type = kajitama.specialBlow.targetElementType[1] - 1;
                // Priority is isBreak_, then isSummon_, then isSkillAttack_. If two flags are set,
                // only the first in that order supplies values. The summon record comes from
                // system.player, not from the character.
                if (isBreak_)
                {
                    target = kajitama.breakBlow.targetUnitType[1];
                    param = kajitama.breakBlow.targetParameter[1];
                    addType = kajitama.breakBlow.addType[1];
                    value = kajitama.breakBlow.addValue[1];
                    id = kajitama.breakBlow.id;
                    time = kajitama.breakBlow.time[1];
                    type = kajitama.breakBlow.targetElementType[1] - 1;
                }
                else if (isSummon_)
                {
                    target = system.player.summon.targetUnitType[1];
                    param = system.player.summon.targetParameter[1];
                    addType = system.player.summon.addType[1];
                    value = system.player.summon.addValue[1];
                    id = system.player.summon.id;
                    time = system.player.summon.time[1];
                    type = system.player.summon.targetElementType[1] - 1;
                }
                else if (isSkillAttack_)
                {
                    target = kajitama.activeSkill.targetUnitType[1];
                    param = kajitama.activeSkill.targetParameter[1];
                    addType = kajitama.activeSkill.addType[1];
                    value = kajitama.activeSkill.addValue[1];
                    id = kajitama.activeSkill.id;
                    time = kajitama.activeSkill.time[1];
                    type = kajitama.activeSkill.targetElementType[1] - 1;
                }
                // Dispatch on target unit type. Target 0 does nothing, and an unlisted target also
                // does nothing, but both still reach the summon break check at the end of the
                // loop.
                if (target == 0) //なし
                {
                }
                else if (target == 4) //自分
                {
                    // Needs both param 3 and addType 3. The scale is value/100, so value 120 gives
                    // 1.2, and ctb.updateSpeed receives it for this character only.
                    if (param == 3 && addType == 3) //素早さを％で変動
                    {
                        yield return system.StartCoroutine(zoomin());
                        float speedScale = value * 0.01f;
                        isEffect = true;
                        // The effect is reparented under the character's sprite at local position
                        // 0,0,1 and unit scale, so it follows the sprite. Its Speed is matched to
                        // battleSpeed.
                        SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "other_bafu_status_up_spd_ssa");
                        effect.transform.parent = p.sprite.transform;
                        effect.transform.localPosition = new Vector3(0, 0, 1.0f);
                        effect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        effect.Speed = system.inspector.battleSpeed;
                        system.statusUpSe();
                        // statusUpAnimating is started but not awaited, so the banner runs
                        // alongside the one-second waitTime that follows.
                        system.StartCoroutine(system.statusUpAnimating("スピードアップ", true));
                        system.ctb.updateSpeed(p.character, speedScale);
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                    }
                    // Multiplies this character's speedBlowHealValue by value/100. Repeated use
                    // compounds: value 150 applied twice leaves 2.25 times the original.
                    if (param == 14 && addType == 3)//悪魔合体ゲージ回復速度(％)
                    {
                        yield return system.StartCoroutine(zoomin());
                        float healScale = value * 0.01f;
                        isEffect = true;
                        SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "other_bafu_status_up_ssa");
                        effect.transform.parent = p.sprite.transform;
                        effect.transform.localPosition = new Vector3(0, 0, 1.0f);
                        effect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        effect.Speed = system.inspector.battleSpeed;
                        system.statusUpSe();
                        system.StartCoroutine(system.statusUpAnimating("回復力アップ", true));
                        kajitama.speedBlowHealValue *= healScale;
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                    }
                    // Attack and critical changes on self apply only for summons; for other
                    // sources, params 2 and 19 on target 4 do nothing.
                    if (isSummon_)
                    {
                        if (param == 2)// 攻撃力を％で変動
                        {
                            if (addType == 3)
                            {
                                yield return system.StartCoroutine(zoomin());
                                system.statusUpSe();
                                system.StartCoroutine(system.statusUpAnimating("攻撃力アップ", true));
                                float attackScale = value * 0.01f;
                                // Passes value/100 to this character only; for example, value 130
                                // gives 1.3.
                                p.setSpecialBlowAttackScale(attackScale);
                                SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                                yield return system.StartCoroutine(system.waitTime(1.0f));
                            }
                        }
                        else if (param == 19 && addType == 3)// クリティカル発生率を％で変動
                        {
                            yield return system.StartCoroutine(zoomin());
                            system.statusUpSe();
                            system.StartCoroutine(system.statusUpAnimating("クリティカル率アップ", true));
                            float criticalScale = value * 0.01f;
                            // Critical scale is value/100 as well, applied only to the acting
                            // character p.
                            p.setCriticalScale(criticalScale);
                            SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                        }
                    }
                }
                else if (target == 5) //パネル
                {
                    // Panel multipliers use value/10 rather than value/100, so value 15 gives 1.5.
                    // The scale is passed with the lowered element type before any animation
                    // plays.
                    if (param == 16) // パネルタイプを毎ターン時攻撃力を強化
                    {
                        bool isUp = false;
                        float scale = value * 0.1f;
                        //効果発動しておく項目
                        system.setPanelAttackScaleOffsets(type, scale);
                        isUp = true;
                        if (isUp)
                        {
                            // For non-summon sources, a sprite effect is placed one unit above the
                            // acting sprite's local Z. Summons get only the sound and banner.
                            yield return system.StartCoroutine(zoomin());
                            if(!isSummon_){
                                SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                                Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                                effect.Speed = system.inspector.battleSpeed;
                            }
                            system.statusUpSe();
                            system.StartCoroutine(system.statusUpAnimating("パネル倍率上昇", true));
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                        }
                    }
                }
                else if (target == 6) // プレイヤーのシンボル位置(全員)
                {
                    // The heal is floor(kajitama.heal × value/100): heal 500 with value 30 gives
                    // 150. It is added once to the shared system.player HP, not once per
                    // character.
                    if (param == 1) // HPを％で回復
                    {
                        yield return system.StartCoroutine(zoomin());
                        float healScale = value * 0.01f;
                        int heal = Mathf.FloorToInt(kajitama.heal * healScale);
                        system.onSe("sse_0009.akb");
                        system.StartCoroutine(system.statusUpAnimating("HP回復", true));
                        // Recovery sprites sit at each forward character's position, 100 units
                        // lower in Z and at 70% of its scale. The number appears only over
                        // activePlayerCharacter.
                        foreach (CharacterObject f in system.forardTargetPlayerCharacters())
                        {
                            Vector3 position = f.sprite.transform.localPosition;
                            Vector3 scale = f.sprite.transform.localScale;
                            SsSprite effect = system.playEffect(system.inspector.playerRoot, "other_bafu_recovery_ssa", new Vector2(position.x, position.y), 1);
                            effect.transform.localPosition = new Vector3(position.x, position.y, position.z - 100);
                            effect.transform.localScale = scale * 0.7f;
                            effect.Speed = system.inspector.battleSpeed;
                        }
                        system.player.hp.heal(heal);
                        system.StartCoroutine(recoveryFontAnimate(system.CreateRecoveryFont(heal, system.activePlayerCharacter)));
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                        // After the heal has been applied, setDanagerEnabled(false) is called when
                        // isDanager reports false. When it still reports true, nothing changes.
                        if (!system.isDanager())
                            system.setDanagerEnabled(false);
                    }
                    else if (param == 22) // 回復量を固定値で変動
                    {
                        // value is passed as a fixed amount to healCost before the zoom starts, so
                        // the change is made ahead of any animation.
                        int addValue = value;
                        system.healCost(addValue);
                        yield return system.StartCoroutine(zoomin());
                        system.statusUpSe();

                        system.StartCoroutine(system.statusUpAnimating("コスト獲得", true));
                        SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                        Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                        effect.Speed = system.inspector.battleSpeed;
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                    }
                    else if (param == 11) // ダメージカット率を％で変動
                    {
                        // The damage cut scale value/100 is stored only on the acting character p,
                        // although the defence effect is drawn on every forward character.
                        float damageCutScale = value * 0.01f;
                        foreach (CharacterObject f in system.forardTargetPlayerCharacters())
                        {
                            SsSprite effect = system.playEffect(system.inspector.playerRoot, "other_bafu_status_up_def_ssa", new Vector2(0, 0), 1);
                            effect.transform.parent = f.sprite.transform;
                            effect.transform.localPosition = new Vector3(0, 0, 1.0f);
                            effect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            effect.Speed = system.inspector.battleSpeed;
                        }
                        // The cut is set before the zoom and banner, so it is already in place
                        // while the animation plays.
                        p.setDamageCutScale(damageCutScale);
                        yield return system.StartCoroutine(zoomin());
                        system.statusUpSe();
                        system.StartCoroutine(system.statusUpAnimating("防御力アップ", true));
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                    }
                }
                else if (target == 1) //プレイヤー全員
                {
                    // Effects are drawn on the forward characters, but ctb.updateSpeed is applied
                    // with the same scale to every character in getPlayerCharacters.
                    if (param == 3) // 素早さを％で変動
                    {
                        float speedScale = value * 0.01f;
                        yield return system.StartCoroutine(zoomin());
                        system.statusUpSe();
                        system.StartCoroutine(system.statusUpAnimating("スピードアップ", true));
                        foreach (CharacterObject f in system.forardTargetPlayerCharacters())
                        {
                            SsSprite effect = system.playEffect(system.inspector.playerRoot, "other_bafu_status_up_spd_ssa", new Vector2(0, 0), 1);
                            effect.transform.parent = f.sprite.transform;
                            effect.transform.localPosition = new Vector3(0, 0, 1.0f);
                            effect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            effect.Speed = system.inspector.battleSpeed;
                        }
                        foreach (CharacterObject f in system.getPlayerCharacters)
                        {
                            system.ctb.updateSpeed(f.character, speedScale);
                        }
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                    }
                    // Unlike the target 4 case, this multiplies speedBlowHealValue on every
                    // forward character rather than only on the acting one.
                    if (param == 14)// 悪魔合体ゲージ回復速度(％)
                    {
                        float speedScale = value * 0.01f;
                        yield return system.StartCoroutine(zoomin());
                        system.statusUpSe();
                        system.StartCoroutine(system.statusUpAnimating("回復力アップ", true));
                        foreach (CharacterObject f in system.forardTargetPlayerCharacters())
                        {
                            float healScale = value * 0.01f;
                            isEffect = true;
                            // The effect is created for p and then reparented under each f's
                            // sprite, so it ends up shown on f.
                            SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "other_bafu_status_up_ssa");
                            effect.transform.parent = f.sprite.transform;
                            effect.transform.localPosition = new Vector3(0, 0, 1.0f);
                            effect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            effect.Speed = system.inspector.battleSpeed;
                            // Each forward character's own gauge heal value is multiplied once:
                            // with value 120 each becomes 1.2 times its previous value.
                            f.character.toKajitama().speedBlowHealValue *= healScale;
                        }
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                    }
                    // Party-wide attack and critical changes apply only for summons, and each
                    // character in getPlayerCharacters receives value/100.
                    if (isSummon_)
                    {
                        if (param == 2)  // 攻撃力を％で変動
                        {
                            if (addType == 3)
                            {
                                yield return system.StartCoroutine(zoomin());
                                // p is marked through setisSpecialBlowEffect before the scales are
                                // handed to the whole party.
                                p.setisSpecialBlowEffect(true);
                                system.statusUpSe();
                                system.StartCoroutine(system.statusUpAnimating("攻撃力アップ", true));
                                foreach (CharacterObject f in system.getPlayerCharacters)
                                {
                                    float attackScale = value * 0.01f;
                                    f.setSpecialBlowAttackScale(attackScale);

                                    SsSprite effect = system.playBattleEffect(f, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                                }
                            }
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                        }
                        // Critical changes need addType 3 and give every character in
                        // getPlayerCharacters the same value/100 scale.
                        if (param == 19 && addType == 3)// クリティカル発生率を％で変動
                        {
                            yield return system.StartCoroutine(zoomin());
                            system.statusUpSe();
                            system.StartCoroutine(system.statusUpAnimating("クリティカル率アップ", true));
                            foreach (CharacterObject f in system.getPlayerCharacters)
                            {
                                float criticalScale = value * 0.01f;
                                f.setCriticalScale(criticalScale);

                                SsSprite effect = system.playBattleEffect(f, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                            }
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                        }
                    }
                }
                else if (target == 2) //敵全体
                {
                    // The enemy speed debuff runs only when time is -2 and addType is 3; any other
                    // combination does nothing here.
                    if (param == 3) // 素早さを％で変動
                    {
                        if (time == -2) //ターン
                        {
                            if (addType == 3)
                            {
                                // speedMultiplicationValue is multiplied rather than assigned, so
                                // debuffs stack: value 50 applied twice leaves 0.25 of the
                                // original multiplier.
                                float speedScale = value * 0.01f;
                                if (isBreak_)
                                {
                                    // Only enemies with HP above zero are affected. The first one
                                    // triggers the enemy zoom, sound and banner once; each
                                    // affected enemy then gets its own effect, ctb update and
                                    // half-second pause.
                                    foreach (CharacterObject e in system.enemyCharacters)
                                    {
                                        Enemy enemy = e.character.toEnemy();
                                        if (enemy.hp.current > 0)
                                        {
                                            if (!isEffect)
                                            {
                                                yield return system.StartCoroutine(zoominEnemy());
                                                system.statusDownSe();
                                                system.StartCoroutine(system.statusDownAnimating("スピードダウン", false));
                                            }
                                            isEffect = true;
                                            enemy.speedMultiplicationValue *= speedScale;
                                            SsSprite effect = system.playBattleEffect(e, system.inspector.enemyRoot, "other_debafu_status_down_spd_ssa");
                                            effect.Speed = system.inspector.battleSpeed;
                                            // After each speed change, ctb.bafuResult and
                                            // noticeIcons.update run so turn order and icons
                                            // reflect the new value before the next enemy is
                                            // handled.
                                            system.ctb.updateSpeed(e.character, speedScale);
                                            system.ctb.bafuResult();
                                            system.noticeIcons.update(system);
                                            yield return system.StartCoroutine(system.waitTime(0.5f));
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-break path: only system.targetEnemy is considered, with
                                    // the same steps as one pass of the loop above.
                                    Enemy enemy = system.targetEnemy;
                                    if (enemy.hp.current > 0)
                                    {
                                        if (!isEffect)
                                        {
                                            yield return system.StartCoroutine(zoominEnemy());
                                            system.statusDownSe();
                                            system.StartCoroutine(system.statusDownAnimating("スピードダウン", false));
                                        }
                                        isEffect = true;
                                        enemy.speedMultiplicationValue *= speedScale;
                                        SsSprite effect = system.playBattleEffect(system.targetEnemyCharacter, system.inspector.enemyRoot, "other_debafu_status_down_spd_ssa");
                                        effect.Speed = system.inspector.battleSpeed;
                                        system.ctb.updateSpeed(system.targetEnemyCharacter.character, speedScale);
                                        system.ctb.bafuResult();
                                        system.noticeIcons.update(system);
                                        yield return system.StartCoroutine(system.waitTime(0.5f));
                                    }

                                }
                                // One extra second is waited after all enemies are handled, but
                                // only when at least one was affected.
                                if (isEffect)
                                {
                                    yield return system.StartCoroutine(system.waitTime(1.0f));
                                }
                            }
                        }
                    }
                    else if (param == 26) // 即死効果
                    {
                        if (isBreak_)
                        {
                            // Each enemy not marked isBreakEnemy rolls separately. Integer
                            // Random.Range(0, 100) returns 0 to 99, so rand < value succeeds value
                            // percent of the time: always for 100 or more, never for 0 or less. An
                            // enemy with no HP still rolls but is left alone.
                            foreach (CharacterObject e in system.enemyCharacters)
                            {
                                Enemy enemy = e.character.toEnemy();
                                if (enemy.isBreakEnemy == false)
                                {
                                    int rand = Random.Range(0, 100);
                                    Debug.Log("rand:" + rand);
                                    if (rand < value && enemy.hp.current > 0)
                                    {
                                        // When the sprite's current animation name lacks "wait", a
                                        // single end of frame is waited before continuing; it does
                                        // not wait until the animation changes.
                                        if (e.sprite.Animation.name.IndexOf("wait") < 0)
                                        {
                                            yield return new WaitForEndOfFrame();
                                        }
                                        // The zoom, the three sounds and the banner play only for
                                        // the first enemy that succeeds for this character.
                                        if (!isEffect)
                                        {
                                            yield return system.StartCoroutine(zoominEnemy());
                                            isEffect = true;
                                            system.onSe("sse_0041.akb");
                                            system.onSe("sse_0014.akb");
                                            system.onSe("se_0005.akb");
                                            system.StartCoroutine(system.statusDownAnimating("致命の一撃", false));
                                        }

                                        // The effect depends on the acting character's weapon
                                        // category. Category 0 and any unlisted category use the
                                        // sword effect; 1 and 2 use their own.
                                        string effectName = "break_sword_sword_ssa";
                                        if (kajitama.weapon.data.weaponCategoryId_ == 0)
                                            effectName = "break_sword_sword_ssa";
                                        else if (kajitama.weapon.data.weaponCategoryId_ == 1)
                                            effectName = "break_dageki_dageki_ssa";
                                        else if (kajitama.weapon.data.weaponCategoryId_ == 2)
                                            effectName = "break_totu_totu_ssa";

                                        Vector3 position = e.sprite.transform.localPosition;
                                        Vector3 scale = e.sprite.transform.localScale;
                                        SsSprite effect = system.playEffect(system.inspector.enemyRoot, effectName, new Vector2(position.x, position.y), 1);
                                        effect.transform.localScale = scale;
                                        // The effect is fixed at Z -600 and scaled to match the
                                        // enemy sprite.
                                        Utility.setTransformZ(effect, -600.0f);
                                        effect.Speed = system.inspector.battleSpeed;
                                        // damageBoss is awaited first, and only then is HP reduced
                                        // by its current value, so the drop happens after that
                                        // coroutine finishes.
                                        yield return system.StartCoroutine(system.damageBoss(enemy, e, true));
                                        enemy.hp.damage(enemy.hp.current);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Non-break path: only the target enemy rolls, and a successful roll
                            // waits half a second before the animation check.
                            Enemy enemy = system.targetEnemy;
                            if (enemy.isBreakEnemy == false)
                            {

                                CharacterObject e = system.targetEnemyCharacter;
                                int rand = Random.Range(0, 100);
                                if (rand < value && enemy.hp.current > 0)
                                {
                                    yield return new WaitForSeconds(0.5f);
                                    if (e.sprite.Animation.name.IndexOf("wait") < 0)
                                    {
                                        yield return new WaitForEndOfFrame();
                                    }
                                    if (!isEffect)
                                    {
                                        yield return system.StartCoroutine(zoominEnemy());
                                        isEffect = true;
                                        system.onSe("sse_0041.akb");
                                        system.onSe("sse_0014.akb");
                                        system.onSe("se_0005.akb");
                                        system.StartCoroutine(system.statusDownAnimating("致命の一撃", false));
                                    }
                                    Vector3 position = e.sprite.transform.localPosition;
                                    Vector3 scale = e.sprite.transform.localScale;
                                    string effectName = "break_sword_sword_ssa";
                                    if (kajitama.weapon.data.weaponCategoryId_ == 0)
                                        effectName = "break_sword_sword_ssa";
                                    else if (kajitama.weapon.data.weaponCategoryId_ == 1)
                                        effectName = "break_dageki_dageki_ssa";
                                    else if (kajitama.weapon.data.weaponCategoryId_ == 2)
                                        effectName = "break_totu_totu_ssa";

                                    SsSprite effect = system.playEffect(system.inspector.enemyRoot, effectName, new Vector2(position.x, position.y), 1);
                                    effect.transform.localScale = scale;
                                    Utility.setTransformZ(effect, -600.0f);
                                    effect.Speed = system.inspector.battleSpeed;
                                    yield return system.StartCoroutine(system.damageBoss(enemy, e, true));
                                    enemy.hp.damage(enemy.hp.current);
                                }
                            }

                        }
                        // After a success, the state waits one second, resets isEffect and clears
                        // the special blow text through clearSpecialBolowText.
                        if (isEffect)
                        {
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                            isEffect = false;
                            system.clearSpecialBolowText();
                        }

                    }
                    else if (param == 11)
                    {
                        // For a summon whose targetUnitType[0] is 3, isBreak_ is forced true so
                        // the all-enemy path below runs. It is set to false again after this
                        // branch.
                        if(isSummon_ && system.player.summon.targetUnitType[0] == 3){
                            isBreak_ = true;
                        }
                        // Each living enemy is added once to p's sub-attack targets, with Contains
                        // preventing duplicates. The attack damage is set once after the loop, and
                        // only if some enemy was alive.
                        if (isBreak_)
                        {
                            foreach (CharacterObject e in system.enemyCharacters)
                            {
                                Enemy enemy = e.character.toEnemy();
                                if (enemy.hp.current > 0)
                                {
                                    isEffect = true;
                                    if (!p.subAttackTargets.Contains(e))
                                        p.addSubAttackTarget(e);
                                }
                            }
                            // Damage is ceil(attack × value/100) from the acting character's own
                            // attack: attack 333 with value 50 gives 166.5, rounded up to 167.
                            if (isEffect)
                                p.setAttackDamage(Mathf.CeilToInt(p.character.toKajitama().attack * value * 0.01f));
                        }
                        else
                        {
                            Enemy enemy = system.targetEnemy;
                            CharacterObject e = system.targetEnemyCharacter;
                            if (enemy.hp.current > 0)
                            {
                                isEffect = true;
                                if (!p.subAttackTargets.Contains(e))
                                    p.addSubAttackTarget(e);
                                p.setAttackDamage(Mathf.CeilToInt(p.character.toKajitama().attack * value * 0.01f));
                            }
                        }
                        // Ends the forced break scope. For a summon, isBreak_ becomes false
                        // whether or not it was forced above.
                        if (isSummon_)
                            isBreak_ = false;
                        // The banner and effect play only when at least one living enemy was added
                        // as a target.
                        if (isEffect)
                        {
                            yield return system.StartCoroutine(zoomin());
                            string name = "追撃効果アップ";
                            system.statusUpSe();
                            system.StartCoroutine(system.statusUpAnimating(name, true));
                            SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                            Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                            effect.Speed = system.inspector.battleSpeed;
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                        }
                    }
                    else if (param == 27)
                    {
                        if (isSummon_ && system.player.summon.targetUnitType[0] == 3)
                        {
                            isBreak_ = true;
                        }
                        // Same scope rule as param 11, but targets go to counterAttackTargets.
                        // setCounterAttackDamage is called for each living enemy with the same
                        // ceil(attack × value/100).
                        if (isBreak_)
                        {
                            foreach (CharacterObject e in system.enemyCharacters)
                            {
                                Enemy enemy = e.character.toEnemy();
                                if (enemy.hp.current > 0)
                                {
                                    isEffect = true;
                                    if (!p.counterAttackTargets.Contains(e))
                                        p.addCounterAttackTargets(e);
                                    p.setCounterAttackDamage(Mathf.CeilToInt(p.character.toKajitama().attack * value * 0.01f));
                                }
                            }
                        }
                        else
                        {
                            Enemy enemy = system.targetEnemy;
                            CharacterObject e = system.targetEnemyCharacter;
                            if (enemy.hp.current > 0)
                            {
                                isEffect = true;
                                if (!p.counterAttackTargets.Contains(e))
                                    p.addCounterAttackTargets(e);
                                p.setCounterAttackDamage(Mathf.CeilToInt(p.character.toKajitama().attack * value * 0.01f));
                            }
                        }
                        if (isSummon_)
                            isBreak_ = false;
                        if (isEffect)
                        {
                            yield return system.StartCoroutine(zoomin());
                            string name = "連動攻撃";
                            system.statusUpSe();
                            system.StartCoroutine(system.statusUpAnimating(name, true));
                            SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                            Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                            effect.Speed = system.inspector.battleSpeed;
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                        }
                    }
                    else if (param == 28)
                    {
                        // Shows the banner and effect without checking any enemy, then calls
                        // system.setActiveSkillUsed.
                        yield return system.StartCoroutine(zoomin());
                        string name = "再攻撃";
                        system.statusUpSe();
                        system.StartCoroutine(system.statusUpAnimating(name, true));
                        SsSprite effect = system.playBattleEffect(p, system.inspector.playerRoot, "skill_effect_knives_skill_ssa");
                        Utility.setTransformZ(effect, p.sprite.transform.localPosition.z + 1.0f);
                        effect.Speed = system.inspector.battleSpeed;
                        system.setActiveSkillUsed();
                        yield return system.StartCoroutine(system.waitTime(1.0f));
                    }
                    else if (param == 2) // 攻撃力を％で変動
                    {
                        // attackScale is value/100 and is assigned to playerSpAttackScale,
                        // replacing any earlier value instead of stacking; value 80 gives 0.8.
                        float attackScale = value * 0.01f;
                        if (isBreak_)
                        {
                            foreach (CharacterObject e in system.enemyCharacters)
                            {
                                Enemy enemy = e.character.toEnemy();
                                if (enemy.hp.current > 0)
                                {
                                    if (!isEffect)
                                    {
                                        // As with the speed debuff, the zoom and banner play once,
                                        // for the first living enemy, and each affected enemy adds
                                        // a half-second pause.
                                        yield return system.StartCoroutine(zoominEnemy());
                                        system.statusDownSe();
                                        system.StartCoroutine(system.statusDownAnimating("攻撃力ダウン", false));
                                    }
                                    isEffect = true;
                                    enemy.playerSpAttackScale = attackScale;
                                    SsSprite effect = system.playBattleEffect(e, system.inspector.enemyRoot, "other_debafu_status_down_atk_ssa");
                                    effect.Speed = system.inspector.battleSpeed;
                                    yield return system.StartCoroutine(system.waitTime(0.5f));
                                }
                            }
                        }
                        else
                        {
                            Enemy enemy = system.targetEnemy;
                            if (enemy.hp.current > 0)
                            {
                                if (!isEffect)
                                {
                                    yield return system.StartCoroutine(zoominEnemy());
                                    system.statusDownSe();
                                    system.StartCoroutine(system.statusDownAnimating("攻撃力ダウン", false));
                                }
                                isEffect = true;
                                enemy.playerSpAttackScale = attackScale;
                                SsSprite effect = system.playBattleEffect(system.targetEnemyCharacter, system.inspector.enemyRoot, "other_debafu_status_down_atk_ssa");
                                effect.Speed = system.inspector.battleSpeed;
                                yield return system.StartCoroutine(system.waitTime(0.5f));
                            }
                        }
                        if (isEffect)
                        {
                            yield return system.StartCoroutine(system.waitTime(1.0f));
                        }
                    }
                }

                // For summons the loop stops after the first character whose target is 1, 5 or 6.
                // Targets 0, 2 and 4 continue to the next forward character.
                if (isSummon_)
                    if (target == 1 || target == 5 || target == 6){
                        break;
                    }
            }
        }

        /// <summary>
        /// Sums AbsorptionHeal over the forward characters, ignoring zero and negative values, and
        /// applies the total once: values 30 and 45 give 75. Nothing plays when the sum is zero.
        /// </summary>
        IEnumerator absorption()
        {
            int heal = 0;
            foreach (CharacterObject p in system.forardTargetPlayerCharacters())
            {
                if (p.AbsorptionHeal > 0)
                    heal += p.AbsorptionHeal;
            }

            if (heal > 0)
            {
                yield return system.StartCoroutine(zoomin());
                system.onSe("sse_0009.akb");
                system.StartCoroutine(system.statusUpAnimating("HP吸収", true));
                // Recovery sprites are placed as in the HP heal of result. The total goes to
                // system.player HP, and the number is shown over activePlayerCharacter.
                foreach (CharacterObject f in system.forardTargetPlayerCharacters())
                {
                    Vector3 position = f.sprite.transform.localPosition;
                    Vector3 scale = f.sprite.transform.localScale;
                    SsSprite effect = system.playEffect(system.inspector.playerRoot, "other_bafu_recovery_ssa", new Vector2(position.x, position.y), 1);
                    effect.transform.localPosition = new Vector3(position.x, position.y, position.z - 100);
                    effect.transform.localScale = scale * 0.7f;
                    effect.Speed = system.inspector.battleSpeed;
                }
                system.player.hp.heal(heal);
                system.StartCoroutine(recoveryFontAnimate(system.CreateRecoveryFont(heal, system.activePlayerCharacter)));
                yield return system.StartCoroutine(system.waitTime(1.0f));
                // As after the HP heal in result, setDanagerEnabled(false) is called when
                // isDanager reports false.
                if (!system.isDanager())
                    system.setDanagerEnabled(false);
            }
        }
        /// <summary>
        /// Moves and scales rearRoot toward X -110, Y 90, scale 1.2 over 0.5 units of battle time.
        /// zoomin differs only by ending at X 10, and zoomout returns to X 0, Y 0, scale 1.0.
        /// </summary>
        IEnumerator zoominEnemy()
        {
            float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startScale =  system.inspector.rearRoot.transform.localScale.x;
            float endScale = 1.2f;
            float endPositionX = -110;
            float endPositionY = 90;
            float rearScale = startScale;

            float kTime = 0.5f;
            float time = kTime;
            // Only X is compared. If rearRoot already sits at the end X, the coroutine ends at
            // once without touching Y or scale, so consecutive zooms to the same side take no
            // time.
            if (startPositionX == endPositionX)
                yield break;
            while (time > 0)
            {
                // Each frame blends start and end as start × (1 − t) + end × t, so t = 0.5 between
                // scales 1.0 and 1.2 gives 1.1. The Z of scale and position is kept.
                float t = Easing.ease(Easing.time(time, kTime));
                rearScale = startScale - (startScale * t) + (endScale * t);
                rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
                rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                // Time runs down by deltaTime times battleSpeed, so a battleSpeed of 2 ends the
                // move in about 0.25 seconds.
                time -= Time.deltaTime * system.inspector.battleSpeed;
            }
            // Snaps to the exact end values after the loop, whatever t the last frame produced.
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
        }

        /// <summary>
        /// Player-side zoom used before buffs and heals: it ends at X 10 instead of -110 and
        /// otherwise matches zoominEnemy, including the X-only early exit.
        /// </summary>
        IEnumerator zoomin()
        {
            float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
            float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
            float startScale =  system.inspector.rearRoot.transform.localScale.x;
            float endScale = 1.2f;
            float endPositionX = 10;
            float endPositionY = 90;
            float rearScale = startScale;

            float kTime = 0.5f;
            float time = kTime;
            if (startPositionX == endPositionX)
                yield break;
            while (time > 0)
            {
                float t = Easing.ease(Easing.time(time, kTime));
                rearScale = startScale - (startScale * t) + (endScale * t);
                rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
                rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * system.inspector.battleSpeed;
            }
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
        }

        /// <summary>
        /// Returns rearRoot to position 0,0 and scale 1.0 with the same timing. It exits at once
        /// when X is already 0, for example when no zoom ran during result and absorption.
        /// </summary>
        IEnumerator zoomout()
        {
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
            if (startPositionX == endPositionX)
                yield break;
            while (time > 0)
            {
                float t = Easing.ease(Easing.time(time, kTime));
                rearScale = startScale - (startScale * t) + (endScale * t);
                rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
                rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);
                system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
                system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * system.inspector.battleSpeed;
            }
            system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
            system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
        }

        /// <summary>
        /// Each step is awaited in turn: moveFooter(false), effects, absorption heal, camera reset.
        /// changeState to EnemyDamage runs only after the camera has returned.
        /// </summary>
        IEnumerator wait()
        {
            yield return system.StartCoroutine(system.moveFooter(false));
            yield return system.StartCoroutine(result());
            yield return system.StartCoroutine(absorption());
            yield return system.StartCoroutine(zoomout());
            system.changeState(new EnemyDamage(system));
        }
    }
}
