/*
 * A battle state that plays player follow-up attacks, preceded by counter attacks when an enemy
 * has attacked, and then hands control to the next state. onStart subscribes touch handlers, reads
 * the battle speed and starts wait. wait runs counterAttack and subAttack in turn, waits for the
 * battle's enemy-damage callback, and then picks CheckAttacker if any enemy still has HP, or
 * CheckNext otherwise. Attack coroutines signal completion through shared bool lists: each adds an
 * entry when it starts and removes one when it finishes, and the phase waits until the list is
 * empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game;
using game.character;
using game.net.api;

namespace game.scene.battle2.state
{
	public class PlayerSubAttack : State
	{
		private bool isEnd_ = false;
		private bool isEnemyAttack_;
		private bool isTouch_ = false;
		private bool isEnd = false;
		private float maxSpeed_ = 1.8f;
		private float skipSpeed_ = 1.0f;

		public PlayerSubAttack(Battle system, bool isEnemyAttack) : base(system)
		{
			isEnemyAttack_ = isEnemyAttack;
		}

		protected override void onStart()
		{
			touch.onTouch += onTouch;
			touch.onUp += onUp;
			// A battle speed above 1 replaces both speeds. At 1 or below, skipSpeed_ stays at 1,
			// so waits and runs use real time.
			float speed = system.inspector.battleSpeed;
			if (speed > 1.0f) {
				isTouch_ = true;
				maxSpeed_ = speed;
				skipSpeed_ = maxSpeed_;
			}
			system.StartCoroutine(wait());
		}

		protected override void onExit()
		{
			// These removals pair with the subscriptions in onStart, so the handlers do not
			// outlive the state.
			touch.onTouch -= onTouch;
			touch.onUp -= onUp;
			isEnd = true;
		}

		private void onTouch(lib.input.Finger finger, int no)
		{
		}

		private void onUp(lib.input.Finger finger, int no)
		{
		}

		private void playSSAnimate(SsSprite sprite)
		{
		}
			
		/// <summary>
		/// Counts down kTime scaled by skipSpeed_. At speed 2, a 0.7 second wait ends after about
		/// 0.35 real seconds.
		/// </summary>
		private IEnumerator waitTime(float kTime)
		{
			float time = kTime;
			while (time > 0.0f) {
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime * skipSpeed_;
			}
		}

		protected override void onUpdate()
		{
			
		}

		private IEnumerator damageFontAnimate(GameObject fontRoot)
		{
			// The damage font's lifetime uses unscaled time, unlike waitTime.
			float kTime = 0.65f;
			float time = kTime;
			while (time > 0.0f) {
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			system.DestoryObject(fontRoot);
		}

		/// <summary>
		/// Each player with targets starts an attack without waiting for it, then pauses 0.2 scaled
		/// seconds before the next player, so the attacks overlap with staggered starts. Players
		/// among the forward targets attack in place, and the others run forward first.
		/// </summary>
		private IEnumerator subAttack()
		{
			bool isAttack = false;
			bool isAttacked = false;
			List<bool> isAttackList = new List<bool>();
			foreach (CharacterObject p in system.getPlayerCharacters) {
				if (p.subAttackTargets.Count > 0) {
					isAttack = true;
					if (!isAttacked) {
						isAttacked = true;
						// The banner starts for the first attacking player only.
						system.StartCoroutine(system.statusUpAnimating("追撃", true));
					}
					Kajitama kajitama = p.character.toKajitama();
					int addValue = kajitama.specialBlow.addValue[1];
					int damage = p.subAttackDamage;
					bool isForward = false;
					foreach (CharacterObject fp in system.forardTargetPlayerCharacters()) {
						if (fp.Equals(p)) {
							isForward = true;
						}
					}
					if (isForward) {
						system.StartCoroutine(animateSubAttack(p, p.subAttackTargets, 3, damage, isAttackList, false));
					} else {
						system.StartCoroutine(runAttack(p, damage, isAttackList, false, p.subAttackTargets));
					}
					yield return system.StartCoroutine(waitTime(0.2f));
				}
			}

			if (isAttack) {
				yield return system.StartCoroutine(waitTime(0.7f));
				// Each entry is added at an attack's start and removed at its end. The entries
				// carry no identity, so only the count matters.
				while (isAttackList.Count > 0) {
					yield return new WaitForEndOfFrame();
				}

				List<bool> damagewaitList = new List<bool>();
				for (int i = 0; i < system.enemies.Count; ++i) {
					Enemy enemy = system.enemies[i];
					// Living enemies whose current animation name lacks "wait" get a damage
					// reaction. The loop below then waits until damagewaitList, passed to each of
					// those calls, is empty.
					if (!enemy.isDead && enemy.hp.current > 0 && system.enemyCharacters[i].sprite.Animation.name.IndexOf("wait") < 0) {
						system.StartCoroutine(system.damageEnemy(system.enemies[i], system.enemyCharacters[i], true, damagewaitList));
					}
				}  

				while (damagewaitList.Count > 0) {
					yield return new WaitForEndOfFrame();
				}
			}
		}

		private IEnumerator counterAttack()
		{
			bool isAttack = false;
			bool isAttacked = false;
			List<bool> isAttackList = new List<bool>();
			// This follows the same flow as subAttack, but uses counter targets, counter damage
			// and a different banner.
			foreach (CharacterObject p in system.getPlayerCharacters) {
				if (p.counterAttackTargets.Count > 0) {
					bool isCounter = false;
					foreach (CharacterObject e in p.counterAttackTargets) {
						if (e.Equals(system.activeEnemyCharacter)) {
							isCounter = true;
						}
					}
					// If this player's counter targets do not include the active enemy, this
					// player gets no counter and the next player is checked.
					if (!isCounter) {
						continue;
					}

					isAttack = true;
					if (!isAttacked) {
						isAttacked = true;
						system.StartCoroutine(system.statusUpAnimating("連動攻撃", true));
					}
					Kajitama kajitama = p.character.toKajitama();
					int addValue = kajitama.specialBlow.addValue[1];
					int damage = p.CounterAttackDamage;
					bool isForward = false;
					foreach (CharacterObject fp in system.forardTargetPlayerCharacters()) {
						if (fp.Equals(p)) {
							isForward = true;
						}
					}
					if (isForward) {
						system.StartCoroutine(animateSubAttack(p, p.counterAttackTargets, 3, damage, isAttackList, true));
					} else {
						system.StartCoroutine(runAttack(p, damage, isAttackList, true, p.counterAttackTargets));
					}
					yield return system.StartCoroutine(waitTime(0.2f));
				}
			}

			if (isAttack) {
				yield return system.StartCoroutine(waitTime(0.7f));
				while (isAttackList.Count > 0) {
					yield return new WaitForEndOfFrame();
				}

				List<bool> damagewaitList = new List<bool>();
				for (int i = 0; i < system.enemies.Count; ++i) {
					Enemy enemy = system.enemies[i];
					if (!enemy.isDead && enemy.hp.current > 0 && system.enemyCharacters[i].sprite.Animation.name.IndexOf("wait") < 0) {
						system.StartCoroutine(system.damageEnemy(system.enemies[i], system.enemyCharacters[i], true, damagewaitList));
					}
				}  

				while (damagewaitList.Count > 0) {
					yield return new WaitForEndOfFrame();
				}
			}


		}

		private IEnumerator runAttack(CharacterObject player, int damage, List<bool> isAttackList, bool isCounter, List<CharacterObject> enemyCharacters)
		{
			// This single entry covers both the run and the attack, because the nested
			// animateSubAttack receives a null list.
			isAttackList.Add(true);
			system.switchAnimation(player, player.character.toKajitama().getRunMotion());
			Vector3 position = player.sprite.transform.localPosition;
			float startPositionX = position.x;
			float endPositionX = position.x + 1300f;
			float kTime = 0.3f;
			float time = kTime;
			while (time > 0.0f) {
				// The interpolation is linear. For a start at 100, the end is 1400, and halfway
				// through (t = 0.5) x is 100 - 50 + 700 = 750.
				float t = 1.0f - (time / kTime);
				player.sprite.transform.localPosition = new Vector3(startPositionX - (startPositionX * t) + (endPositionX * t), position.y, position.z);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime * skipSpeed_;
			}
			// The end position is set exactly, because the loop can stop before t reaches 1.
			player.sprite.transform.localPosition = new Vector3(endPositionX, position.y, position.z);
			system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
			yield return system.StartCoroutine(animateSubAttack(player, enemyCharacters, 3, damage, null, isCounter));

			PlayerStepper stepper = system.playerSteppers.Find(o => o == player);
			system.StartCoroutine(stepper.stepToSpecialFade(true, 1200f));
			// The entry is removed once the step back has started, without waiting for it to
			// finish.
			isAttackList.RemoveAt(0);
		}

		private IEnumerator animateSubAttack(CharacterObject player, List<CharacterObject> enemyCharacters, int motion, int damage, List<bool> isAttackList, bool isCounter)
		{
			if (isAttackList != null) {
				isAttackList.Add(true);
			}
			float oldZ = player.sprite.transform.localPosition.z;
			string animationName = player.character.getAttackMotion(motion);

			system.switchAnimation(player, animationName);
			player.sprite.PlayCount = 1;

			bool isDamaged = false;
			SsPart.KeyframeCallback c = null;
			int mainDamage = damage;
			int damageCount = 0;
			int keyMax = 0;
			// keyMax counts user data keys whose string contains "hit". It sets when the damage
			// font first appears.
			for (int i = 0; i < player.sprite._rootPart._res.UserKeys.Count; ++i) {
				SsUserDataKeyValue userObj = player.sprite._rootPart._res.UserKeys[i].Value;
				if (userObj.String.Contains("hit")) {
					keyMax++;
				}
			}
			// Runs on every user data key of the attack animation, hit or not; damage and effect
			// are applied only on the first pass over the targets, while shaking
			// repeats on each key.
			c = (part, value) => {
				system.playPlayerAttackSe(player, 0, false);
				for (int j = 0; j < enemyCharacters.Count; ++j) {
					// In counter mode, only the active enemy is struck, even if other counter
					// targets are listed.
					if (isCounter && !enemyCharacters[j].Equals(system.activeEnemyCharacter)) {
						continue;
					}

					Enemy enemy = enemyCharacters[j].character.toEnemy();
					if (enemy.hp.current <= 0 || enemy.isDead) {
						continue;
					}
					bool isDead = false;
					// Whether the hit is fatal is judged before the damage is applied, and the
					// result is passed to damageBoss.
					if (damage >= enemy.hp.current) {
						isDead = true;
					}

					if (!isDamaged) {
						if (j == enemyCharacters.Count - 1) {
							isDamaged = true;
						}
						system.damageEnemy(enemy, mainDamage, null);
						SsSprite ss = system.playBattleEffect(enemyCharacters[j], system.inspector.enemyRoot, "hit_damage_normal_ssa");
						ss.Speed = system.inspector.battleSpeed;
						system.StartCoroutine(system.damageBoss(enemy, enemyCharacters[j], isDead));
					}

					int keyCount = player.sprite._rootPart._res.UserKeys.Count;
					// damageCount is checked before it is incremented. With three hit keys, the
					// font appears on the third hit and on any non-hit key after the second. With
					// keyMax 0 or 1, it appears on every key.
					if (damageCount >= keyMax - 1) {
						GameObject damageFontObj = system.CreateDamageFont(mainDamage, false, enemyCharacters[j]);
						system.StartCoroutine(damageFontAnimate(damageFontObj));
					}

					system.StartCoroutine(system.shakeEnemy(enemy, enemyCharacters[j], player.character.toKajitama().weapon.weaponCategory, false, false));
				}

				isDamaged = true;

				if (value.ToString().Contains("hit")) {
					damageCount++;
				}
			};
			// The handler is attached only while this attack plays with PlayCount 1. It is
			// detached before the motion returns to wait.
			player.sprite._rootPart.OnUserDataKey += c;
			while (player.sprite.IsPlaying()) {
				yield return new WaitForEndOfFrame();
			}

			player.sprite._rootPart.OnUserDataKey -= c;
			system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
			player.sprite.PlayCount = 0;

			if (isAttackList != null) {
				isAttackList.RemoveAt(0);
			}
		}

		private IEnumerator wait()
		{
			// If the player is petrified or an active skill was used, both attack phases are
			// skipped, but the state still moves on through the HP check below.
			if (!system.player.isStone && !system.isActiveSkillUsed) {
				if (isEnemyAttack_) {
					yield return system.StartCoroutine(counterAttack());
				}
				yield return system.StartCoroutine(subAttack());

				// onEnd sets isEnd_, so the loop holds until the battle reports that its enemy
				// damage actions have finished.
				system.waitEnemyDamgeAction(onEnd);
				while (!isEnd_) {
					yield return new WaitForEndOfFrame();
				}

				yield return system.StartCoroutine(system.enemyDamageCheck());
			}

			bool isArrived = false;
			foreach (Enemy enemy in system.enemies) {
				// Any enemy with HP above zero keeps the battle going. isDead is not consulted
				// here.
				if (enemy.hp.current > 0) {
					isArrived = true;
				}
			}

			if (isArrived) {
				system.transitionTurn();
				system.changeState(new CheckAttacker(system));
			} else {
				system.updateStageCount();
				system.changeState(new CheckNext(system));
			}
		}

		private void onEnd()
		{
			isEnd_ = true;
		}
	}
}
