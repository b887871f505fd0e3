/*
 * Static damage and multiplier formulas for the battle scene. They compute player, summon and
 * enemy damage from an Enemy's percentage resistances and scale factors, and turn a panel or chain
 * count into a ratio through power curves. Resistances are divided by 100 before use. Player and
 * summon damage both index enemy.zokuseiDamageScales by a category number: the weapon category
 * cast to int, or the summon type, where 0, 1 and 2 pick slash, hit and pierce resistance.
 */
using UnityEngine;
using game.character;
using game.util;
using game.data;

namespace game.scene.battle2.expression {
	public class Expression {
		public Expression() {
		}

		/// <summary>
		/// Each of the six element stats is scaled by the enemy's matching resistance percent and
		/// the results are summed. The sum is multiplied by the slash, hit or pierce resistance for
		/// the weapon's category (1.0 for any other category), then by the attack multiplier, the
		/// category scale and the enemy's damage scale, and rounded up. Example: fire 100 at 50%
		/// resistance with the others 0, slash weapon at 80%, gives 50 × 0.8 = 40 before the later
		/// multipliers.
		/// </summary>
		public static int calculatePlayerAttack(Kajitama player, Enemy enemy) {
			// 攻撃
			float fire = player.fire * enemy.fireResistance / 100f;
			float water = player.water * enemy.waterResistance / 100f;
			float wind = player.wind * enemy.windResistance / 100f;
			float light = player.light * enemy.lightResistance / 100f;
			float dark = player.dark * enemy.darkResistance / 100f;
			float none = player.none * enemy.noneResistance / 100f;
			float additional = 1.0f;
			if (player.weapon.weaponCategory == WeaponCategory.kSlash) {
				additional = enemy.slashResistance / 100f;
			} else if (player.weapon.weaponCategory == WeaponCategory.kHit) {
				additional = enemy.hitResistance / 100f;
			} else if (player.weapon.weaponCategory == WeaponCategory.kPierce) {
				additional = enemy.pierceResistance / 100f;
			}
			float attribute = (fire + water + wind + light + dark + none) * additional;

			float addition = attribute * player.attackMultiplicationValue;
   			addition *= 1; //additionValue
			int index = (int)player.weapon.weaponCategory;
			addition *= enemy.zokuseiDamageScales[index];
			addition *= enemy.damageScale;
			return Mathf.CeilToInt(addition);
		}

		public static int calculateSummonAttack(int damage, int type, Enemy enemy) {
			// Type -1 skips every resistance and scale and returns the damage unchanged.
			if (type == -1) {
				return damage;
			}
			float additional = 1.0f;
			if (type == 0) {
				additional = enemy.slashResistance / 100f;
			} else if (type == 1) {
				additional = enemy.hitResistance / 100f;
			} else if (type == 2) {
				additional = enemy.pierceResistance / 100f;
			}
			float attribute = damage * additional;
			int index = type;
			// A type outside 0–2 keeps a resistance factor of 1.0 but still indexes the scale
			// array, so it must be in range for zokuseiDamageScales.
			attribute *= enemy.zokuseiDamageScales[index];
			attribute *= enemy.damageScale;
			return Mathf.CeilToInt(attribute);
		}

		public static int calculatePlayerChainAttack(Kajitama player, Enemy enemy, int panelCount, int perfectCount, bool isElementBonus, int breakCount) {
			// With no panels, perfects or breaks, no damage is dealt. Otherwise the result is
			// attack minus the enemy's defense (0 when enemy is null), floored and raised to at
			// least 1.
			if (panelCount == 0 && perfectCount == 0 && breakCount == 0) {
				return 0;
			}
			float elementValue = 1.0f;
 			float elementResistance = 1.0f;
			int defense = 0;
			if (enemy != null) {
				defense = enemy.data.defense_;
			}
			float result = player.attack * elementValue - defense;
			result *= elementResistance;
			return Mathf.Max(1, Mathf.FloorToInt(result));
		}

		public static float calculateCriticalRatio(int panelCount) {
			// With x = panelCount / 25, the ratio is (x^1.2 − 1)^5 + 1. Zero panels gives 0 and 25
			// panels gives 1. The odd fifth power rises fast at first: 12.5 panels already gives
			// about 0.94.
			float ratio = Mathf.Pow(Mathf.Pow(panelCount / 25.0f, 1.2f) - 1, 5) + 1;
			return ratio;
		}

		public static float calculateChainSpecialAttackRatio(float specialBlowPercentage, int chainCount) {
            // The first factor is 0 at chainCount 0 and exactly 1 at chainCount 20, since 0.05 ×
            // 20 − 1 = 0. It is then multiplied by specialBlowPercentage × 0.033, so a percentage
            // of 30 gives 0.99.
            float ratio = (Mathf.Pow(((float) chainCount * 0.05f) - 1, 3) + 1) * (specialBlowPercentage * 0.033f);
			return ratio;
		}
		
		public static float calculateChainAttackRatio(int panelCount) {
			// This is the same shape as the critical curve, with exponents 1.4 and 11: 0 panels
			// gives 0 and 25 panels gives 1.
			float ratio = Mathf.Pow(Mathf.Pow(panelCount / 25.0f, 1.4f) - 1, 11) + 1;
			return ratio;
		}

		public static float changeBreakPanelRatio(int panelCount) {
			// Uses exactly the same formula as calculateChainAttackRatio.
			float ratio = Mathf.Pow(Mathf.Pow(panelCount / 25.0f, 1.4f) - 1, 11) + 1;
			return ratio;
		}

		public static int calculateEnemyAttack(Enemy enemy, int activeSkillId) {
			float attack = enemy.attack;	
			ActiveSkillData data = enemy.getActiveSkill(activeSkillId);
			// addValue[0] is a percent of the enemy's attack. For example, attack 200 with
			// addValue 150 gives 300, and any result below 1 is raised to 1.
			float scale = (float) data.addValue[0] * 0.01f;		
			float result = attack * scale;
			return Mathf.Max(1, Mathf.FloorToInt(result));
		}
	}
}
