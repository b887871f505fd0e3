/*
 * Holds the data side of the battle scene class. It defines fixed layout tables for the panel grid
 * and for player and enemy placement, a large set of per-battle state fields, and accessors that
 * expose that state. The sound helpers build a cue path or a volume from the saved settings and
 * pass it to crossFadeBGM or playBattleSe. onBGM alternates between two BGM ports so each new
 * track crossfades out of the one currently playing. Panel attack scale offsets add up per index,
 * rounded to two decimals, until clearPanelAttackScaleOffsets resets the first three slots.
 * Copy-panel categories, sort-panel categories, raid part breaks, part damage and boss damage are
 * collected into lists and counters that the accessors return.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using game.common;
using game.save;

namespace game
{
    namespace scene
    {
        namespace battle2
        {
            // The scene file's root holds the TouchSystem that SceneBase.touch reads.
            [RequireComponent(typeof(lib.input.TouchSystem))]
            public partial class Battle : SceneBase<Battle>
            {
                /// <summary>
                /// Name that identifies this scene, converted from a string by SceneName's explicit
                /// cast. It is static, so it can be read without a Battle instance.
                /// </summary>
                public static readonly game.common.SceneName moniker = (game.common.SceneName)"battle2main";
                /// <summary>
                /// This field and the two below are serialized, so their values come from the Unity
                /// Inspector. Each has a getter-only property, so outside code can read the
                /// reference but cannot replace it.
                /// </summary>
                [SerializeField]
                private game.scene.battle2.BattleUnityParameters inspector_;
                [SerializeField]
                private game.scene.battle2.UnitParameters unitParameter_;
                [SerializeField]
                private game.scene.battle2.PauseMenuParameters pauseParameter_;
                /// <summary>
                /// The grid is kWidth columns by kHeight rows, which matches the 6 by 4 panels_
                /// array. 6 times 4 gives 24, which is the capacity given to panelObjects_.
                /// </summary>
                public const int kWidth = 6;
                public const int kHeight = 4;
                public const int kPanelSize = 110;
                private const int kAreaWidth = 620;
                private const int kAreaHeight = 400;
                /// <summary>
                /// Eight rows of four horizontal scale factors, each row mirror-symmetric (row 7 is
                /// 0.5, 2, 2, 0.5). panelScaleY also has eight rows, so a row index that is valid
                /// here is valid there too.
                /// </summary>
                public static readonly float[][] panelScaleX = new float[][]
                {
                    new float[]{ 1f, 1.2f, 1.2f, 1f },
                    new float[]{ 1.2f, 1f, 1f, 1.2f },
                    new float[]{ 1f, 1.2f, 1.2f, 1f },
                    new float[]{ 1.2f, 1f, 1f, 1.2f },
                    new float[]{ 1f, 1.2f, 1.2f, 1f },
                    new float[]{ 1.5f, 1f, 1f, 1.5f },
                    new float[]{ 1f, 1f, 1f, 1f },
                    new float[]{ 0.5f, 2f, 2f, 0.5f }
                };
                /// <summary>
                /// Eight rows of five vertical scale factors. Rows 0 and 1 rise from 1 to 2, rows 2
                /// and 3 run the same values in reverse, and rows 4, 5 and 7 are symmetric about
                /// the middle entry.
                /// </summary>
                public static readonly float[][] panelScaleY = new float[][]
                {
                    new float[]{ 1f, 1.1f, 1.2f, 1.5f, 2f },
                    new float[]{ 1f, 1.1f, 1.2f, 1.5f, 2f },
                    new float[]{ 2f, 1.5f, 1.2f, 1.1f, 1f },
                    new float[]{ 2f, 1.5f, 1.2f, 1.1f, 1f },
                    new float[]{ 1f, 1.3f, 2.2f, 1.3f, 1f },
                    new float[]{ 1.6f, 1.3f, 1f, 1.3f, 1.6f },
                    new float[]{ 1f, 1f, 1f, 1f, 1f },
                    new float[]{ 0.2f, 1.5f, 2.5f, 1.5f, 0.2f }
                };
                /// <summary>
                /// Six positions, the same count as playerScales, so index i in one lines up with
                /// index i in the other. Entries 3 to 5 share their y and z values with
                /// playerBackWardCoords.
                /// </summary>
                public static readonly UnityEngine.Vector3[] playerCoords = new UnityEngine.Vector3[]
                {
                    new UnityEngine.Vector3(-31f, 1072f, -50f),
                    new UnityEngine.Vector3(-39f, 619f, -40f),
                    new UnityEngine.Vector3(101f, 389f, -30f),
                    new UnityEngine.Vector3(-997f, 329f, -25f),
                    new UnityEngine.Vector3(-1159f, 792f, -45f),
                    new UnityEngine.Vector3(-1300f, 556f, -35f)
                };
                /// <summary>
                /// Three positions, matching the three entries of playerSpScales.
                /// </summary>
                public static readonly UnityEngine.Vector3[] playerSpCoords = new UnityEngine.Vector3[]
                {
                    new UnityEngine.Vector3(210f, 490f, -30f),
                    new UnityEngine.Vector3(77f, 611f, -40f),
                    new UnityEngine.Vector3(250f, 770f, -50f)
                };
                /// <summary>
                /// Each entry is the matching playerCoords entry 3 to 5 moved 800 units along x,
                /// with y and z unchanged. For example, -997 plus 800 gives -197, and -1159 plus
                /// 800 gives -359. If you edit one table, keep the other in step.
                /// </summary>
                public static readonly UnityEngine.Vector3[] playerBackWardCoords = new UnityEngine.Vector3[]
                {
                    new UnityEngine.Vector3(-197f, 329f, -25f),
                    new UnityEngine.Vector3(-359f, 792f, -45f),
                    new UnityEngine.Vector3(-500f, 556f, -35f)
                };
                /// <summary>
                /// Indexed in parallel with playerCoords, so the two arrays must stay the same
                /// length.
                /// </summary>
                public static readonly float[] playerScales = new float[]{ 2.4f, 1.7f, 1.3f, 1.25f, 1.9f, 1.65f };
                public static readonly float[] playerSpScales = new float[]{ 1.55f, 1.6f, 1.65f };
                /// <summary>
                /// Jagged table in which row n holds n plus 1 positions, so the row is chosen by
                /// enemy count minus one. Three enemies use row 2 and its three positions. Only
                /// counts from one to three are covered.
                /// </summary>
                public static readonly UnityEngine.Vector3[][] enemyCoords = new UnityEngine.Vector3[][]
                {
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(913f, 650f, -40f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(971f, 868f, -50f), new UnityEngine.Vector3(864f, 463f, -40f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(1009f, 1035f, -50f), new UnityEngine.Vector3(956f, 619f, -40f), new UnityEngine.Vector3(822f, 389f, -30f) }
                };
                /// <summary>
                /// Same shape as enemyCoords: row n holds n plus 1 uniform scale vectors, and each
                /// vector repeats one factor on all three axes. Row 2, for example, scales its
                /// slots by 1.4, 1 and 0.8.
                /// </summary>
                public static readonly UnityEngine.Vector3[][] enemyScale = new UnityEngine.Vector3[][]
                {
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(1f, 1f, 1f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(1.23f, 1.23f, 1.23f), new UnityEngine.Vector3(0.85f, 0.85f, 0.85f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(1.4f, 1.4f, 1.4f), new UnityEngine.Vector3(1f, 1f, 1f), new UnityEngine.Vector3(0.8f, 0.8f, 0.8f) }
                };
                /// <summary>
                /// Same one-two-three shape as enemyCoords, so an enemy count and slot that are
                /// valid for one table are valid for all of these enemy tables.
                /// </summary>
                public static readonly UnityEngine.Vector3[][] enemyDollScale = new UnityEngine.Vector3[][]
                {
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(1.7f, 1.7f, 1.7f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(1.9f, 1.9f, 1.9f), new UnityEngine.Vector3(1.55f, 1.55f, 1.55f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(2.4f, 2.4f, 2.4f), new UnityEngine.Vector3(1.7f, 1.7f, 1.7f), new UnityEngine.Vector3(1.3f, 1.3f, 1.3f) }
                };
                /// <summary>
                /// Positions laid out in the same jagged shape as enemyDollScale and enemyCoords.
                /// Some entries repeat enemyCoords coordinates, such as 889, 619, -40.
                /// </summary>
                public static readonly UnityEngine.Vector3[][] enemyDollCoords = new UnityEngine.Vector3[][]
                {
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(889f, 619f, -40f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(901f, 756f, -50f), new UnityEngine.Vector3(968f, 415f, -40f) },
                    new UnityEngine.Vector3[]{ new UnityEngine.Vector3(824f, 1072f, -50f), new UnityEngine.Vector3(889f, 619f, -40f), new UnityEngine.Vector3(820f, 389f, -30f) }
                };
                /// <summary>
                /// Four integer sets with two, three, three and one entries. The sets differ in
                /// length, so code reading them must use each inner array's own length.
                /// </summary>
                private static readonly int[][] enemySets = new int[][]
                {
                    new int[]{ 1, 2 },
                    new int[]{ 1, 2, 3 },
                    new int[]{ 16, 20, 19 },
                    new int[]{ 10 }
                };
                private game.scene.battle2.state.State status_;
                private game.data.PanelRateData panelRate_;
                private int chainPanelMax;
                private game.character.Player player_;
                /// <summary>
                /// enemies_ is a flat list. enemyList_ below holds a list of lists, and
                /// isSpecialBossEmerge compares enemyList_'s outer count with stageEnd_.
                /// </summary>
                private System.Collections.Generic.List<game.character.Enemy> enemies_;
                private System.Collections.Generic.List<System.Collections.Generic.List<game.character.Enemy>> enemyList_;
                private game.common.ParameterValue<int, game.common.IntBasicArithmetic> cost_;
                /// <summary>
                /// Static, so its value is shared by every Battle instance and is not reset when a
                /// new instance is created.
                /// </summary>
                public static int panelId = 0;
                /// <summary>
                /// Grid of panels indexed as [column, row], with dimensions kWidth by kHeight.
                /// clearPanels_ replaces the whole array instead of clearing its cells.
                /// </summary>
                private Panel[,] panels_ = new Panel[6, 4];
                /// <summary>
                /// Capacity is preset to 24, the full grid size, so filling one entry per panel
                /// does not resize the list.
                /// </summary>
                private System.Collections.Generic.List<UI2DSprite> panelObjects_ = new System.Collections.Generic.List<UI2DSprite>(24);
                private game.scene.battle2.CTB ctb_ = new game.scene.battle2.CTB();
                private System.Collections.Generic.List<CharacterObject> enemyCharacters_;
                private CharacterObject targetPlayerCharacter_;
                private SsSprite targetMarker_;
                private SsSprite buiMarker_;
                private System.Collections.Generic.List<CharacterObject> playerCharacters_;
                private System.Collections.Generic.List<PlayerStepper> playerSteppers_;
                private NoticeIcons noticeIcons_;
                private int prospectDamage_;
                private bool isAppearEnemy_;
                private bool isHidePanel_;
                private bool isDanager_;
                private PanelZoomer panelZoomer_;
                private BGZoomer bgZoomer_;
                private UI ui_;
                private game.character.Enemy targetEnemy_;
                private bool isPreloadEnd_;
                private bool isFerver_;
                private bool doneFever_;
                private bool isOpenSkill_;
                private bool isSkillAttackUsed_;
                private bool isEnemyEscaped_;
                private bool isNotBossBattle_;
                private bool isConstatationBackward_;
                /// <summary>
                /// stageCount_ and stageEnd_ are exposed read-only through stageCount and stageEnd.
                /// stageEnd_ is also the limit used by isSpecialBossEmerge.
                /// </summary>
                private int stageCount_;
                private int stageEnd_;
                private long dropMoney_;
                private int questId_;
                private int totalUnitExp_;
                private UnityEngine.GameObject backgroundMain_;
                private UnityEngine.GameObject backgroundObj_;
                private UnityEngine.GameObject backgroundDistance_;
                private float backgroundObjAlpa_;
                private System.Collections.Generic.List<game.data.QuestEnemyRewardData> enemyRewards_;
                private System.Collections.Generic.List<game.data.EnemysPartsData.DropItem> enemyPartsReward_;
                private game.character.Kajitama friendKajitama_;
                private CharacterObject skillSelectedPlayer_;
                private bool isTransitionTurn_;
                private bool isPlayerRemoved_;
                private int battleSeCount_;
                /// <summary>
                /// Appended to by addPanelCategoryCopy and emptied together with the isCopyPanel_
                /// flag by clearCopyPanel.
                /// </summary>
                private System.Collections.Generic.List<game.character.WeaponCategory> copryPanelCategories_;
                private System.Collections.Generic.List<game.character.WeaponCategory> sortPanelCategories_;
                private bool isCopyPanel_;
                private bool isUpdateBattleSpeed_;
                /// <summary>
                /// Parallel arrays that share an index: an offset total and a flag recording
                /// whether a positive amount was ever added. clearPanelAttackScaleOffsets writes
                /// indices 0 to 2, so both arrays need at least three entries.
                /// </summary>
                private float[] panelAttackScaleOffsets;
                private bool[] isPanelScaleUps;
                private int questType_;
                private long raidId_;
                /// <summary>
                /// Running total of boss damage that setRaidBossDamage adds to.
                /// </summary>
                private int raidBossDamage_;
                /// <summary>
                /// breakParts_ collects part ids from setRaidbreakParts. partsDamages_ holds one
                /// damage total per index, and setRaidPartsDamage adds to it.
                /// </summary>
                private System.Collections.Generic.List<int> breakParts_;
                private System.Collections.Generic.List<int> partsDamages_;
                private int raidBossRemainHp_;
                private int raidBossId_;
                private int raidBossLevel_;
                private System.Collections.Generic.List<int> raidBossRemainPartsHp_;
                private bool isRaidBpBoost_;
                private int historyPanelCount_;
                /// <summary>
                /// Starts at 0 as an int default. onBGM flips it between 0 and 1 with XOR 1, so it
                /// names whichever port has the current track.
                /// </summary>
                private int activeBGMPort_;
                private int feverRound_;
                private bool isSpecialBossBattle_;
                private int feverCount_;
                private bool isSummonUsed_;
                private int bgid_;
                private int questBossID_;
                private bool isAdventureEnd_;
                private UnityEngine.GameObject tutorialBase_;
                private int[] oldPlayerParams_;
                private int tutorialState_;
                private int tutorialPanelIndex_;
                private int isTutorialSkillState_;
                private System.Collections.Generic.List<game.character.Enemy> tutorialEnemies;
                private bool isRankup_;
                private System.Collections.Generic.List<int> questEnemyIds_;
                private System.Collections.Generic.List<int> questEnemyRewardSetIds_;
                private System.Collections.Generic.List<int> questEnemyPartsDropIds_;
                private bool isTutorialQuest_;
                /// <summary>
                /// Fixed list of asset names, each ending in _ssa. It is static readonly, so one
                /// array serves every instance and the reference itself cannot be reassigned.
                /// </summary>
                private static readonly string[] otherPreloads = new string[]{ "hit_damage_normal_ssa", "askill_sp_bg_bg_ssa", "askill_sp_bg_line_bg_ssa", "sp_set_sp_set_ssa", "sp_set_sp_set_another_ssa", "skill_effect_knives_skill_ssa", "skill_effect_panel_powerup_zan_ssa", "skill_effect_panel_powerup_dageki_ssa", "skill_effect_panel_powerup_totu_ssa", "skill_effect_panel_change_zan_ssa", "skill_effect_panel_change_dageki_ssa", "skill_effect_panel_change_totu_ssa", "summon_start_summon_ssa", "drop_coin_ssa", "drop_box_gold_ssa", "drop_box_silver_ssa", "drop_box_bronze_ssa", "skill_effect_damage_guard_ssa", "effect_panel_perfect_out_ssa", "effect_panel_normal_out_ssa", "effect_panel_perfect_pop_ssa", "effect_panel_normal_pop_ssa", "target_marker_ssa", "warning_effect_ssa", "other_bafu_recovery_ssa", "other_bafu_status_up_ssa", "break_txt_ssa", "break_totu_totu_ssa", "break_sword_sword_ssa", "break_dageki_dageki_ssa", "other_bafu_status_up_atk_ssa", "other_bafu_status_up_spd_ssa", "other_debafu_status_down_spd_ssa", "other_debafu_status_down_atk_ssa", "other_bafu_status_up_def_ssa", "other_debafu_badstatus_sekika_ssa", "other_debafu_badstatus_doku_ssa", "effect_result_item_get_normal_ssa", "effect_result_item_get_rare_ssa", "effect_result_clear_txt_eff1_ssa", "effect_result_clear_txt_eff2_loop_ssa", "fever_txt_ssa", "mode_anger_anger_ssa", "mode_anger_back_back_ssa", "break_attack_txt_ssa" };
                protected override bool isRequireResident
                {
                    get
                    {
                        return false;
                    }
                }
                /// <summary>
                /// Getter only, with no setter, so the Inspector-assigned reference cannot be
                /// swapped out from outside the class.
                /// </summary>
                public game.scene.battle2.BattleUnityParameters inspector
                {
                    get
                    {
                        return inspector_;
                    }
                }
                public game.scene.battle2.UnitParameters unitParameter
                {
                    get
                    {
                        return unitParameter_;
                    }
                }
                public game.scene.battle2.PauseMenuParameters pauseParameter
                {
                    get
                    {
                        return pauseParameter_;
                    }
                }
                /// <summary>
                /// The setter is private, so only code inside Battle can assign the value. Outside
                /// code can only read it.
                /// </summary>
                public string nonce
                {
                    get;
                    private set;
                }
                /// <summary>
                /// Returns the list object itself, not a copy. Any Add or Remove by a caller
                /// changes the battle's own list. The same holds for the two list properties that
                /// follow.
                /// </summary>
                public System.Collections.Generic.List<int> questEnemyIds
                {
                    get
                    {
                        return questEnemyIds_;
                    }
                }
                public System.Collections.Generic.List<int> questEnemyRewardSetIds
                {
                    get
                    {
                        return questEnemyRewardSetIds_;
                    }
                }
                public System.Collections.Generic.List<int> questEnemyPartsDropIds
                {
                    get
                    {
                        return questEnemyPartsDropIds_;
                    }
                }
                public int bgId
                {
                    get
                    {
                        return bgid_;
                    }
                }
                public int questBossID
                {
                    get
                    {
                        return questBossID_;
                    }
                    set
                    {
                        questBossID_ = value;
                    }
                }
                public bool isRankup
                {
                    get
                    {
                        return isRankup_;
                    }
                    set
                    {
                        isRankup_ = value;
                    }
                }
                /// <summary>
                /// Returns and stores the array reference directly. The caller and the battle then
                /// share one array, so element writes through either are visible to both.
                /// </summary>
                public int[] oldPlayerParams
                {
                    get
                    {
                        return oldPlayerParams_ ;
                    }
                    set
                    {
                        oldPlayerParams_ = value;
                    }
                }
                public bool isTutorialQuest
                {
                    get
                    {
                        return isTutorialQuest_;
                    }
                }
                public int isTutorialSkillState
                {
                    get
                    {
                        return isTutorialSkillState_;
                    }
                    set
                    {
                        isTutorialSkillState_ = value;
                    }
                }
                public int tutorialPanelIndex
                {
                    get
                    {
                        return tutorialPanelIndex_;
                    }
                }
                public UnityEngine.GameObject tutorialBase
                {
                    get
                    {
                        return tutorialBase_;
                    }
                }
                public int tutorialState
                {
                    get
                    {
                        return tutorialState_;
                    }
                    set
                    {
                        tutorialState_ = value;
                    }
                }
                public bool isAdventureEnd
                {
                    get
                    {
                        return isAdventureEnd_;
                    }
                    set
                    {
                        isAdventureEnd_ = value;
                    }
                }
                public bool isSummonUsed
                {
                    get
                    {
                        return isSummonUsed_;
                    }
                    set
                    {
                        isSummonUsed_ = value;
                    }
                }
                public int feverRound
                {
                    get
                    {
                        return feverRound_;
                    }
                    set
                    {
                        feverRound_ = value;
                    }
                }
                public int feverCount
                {
                    get
                    {
                        return feverCount_;
                    }
                    set
                    {
                        feverCount_ = value;
                    }
                }
                public bool isUpdateBattleSpeed
                {
                    get
                    {
                        return isUpdateBattleSpeed_;
                    }
                    set
                    {
                        isUpdateBattleSpeed_ = value;
                    }
                }
                public bool isSpecialBossBattle
                {
                    get
                    {
                        return isSpecialBossBattle_;
                    }
                }
                public int stageCount
                {
                    get
                    {
                        return stageCount_;
                    }
                }
                public int stageEnd
                {
                    get
                    {
                        return stageEnd_;
                    }
                }
                public int totalUnitExp
                {
                    get
                    {
                        return totalUnitExp_;
                    }
                }
                public int historyPanelCount
                {
                    get
                    {
                        return historyPanelCount_;
                    }
                }
                public bool isFerver
                {
                    get
                    {
                        return isFerver_;
                    }
                }
                public bool doneFever
                {
                    get
                    {
                        return doneFever_;
                    }
                    set
                    {
                        doneFever_ = value;
                    }
                }
                /// <summary>
                /// Backed by isSkillAttackUsed_. The property name and the field name differ, so
                /// search for the field when tracing where this value changes.
                /// </summary>
                public bool isActiveSkillUsed
                {
                    get
                    {
                        return isSkillAttackUsed_;
                    }
                }
                public bool isEnemyEscaped
                {
                    get
                    {
                        return isEnemyEscaped_;
                    }
                }
                public bool isTransitionTurn
                {
                    get
                    {
                        return isTransitionTurn_;
                    }
                }
                public bool isPlayerRemoved
                {
                    get
                    {
                        return isPlayerRemoved_;
                    }
                }
                public bool isCopyPanel
                {
                    get
                    {
                        return isCopyPanel_;
                    }
                }
                public UnityEngine.GameObject backgroundMain
                {
                    get
                    {
                        return backgroundMain_;
                    }
                }
                /// <summary>
                /// Returns the live reward list. Entries added to it later are visible through this
                /// property.
                /// </summary>
                public System.Collections.Generic.List<game.data.QuestEnemyRewardData> enemyRewards
                {
                    get
                    {
                        return enemyRewards_;
                    }
                }
                public System.Collections.Generic.List<game.data.EnemysPartsData.DropItem> enemyPartsReward
                {
                    get
                    {
                        return enemyPartsReward_;
                    }
                }
                public CharacterObject skillSelectedPlayer
                {
                    get
                    {
                        return skillSelectedPlayer_;
                    }
                }
                public System.Collections.Generic.List<game.character.WeaponCategory> sortPanelCategories
                {
                    get
                    {
                        return sortPanelCategories_;
                    }
                }
                /// <summary>
                /// Reads the running offset total for one index. An index outside the array throws
                /// IndexOutOfRangeException.
                /// </summary>
                public float getPanelAttackScaleOffsets(int index)
                {
                    return panelAttackScaleOffsets[index];
                }
                /// <summary>
                /// Returns true once any positive amount has been added at this index since the
                /// last clearPanelAttackScaleOffsets call.
                /// </summary>
                public bool isPanelAttackScaleUp(int index)
                {
                    return isPanelScaleUps[index];
                }
                public int questType
                {
                    get
                    {
                        return questType_;
                    }
                }
                public long raidId
                {
                    get
                    {
                        return raidId_;
                    }
                }
                public int raidBossDamage
                {
                    get
                    {
                        return raidBossDamage_;
                    }
                }
                public System.Collections.Generic.List<int> breakParts
                {
                    get
                    {
                        return breakParts_;
                    }
                }
                public System.Collections.Generic.List<int> partsDamages
                {
                    get
                    {
                        return partsDamages_;
                    }
                }
                public bool isRaidBpBoost
                {
                    get
                    {
                        return isRaidBpBoost_;
                    }
                }
                /// <summary>
                /// Read-only to outside code. Only onBGM changes the port, so the port always comes
                /// from that toggle.
                /// </summary>
                public int activeBGMPort
                {
                    get
                    {
                        return activeBGMPort_;
                    }
                }
                /// <summary>
                /// Crossfades from the active port to the other one, then flips activeBGMPort_,
                /// then sets the volume. The order matters: volume is applied after the flip, so it
                /// lands on the port that now plays the new track. For example, with port 0 active,
                /// the track fades into port 1, the port becomes 1, and port 1 gets the volume.
                /// </summary>
                public void onBGM(string file, int timeMillSec)
                {
                    string cueSheet = "sound/bgm/" + file;
                    daltalor.SDSoundManager.PlayingParameter param = new daltalor.SDSoundManager.PlayingParameter();
                    param.setPriority(100);
                    // activeBGMPort_ ^ 1 turns 0 into 1 and 1 into 0, which gives the idle port
                    // without a branch.
                    crossFadeBGM(cueSheet, activeBGMPort_, activeBGMPort_ ^ 1, timeMillSec, param, false);
                    activeBGMPort_ ^= 1;
                    // The saved setting is divided by 5 to get the playback volume, so a saved
                    // value of 3 gives 0.6. Setting the volume to zero still lets the track start
                    // on the new port.
                    float vol = ISingleton<SaveData>.instance().bgm / 5f;
                    setBattleBgmVolume(vol);
                }
                
                /// <summary>
                /// Plays a battle sound at the saved SE volume divided by 5. A result of zero or
                /// less returns before any parameter is built, so a muted setting plays nothing at
                /// all.
                /// </summary>
                public void onSe(string file)
                {
                    float vol = ISingleton<SaveData>.instance().se / 5f;
                    if (vol <= 0) return;

                    daltalor.SDSoundManager.PlayingParameter param = new daltalor.SDSoundManager.PlayingParameter();
                    param.setVolume(vol);
                    playBattleSe(file, param);
                }

                /// <summary>
                /// Plays two cues back to back through onSe. Each cue passes the same mute check,
                /// so with SE volume at zero neither one plays.
                /// </summary>
                public void statusUpSe()
                {
                    onSe("sse_0039.akb");
                    onSe("sse_0014.akb");
                    return;
                }

                /// <summary>
                /// Same pattern as statusUpSe, with a different pair of cues played in sequence.
                /// </summary>
                public void statusDownSe()
                {
                    onSe("sse_0025.akb");
                    onSe("sse_0013.akb");
                    return;
                }

                /// <summary>
                /// Three cues fired in one call, each through onSe and its volume check.
                /// </summary>
                public void cutinSpSe()
                {
                    onSe("sse_0014.akb");
                    onSe("sse_0024.akb");
                    onSe("sse_0030.akb");
                    return;
                }

                public void cutinEyeSe()
                {
                    onSe("sse_0014.akb");
                    onSe("sse_0003.akb");
                    return;
                }

                /// <summary>
                /// Goes through playBattleSe like onSe, but takes its volume from the saved BGM
                /// setting. Muting BGM silences these cues even when SE volume is above zero.
                /// </summary>
                public void onMe(string file)
                {
                    float vol = ISingleton<SaveData>.instance().bgm / 5f;
                    if (vol <= 0) return;
                    daltalor.SDSoundManager.PlayingParameter param = new daltalor.SDSoundManager.PlayingParameter();
                    param.setVolume(vol);
                    playBattleSe(file, param);
                }

                /// <summary>
                /// Sets only the port in activeBGMPort_. The port being faded out keeps whatever
                /// volume it had.
                /// </summary>
                public void setBattleBgmVolume(float vol)
                {
                    sound_.setBGMVolume(activeBGMPort_, vol, 0);
                }
                
                /// <summary>
                /// Adds the amount to the running total for this index, then rounds the total to
                /// two decimals so float error does not build up. For example, adding 0.1 to 0.2
                /// can land slightly off 0.3 in float, and rounding brings it back to 0.3.
                /// Math.Round uses round-half-to-even by default.
                /// </summary>
                public void setPanelAttackScaleOffsets(int index, float value)
                {
                    panelAttackScaleOffsets[index] += value;
                    panelAttackScaleOffsets[index] = 
                        (float)System.Math.Round((double)panelAttackScaleOffsets[index], 2);

                    // Only a positive amount sets the flag. A zero or negative amount leaves it as
                    // it was, so shrinking the total back to zero does not clear it.
                    // clearPanelAttackScaleOffsets resets it.
                    if (value > 0)
                    {
                       isPanelScaleUps[index] = true;
                    }
                }
                
                /// <summary>
                /// The loop runs i from 0 to 2 inclusive, so it resets exactly three slots in both
                /// arrays. Any entries past index 2 keep their values.
                /// </summary>
                public void clearPanelAttackScaleOffsets()
                {
                    for (int i = 0; i <= 2; i++)
                    {
                        panelAttackScaleOffsets [i] = 0;
                        isPanelScaleUps [i] = false;
                    }
                }

                /// <summary>
                /// True when enemyList_ holds more entries than stageEnd_. With four groups and
                /// stageEnd_ of 3 it returns true. With three groups it returns false, since an
                /// equal count does not pass.
                /// </summary>
                public bool isSpecialBossEmerge()
                {
                    if (enemyList_.Count > stageEnd_)
                    {
                        return true;
                    }

                    return false;
                }

                /// <summary>
                /// Appends without checking for duplicates, so the same category can appear more
                /// than once. The list grows until clearCopyPanel empties it.
                /// </summary>
                public void addPanelCategoryCopy(game.character.WeaponCategory category)
                {
                    copryPanelCategories_.Add(category);
                }

                /// <summary>
                /// Sets the flag only. Categories are added separately through
                /// addPanelCategoryCopy, so calling this does not add any entry.
                /// </summary>
                public void setCopyPanel()
                {
                    isCopyPanel_ = true;
                }

                /// <summary>
                /// Resets the flag and empties the category list together, so the two do not drift
                /// apart.
                /// </summary>
                public void clearCopyPanel()
                {
                    isCopyPanel_ = false;
                    copryPanelCategories_.Clear();
                }
                
                /// <summary>
                /// Replaces the grid with a fresh 6 by 4 array of default entries. Any code still
                /// holding the old array keeps seeing the old panels.
                /// </summary>
                public void clearPanels_()
                {
                    panels_ = null;
                    panels_ = new Panel[6, 4];
                }

                /// <summary>
                /// Appends to sortPanelCategories_. Duplicates are kept and the order of calls is
                /// preserved.
                /// </summary>
                public void addSortPanelCategories(game.character.WeaponCategory category)
                {
                    sortPanelCategories_.Add(category);
                }

                /// <summary>
                /// Appends the part id. Breaking the same part twice records it twice.
                /// </summary>
                public void setRaidbreakParts(int partsId)
                {
                    breakParts_.Add(partsId);
                }

                /// <summary>
                /// Adds to the existing total at this index, so 100 and then 50 gives 150. The
                /// index must already exist in partsDamages_, or the List indexer throws
                /// ArgumentOutOfRangeException.
                /// </summary>
                public void setRaidPartsDamage(int index, int damage)
                {
                    partsDamages_[index] += damage;
                }

                /// <summary>
                /// Adds to the running total, so 300 and then 200 gives 500. In C#'s default
                /// unchecked context, a sum past int.MaxValue wraps to a negative number.
                /// </summary>
                public void setRaidBossDamage(int damage)
                {
                    raidBossDamage_ += damage;
                }
            }
        }
    }
}
