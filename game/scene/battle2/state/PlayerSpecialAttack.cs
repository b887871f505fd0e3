/*
 * Plays a special-skill sequence during battle, choosing it from target_: 0 changes the panels, 1
 * starts shokanAttack, and 2 runs the active player's skill attack on one enemy or all of them.
 * Each sequence is a coroutine on the Battle system. It drives sprite animations and user-data key
 * callbacks, waits frame by frame, and ends by switching the system to the next state. When battle
 * speed is above 1, the shared fields isTouch_, maxSpeed_ and skipSpeed_ scale sprite speed and
 * waits. isEnd, set in onExit, stops any sprite speed loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.common;
using game.scene.battle2.expression;
using game.util;
using UnityEngine;

namespace game.scene.battle2.state
{
	public partial class PlayerSpecialAttack : State
	{
		/// <summary>
		/// Multiplier that playingSSAnimate applies to sprite speed, but only while isTouch_ is
		/// true; onStart replaces it with the battle speed when that is above 1.
		/// </summary>
		private float maxSpeed_ = 1.8f;
		/// <summary>
		/// Scales the countdown in waitTime: at 1 a wait lasts real time, and at 2 waitTime(1f)
		/// ends after about 0.5 s.
		/// </summary>
		private float skipSpeed_ = 1f;

		private GameObject effectTarget_;
		private GameObject cutinTarget_;
		private Battle system_;
		/// <summary>
		/// Picks the sequence onStart runs (0, 1 or 2); any other value starts none.
		/// </summary>
		private int target_;
		private bool isTouch_;
		/// <summary>
		/// Set in onExit; playingSSAnimate restores the sprite's base speed and stops when it sees
		/// this.
		/// </summary>
		private bool isEnd;
		private CharacterObject player_;

		public PlayerSpecialAttack(Battle system, GameObject effectTarget, int target, CharacterObject player)
			: base(system)
		{
			effectTarget_ = effectTarget;
			cutinTarget_ = system.inspector.cutinBack;
			system_ = system;
			target_ = target;
			player_ = player;
		}
        #region Callbacks

        protected override void onStart()
        {
            // These subscriptions are removed in onExit; the two must stay paired or handlers pile
            // up across states.
            touch.onTouch += onTouch;
            touch.onUp += onUp;

			if (target_ == 0)
			{
				system.StartCoroutine(changePanelSkill());
			}
			else if (target_ == 1)
			{
				// Attack sequences move the footer first; the panel skill at 0 does not.
				system.StartCoroutine(system.moveFooter(true));
				system.StartCoroutine(shokanAttack());
			}
			else if (target_ == 2)
			{
				system.StartCoroutine(system.moveFooter(true));
				system.StartCoroutine(playerAttack(player_));
			}
			// Speed-up is turned on only when battle speed is above 1, e.g. 2 makes sprites in
			// playingSSAnimate play at twice their base speed and waitTime count down twice as
			// fast; at 1 or below the defaults stay and isTouch_ stays false.
			float speed = system.inspector.battleSpeed;
			if (speed > 1f)
			{
				isTouch_ = true;
				maxSpeed_ = speed;
				skipSpeed_ = maxSpeed_;
			}
		}

        protected override void onExit()
        {
            touch.onTouch -= onTouch;
            touch.onUp -= onUp;
			isEnd = true;
		}

        protected override void onUpdate()
        {
        }

        void onTouch(lib.input.Finger finger, int no)
        {

        }

        void onUp(lib.input.Finger finger, int no)
        {
        }
		/// <summary>
		/// ssAnimationを進める
		/// </summary>
		/// <param name="sprite"></param>
		private void playSSAnimate(SsSprite sprite)
		{
			system.StartCoroutine(playingSSAnimate(sprite));
		}

		/// <summary>
		/// Each frame the speed is reset to the base value before multiplying, so the factor never
		/// compounds (without the reset, base 1 at 1.8 would grow to 1.8, 3.24, ...). The loop ends
		/// when the sprite is destroyed or the state exits.
		/// </summary>
		private IEnumerator playingSSAnimate(SsSprite sprite)
		{
			float baseSpeed = sprite.Speed;
			while (sprite != null)
			{
				if(isEnd == true)
				{
					sprite.Speed = baseSpeed;
					break;
				}
				sprite.Speed = baseSpeed;
				if (isTouch_ == true)
				{
					sprite.Speed *= maxSpeed_;
				}
				yield return new WaitForEndOfFrame();
			}
		}
        #endregion

        /// <summary>
        /// Counts down kTime by frame time scaled by skipSpeed_, so higher battle speeds shorten
        /// the wait.
        /// </summary>
        private IEnumerator waitTime(float kTime)
        {
            float time = kTime;

            while (time > 0)
            {
                yield return new WaitForEndOfFrame();
                time -= Time.deltaTime * skipSpeed_;
            }
        }

		/// <summary>
		/// Shows the skill name, hides the next-panel preview, zooms out, plays the win motion
		/// once, swaps the panels, zooms back in, shows the preview again and returns to
		/// BattleMain.
		/// </summary>
		private IEnumerator changePanelSkill()
		{
			CharacterObject player = system.skillSelectedPlayer;
			//テキスト前面へ
			string skillName = player.character.toKajitama().activeSkill.name;
			system.setSpecialBolowText(skillName, true);

			//次のパネルの非表示
			system.inspector.nextBG.gameObject.SetActive(false);
			Panel[,] panelsAll = system.panels;
			int yLen2 = panelsAll.GetLength(0);
			int xlen2 = panelsAll.GetLength(1);
			// Only panels reporting isNext are hidden; the matching loop after the zoom-in shows
			// the same set again.
			for (int y2 = 0; y2 < yLen2; ++y2)
			{
				for (int x2 = 0; x2 < xlen2; ++x2)
				{
					Panel p = panelsAll[y2, x2];
					if (p.isNext())
					{
						p.hidePanel();
					}
				}
			}

			//演出開始
			system.StartCoroutine(system.panelZoomout(true));
			// panelZoomout runs on its own; only 0.2 s passes before the win motion starts.
			yield return new WaitForSeconds(0.2f);

			system.switchAnimation(player, player.character.toKajitama().getWinMotion());
			// A play count of 1 lets IsPlaying turn false, so the wait loop below can end.
			player.sprite.PlayCount = 1;
			while (player.sprite.IsPlaying())
			{
				yield return new WaitForEndOfFrame();
			}

			//パネル変更
			system.changePanel();
			//パネル変更ちょっと待つ
			yield return new WaitForSeconds(0.5f);

			system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
			// Undoes the single-play setting used for the win motion while the wait motion plays.
			player.sprite.PlayCount = 0;

			//テキスト背面へ
			system.clearSpecialBolowText();

			// Yielding on the zoom-in makes the preview panels reappear only after it finishes.
			yield return system.StartCoroutine(system.panelZoomin(true));
			//次のパネルの表示
			system.inspector.nextBG.gameObject.SetActive(true);
			Panel[,] panelsAll3 = system.panels;
			int yLen3 = panelsAll3.GetLength(0);
			int xlen3 = panelsAll3.GetLength(1);
			for (int y3 = 0; y3 < yLen3; ++y3)
			{
				for (int x3 = 0; x3 < xlen3; ++x3)
				{
					Panel p = panelsAll3[y3, x3];
					if (p.isNext())
					{
						p.ShowPanel();
					}
				}
			}

			//次に
			system.changeState(new BattleMain(system));
		}
		/// <summary>
		/// Eases rearRoot toward scale 1.8 at (-74, 545) over 0.3 s while the other players fade
		/// out. It then shows the cutin background and body effect, zooms back, and plays attack
		/// motion 2, whose user-data keys show damage numbers. Finally it applies a fixed 5000
		/// damage, fades the players back in and moves to EnemyDamage.
		/// </summary>
		private IEnumerator AskillAttack()
		{
			float time = 0.3f;
			float kTime = time;
			float rate = 1f;
			float rearPositionX = system_.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system_.inspector.rearRoot.transform.localPosition.y;

			float endScale = 1.8f;
			float endPositionX = -74f;
			float endPositionY = 545f;

			CharacterObject player = system.activePlayerCharacter;

			system.switchAnimation(player, player.character.toKajitama().getWinMotion());
			player.sprite.PlayCount = 1;
			foreach (CharacterObject p in system.getPlayerCharacters)
			{
				if (!p.Equals(player))
				{
					PlayerStepper stepper = system.playerSteppers.Find(o => o == p);
					system.StartCoroutine(stepper.stepToSpecialFade(true, 800f));
				}
			}

			while (time > 0)
			{
				float t = Easing.ease(Easing.time(time, kTime));
				// Interpolates scale from 1 to endScale by t, e.g. t = 0.5 gives 1 - 0.5 + 0.9 =
				// 1.4.
				rate = 1f - 1f * t + endScale * t;
				rearPositionX = endPositionX * t;
				rearPositionY = endPositionY * t;
				system_.inspector.rearRoot.transform.localScale = new Vector3(rate, rate, system_.inspector.rearRoot.transform.localScale.z);
				system_.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system_.inspector.rearRoot.transform.localPosition.z);

				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			// The background is removed by DestroyAtEnd when its animation ends, and is faded out
			// earlier by ssFadeout near the end.
			SsSprite bg = system.playEffect(cutinTarget_, "askill_sp_bg_bg_ssa", new Vector2(0f, -70f), 1);
			Utility.setTransformZ(bg, 0f);
			bg.DestroyAtEnd = true;

			time = 0.4f;
			kTime = time;
			while (time > 0)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			SsSprite bodyEffect = system.playEffect(cutinTarget_, player.character.toKajitama().getBodyCutinEffect(), new Vector2(0f, 0f), 1);
			Utility.setTransformZ(bodyEffect, -400f);
			bodyEffect.DestroyAtEnd = true;
			// The body effect's material is picked by the character's uid.
			system.setMaterial(bodyEffect, player.character.toKajitama().uid);

			time = 1f;
			kTime = time;
			while (time > 0)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			// Started without waiting, so the zoom back overlaps the attack motion.
			system.StartCoroutine(zoomout());

			string animationName = player.character.getAttackMotion(2);
			system.switchAnimation(player, animationName);
			player.sprite.PlayCount = 1;

			var enemy = system.targetEnemy;
			//target
			var enemyCharacter = system.targetEnemyCharacter;
			//damage
			int damage = 5000;
			// Runs on every user-data key of the root part; each shows a number equal to damage
			// divided by the key count, e.g. 5000 with 4 keys shows 1250 each time.
			SsPart.KeyframeCallback c = null;
			c = (part, value) =>
			{
				system.StartCoroutine(shakeEnemy(enemyCharacter));
				GameObject fontRoot = system_.CreateDamageFont(damage / player.sprite._rootPart._res.UserKeys.Count, false, system.targetEnemyCharacter);
				system_.StartCoroutine(damageFontAnimate(fontRoot));
				system.StartCoroutine(shakeEnemy(enemyCharacter));
			};
			player.sprite._rootPart.OnUserDataKey += c;

			//アニメ終了まで待つ
			while (player.sprite.IsPlaying())
			{
				yield return new WaitForEndOfFrame();
			}

			//ダメージ設定
			system.StartCoroutine(waitAttack(player));
			var damageSetting = new Dictionary<string, int>();
			damageSetting.Add("1", 0);
			damageSetting.Add("2", 0);
			damageSetting.Add("3", 0);
			system.skillDamageEnemy(enemy, damage, damageSetting);

			//余韻つくり
			time = 0.3f;
			kTime = time;
			while (time > 0)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			time = 0.5f;
			kTime = time;
			foreach (CharacterObject p in system.getPlayerCharacters)
			{
				if (!p.Equals(player))
				{
					PlayerStepper stepper = system.playerSteppers.Find(o => o == p);
					system.StartCoroutine(stepper.stepToSpecialFade(false, 800f));
				}
			}
			system.StartCoroutine(system.ssFadeout(bg, 0.4f, true));
			// Waits for damageEnemy to finish before the closing 0.8 s pause.
			yield return system.StartCoroutine(system.damageEnemy(enemy, enemyCharacter, false, null));

			time = 0.8f;
			while (time > 0)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			system.changeActiveCharacter(false);
			system.changeState(new EnemyDamage(system));
		}

		/// <summary>
		/// Damage comes from the active skill: for element type 1 addValue is a flat amount,
		/// otherwise it is a percentage of attack, e.g. attack 400 with addValue 150 gives 600.
		/// Unit type 3 hits every living enemy; otherwise only targetEnemy is hit.
		/// </summary>
		private IEnumerator playerAttack(CharacterObject player)
		{
			game.character.Kajitama character = player.character.toKajitama();
			bool isAllAttack = false;
			if (character.activeSkill.originUnitType[0] == 3) isAllAttack = true;
			//ダメージバランス調整開始
			float damage = 0f;

			//ダメージバランス調整終了
			if(character.activeSkill.originElementType[0] == 1)
			{
				damage = character.activeSkill.addValue[0];
			}
			else
			{
				float scale = character.activeSkill.addValue[0] / 100f;
				damage = character.attack * scale;
			}

			//切り替えモーション再生
			int motion = 3;

			float oldZ = player.sprite.transform.localPosition.z;
			string animationName = player.character.getAttackMotion(motion);
			system.switchAnimation(player, animationName);
			player.sprite.PlayCount = 1;

			bool isDamaged = false;
			//アニメーション中に着弾したらダメージ表示
			SsPart.KeyframeCallback c = null;
			int keyMax = 0;
			// keyMax counts keys whose text contains "hit"; the callback shows the damage number
			// only from the last of these.
			for (int i = 0; i < player.sprite._rootPart._res.UserKeys.Count; i++)
			{
				SsUserDataKeyValue value = player.sprite._rootPart._res.UserKeys[i].Value;
				if (value.String.Contains("hit"))
				{
					keyMax++;
				}
			}
			int arriveCount = system.arriveEnemyCount();
			int mainDamage = 0;
			int damageCount = 0;
			// Every key plays the attack sound effect and shakes each enemy in scope. Damage is
			// calculated and applied only on the first key. With keyMax 3, damageCount is 0, 1, 2
			// at the three hit keys, so the number appears on the third.
			c = (part, value) =>
			{
				system.playPlayerAttackSe(player, 0, false);
				for (int j = 0; j < system.enemies.Count; j++)
				{
					if (!isAllAttack)
					{
						if (!system.targetEnemy.Equals(system.enemies[j]))
							continue;
					}
					bool isLightDamage = false;
					if (system.enemies[j].isDead) continue;
					// isDamaged is set only after the enemy loop, so on the first key every enemy
					// in an all-enemy attack takes damage. mainDamage keeps the value of the last
					// enemy processed and is reused for later numbers.
					if (!isDamaged)
					{
						mainDamage = Expression.calculateSummonAttack(Mathf.CeilToInt(damage), character.activeSkill.targetElementType[0] - 1, system.enemies[j]);
						int oldDamage = system.enemyCharacters[j].hitDamage;
						int newDamage = oldDamage + mainDamage;
						system.enemyCharacters[j].setHitDamage(mainDamage);

						SsSprite sprite = system.playBattleEffect(system.enemyCharacters[j], system.inspector.enemyRoot, "hit_damage_normal_ssa");
						sprite.Speed = system.inspector.battleSpeed;

						if (system.enemies[j].isDead == false)
						{
							// The flag passed to damageBoss is true only when this hit reaches the
							// enemy's current hp and the player's isLightDamage is false.
							if (system.enemies[j].hp.current <= mainDamage && system.player.isLightDamage == false)
							{
								isLightDamage = true;
							}
							system.StartCoroutine(system.damageBoss(system.enemies[j], system.enemyCharacters[j], isLightDamage));
							if (mainDamage > 0)
							{
								system.damageEnemy(system.enemies[j], mainDamage, null);
							}
						}
					}

					if (damageCount >= keyMax - 1)
					{
						GameObject fontRoot = system.CreateDamageFont(mainDamage, false, system.enemyCharacters[j]);
						system.StartCoroutine(damageFontAnimate(fontRoot));
					}
					system.StartCoroutine(system.shakeEnemy(
						system.enemies[j],
						system.enemyCharacters[j],
						player.character.toKajitama().weapon.weaponCategory,
						true,
						true));
				}
				if (value.ToString().Contains("hit"))
				{
					damageCount++;
				}
				isDamaged = true;
			};
			
			player.sprite._rootPart.OnUserDataKey += c;

			//アニメーション終了まで待つ
			while (player.sprite.IsPlaying())
			{
				yield return new WaitForEndOfFrame();
			}
			// Unsubscribing stops the callback from firing during later animations on the same
			// sprite.
			player.sprite._rootPart.OnUserDataKey -= c;
			system.clearSpecialBolowText();

			system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
			player.sprite.PlayCount = 0;

			// This list is handed to every damageEnemy coroutine started below, and the final loop
			// polls each frame until it is empty.
			List<bool> damagewaitList_ = new List<bool>();

			if (isAllAttack)
			{
				for (int i = 0; i < system.enemies.Count; i++)
				{
					var enemy = system.enemies[i];
					if (enemy.isDead == false)
					{
						// A break enemy is skipped when any part is at 0 hp and not yet
						// break-marked while the enemy still has hp.
						if (enemy.isBreakEnemy)
						{
							bool isPartsBreak = false;
							foreach (game.character.EnemyPart part in enemy.getParts())
							{
								if(part.hp.current <= 0 && part.breakMark == false && enemy.hp.current > 0)
								{
									isPartsBreak = true;
									break;
								}
							}

							if (!isPartsBreak)
							{
								system.StartCoroutine(system.damageEnemy(enemy, system.enemyCharacters[i], true, damagewaitList_));
							}
						}
						else
						{
							system.StartCoroutine(system.damageEnemy(enemy, system.enemyCharacters[i], true, damagewaitList_));
						}
					}
				}
			}
			else
			{
				var enemy = system.targetEnemy;
				var enemyCharacter = system.targetEnemyCharacter;
				if (enemy.isDead == false)
				{
					if (enemy.isBreakEnemy)
					{
						bool isPartsBreak = false;
						foreach (game.character.EnemyPart part in enemy.getParts())
						{
							if (part.hp.current <= 0 && part.breakMark == false && enemy.hp.current > 0)
							{
								isPartsBreak = true;
								break;
							}
						}

						if (!isPartsBreak)
						{
							system.StartCoroutine(system.damageEnemy(enemy, enemyCharacter, true, damagewaitList_));
						}
					}
					else
					{
						system.StartCoroutine(system.damageEnemy(enemy, enemyCharacter, true, damagewaitList_));
					}
				}
			}

			while (damagewaitList_.Count > 0)
			{
				yield return new WaitForEndOfFrame();
			}

			// Clears the player's light-damage flag, marks the active skill used and moves to
			// SpecialBlowResult.
			system.player.isLightDamage = false;
			system.setActiveSkillUsed();
			system.changeState(new SpecialBlowResult(system, false, false, true));
		}

		/// <summary>
		/// After 0.1 s, eases rearRoot from its current scale and position back to scale 1 at the
		/// origin over 0.3 s, e.g. from 1.8, t = 0.5 gives 1.4.
		/// </summary>
		private IEnumerator zoomout()
		{
			float kTime = 0.1f;
			float time = kTime;
			while (time > 0)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			float rearPositionX = system_.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system_.inspector.rearRoot.transform.localPosition.y;

			float endScale = 1f;
			float endPositionX = 0f;
			float endPositionY = 0f;
			float rearScale = system_.inspector.rearRoot.transform.localScale.x;

			float startX = rearPositionX;
			float startY = rearPositionY;
			float startScale = rearScale;

			kTime = 0.3f;
			time = kTime;
			while (time > 0)
			{
				float t = Easing.ease(Easing.time(time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startX - startX * t + endPositionX * t;
				rearPositionY = startY - startY * t + endPositionY * t;
				
				system_.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system_.inspector.rearRoot.transform.localScale.z);
				system_.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system_.inspector.rearRoot.transform.localPosition.z);

				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
		}

		/// <summary>
		/// Waits 0.65 s of real time, not scaled by skipSpeed_, and then destroys the damage
		/// number.
		/// </summary>
		private IEnumerator damageFontAnimate(GameObject fontRoot)
		{
			float kTime = 0.65f;
			float time = kTime;
			while (time > 0)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			system_.DestoryObject(fontRoot);
		}

		/// <summary>
		/// Plays the character's current motion once, then switches to the wait motion with the
		/// play count reset to 0.
		/// </summary>
		private IEnumerator waitAttack(CharacterObject character)
		{
			SsSprite sprite = character.sprite;
			sprite.PlayCount = 1;
			while (sprite.IsPlaying())
			{
				yield return new WaitForEndOfFrame();
			}

			system.switchAnimation(character, character.character.getWaitMotion());
			sprite.PlayCount = 0;
		}

        /// <summary>
        /// After 0.1 s, tints the enemy red while t fades the red offset and jitters its position
        /// each frame for 0.5 s. The integer Random.Range gives offsets from -4 to 3. Color and
        /// position are restored at the end.
        /// </summary>
        private IEnumerator shakeEnemy(CharacterObject enemyCharacter)
        {
			yield return new WaitForSeconds(0.1f);
			SsSprite enemy = enemyCharacter.sprite;
            float time = 0.5f;
			Vector3 position = enemy.transform.localPosition;

            while (time > 0)
            {
                float t = Easing.ease(Easing.time(time, 0.5f));
                ColorOffset color = new ColorOffset(1f - t, 0f, 0f);

                SceneBase<Battle>.changeAnimationColor(enemy, color);

				enemy.transform.localPosition = position + new Vector3(UnityEngine.Random.Range(-4, 4), UnityEngine.Random.Range(-4, 4), 0);

				yield return new WaitForEndOfFrame();
                time -= Time.deltaTime;
            }
            
            SceneBase<Battle>.changeAnimationColor(enemy, new ColorOffset(0f, 0f, 0f));
			enemy.transform.localPosition = position;
		}

        /// <summary>
        /// Multiplies the current CTB character's hp by count and halves it with a right shift,
        /// e.g. hp 300 and count 3 give 900 &gt;&gt; 1 = 450; odd sums round down.
        /// </summary>
        public static int calculateHealAmount(Battle system, int count)
        {
            game.character.Kajitama target = system.ctb.now.character.toKajitama();
            int hpSum = target.hp * count;
            return hpSum >> 1;
        }
	}
}
