using System.Collections;
using System.Collections.Generic;
using game.character;
using game.data;
using game.scene.battle2.expression;
using UnityEngine;

namespace game.scene.battle2.state
{
	public partial class PlayerSpecialAttack
	{
		/// <summary>
		/// Summon attack. Pays the summon's cost, steps the party out and brings the summoned beast
		/// (player.summonEnemy) in 750 left of the single-enemy slot, turned to face the enemies.
		/// Its attack motion hits the target, or every living enemy when originUnitType[0] is 3.
		/// The damage is addValue[0] when originElementType[0] is 1, otherwise addValue[0] percent
		/// of the beast's attack, then the enemy's resistance to the beast's weapon category. The
		/// beast fades out, the party steps back in, the enemies react and SpecialBlowResult
		/// follows.
		/// </summary>
		private IEnumerator shokanAttack()
		{
			SummonData summon = system.player.summon;
			Enemy beast = system.player.summonEnemy;
			system.useCost(summon.conditionCost);
			system.setSpecialBolowText(summon.name, true);

			foreach (CharacterObject p in system.getPlayerCharacters)
			{
				PlayerStepper stepper = system.playerSteppers.Find(o => o == p);
				system.StartCoroutine(stepper.stepToSpecialFade(true, 800f));
			}
			yield return system.StartCoroutine(waitTime(0.5f));

			//召喚
			Vector3 position = Battle.enemyCoords[0][0] + new Vector3(-750f, 0f, 0f);
			SsSprite sprite = system.playEffect(system.inspector.enemyRoot, beast.getWaitMotion(), new Vector2(position.x, position.y), 0);
			sprite.transform.localPosition = position;
			sprite.transform.localScale = Battle.enemyScale[0][0] * beast.baseScale;
			system.setMaterial(sprite, beast.textureName);
			sprite.hFlip = true;
			playSSAnimate(sprite);
			CharacterObject shokan = new CharacterObject(beast, sprite);
			system.onSe("sse_0024.akb");
			yield return system.StartCoroutine(waitTime(0.5f));

			bool isAllAttack = summon.originUnitType[0] == 3;
			float damage = 0f;
			if (summon.originElementType[0] == 1)
			{
				damage = summon.addValue[0];
			}
			else
			{
				damage = beast.attack * (summon.addValue[0] / 100f);
			}
			int type = beast.data.weaponCategoryId_;

			system.switchAnimation(shokan, beast.getAttackMotion(summon.motion));
			sprite.PlayCount = 1;

			int keyMax = 0;
			for (int i = 0; i < sprite._rootPart._res.UserKeys.Count; i++)
			{
				if (sprite._rootPart._res.UserKeys[i].Value.String.Contains("hit"))
				{
					keyMax++;
				}
			}
			bool isDamaged = false;
			int damageCount = 0;
			int[] mainDamages = new int[system.enemies.Count];
			// Damage is applied on the first user key; later keys repeat the shake, and the number
			// shows on the last hit key.
			SsPart.KeyframeCallback c = (part, value) =>
			{
				for (int j = 0; j < system.enemies.Count; j++)
				{
					Enemy enemy = system.enemies[j];
					if ((!isAllAttack && !system.targetEnemy.Equals(enemy)) || enemy.isDead)
					{
						continue;
					}
					if (!isDamaged)
					{
						mainDamages[j] = Expression.calculateSummonAttack(Mathf.CeilToInt(damage), type, enemy);
						system.enemyCharacters[j].setHitDamage(mainDamages[j]);
						SsSprite hit = system.playBattleEffect(system.enemyCharacters[j], system.inspector.enemyRoot, "hit_damage_normal_ssa");
						hit.Speed = system.inspector.battleSpeed;
						bool isKill = enemy.hp.current <= mainDamages[j] && !system.player.isLightDamage;
						system.StartCoroutine(system.damageBoss(enemy, system.enemyCharacters[j], isKill));
						if (mainDamages[j] > 0)
						{
							system.damageEnemy(enemy, mainDamages[j]);
						}
					}
					if (damageCount >= keyMax - 1)
					{
						GameObject fontRoot = system.CreateDamageFont(mainDamages[j], false, system.enemyCharacters[j]);
						system.StartCoroutine(damageFontAnimate(fontRoot));
					}
					system.StartCoroutine(system.shakeEnemy(enemy, system.enemyCharacters[j], (WeaponCategory)type, true, false));
				}
				if (value.ToString().Contains("hit"))
				{
					damageCount++;
				}
				isDamaged = true;
			};
			sprite._rootPart.OnUserDataKey += c;
			while (sprite.IsPlaying())
			{
				yield return new WaitForEndOfFrame();
			}
			sprite._rootPart.OnUserDataKey -= c;
			system.clearSpecialBolowText();

			//退場と復帰
			yield return system.StartCoroutine(system.ssFadeout(sprite, 0.4f, true));
			foreach (CharacterObject p in system.getPlayerCharacters)
			{
				PlayerStepper stepper = system.playerSteppers.Find(o => o == p);
				system.StartCoroutine(stepper.stepToSpecialFade(false, 800f));
			}

			List<bool> damagewaitList = new List<bool>();
			for (int i = 0; i < system.enemies.Count; i++)
			{
				Enemy enemy = system.enemies[i];
				if ((isAllAttack || system.targetEnemy.Equals(enemy)) && !enemy.isDead)
				{
					system.StartCoroutine(system.damageEnemy(enemy, system.enemyCharacters[i], true, damagewaitList));
				}
			}
			while (damagewaitList.Count > 0)
			{
				yield return new WaitForEndOfFrame();
			}

			system.changeState(new SpecialBlowResult(system, false, true, false));
		}
	}
}
