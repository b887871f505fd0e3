/*
 * Holds constant sound asset names: five looping field battle tracks, three boss battle loops and
 * one battle result sound.
 */
using UnityEngine;

namespace game.character
{
	public class BGMDefine
	{
		//通常戦闘
		public const string BattleMain1 = "heigen_loop.akb";//平原
		public const string BattleMain2 = "RuinsCave2_loop.akb";//遺跡
		public const string BattleMain3 = "shinden5_loop.akb";//森
		public const string BattleMain4 = "CastleTown2_loop.akb";//街
		public const string BattleMain5 = "SnowForest2_loop.akb";//雪原

		//ボス戦闘
		public const string BattleBoss = "RegularBoss_loop.akb";//ボス戦
		public const string BattleSpecialBoss = "SpecialBoss2_loop.akb";//特殊ボス戦
		public const string BattleRaidBoss = "raide_boss_loop.akb";//レイドボス戦

		//戦闘結果
		public const string Clear = "SE_B07";//戦闘結果
	}
}
