/*
 * Collects string constants that name particle effects, which the class comment calls particle
 * paths. Because they are const, each value is copied into calling code at compile time, so other
 * assemblies see a changed value only after they are rebuilt. Every value shown ends in the suffix
 * "_ssa".
 */
using UnityEngine;

namespace game.character
{
	//エフェクトに紐付けた定数を管理
	public class BattleEffectDefine
	{
		//particleのpath
		public const string panelPopBreak = "effect_panel_perfect_pop_ssa";
		/// <summary>
		/// Status effects. The asset names share one prefix for the up variants and another for the
		/// down variants, and each ends in a status token such as atk, spd or def before the
		/// suffix.
		/// </summary>
		public const string OtherBafuAtk = "other_bafu_status_up_atk_ssa";
		public const string OtherBafuSpeed = "other_bafu_status_up_spd_ssa";
        public const string OtherDeBafuSpeed = "other_debafu_status_down_spd_ssa";
        public const string OtherBafuDef = "other_bafu_status_up_def_ssa";
        public const string OtherDeBafuAttack = "other_debafu_status_down_atk_ssa";
		public const string DamageNormal = "hit_damage_normal_ssa";
		/// <summary>
		/// Player-side special background and line layers. SpBgEnemy further down is the enemy-side
		/// counterpart of SpBgPlayer.
		/// </summary>
		public const string SpBgPlayer = "askill_sp_bg_bg_ssa";
		public const string SpBgLinePlayer = "askill_sp_bg_line_bg_ssa";
		public const string SpSetFix = "sp_set_sp_set_ssa";
		public const string SpSetAnother = "sp_set_sp_set_another_ssa";
		public const string SpSetSkill = "skill_effect_knives_skill_ssa";
		/// <summary>
		/// Six panel effects: powerUp and change each come in the same three variants, zan, da and
		/// totsu, and both groups list them in the same order.
		/// </summary>
		public const string powerUpZan = "skill_effect_panel_powerup_zan_ssa";
		public const string powerUpDa = "skill_effect_panel_powerup_dageki_ssa";
		public const string powerUpTotsu = "skill_effect_panel_powerup_totu_ssa";
		public const string changeZan = "skill_effect_panel_change_zan_ssa";
		public const string changeDa = "skill_effect_panel_change_dageki_ssa";
		public const string changeTotsu = "skill_effect_panel_change_totu_ssa";
		public const string OtherBafuEtc = "other_bafu_status_up_ssa";
		public const string DebafuDoku = "other_debafu_badstatus_doku_ssa";
		public const string DebafuSekika = "other_debafu_badstatus_sekika_ssa";
		public const string DamageGuard = "skill_effect_damage_guard_ssa";
		public const string AngerForward = "mode_anger_anger_ssa";
		public const string AngerBack = "mode_anger_back_back_ssa";
		public const string Summon = "summon_start_summon_ssa";
		public const string SpBgEnemy = "askill_sp_bg_enemy_bg_ssa";
		/// <summary>
		/// Drop effects: one coin effect plus three box tiers, gold, silver and bronze.
		/// </summary>
		public const string DropCoin = "drop_coin_ssa";
		public const string DropItemGold = "drop_box_gold_ssa";
		public const string DropItemSilver = "drop_box_silver_ssa";
		public const string DropItemBronze = "drop_box_bronze_ssa";
		/// <summary>
		/// The two result clear-text assets are numbered eff1 and eff2, and only the second has
		/// loop in its asset name.
		/// </summary>
		public const string ClearText = "effect_result_clear_txt_eff1_ssa";
		public const string ClearTextLoop = "effect_result_clear_txt_eff2_loop_ssa";
		public const string RankUp = "effect_result_exp_lvup_ssa";
		public const string GetItemNormal = "effect_result_item_get_normal_ssa";
		public const string GetItemRare = "effect_result_item_get_rare_ssa";
		public const string FEVER_START = "fever_txt_ssa";
		public const string BREAK_START = "break_attack_txt_ssa";
		// 結果演出通常人形
		public const string RESULT_DOLL_LV_UP = "effect_result_doll_lvup_ssa";
		// 結果演出上位効果獲得人形
		public const string RESULT_RANK_UP = "effect_result_rankup_ssa";
		// 侵入演出
		public const string EMERGE = "intruder_effect_ssa";
		//レイドボスエフェクト
		public const string RAID_BOSS = "emergency_effect_ssa";
	}
}
