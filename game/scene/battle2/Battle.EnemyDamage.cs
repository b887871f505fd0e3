/*
 * Applies damage to enemies and the player, loads each stage's enemies, and animates HP panels,
 * item drops and enemy removal for the battle scene. setEnemies builds enemies_, enemyCharacters_
 * and the unitParameter_ enemy slots in the same order, and later calls find an enemy's slot with
 * enemies_.IndexOf, so the three must stay aligned. The damage methods install gauge hooks that
 * read prospectDamage_ to draw a preview band, and waitEnemyDamgeAction clears that preview once
 * the gauges settle. The drop and erase coroutines share an endList of tokens, adding one when an
 * item starts and removing one when it finishes, while dropMoney_ sums boosted money across both
 * drop coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using game.common;
using game.character;
using System;
using game.data;
using game.data.types;
using game.util;
using game.common.ngui;
using Random = UnityEngine.Random;

namespace game.scene.battle2 {
	public partial class Battle : game.common.SceneBase<Battle> {

		/**
		 * 敵へのダメージ処理
		 */
		public void damageEnemy(game.character.Enemy enemy, int damage, CharacterObject chara)
		{
			// The enemy must be in enemies_, because IndexOf returns -1 otherwise and every
			// indexed lookup below depends on this index.
			int index = enemies_.IndexOf(enemy);

			//とどめ禁止ユニットの場合で残HPが少ない場合は残りHPが1になるようにする
			if(player.isLightDamage && enemy.hp.current <= damage) {
				// Clamps the hit so the enemy keeps exactly 1 HP: with 50 HP left and 80 damage,
				// damage becomes 49.
				damage = enemy.hp.current - 1;
			}

			// エネミーがボスだったら(ボスのHPゲージ増減表現)
			if(isBossBattle) {
				if(questType_ == 2) {
					// Raid quests record the boss damage separately from the HP change below.
					setRaidBossDamage(damage);
				}
				// HP is captured before hp.damage runs, so the hook measures the preview from the
				// pre-hit value and not from the reduced one.
				float oldCurrent = enemy.hp.current;
				ui_.bossHPGauges.hook = (game.common.Gauge gauge, float rate) =>
				{
					// Projected rate after the pending prospectDamage_, floored at 0: old 800,
					// prospect 300, max 1000 gives 0.5; if the gauge is at 0.7 the preview band
					// spans 0.5 to 0.7, otherwise it collapses to (1,1).
					float next = Mathf.Max(0, oldCurrent - prospectDamage_) / enemy.hp.max;
					if(next < rate) {
						ui_.bossHPProspectGauges.setRate(next, rate);
					} else {
						ui_.bossHPProspectGauges.setRate(1, 1);
					}
				};
				//ダメージを与える(関数内でミッション達成の報告)
				bool isBreak = enemy.hp.damage(damage);
				// Part damage is applied only when hp.damage returns false and an attacking
				// character was given.
				if(!isBreak && chara != null) {
					Kajitama kajitama = chara.character.toKajitama();
					for(int i=0; i < enemy.getParts().Count; i++) {
						WeaponCategory weaponCategory = enemy.getParts()[i].breakableWeaponCategory();
						// A part is hit only when its breakable weapon category matches the
						// attacker's weapon category and it is not yet marked broken.
						if(weaponCategory == kajitama.weapon.weaponCategory && enemy.getParts()[i].breakMark == false) {
							int num = (int)weaponCategory + 1;
							// The UI node name comes from the category plus one, so category 0
							// selects "bui_01".
							string objectID = "bui_0" + num.ToString();
							Transform breakUI = inspector_.breakBui.transform.FindChild(objectID);

							// Turning the object off and on again restarts its animation for this
							// hit.
							breakUI.gameObject.SetActive(false);
							breakUI.gameObject.SetActive(true);
							Animator breakUIAnmi = breakUI.FindChild("bui").GetComponent<Animator>();

							enemy.getParts()[i].hurt(damage, activePlayerCharacter.character.toKajitama().weapon);
							//レイドバトルの出撃ユニットダメージを保持
							if(questType_ == 2) {
								// Stores this hit against part index i so the raid totals track
								// each part separately.
								setRaidPartsDamage(i, damage);
							}
							// Once a part is at or below half HP (for example 500 of 1000), the
							// effect layer is shown and given the same sprite as the part icon.
							if(enemy.getParts()[i].hp.current <= enemy.getParts()[i].hp.max * 0.5f) {
								Animator efAnime = breakUI.FindChild("ef").GetComponent<Animator>();
								efAnime.gameObject.SetActive(true);

								UI2DSprite breakSprite = efAnime.transform.FindChild("bui").GetComponent<UI2DSprite>();
								UI2DSprite efSprite = breakUIAnmi.transform.FindChild("bui").GetComponent<UI2DSprite>();
								breakSprite.sprite2D = efSprite.sprite2D;
							}
							//開始時パラメータに反映
							unitParameter_.enemyParamters[index].parts[i] = enemy.getParts()[i].hp.current;
						}
					}
				}
			} else {
				// Same preview mechanism as the boss branch, but it drives this enemy's own gauge
				// pair selected by index.
				float oldCurrent = enemy.hp.current;
				ui_.enemyHPGauges[index].hook = (game.common.Gauge gauge, float rate) =>
				{
					float next = Mathf.Max(0, oldCurrent - prospectDamage_) / enemy.hp.max;
					if(next < rate) {
						ui_.enemyHPProspectGauges[index].setRate(next, rate);
					} else {
						ui_.enemyHPProspectGauges[index].setRate(1, 1);
					}
				};

				//ダメージを与える(関数内でミッション達成の報告)
				bool isBreak = enemy.hp.damage(damage);
				// The gauge takes its new rate only after the damage, so its animation runs from
				// the old rate to the new one.
				ui_.enemyHPGauges[index].setRate(enemy.hp.rate);
				ui_.enemyHPGauges[index].UpdateCurrent();
			}
			//ダメージ後の敵HP
			unitParameter_.enemyParamters[index].currentHp = enemy.hp.current;
			// Runs for boss and non-boss hits alike, after the enemy's current HP has been written
			// to its parameter slot.
			ui_.bossHPGauges.setRate(enemy.hp.rate);
			ui_.bossHPGauges.UpdateCurrent();
			
		}


		/**
		 * ユニットスキルによるダメージ演出
		 * @param - damage ダメージ数値
		 * @param - enemy ダメージを受けるエネミー
		 */
		public void skillDamageEnemy(game.character.Enemy enemy, int damage, Dictionary<string, int> partsDamages_)
		{
			// Always drives gauge slot 0, whichever enemy is passed in.
			int index = 0;
			float oldCurrent = enemy.hp.current;
			ui_.enemyHPGauges[index].hook = (game.common.Gauge gauge, float rate) =>
			{
				float next = Mathf.Max(0, oldCurrent - prospectDamage_) / enemy.hp.max;
				if(next < rate) {
					ui_.enemyHPProspectGauges[index].setRate(next, rate);
				} else {
					ui_.enemyHPProspectGauges[index].setRate(1, 1);
				}
			};

			// Unlike damageEnemy, this applies no last-hit clamp and no part damage; it only
			// changes HP and the gauge rate.
			enemy.hp.damage(damage);
			ui_.enemyHPGauges[index].setRate(enemy.hp.rate);
		}

		/**
		 * 戦闘中に取ったアイテムの演出加算
		 */
		public System.Collections.IEnumerator addDropReward(game.character.Enemy enemy, List<bool> endList)
		{
			// フィーバータイムによるドロップアイテムブースト
			float feverBoost = 1;
			// Fever raises every drop chance by 20 percent of the boosted rate.
			if(isFerver_) {
				feverBoost = 1.2f;
			}
			foreach(QuestEnemyRewardSetData rewardSet in enemy.rewardSets) {
				// Random.Range on ints excludes 100, so the roll is 0 to 99: rate 30, boost 0 and
				// fever 1.2 give a threshold of 36 and a 36% chance; a threshold of 100 or more
				// always drops.
				if(Random.Range(0, 100) < (rewardSet.rate + player.dropBoxBoostScale) * feverBoost) {
					enemy.addReward(rewardSet);
				}
			}
			int money = 0;
			int itemNum = 0;

			foreach(QuestEnemyRewardData r in enemy.rewards) {

				// Each reward is recorded and adds one token to endList before its effect starts;
				// the token is removed after the effect's wait ends.
				questEnemyRewardSetIds_.Add(r.id);
				endList.Add(true);
				// The enemy must still be in enemies_ so its character object can anchor the drop
				// effect.
				int index = enemies_.IndexOf(enemy);
				SsSprite itemEffect = null;
				if(r.type == (int)ItemType.kMoney) {
					// money holds only this reward's amount, boosted once, and is then added to
					// dropMoney_.
					money = r.amount;
					if(money > 0) {
						if(player.moneyBoostScale > 1.0f) {
							// The boost applies only above 1.0 and rounds up: 15 with a 1.5 scale
							// gives 22.5, stored as 23.
							money = Mathf.CeilToInt(money * player.moneyBoostScale);
						}
						dropMoney_ = dropMoney_ + money;
						UILabel DropMoneytext = inspector_.dropMoney;
						DropMoneytext.GetComponent<SystemFontNumber>().setValueImmidiate(dropMoney_);
					}
					itemEffect = playDropItemEffect(enemyCharacters_[index], inspector_.enemyRoot, "drop_coin_ssa", itemNum, enemy.rewards.Count);
					itemEffect.Speed = inspector_.battleSpeed;
				} else {
					// Box colour follows rarity: 5 gives gold, 4 gives silver, anything else
					// bronze; presents and crystals are always silver, summons always gold,
					// unlisted types stay bronze.
					int rare = 0;
					int dropItemIndex = 2;
					string rareName = "drop_box_bronze_ssa";
					if(r.type == (int)ItemType.kMaterial) {
						rare = MasterParam.instance().GetMaterialData()[r.itemId].rare;
						if(rare == 5) {
							rareName = "drop_box_gold_ssa";
						} else if(rare == 4) {
							rareName = "drop_box_silver_ssa";
						}
					} else if(r.type == (int)ItemType.kPresent) {
						rareName = "drop_box_silver_ssa";
					} else if(r.type == (int)ItemType.kUnit) {
						rare = MasterParam.instance().GetMasterDollData()[r.itemId].rare_;
						if(rare == 5) {
							rareName = "drop_box_gold_ssa";
						} else if(rare == 4) {
							rareName = "drop_box_silver_ssa";
						}
					} else if(r.type == (int)ItemType.kWeapon) {
						rare = MasterParam.instance().GetMasterWeaponData()[r.itemId].rare_;
						if(rare == 5) {
							rareName = "drop_box_gold_ssa";
						} else if(rare == 4) {
							rareName = "drop_box_silver_ssa";
						}
					} else if(r.type == (int)ItemType.kSummon) {
						rareName = "drop_box_gold_ssa";
					} else if(r.type == (int)ItemType.kCrystal) {
						rareName = "drop_box_silver_ssa";
					}

					// Counter slot 0 counts gold boxes, 1 silver and 2 bronze.
					if(rareName == "drop_box_gold_ssa") {
						dropItemIndex = 0;
					} else if(rareName == "drop_box_silver_ssa") {
						dropItemIndex = 1;
					}

					UILabel DropItemtext = inspector_.dropItemNums[dropItemIndex];
					// The on-screen counter is the running total, so each drop reads it, adds one
					// and writes it back.
					int nowItemNum = (int)DropItemtext.GetComponent<SystemFontNumber>().value;
					nowItemNum = nowItemNum + 1;
					DropItemtext.GetComponent<SystemFontNumber>().setValueImmidiate(nowItemNum);
					itemEffect = playDropItemEffect(enemyCharacters_[index], inspector_.enemyRoot, rareName, itemNum, enemy.rewards.Count);
					itemEffect.Speed = inspector_.battleSpeed;
				}

				enemyRewards_.Add(r);
				// Only the last reward waits for its effect to end; Unity's overloaded null check
				// turns true once the effect object is destroyed, ending the loop.
				if(r.Equals(enemy.rewards[enemy.rewards.Count - 1])) {
					while(itemEffect != null) {
						yield return new WaitForEndOfFrame();
					}
				} else {
					// Earlier rewards are spaced 0.3 seconds apart, scaled by battle speed, so
					// several effects can overlap.
					yield return StartCoroutine(waitTime(0.3f));
				}
				// Removes one token; by this point the token added for this reward is in the list,
				// so endList drops back by one.
				endList.RemoveAt(0);
				++itemNum;
			}
		}

		/**
		 * 戦闘中に取ったアイテムパーツの演出
		 */
		public System.Collections.IEnumerator addPartsReward(game.character.EnemyPart part, List<bool> endList)
		{
			int money = 0;
			int itemNum = 0;
			// Follows the same money, rarity and counter rules as addDropReward, but every part
			// drop is kept with no roll, uses the target enemy as the anchor, and each item waits
			// for its own effect to be destroyed.
			foreach(EnemysPartsData.DropItem r in part.dropItems) {
				questEnemyPartsDropIds_.Add(r.partsId);
				enemyPartsReward_.Add(r);
				endList.Add(true);
				SsSprite itemEffect = null;
				if(r.type == ItemType.kMoney) {
					money = r.amount;
					if(money > 0) {
						if(player.moneyBoostScale > 1.0f) {
							money = Mathf.CeilToInt(money * player.moneyBoostScale);
						}
						dropMoney_ = dropMoney_ + money;
						UILabel DropMoneytext = inspector_.dropMoney;
						DropMoneytext.GetComponent<SystemFontNumber>().setValueImmidiate(dropMoney_);
						
					}
					// Drop effects start from targetEnemyCharacter rather than from a character
					// looked up by index.
					itemEffect = playDropItemEffect(targetEnemyCharacter, inspector_.enemyRoot, "drop_coin_ssa", itemNum, part.dropItems.Count);
					itemEffect.Speed = inspector_.battleSpeed;
				} else {
					int rare = 0;
					int dropItemIndex = 2;
					string rareName = "drop_box_bronze_ssa";
					if(r.type == ItemType.kMaterial) {
						rare = MasterParam.instance().GetMaterialData()[r.id].rare;
						if(rare == 5) {
							rareName = "drop_box_gold_ssa";
						} else if(rare == 4) {
							rareName = "drop_box_silver_ssa";
						}
					} else if(r.type == ItemType.kPresent) {
						rareName = "drop_box_silver_ssa";
					} else if(r.type == ItemType.kUnit) {
						rare = MasterParam.instance().GetMasterDollData()[r.id].rare_;
						if(rare == 5) {
							rareName = "drop_box_gold_ssa";
						} else if(rare == 4) {
							rareName = "drop_box_silver_ssa";
						}
					} else if(r.type == ItemType.kWeapon) {
						rare = MasterParam.instance().GetMasterWeaponData()[r.id].rare_;
						if(rare == 5) {
							rareName = "drop_box_gold_ssa";
						} else if(rare == 4) {
							rareName = "drop_box_silver_ssa";
						}
					} else if(r.type == ItemType.kSummon) {
						rareName = "drop_box_gold_ssa";
					} else if(r.type == ItemType.kCrystal) {
						rareName = "drop_box_silver_ssa";
					}

					if(rareName == "drop_box_gold_ssa") {
						dropItemIndex = 0;
					} else if(rareName == "drop_box_silver_ssa") {
						dropItemIndex = 1;
					}

					UILabel DropItemtext = inspector_.dropItemNums[dropItemIndex];
					int nowItemNum = (int)DropItemtext.GetComponent<SystemFontNumber>().value;
					nowItemNum = nowItemNum + 1;
					DropItemtext.GetComponent<SystemFontNumber>().setValueImmidiate(nowItemNum);
					itemEffect = playDropItemEffect(targetEnemyCharacter, inspector_.enemyRoot, rareName, itemNum, part.dropItems.Count);
					itemEffect.Speed = inspector_.battleSpeed;
				}

				// Waits until the effect object is destroyed before the next item starts, so part
				// drops play one at a time.
				while(itemEffect != null) {
					yield return new WaitForEndOfFrame();
				}
				endList.RemoveAt(0);
				++itemNum;
			}
		}
		/// <summary>
		/// Waits kTime seconds of battle time; at battle speed 2 a 0.3 second wait takes about 0.15
		/// real seconds, and a kTime of 0 or less returns without waiting a frame.
		/// </summary>
		public System.Collections.IEnumerator waitTime(float kTime)
		{
			float time = kTime;
			while(time > 0)
			{
				yield return new WaitForEndOfFrame();
				// The frame is yielded before time is subtracted, so any positive kTime waits at
				// least one frame.
				time -= Time.deltaTime * inspector_.battleSpeed;
			}
		}

		//---------
		//敵ダメージ演出の待機
		//---------
		public void waitEnemyDamgeAction(System.Action onEnd)
		{
			// The signal fires once every enemy HP gauge animation has ended; onEnd runs first,
			// then the HP preview is cleared for every enemy.
			StartCoroutine(this.waitSignal(new Battle.WaitGaugeAnimations(ui_.enemyHPGauges), () =>
			{
				if(onEnd != null)
				{
					onEnd();
				}
				foreach(game.character.Enemy enemy in enemies_)
				{
					clearProspection(enemy);
				}
			}));
		}

		public long getDropMoney()
		{
			// Money summed by addDropReward and addPartsReward after the money boost.
			return dropMoney_;
		}

		public void updateStageCount()
		{
			// Clears the target and advances the stage; setEnemies reads stageCount_, so this must
			// run before loading the next stage.
			targetEnemy_ = null;
			stageCount_ = stageCount_ + 1;
		}

		/**
		 * キャラクターの切り替え
		 */
		public bool changeActiveCharacter(bool isForce)
		{
			// 受け側ユニットが無い場合はスキップ
			if(isForce == false) {
				// Without isForce, any one of these three conditions stops the switch and leaves
				// positions untouched.
				if(isTransitionTurn_ == false) {
					return false;
				}

				if(nextPlayerCharacters.Count <= 0) {
					return false;
				}

				if(isPlayerRemoved_) {
					return false;
				}
			}

			// Snaps every player character back to the coordinate slot for its position number.
			foreach(CharacterObject cBase in getPlayerCharacters) { 

				cBase.sprite.transform.localPosition = playerCoords[cBase.positionNumber];
			}

			return true;

		}

		/// <summary>
		/// バトル待機状態に入る
		/// </summary>
		public System.Collections.IEnumerator stepToImpl()
		{
			// Each stepper shares this list; since StartCoroutine runs a coroutine up to its first
			// yield at once, a stepper can add its entry before the wait loop checks the count.
			List<bool> isSteps = new List<bool>();
			foreach(PlayerStepper stepper in playerSteppers_) {
				StartCoroutine(stepper.stepToImpl(isSteps));
			}
			// Ends when the list is empty, and at once if no stepper adds an entry.
			while(isSteps.Count > 0) {
				yield return new WaitForEndOfFrame();
			}
		}

		public void stepFromBack()
		{
		}
		public void setPlayerTaikiEnabled(bool enabled)
		{
			// Enables or disables both the component and its Animator so the idle display and its
			// animation switch together.
			inspector.playerTaiki.enabled = enabled;
			inspector.playerTaiki.GetComponent<Animator>().enabled = enabled;
		}
		public int getEnemyAttackTotalDamage(int damage, int category)
		{
			// The cut scales of all player characters multiply together: 0.8 and 0.9 give 0.72.
			float innerDamageScale = 1.0f;
			foreach(CharacterObject cBase in getPlayerCharacters) {
				innerDamageScale = innerDamageScale * cBase.damageCutScale;
			}

			// Floors twice: 100 damage with scale 0.72 gives 72; an attribute scale of 1.5 and
			// damage scale 1.0 then give 108.
			damage = Mathf.FloorToInt(damage * innerDamageScale);
			damage = Mathf.FloorToInt(damage * player.zokuseiDamageScales[category] * player.damageScale);
			// clearDamageScale runs only after both scales have been read; calling it earlier
			// would change this result.
			player.clearDamageScale();

			return damage;
		}

		public void damagePlayer(int damage) {
			// The HP before the hit is saved first, since hp.damage changes the current value.
			player_.oldPlayerHp = player_.hp.current;
			clearProspection(player_);
			bool isMiss = player_.hp.damage(damage);
			// The gauge is updated and its animation awaited only when hp.damage returns true; the
			// completion callback does nothing.
			if(isMiss) {
				ui_.playerHPGauge.setRate(player_.hp.rate);
				StartCoroutine(this.waitSignal(new WaitGaugeAnimation(ui_.playerHPGauge), () =>
				{
				}));
			}
		}

		/// <summary>
		/// 敵のHPゲージ表示ON,OFF
		/// </summary>
		public void setEnemyHpTarget()
		{
			for(int i = 0; i < enemies_.Count; ++i) {

				// The loop returns at the first break enemy, so enemies after it keep their
				// previous target marks.
				if(enemies_[i].isBreakEnemy) {
					return;
				}
				GameObject enemyHpObject = inspector.enemyHpObjects[i];
				Transform enemyHp = enemyHpObject.transform;
				Transform targetMark = enemyHp.transform.FindChild("ui_b_now_enemy");
				// Only the current target enemy shows the target marker; all others are hidden.
				if(enemies_[i] == targetEnemy) {
					targetMark.GetComponent<UI2DSprite>().enabled = true;
				} else {
					targetMark.GetComponent<UI2DSprite>().enabled = false;
				}
			}
		}

		// エネミーをロードする
		public void setEnemies()
		{
			targetEnemy_ = null;
			enemies_.Clear();
			foreach(CharacterObject cBase in enemyCharacters_) {
				// The old enemy sprites are destroyed before the lists are cleared so that no
				// sprite objects are left without a reference.
				DestoryObject(cBase.sprite.gameObject);
			}
			enemyCharacters_.Clear();

			//チュートリアルクエストの固定戦闘
			if(this.isTutorialQuest_) {
				enemies_.Clear();
				//1戦目
				if(stageCount_ == 0) {
					Enemy enemy = new Enemy(1);
					enemy.setLevel(1);
					enemies_.Add(enemy);
				}
				//2戦目
				else if(stageCount_ == 1) {
					Enemy enemy = new Enemy(1);
					enemy.setLevel(1);
					Enemy enemy2 = new Enemy(2);
					enemy2.setLevel(1);
					enemies_.Add(enemy);
					enemies_.Add(enemy2);
				}
				//3戦目
				else if(stageCount_ == 2) {
					Enemy enemy = new Enemy(1);
					enemy.setLevel(1);
					Enemy enemy2 = new Enemy(151);
					enemy2.setLevel(1);
					enemies_.Add(enemy);
					enemies_.Add(enemy2);
				}
				//4戦目はボス
				else if(stageCount_ == 3) {
					Enemy enemy = new Enemy(45);
					// Only the fourth tutorial enemy is set up with setBreak, which makes it the
					// part-break boss.
					enemy.setBreak();
					enemy.setLevel(35);
					enemies_.Add(enemy);
				}
			} else {
				// A new list is copied from the stage data, so later changes to enemies_ do not
				// touch enemyList_.
				enemies_ = new List<Enemy>(enemyList_[stageCount_]);
			}

			//レイドクエストはレイドマスタのHPに切り替え
			if(questType_ == 2) {
				// Raid quests use the first enemy as the raid boss and apply its carried-over
				// level and remaining HP.
				Enemy raidEnemy = enemies_[0];
				raidEnemy.setLevel(raidBossLevel_);
				
				ReadOnlyCollection<EnemyPart> parts = raidEnemy.getParts();
				//レイドボスとパーツのダメージリセット
				foreach(EnemyPart part in parts) {
					// Adds one zero per part, appending to partsDamages_ rather than replacing its
					// contents.
					partsDamages_.Add(0);
				}
				//レイドボスはクエストスタート時にHP等は引き継ぐ。前回ダメージ分を減らすスターとする
				int damage = raidEnemy.hp.max - raidBossRemainHp_;
				raidEnemy.hp.damage(damage);
				for(int j = 0; j < raidEnemy.getParts().Count; j++) {
					EnemyPart part = raidEnemy.getParts()[j];
					damage = part.hp.max - raidBossRemainPartsHp_[j];
					part.hurt(damage, null);
					// Parts already at 0 HP are marked broken so they start the fight broken.
					if(part.hp.current <= 0) {
						part.breakMark = true;
					}
				}
			}

			//戦闘開始時のエネミーパラメータ初期化 先に初期化するのはViewで次のバトルに進んだ時に前回のエネミーのパラメータが見えるため
			for(int i = enemies_.Count; i < 3; ++i) { //水増し分
				UnitParameters.EnemyParameter p = unitParameter_.enemyParamters[i];
				p.id = 0;
				p.name = string.Empty;
				p.lv = 0;
				p.maxHp = 0;
				p.currentHp = 0;
				p.attack = 0;
				p.speed = 0;
				p.heal = 0;
				p.zokusei = WeaponCategory.kSlash;
				p.parts[0] = 0;
				p.parts[1] = 0;
				p.parts[2] = 0;

			}

			for(int i = 0; i < enemies_.Count; ++i) {
				Enemy enemy        = enemies_[i];
				UnitParameters.EnemyParameter p = unitParameter_.enemyParamters[i];
				p.id               = enemy.data.id_;
				p.name             = enemy.data.name_;
				p.lv               = enemy.level.level;
				p.maxHp            = enemy.hp.max;
				p.currentHp        = enemy.hp.current;
				p.attack           = enemy.attack;
				p.speed            = enemy.speed;
				p.heal             = enemy.heal;
				p.zokusei          = (WeaponCategory)enemy.data.weaponCategoryId_;
				// Part HP is copied only for break enemies; others keep the part values already in
				// the slot.
				if(enemy.isBreakEnemy) {
					for(int j = 0; j < enemy.getParts().Count; j++) {
						p.parts[j] = enemy.getParts()[j].hp.current;
					}
				}

				SsSprite sprite = playEffectAsync(inspector.enemyRoot, enemy.getWaitMotion(), new Vector2(0f, 0f), 0, (s) =>
				{
				});

				CharacterObject character = new CharacterObject(enemy, sprite);
				setupMaterial(character.sprite, enemy.textureName);
				if(enemy.isDollUnit) {
					character.sprite.hFlip = true;
				}
				for(int j = 0; j < character.sprite.GetParts().Length; j++) {
					// Every part of the new sprite is hidden at first.
					character.sprite.GetParts()[j].ForceShow(false);
				}

				// Coordinate tables are indexed first by enemy count minus one, then by slot, so
				// one enemy uses layout 0 and three enemies use layout 2.
				character.sprite.transform.localPosition = enemyCoords[enemies_.Count - 1][i];
				enemyCharacters_.Add(character);

				// Doll units use their own scale and position tables and are flipped horizontally;
				// both kinds then multiply their scale by baseScale.
				if(enemy.isDollUnit) {
					character.sprite.transform.localScale = enemyDollScale[enemies_.Count - 1][i];
					character.sprite.transform.localPosition = enemyDollCoords[enemies_.Count - 1][i];
					character.sprite.transform.localScale *= enemy.baseScale;
				} else {
					character.sprite.transform.localScale = enemyScale[enemies_.Count - 1][i];
					character.sprite.transform.localScale *= enemy.baseScale;
				}
				character.sprite.gameObject.AddComponent<CircleCollider2D>();
				CircleCollider2D col = character.sprite.gameObject.GetComponent<CircleCollider2D>();
				// The tap collider rises with the scale: baseScale 2 puts its center 100 units up,
				// with a fixed radius of 120.
				col.center = new Vector2(0, 50f * enemy.baseScale);
				col.radius = 120f;
				character.sprite.Speed = inspector_.battleSpeed;
				// Sprites are created inactive and shown later in the battle.
				character.sprite.gameObject.SetActive(false);
			}
			Transform hpObjParent = inspector_.enemyHpObjects[0].transform.parent;
			// The HP panel group moves 34 units per missing enemy: one enemy gives 68 and three
			// give 0.
			Utility.setTransformY(hpObjParent, (34 * (3 - enemies_.Count)));
		}

		private void setEnemyHpAlpha(bool isBoss, int index, float alpha)
		{
			// The boss branch fades the boss panel; the normal branch fades panel index and also
			// hides its target marker.
			if(isBoss) {
				GameObject enemyHpObject = inspector.bossHpObject;
				enemyHpObject.GetComponent<UI2DSprite>().alpha = alpha;
				enemyHpObject.transform.FindChild("lv_num").GetComponent<UILabel>().alpha = alpha;
				enemyHpObject.transform.FindChild("lv_txt").GetComponent<UILabel>().alpha = alpha;
				enemyHpObject.transform.FindChild("enemy_name").GetComponent<UILabel>().alpha = alpha;
			} else {
				GameObject enemyHpObject = inspector.enemyHpObjects[index];
				UI2DSprite enemyHp = enemyHpObject.GetComponent<UI2DSprite>();
				enemyHp.alpha = alpha;
				enemyHp.transform.FindChild("lv_num").GetComponent<UILabel>().alpha = alpha;
				enemyHp.transform.FindChild("lv_txt").GetComponent<UILabel>().alpha = alpha;
				enemyHp.transform.FindChild("enemy_name").GetComponent<UILabel>().alpha = alpha;
				Transform targetMark = enemyHp.transform.FindChild("ui_b_now_enemy");
				targetMark.GetComponent<UI2DSprite>().enabled = false;
			}
		}

		private void playEnemyHpAnime(int i)
		{
			Enemy enemy = enemies_[i];
			// Marks the enemy's HP as active, then shows its panel at full opacity with name,
			// level and attribute icon.
			enemy.setHpActive();
			GameObject enemyHpObject = inspector.enemyHpObjects[i];
			enemyHpObject.SetActive(true);
			setEnemyHpAlpha(false, i, 1.0f);
			UI2DSprite enemyHp = enemyHpObject.transform.GetComponent<UI2DSprite>();
			Transform enemyHpBg = enemyHpObject.transform.FindChild("enemy_hp_bg" + (i + 1).ToString());
			enemyHp.transform.FindChild("enemy_name").GetComponent<UILabel>().text = enemy.data.name_;
			enemyHp.transform.FindChild("lv_num").GetComponent<UILabel>().text = enemy.level.level.ToString(); ;
			int zokusei = enemy.data.weaponCategoryId_;
			UI2DSprite partsSprite = enemyHpObject.transform.FindChild("ui_b_panel_1").GetComponent<UI2DSprite>();
			// Attribute ids 0, 1 and 2 select the slash, stab and blow icons; any other id leaves
			// the previous icon in place.
			if(zokusei == 0) {
				partsSprite.sprite2D = inspector_.panelSpriteParts[(int)zokuseiKind.SLASH];
			} else if(zokusei == 1) {
				partsSprite.sprite2D = inspector_.panelSpriteParts[(int)zokuseiKind.STAB];
			} else if(zokusei == 2) {
				partsSprite.sprite2D = inspector_.panelSpriteParts[(int)zokuseiKind.BLOW];
			}

			StartCoroutine(enemyHpMove(enemyHpObject));
		}

		private IEnumerator enemyHpMove(GameObject hpObj)
		{
			Vector3 endPosition = hpObj.transform.localPosition;
			// The slide starts 300 units to the right of the panel's resting position.
			Vector3 startPosition = hpObj.transform.localPosition + new Vector3(300f, 0f, 0f);

			float kTime = 0.5f;
			float time = kTime;

			while(time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				// At t = 1 the x reduces to startPosition.x - startPosition.x + endPosition.x,
				// which is endPosition.x.
				hpObj.transform.localPosition = new Vector3(startPosition.x - (startPosition.x * t) + endPosition.x, endPosition.y, endPosition.z);
				yield return new WaitForEndOfFrame();
				// Counts down by plain Time.deltaTime, so battle speed does not shorten this
				// half-second slide.
				time -= Time.deltaTime;
			}
			// Snaps to the exact resting position, because the last frame of the loop may stop
			// short of it.
			hpObj.transform.localPosition = endPosition;
		}

		private void playBossHpAnime()
		{
			Enemy enemy = enemies_[0];
			enemy.setHpActive();
			// Every part's break icon and effect are hidden first, so only the raid branch below
			// can turn them back on.
			foreach(EnemyPart part in enemy.getParts()) {
				// The UI node comes from the part's weak category plus one, so category 1 selects
				// "bui_02".
				int num = (int)part.weekCategory + 1;
				string objectID = "bui_0" + num.ToString();
				Transform breakUI = inspector_.breakBui.transform.FindChild(objectID);
				breakUI.FindChild("ui_b_break_icon").gameObject.SetActive(false);
				Animator efAnime = breakUI.FindChild("ef").GetComponent<Animator>();
				efAnime.gameObject.SetActive(false);
			}

			//レイドバトルの撃破部位
			if(questType_ == 2) {
				foreach(EnemyPart part in enemy.getParts()) {
					// Broken raid parts show the break icon; unbroken ones restart their animation
					// and show the effect layer at or below half HP.
					if(part.breakMark) {
						int num = (int)part.weekCategory + 1;
						string objectID = "bui_0" + num.ToString();
						Transform breakUI = inspector_.breakBui.transform.FindChild(objectID);
						breakUI.FindChild("ui_b_break_icon").gameObject.SetActive(true);
					} else {
						int num = (int)part.weekCategory + 1;
						string objectID = "bui_0" + num.ToString();
						Transform breakUI = inspector_.breakBui.transform.FindChild(objectID);

						breakUI.gameObject.SetActive(false);
						breakUI.gameObject.SetActive(true);
						Animator breakUIAnmi = breakUI.FindChild("bui").GetComponent<Animator>();
						if(part.hp.current <= part.hp.max * 0.5f) {
							Animator efAnime = breakUI.FindChild("ef").GetComponent<Animator>();
							efAnime.gameObject.SetActive(true);

							UI2DSprite breakSprite = efAnime.transform.FindChild("bui").GetComponent<UI2DSprite>();
							UI2DSprite efSprite = breakUIAnmi.transform.FindChild("bui").GetComponent<UI2DSprite>();
							breakSprite.sprite2D = efSprite.sprite2D;
						}
					}
				}
			}

			GameObject enemyHpObject = inspector.bossHpObject;
			enemyHpObject.SetActive(true);
			setEnemyHpAlpha(false, 0, 1.0f);
			enemyHpObject.transform.FindChild("enemy_name").GetComponent<UILabel>().text = enemy.data.name_;
			enemyHpObject.transform.FindChild("lv_num").GetComponent<UILabel>().text = enemy.level.level.ToString(); ;
			int zokusei = enemy.data.weaponCategoryId_;
			UI2DSprite partsSprite = enemyHpObject.transform.FindChild("ui_b_panel_1").GetComponent<UI2DSprite>();
			if(zokusei == 0) {
				partsSprite.sprite2D = inspector_.panelSpriteParts[(int)zokuseiKind.SLASH];
			} else if(zokusei == 1) {
				partsSprite.sprite2D = inspector_.panelSpriteParts[(int)zokuseiKind.STAB];
			} else if(zokusei == 2) {
				partsSprite.sprite2D = inspector_.panelSpriteParts[(int)zokuseiKind.BLOW];
			}

			StartCoroutine(enemyHpMove(enemyHpObject));
		}

		public System.Collections.IEnumerator eraseEnemy(game.character.Enemy enemy, List<bool> endList)
		{
			// The enemy must still be in enemies_ so that its character and HP panel can be found
			// by index.
			int index = enemies_.IndexOf(enemy);
			CharacterObject enemyCharacter = enemyCharacters_[index];
			SsSprite sprite = enemyCharacter.sprite;

			onSe("se_0010.akb");
			onSe("sse_0014.akb");
			// endList is optional; when it is given, one token is held for the whole fade.
			if(endList != null) {
				endList.Add(true);
			}
			float kTime = 0.5f;
			float time = kTime;
			
			while(time > 0) {
				// Fades over 0.5 seconds of battle time; alpha is 1 - t, so it drops as the eased
				// value rises.
				float t = Easing.ease(Easing.time(time, kTime));
				float alpha = 1f - t;
				for(int i = 0; i < sprite._colors.Length; ++i) {
					Color color = sprite._colors[i];
					color.a = alpha;
					sprite._colors[i] = color;
				}
				// Break enemies use the boss panel, so only normal enemies fade their own HP panel
				// here.
				if(enemy.isBreakEnemy) {
					
				} else{
					setEnemyHpAlpha(false, index, alpha);
				}

				// The sprite is flagged as changed after its colours are edited, so the new alpha
				// is drawn.
				sprite._colorChanged = true;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime * inspector_.battleSpeed;
			}
			if(enemy.isBreakEnemy) {
				
			} else {
				GameObject enemyHpObject = inspector.enemyHpObjects[index];
				Transform EnemyHp = enemyHpObject.transform;
				// After the fade the normal enemy's panel is hidden, along with its "nokori"
				// sprite.
				enemyHpObject.transform.FindChild("nokori").GetComponent<UI2DSprite>().enabled = false;
				enemyHpObject.SetActive(false);
			}
			for(int i = 0; i < sprite.GetParts().Length; ++i) {
				// Forces every part fully transparent, so the enemy stays invisible whatever the
				// last eased alpha was.
				sprite.GetPart(i).ForceAlpha(0);
			}
			sprite._colorChanged = true;
			if(endList != null) {
				// Removes the token added at the start, once the enemy is fully hidden.
				endList.RemoveAt(0);
			}
		}
	}
}
