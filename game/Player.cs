/*
 * Holds the battle-side state of the player's party: total HP, damage and attack multipliers per
 * zokusei and per motion, status-ailment flags and turn counters, resistances, reward boosts and
 * an optional summon. The battle constructor sizes and fills the multiplier arrays and, outside
 * tutorial quests, loads the party's summon data, icon and enemy. setKajitama must then be called
 * with the battle's CharacterObject list. It folds each source's passive skill into per-character
 * scales or into this object's fields, and builds hp_ and kajitamas_. Battle code afterwards
 * changes multipliers through the set* methods and restores them through the clear* methods.
 * takeWeapon, randomWeapon and weaponCount read the list that setKajitama filled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game
{
    namespace character
    {
        public class Player
        {
            /// <summary>
            /// Length of each per-zokusei array (damage, attack, resist, sp and critical); an index
            /// taken from skill data must stay below it.
            /// </summary>
            const int zokuseiMax = 3;
            /// <summary>
            /// Length of the per-motion attack and resist arrays; the DAMAGE_DOWN branch with a
            /// negative index walks all of them.
            /// </summary>
            const int motionMax = 18;

            /// <summary>
            /// Party HP, null until setKajitama builds it from the sum of each character's maxHP.
            /// </summary>
            common.ParameterValue<int, common.IntBasicArithmetic> hp_;

            Enemy summonEnemy_;
            Sprite summonIcon_;
            /// <summary>
            /// Master summon id read by the summon property; it stays 1 when the party has a summon
            /// beast but its beast record is not found.
            /// </summary>
            int summmonId_ = 1;
            bool isSummon_ = false;
            float damageScale_ = 1.0f;
            float[] zokuseiDamageScales_;
            float attackScale_ = 1.0f;
            float[] zokuseiAttackScales_;
            float[] zokuseiDamageResists_;
            float[] motionDamageResists_;
            /// <summary>
            /// Overall damage resist, set to 1.0 by the battle constructor and replaced, not
            /// multiplied, by a DAMAGE_DOWN skill that targets all elements.
            /// </summary>
            float damageResists_;
            float moneyBoostScale_ = 1.0f;
            float unitExpBoostScale_ = 1.0f;

            /// <summary>
            /// Filled by setKajitama with one entry per CharacterObject in list order; takeWeapon,
            /// randomWeapon and weaponCount read it.
            /// </summary>
            List<Kajitama> kajitamas_ = new List<Kajitama>();

            //状態異常
            bool isStone_ = false;
            /// <summary>
            /// The ailment flags and turn counters are written from outside through their
            /// properties; nothing in this class advances them.
            /// </summary>
            int stoneTurn_ = 0;
            bool isPoison_ = false;
            int poisonTurn_ = 0;
            
            /// <summary>
            /// These resists start at zero and change only by addition in setKajitama.
            /// </summary>
            int stoneResist_;
            int poisonResist_;
            int removeResist_;

            /// <summary>
            /// Integer sums of BONUS_DROP and BONUS_BREAK addValues, with no percentage conversion.
            /// </summary>
            int dropBoxBoostScale_;
            int breakBoxBoostScale_;

            /// <summary>
            /// Probabilities built as sums of addValue times 0.01 from NO_DAMAGE and NO_COST
            /// skills.
            /// </summary>
            float noDamageScale_;
            float noCostScale_;

            int startCost_;
            float surviveScale_;

            /// <summary>
            /// Set to the full HP total at the end of setKajitama, otherwise changed only through
            /// its property setter.
            /// </summary>
            int oldPlayerHp_ = 0;

            //속성 저항
            float poisonDamageScale_;

            /// <summary>
            /// Allocated with motionMax entries by the battle constructor; the parameterless
            /// constructor leaves every array null.
            /// </summary>
            float[] motionAttackScales_;
            /// <summary>
            /// Written from outside and reset to false by clearAttackScale.
            /// </summary>
            bool isLightDamage_ = false;
            /// <summary>
            /// SP boosts per zokusei and overall, stored as offsets from 100 percent: a skill
            /// addValue of 130 adds 0.3.
            /// </summary>
            float[] spBoosts_;
            float spBoost_;

            /// <summary>
            /// Same offset form as the SP boosts, filled by SP_ATK skills.
            /// </summary>
            float[] criticalBoosts_;
            float criticalBoost_;

            /// <summary>
            /// Leaves all arrays and hp_ null, so the array getters, the set* and clear* methods
            /// and setKajitama's array branches cannot be used on an instance made this way.
            /// </summary>
            public Player() {}

            /// <summary>
            /// Multiplier arrays start at 1.0, which is neutral for multiplication, and the boost
            /// arrays start at 0, which is neutral for addition, so later set* calls and skill
            /// effects compose from a neutral base.
            /// </summary>
            public Player(scene.battle2.Battle system)
            {
                zokuseiDamageScales_ = new float[zokuseiMax];
                zokuseiAttackScales_ = new float[zokuseiMax];
                zokuseiDamageResists_ = new float[zokuseiMax];
                damageResists_ = 1.0f;
                spBoosts_ = new float[zokuseiMax];
                criticalBoosts_ = new float[zokuseiMax];

                motionAttackScales_ = new float[motionMax];
                motionDamageResists_ = new float[motionMax];

                for(int i=0; i<zokuseiMax; i++)
                {
                    zokuseiDamageScales_[i] = 1.0f;
                    zokuseiAttackScales_[i] = 1.0f;
                    spBoosts_[i] = 0f;
                    criticalBoosts_[i] = 0f;
                    zokuseiDamageResists_[i] = 1.0f;
                }

                for (int i = 0; i < motionMax; i++)
                {
                    motionAttackScales_[i] = 1.0f;
                    motionDamageResists_[i] = 1.0f;
                }

                // The party index is read before the tutorial check but used only outside
                // tutorials, where the saved party's summon beast decides whether a summon is set
                // up.
                int index = game.data.PlayerParam.instance().GetUsePartyID();
                if (system.isTutorialQuest == false)
                {
                    game.data.PlayerPartyData partyData = game.data.PlayerParam.instance().GetParties()[index];

                    // A summon id of zero or below means no summon: isSummon_ stays false, and
                    // summonIcon_ and summonEnemy_ stay null.
                    long summonId = partyData.summonBeast_;
                    if (summonId > 0)
                    {
                        isSummon_ = true;

                        // When the beast record exists, its beastId keys the master summon table,
                        // and that entry's id becomes summmonId_, which the summon property reads
                        // just below.
                        game.data.SummonBeastData summoBeastdData = game.data.PlayerParam.instance().getSummonBeast(summonId);
                        // Skips the master lookup when the summon beast record is missing.
                        if(summoBeastdData != null)
                        {
                            game.data.SummonData summonData = game.data.MasterParam.instance().GetMasterSummonData()[summoBeastdData.beastId];
                            summmonId_ = summonData.id;
                        }
                        // The enemy id is the first entry of the summon's targetElementType, found
                        // through the summon property by summmonId_.
                        int enemyId = this.summon.targetElementType[0];

                        int texture = game.data.MasterParam.instance().GetMasterEnemyData()[enemyId].texture_;

                        // The texture number is zero-padded to four digits, so texture 7 gives
                        // textures/chara/summon_icon/summon_0007.
                        string filePath = "textures/chara/summon_icon/summon_" + string.Format("{0:0000}", texture);
                        Texture2D texture2D = system.createSceneTexture2d(128, filePath, "summonIcon");
                        Rect rect = new Rect(0, 0, 128, 128);
                        // The sprite covers the whole 128 by 128 texture, with pivot Vector2.zero
                        // and 100 passed as the last argument.
                        summonIcon_ = system.createSprite(texture2D, rect, Vector2.zero, 100.0f);
                        // A separate Enemy is built from the same id so battle code can read the
                        // summon as enemy data through summonEnemy.
                        summonEnemy_ = new Enemy(enemyId);
                        summonEnemy_.createIconSprite();
                    }
                }
            }

            //데미지 배율
            public float noDamageScale
            {
                // Accumulated by NO_DAMAGE skills as addValue times 0.01, so two skills of 10 give
                // 0.2.
                get { return noDamageScale_;}
            }

            public float noCostScale
            {
                get { return noCostScale_; }
            }

            //SP배율
            public float[] spBoosts
            {
                get { return spBoosts_; }
            }

            public float spBoost
            {
                get { return spBoost_; }
            }

            //크리티컬 확률
            public float[] criticalBoosts
            {
                get { return criticalBoosts_; }
            }

            public float criticalBoost
            {
                get { return criticalBoost_; }
            }

            //속성 데미지배율
            public float[] zokuseiDamageScales
            {
                get { return zokuseiDamageScales_; }
            }

            //데미지 저항
            public float damageResists
            {
                // Neutral value is 1.0; it becomes 0.8 after a DAMAGE_DOWN skill with addValue 80
                // that targets all elements.
                get { return damageResists_; }
            }

            //데미지배율
            public float damageScale
            {
                get { return damageScale_; }
            }

            //속성 공격 배율
            public float[] zokuseiAttackScales
            {
                get { return zokuseiAttackScales_; }
            }

            public float[] motionAttackScales
            {
                get { return motionAttackScales_; }
            }

            public float[] motionDamageResists
            {
                get { return motionDamageResists_; }
            }

            //속성 데미지저항
            public float[] zokuseiDamageResists
            {
                get { return zokuseiDamageResists_; }
            }

            //공격 배율
            public float attackScale
            {
                get { return attackScale_; }
            }

            //생존율
            public float surviveScale
            {
                // Starts at 0 and grows by addValue times 0.01 for each SURVIVE_UP skill.
                get { return surviveScale_; }
            }

            //복귀실 체력
            public int oldPlayerHp
            {
                // Writable so battle code can store an HP value to return to; setKajitama
                // overwrites it with the full total.
                get { return oldPlayerHp_; }
                set { oldPlayerHp_ = value; }
            }

            //마비 저항력
            public int stoneResist
            {
                get { return stoneResist_;}
            }

            //독저항력
            public int poisonResist
            {
                get { return poisonResist_; }
            }

            //상태이상치료 저항력
            public int removeResist
            {
                get { return removeResist_; }
            }

            public float moneyBoostScale
            {
                // Starts at 1.0 and adds addValue times 0.01 per BONUS_GOLD skill, so addValue 50
                // yields 1.5.
                get { return moneyBoostScale_; }
            }

            public float unitExpBoostScale
            {
                get { return unitExpBoostScale_; }
            }

            public int dropBoxBoostScale
            {
                get { return dropBoxBoostScale_; }
            }

            public int breakBoxBoostScale
            {
                get { return breakBoxBoostScale_; }
            }

            //마비상태
            public bool isStone
            {
                get { return isStone_; }
                set { isStone_ = value; }
            }

            //마비턴
            public int stoneTurn
            {
                get { return stoneTurn_; }
                set { stoneTurn_ = value; }
            }

            //독상태
            public bool isPoison
            {
                get { return isPoison_;}
                set { isPoison_ = value;}
            }

            //독턴
            public int poisonTurn
            {
                get { return poisonTurn_; }
                set { poisonTurn_ = value; }
            }

            public int startCost
            {
                // Sum of START_COST_UP addValues, zero when no source carries that skill.
                get { return startCost_; }
            }

            //독속성 데미지배율
            public float poisonDamageScale
            {
                get { return poisonDamageScale_; }
                set { poisonDamageScale_ = value; }
            }

            public bool isLightDamage
            {
                get { return isLightDamage_; }
                set { isLightDamage_ = value; }
            }

            //소환수아이콘
            public Sprite summonIcon()
            {
                // Null when the party has no summon or the quest is a tutorial.
                return summonIcon_;
            }

            //속성 대미지배율 설정
            public void setZokuseiDamageScale(int index, float value)
            {
                // Multiplies rather than assigns, so repeated calls compound: 1.5 followed by 2
                // gives 3, until clearDamageScale runs.
                this.zokuseiDamageScales[index] *= value;
            }

            //대미지 배율 설정
            public void setDamageScale(float value)
            {
                this.damageScale_ *= value;
            }

            public void setZokuseiAttackScale(int index, float value)
            {
                // Compounds into one zokusei attack entry; index must be below zokuseiMax.
                zokuseiAttackScales_[index] *= value;
            }

            public void setAttackScale(float value)
            {
                attackScale_ *= value;
            }

            public void setMotionAttackScale(int index, float value)
            {
                // Compounds into one motion entry; index must be below motionMax.
                motionAttackScales_[index] *= value;
            }

            //대미지 배율 리셋
            public void clearDamageScale()
            {
                // Resets only what setZokuseiDamageScale and setDamageScale write; the
                // skill-driven resist arrays and damageResists_ keep their values.
                damageScale_ = 1f;
                for(int i = 0; i < zokuseiMax; ++i)
                {
                    zokuseiDamageScales_[i] = 1f;
                }
            }

            //공격 배율 리셋
            public void clearAttackScale()
            {
                // Undoes every set*AttackScale call by restoring attackScale_ and each zokusei and
                // motion attack multiplier to 1.
                attackScale_ = 1.0f;
                for (int i = 0; i < zokuseiMax; ++i)
                {
                    zokuseiAttackScales_[i] = 1;
                }

                for(int i=0; i<motionMax; ++i)
                {
                    motionAttackScales_[i] = 1f;
                }
                isLightDamage_ = false;
            }

            /// <summary>
            /// 보유 무기 중에서 랜덤으로 돌림
            /// </summary>
            static Weapon getRandomWeapon()
            {
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Count-1 can be picked.
                return game.data.PlayerParam.instance().GetWeapons()[Random.Range(0, game.data.PlayerParam.instance().GetWeapons().Count)];
            }

            /// <summary>
            /// 소환수 주술
            /// </summary>
            public game.data.SummonData summon
            {
                // Looks up summmonId_ in the master summon table; when the id is absent, result
                // keeps the default value of its type.
                get {
                    game.data.SummonData result;
                    if (!game.data.MasterParam.instance().GetMasterSummonData().TryGetValue(summmonId_, out result))
                    {
                        game.data.MasterParam.instance().GetMasterSummonData().TryGetValue(summmonId_, out result);
                    }       
                    return result;
                }
            }

            /// <summary>
            /// 소환수 참조용 에너미 정보
            /// </summary>
            public Enemy summonEnemy
            {
                // Null unless the constructor found a summon.
                get { return summonEnemy_; }
            }

            /// <summary>
            /// 장착한 가지타마를 사용중인 캐릭터 데이터에 적용
            /// </summary>
            /// <param name="character">CharacterObject 리스트</param>
            public void setKajitama(List<scene.battle2.CharacterObject> character)
            {
                // Skill sources are the first character and, with a non-guest active friend, the
                // last one; every character in the list can receive their effects.
                List<Kajitama> kajitamas = new List<Kajitama>();
                kajitamas.Add(character[0].character.toKajitama());
                if (game.data.PlayerParam.instance().activeFriend != null && game.data.PlayerParam.instance().activeFriend.isGuest == false)
                {
                    //서포트 캐릭터는 배열의 마지막에 카운트에 들어가니까.
                    kajitamas.Add(character[character.Count-1].character.toKajitama());
                }
                    
                // Each source applies one passive skill, read from index 0 of its targetParameter,
                // targetElementType, originElementType and addValue arrays.
                foreach(Kajitama k in kajitamas) {
                    Kajitama kajitama = k;

                    int magnitudeValue = kajitama.passiveSkill.targetParameter[0];//실행할 영향타입
                    // Subtracting 1 turns a stored 0 into -1, which the branches below treat as
                    // targeting everything; a stored 1 becomes index 0.
                    int elerebelValue = kajitama.passiveSkill.targetElementType[0]-1;//스킬대상 속성무기(속성 혹은 무기)
                    // Decides whether elerebelValue is compared with the weapon's category
                    // (ELEMENT) or with its weaponTypeId_ minus 1.
                    int originElerebelValue = kajitama.passiveSkill.originElementType[0];

                    int addValue = kajitama.passiveSkill.addValue[0];//올릴 수치

                                                                    
                    //HP
                    if (magnitudeValue == (int)eEffectTarget.HP)
                    {
                        // HP, DAMAGE_UP, SPEED and HEAL share one pattern: each character whose
                        // weapon matches, or every character when elerebelValue is negative, has
                        // that passive scale multiplied by addValue times 0.01.
                        foreach (var v in character)
                        {
                            Kajitama chara = v.character.toKajitama();
                            // addValue is a percentage of the current scale: 120 multiplies by
                            // 1.2, 80 by 0.8.
                            float scale = addValue * 0.01f;
                            //-1이 아닌 모든 속성
                            
                            if(elerebelValue < 0)
                            {
                                chara.passiveHpScale *= scale;
                            }
                            else
                            {
                                if (originElerebelValue == (int)eMasterTextType.ELEMENT)
                                {
                                    if ((int)chara.weapon.weaponCategory == elerebelValue)
                                    {
                                        chara.passiveHpScale *= scale;
                                    }
                                }
                                else
                                {
                                    // weaponTypeId_ is shifted down by 1 like elerebelValue, so
                                    // both sides of the comparison are zero-based.
                                    int id = chara.weapon.data.weaponTypeId_ - 1;
                                    if (id == elerebelValue)
                                    {
                                        chara.passiveHpScale *= scale;
                                    }
                                }
                            }

                            

                        }
                    }
                    //대미지배율
                    else if (magnitudeValue == (int)eEffectTarget.DAMAGE_UP)
                    {

                        foreach (var v in character)
                        {
                            Kajitama chara = v.character.toKajitama();
                            float scale = addValue * 0.01f;
                            //-1이 아닌 모든 속성
                            if (elerebelValue < 0)
                            {
                                chara.passiveAttackScale *= scale;
                            }
                            else
                            {

                                if (originElerebelValue == (int)eMasterTextType.ELEMENT)
                                {
                                    if ((int)chara.weapon.weaponCategory == elerebelValue)
                                    {
                                        chara.passiveAttackScale *= scale;
                                    }
                                }
                                else
                                {
                                    int id = chara.weapon.data.weaponTypeId_ - 1;
                                    if (id == elerebelValue)
                                    {
                                        chara.passiveAttackScale *= scale;
                                    }
                                }
                            }
                        }
                    }
                    //스피드
                    else if (magnitudeValue == (int)eEffectTarget.SPEED)
                    {

                        foreach (var v in character)
                        {
                            Kajitama chara = v.character.toKajitama();
                            float scale = addValue * 0.01f;
                            if (elerebelValue < 0)
                            {
                                chara.passiveSpeedScale *= scale;
                            }
                            else
                            {
                                if (originElerebelValue == (int)eMasterTextType.ELEMENT)
                                {
                                    if ((int)chara.weapon.weaponCategory == elerebelValue)
                                    {
                                        chara.passiveSpeedScale *= scale;
                                    }
                                }
                                else
                                {
                                    int id = chara.weapon.data.weaponTypeId_ - 1;
                                    if (id == elerebelValue)
                                    {
                                        chara.passiveSpeedScale *= scale;
                                    }
                                }
                            }
                        }
                        
                    }
                    //힐량
                    else if (magnitudeValue == (int)eEffectTarget.HEAL)
                    {
                        foreach (var v in character)
                        {
                            Kajitama chara = v.character.toKajitama();
                            float scale = addValue * 0.01f;
                            if (elerebelValue < 0)
                            {
                                chara.passiveHealScale *= scale;
                            }
                            else
                            {
                                if (originElerebelValue == (int)eMasterTextType.ELEMENT)
                                {
                                    if ((int)chara.weapon.weaponCategory == elerebelValue)
                                    {
                                        chara.passiveHealScale *= scale;
                                    }
                                }
                                else
                                {
                                    int id = chara.weapon.data.weaponTypeId_ - 1;
                                    if (id == elerebelValue)
                                    {
                                        chara.passiveHealScale *= scale;
                                    }
                                }
                            }
                        }
                        
                    }
                    //독 저항
                    else if (magnitudeValue == (int)eEffectTarget.POISON_RESIST)
                    {
                        // The resist branches add addValue as it is, so values from leader and
                        // support stack by sum.
                        poisonResist_ += addValue;
                    }
                    //마비 저항
                    else if (magnitudeValue == (int)eEffectTarget.PARALYSIS_RESIST)
                    {
                        stoneResist_ += addValue;
                    }
                    //상태이상해제 저항력.
                    else if (magnitudeValue == (int)eEffectTarget.CURE_RESIST)
                    {
                        removeResist_ += addValue;
                    }
                    //돈 보너스 배율
                    else if (magnitudeValue == (int)eEffectTarget.BONUS_GOLD)
                    {
                        float scale = addValue * 0.01f;
                        moneyBoostScale_ += scale;
                    }
                    //서번트핏 경험치 보너스 배율
                    else if (magnitudeValue == (int)eEffectTarget.BONUS_SERVANT_FIT)
                    {
                        float scale = addValue * 0.01f;
                        // addValue 20 raises the experience boost from its base of 1.0 to 1.2.
                        unitExpBoostScale_ += scale;
                    }
                    //시작 코스트 추가.
                    else if (magnitudeValue == (int)eEffectTarget.START_COST_UP)
                    {
                        startCost_ += addValue;
                    }
                    //생존율 상승
                    else if (magnitudeValue == (int)eEffectTarget.SURVIVE_UP)
                    {
                        float scale = addValue * 0.01f;
                        surviveScale_ += scale;
                    }
                    //sp HPとATTACKのダメージ
                    else if (magnitudeValue == (int)eEffectTarget.SP_BOOST)
                    {
                        // Stored as an offset from 100: addValue 150 adds 0.5, and addValue 100
                        // adds nothing.
                        float spScale = (addValue - 100) * 0.01f;
                        // A non-negative elerebelValue selects one zokusei slot, which must be
                        // below zokuseiMax; a negative value changes the overall spBoost_ instead.
                        if(elerebelValue >= 0) { spBoosts_[elerebelValue] += spScale; }
                        else { spBoost_ += spScale; }
                    }
                    //스킬 발동 확률 상승
                    else if (magnitudeValue == (int)eEffectTarget.SP_ATK)
                    {
                        float spScale = (addValue - 100) * 0.01f;
                        if (elerebelValue >= 0) { criticalBoosts_[elerebelValue] += spScale; }
                        else { criticalBoost_ += spScale; }
                    }
                    //데미지 감소
                    else if (magnitudeValue == (int)eEffectTarget.DAMAGE_DOWN)
                    {
                        // DAMAGE_DOWN reads a second targetElementType entry to choose between the
                        // zokusei table and the motion table.
                        int plusAttackType = kajitama.passiveSkill.targetElementType[1];
                        float resistValue = addValue * 0.01f;

                        if (plusAttackType == (int)eMasterTextType.ELEMENT)
                        {
                            if (elerebelValue < 0)
                            {
                                // Assignment means the last all-element DAMAGE_DOWN source decides
                                // the value, while the per-zokusei and per-motion cases multiply,
                                // so 0.8 twice gives 0.64.
                                damageResists_ = resistValue;
                            }
                            else
                            {
                                zokuseiDamageResists_[elerebelValue] *= resistValue;
                            }
                        }
                        else
                        {
                            // Here elerebelValue indexes the motion table, which is sized by
                            // motionMax. A -1 ("all") value applies to every motion.
                            if (elerebelValue < 0)
                            {
                                for (int i = 0; i < motionMax; i++) { motionDamageResists_[i] *= resistValue; }
                            }
                            else
                            {
                                // The index must be below motionMax.
                                motionDamageResists_[elerebelValue] *= resistValue;
                            }
                        }
                    }
                    //드롭 보너스
                    else if (magnitudeValue == (int)eEffectTarget.BONUS_DROP)
                    {
                        dropBoxBoostScale_ += addValue;
                    }
                    //브레이크 보너스
                    else if (magnitudeValue == (int)eEffectTarget.BONUS_BREAK)
                    {
                        breakBoxBoostScale_ += addValue;
                    }
                    //데미지 없이 이길 확률
                    else if (magnitudeValue == (int)eEffectTarget.NO_DAMAGE)
                    {
                        float resistValue = addValue * 0.01f;
                        noDamageScale_ += resistValue;
                    }
                    //코스트 소비 없이 이길 확률
                    else if (magnitudeValue == (int)eEffectTarget.NO_COST)
                    {
                        float resistValue = addValue * 0.01f;
                        noCostScale_ += resistValue;
                    }
                }
                
                //hp
                int hp = 0;
                // Runs after the skill loop and sums maxHP over every CharacterObject, not only
                // the skill sources.
                foreach (var v in character)
                {
                    Kajitama kajitama = v.character.toKajitama();
                    // kajitamas_ is appended to and never cleared here, so a second setKajitama
                    // call adds a second set of entries, just as the additive fields keep growing.
                    kajitamas_.Add(kajitama);
                    hp += kajitama.maxHP;
                }
                // hp_ is replaced by a new ParameterValue holding the total; for example, three
                // characters with 1000, 1200 and 800 maxHP give 3000.
                hp_ = new common.ParameterValue<int,common.IntBasicArithmetic>(hp);
                oldPlayerHp_ = hp;
            }

            public Kajitama takeKajitama(int no)
            {
                // Delegates to PlayerParam, so the number refers to PlayerParam's data, not to
                // kajitamas_.
                return game.data.PlayerParam.instance().takeKajitama(no);
            }

            public int kajitamaMax()
            {
                // Counts PlayerParam's GetDolls list, independent of the party passed to
                // setKajitama.
                return game.data.PlayerParam.instance().GetDolls().Count;
            }

            public Weapon takeWeapon(int no) {
                // no indexes kajitamas_, so only 0 to weaponCount-1 are valid, and only after
                // setKajitama.
                return kajitamas_[no].weapon;
            }

            public WeaponKind randomWeapon()
            {
                // The pool starts with each distinct weapon kind the party holds.
                List<WeaponKind> kinds = new List<WeaponKind>();
                foreach(var v in kajitamas_)
                {
                    if( kinds.Contains(v.weapon.kind) == false)
                    {
                        kinds.Add(v.weapon.kind);
                    }
                }
                // The bound is the pool size before the loop, so 5 minus that size random draws
                // happen, each kept only if new; with two party kinds the pool ends with two to
                // five kinds.
                for(int i = kinds.Count; i < 5; i++)
                {
                    WeaponKind kind = WeaponKindOperator.random();
                    if(kinds.Contains(kind) == false)
                    {
                        kinds.Add(kind);
                    }
                }
                // The pool is never empty: with no party weapons the first draw is always added.
                // Random.Range excludes kinds.Count, so each pool entry is equally likely.
                return kinds[Random.Range(0, kinds.Count)];
            }

            public int weaponCount
            {
                // Zero before setKajitama has run.
                get { return kajitamas_.Count; }
            }

            public common.ParameterValue<int, common.IntBasicArithmetic> hp
            {
                get { return hp_; }
            }
            public bool isSummon
            {
                // True only when the saved party's summon beast id was above zero and the quest
                // was not a tutorial.
                get {  return isSummon_; }
            }
        }
    }
}
