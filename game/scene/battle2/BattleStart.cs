/*
 * Sets up a battle scene when it starts, releases its assets when it is left, and saves state when
 * it is destroyed. onStart restores fever and speed state from SaveData and records player stats
 * for later level-up checks. It then reads quest parameters from the parcels and builds the panel
 * icons, the party (a fixed tutorial party, or the saved party plus an optional friend), the turn
 * order and the per-stage enemy lists drawn by weighted rate. It ends by entering the Tips state
 * and starting a chain of asynchronous loads whose completion callbacks run in a fixed order: main
 * units, then friend and doll enemies, then effects, then other enemies, then enemyloadEnd.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using game.common;
using game.scene.battle2.state;
using game.save;
using game.character;
using game.data;
using game.data.types;
using Random = UnityEngine.Random;
using game.scene.loading;
using game.common.delivery;
using Object = UnityEngine.Object;

using game.common.spritestudio;

namespace game.scene.battle2
{
	// バトル処理、開始
	public partial class Battle : SceneBase<Battle>
	{
		// チュートリアル用パーティ
		private static readonly int[] TUTORIAL_DOLL_IDS = { 180, 134, 128, 131, 143, 53 };
		/// <summary>
		/// Levels and weapon ids pair with TUTORIAL_DOLL_IDS by index, because the tutorial loop
		/// runs over TUTORIAL_DOLL_IDS.Length and reads the same index from both arrays, so all
		/// three must keep the same length.
		/// </summary>
		private static readonly int[] TUTORIAL_DOLL_LEVELS = { 80, 60, 60, 60, 60, 40 };
		private static readonly int[] TUTORIAL_WEAPON_IDS = { 6016, 10012, 4012, 8011, 11009, 3010 };
		// チュートリアル用行動順の重み
		private static readonly float[] TUTORIAL_WEIGHTS = { 0f, 200f, 300f, 400f, 500f, 100f };
		// チュートリアル用敵
		private static readonly int[] TUTORIAL_ENEMY_IDS = { 1, 2, 151, 45 };

		protected override void onStart(Parcels parcels)
		{
			// GetTotalMemory(false) reports bytes without forcing a collection, and the two
			// integer divisions by 1024 log whole megabytes, truncated.
			Debug.Log("battle Start Memory:" + GC.GetTotalMemory(false) / 1024L / 1024L + "MB");
			Loading.showConnecting();
			MaterialHolder.instance().clear();

			// These three fever fields are written back to SaveData in onDestroy, so fever
			// progress carries over from one battle to the next.
			feverRound_ = ISingleton<SaveData>.instance().feverRound;
			feverCount_ = ISingleton<SaveData>.instance().feverCount;
			isFerver_ = ISingleton<SaveData>.instance().isFever;
			// A saved speed-up is reapplied through the same handler as the button; onDestroy
			// saves isSpeedUp as battleSpeed of at least 1.5.
			if (ISingleton<SaveData>.instance().isSpeedUp)
			{
				isSpeedupPressed();
			}
			setSppedBtnActive(false);
			setPauseBtnActive(false);

			copryPanelCategories_ = new List<WeaponCategory>();
			sortPanelCategories_ = new List<WeaponCategory>();
			breakParts_ = new List<int>();
			partsDamages_ = new List<int>();
			raidBossRemainPartsHp_ = new List<int>();
			panelAttackScaleOffsets = new float[] { 0f, 0f, 0f };
			isPanelScaleUps = new bool[] { false, false, false };

			// レベルアップ判定用に現在のパラメータを保持
			oldPlayerParams_ = new int[5];
			// The index order is fixed: 0 level, 1 max AP, 2 getHaveMaxDoll, 3 getHaveMaxFriend, 4
			// getHaveMaxWeapon; any comparison after the battle must use the same indices.
			oldPlayerParams_[0] = PlayerParam.instance().level.level;
			oldPlayerParams_[1] = PlayerParam.instance().maxAP;
			oldPlayerParams_[2] = PlayerParam.instance().getHaveMaxDoll();
			oldPlayerParams_[3] = PlayerParam.instance().getHaveMaxFriend();
			oldPlayerParams_[4] = PlayerParam.instance().getHaveMaxWeapon();

			questEnemyIds_ = new List<int>();
			questEnemyRewardSetIds_ = new List<int>();
			questEnemyPartsDropIds_ = new List<int>();

			// With null parcels every field below keeps its current value. Each obtain passes the
			// field's own value as the default, so a missing key also leaves that field unchanged.
			if (parcels != null)
			{
				isTutorialQuest_ = parcels.get("isTutorial").obtain<bool>(false);
				nonce = parcels.get("nonce").obtain<string>();
				Debug.Log("nonce:" + nonce);
				friendKajitama_ = parcels.get("friendDoll").obtain<Kajitama>(friendKajitama_);
				questType_ = parcels.get("questType").obtain<int>(questType_);
				// For a raid, an absent remainPartsHp key yields three zeros, so
				// raidBossRemainPartsHp_ then holds exactly three entries.
				if (questType_ == 2)
				{
					// レイド
					raidId_ = parcels.get("raidId").obtain<long>(raidId_);
					raidBossId_ = parcels.get("bossId").obtain<int>(raidBossId_);
					raidBossLevel_ = parcels.get("level").obtain<int>(raidBossLevel_);
					isRaidBpBoost_ = parcels.get("isBoost").obtain<bool>(isRaidBpBoost_);
					raidBossRemainHp_ = parcels.get("remainHp").obtain<int>(raidBossRemainHp_);
					int[] remainPartsHp = parcels.get("remainPartsHp").obtain<int[]>(new int[3]);
					foreach (int partsHp in remainPartsHp)
					{
						raidBossRemainPartsHp_.Add(partsHp);
					}
				}
			}

			if (isTutorialQuest_)
			{
				inspector_.speedUpBtn.SetActive(false);
				inspector_.pauseBtn.SetActive(false);
				setSkillCostBtnActive(false);
			}
			// The skill cost button is turned off in every battle, not only in the tutorial.
			setSkillCostBtnActive(false);
			clearForwardKajitamaIcon(false);

			// Per-battle flags and counters are reset here so that nothing from a previous run of
			// the scene is reused.
			isPreloadEnd_ = false;
			doneFever_ = false;
			isOpenSkill_ = false;
			isHidePanel_ = false;
			isNotBossBattle_ = false;
			isTransitionTurn_ = false;
			inspector_.fadeSprite.enabled = true;
			stageCount_ = 0;
			dropMoney_ = 0L;
			enemyRewards_ = new List<QuestEnemyRewardData>();
			enemyPartsReward_ = new List<EnemysPartsData.DropItem>();
			panelZoomer_ = new PanelZoomer(this);
			bgZoomer_ = new BGZoomer(this);
			player_ = new Player(this);
			enemies_ = new List<Enemy>();
			enemyCharacters_ = new List<CharacterObject>();
			ui_ = new UI(this);
			hidePopupOnFinger();

			// パネルアイコンの生成
			int iconNumber = 1;
			// Creates 4 rows of 6 icons, named icon1 to icon24 in row-major order and appended to
			// panelObjects_ in that same order. Each icon is shifted 690 left of calculateCoord,
			// has its y negated, and starts disabled.
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 6; column++)
				{
					Vector2 coord = calculateCoord(column, row);
					GameObject icon = Object.Instantiate(Resources.Load("scenedata/battle2scene/icon")) as GameObject;
					icon.name = "icon" + iconNumber.ToString();
					iconNumber++;
					icon.transform.parent = inspector.mainIconRoot.transform;
					UI2DSprite iconSprite = icon.GetComponent<UI2DSprite>();
					iconSprite.transform.localScale = new Vector3(1f, 1f, 1f);
					iconSprite.transform.localPosition = new Vector3(coord.x - 690f, -coord.y, 0f);
					iconSprite.enabled = false;
					panelObjects_.Add(iconSprite);
				}
			}

			playerCharacters_ = new List<CharacterObject>(player.weaponCount);
			playerSteppers_ = new List<PlayerStepper>(player.weaponCount);

			if (isTutorialQuest_)
			{
				// The tutorial overlay is parented under tutorialParent with zero offset and unit
				// scale.
				tutorialBase_ = Object.Instantiate(Resources.Load("scenedata/battle3/tutorial_base")) as GameObject;
				tutorialBase_.transform.parent = inspector_.tutorialParent.transform;
				tutorialBase_.transform.localPosition = new Vector3(0f, 0f, 0f);
				tutorialBase_.transform.localScale = new Vector3(1f, 1f, 1f);
			}

			// Counts filled party slots and serves as the exclusive upper bound when picking the
			// Tips character; in the tutorial it stays 0.
			int mainUnitCount = 0;
			if (isTutorialQuest_)
			{
				for (int i = 0; i < TUTORIAL_DOLL_IDS.Length; i++)
				{
					Kajitama kajitama = new Kajitama(TUTORIAL_DOLL_IDS[i]);
					kajitama.level.setLevel(TUTORIAL_DOLL_LEVELS[i]);
					kajitama.equipWeapon(new Weapon(TUTORIAL_WEAPON_IDS[i]));

					kajitama.clearStatus();
					// Each sprite starts at (-800, 500) with a no-op completion callback.
					SsSprite sprite = playEffectAsync(inspector.playerRoot, kajitama.getWaitMotion(), new Vector2(-800f, 500f), 0, new Action<SsSprite>(s => { }));
					sprite.transform.localScale = new Vector3(1f, 1f, 1f);
					CharacterObject characterObject = new CharacterObject(kajitama, sprite);
					playerCharacters_.Add(characterObject);
					playerSteppers_.Add(new PlayerStepper(this, characterObject));
					characterObject.character.toKajitama().uid = "chara:" + i.ToString();
				}
			}
			else {
				int partyId = PlayerParam.instance().GetUsePartyID();
				PlayerPartyData party = PlayerParam.instance().GetParties()[partyId];
				List<long> dollIds = party.getDollIDs();
				// 最後の1枠はフレンド
				for (int i = 0; i <= dollIds.Count; i++)
				{
					// The loop runs one step past the last slot; i == dollIds.Count is the friend
					// slot. Empty slots (id <= 0) are skipped but still use up their index, so
					// uids keep slot numbers: dollIds {12, 0, 7} give chara:0, chara:2 and the
					// friend chara:3.
					if (i < dollIds.Count && dollIds[i] <= 0L)
					{
						continue;
					}

					Kajitama kajitama;
					if (i == dollIds.Count)
					{
						// The friend slot is the last pass, so breaking here skips nothing else.
						if (friendKajitama_ == null)
						{
							break;
						}
						kajitama = friendKajitama_;
						kajitama.isMainUnit = false;
					}
					else {
						mainUnitCount++;
						// takeKajitama receives the slot index. mainUnitCount is incremented
						// before the null check below, so it counts filled slots rather than
						// characters actually added.
						kajitama = player.takeKajitama(i);
						kajitama.isMainUnit = true;
					}

					if (kajitama != null)
					{
						kajitama.clearStatus();
						SsSprite sprite = playEffectAsync(inspector.playerRoot, kajitama.getWaitMotion(), new Vector2(-800f, 500f), 0, new Action<SsSprite>(s => { }));
						sprite.transform.localScale = new Vector3(1f, 1f, 1f);
						CharacterObject characterObject = new CharacterObject(kajitama, sprite);
						playerCharacters_.Add(characterObject);
						playerSteppers_.Add(new PlayerStepper(this, characterObject));
						// The uid is the key that preloadPlayer, setupMaterial and onLeave use for
						// this character's texture in TextureHolder.
						characterObject.character.toKajitama().uid = "chara:" + i.ToString();
					}
				}
			}

			// Max HP is shown only after the player holds the final character list.
			player.setKajitama(playerCharacters_);
			ui_.setPlayerMaxHPNumber();

			int paramIndex = 0;
			// paramIndex walks unitParameter_.playerParamters in party order, and each character
			// joins ctb_ with a starting value of 0.
			foreach (CharacterObject characterObject in getPlayerCharacters)
			{
				Kajitama kajitama = characterObject.character.toKajitama();
				UnitParameters.PlayerParameter param = unitParameter_.playerParamters[paramIndex];
				param.id = kajitama.data.id_;
				param.hp = kajitama.maxHP;
				param.name = kajitama.data.name_;
				param.lv = kajitama.level.level;
				param.attack = kajitama.attack;
				param.speed = kajitama.speed;
				param.heal = kajitama.heal;
				param.zokusei = kajitama.weapon.weaponCategory;
				paramIndex++;
				ctb_.addCharacter(kajitama, 0f);
			}

			if (isTutorialQuest_)
			{
				// Weights pair with characters by index, up to the shorter of the two lengths;
				// tutorialUpdate then applies them.
				for (int i = 0; i < getPlayerCharacters.Count && i < TUTORIAL_WEIGHTS.Length; i++)
				{
					ctb_.setTutorialWeight(getPlayerCharacters[i].character, TUTORIAL_WEIGHTS[i]);
				}
				ctb_.tutorialUpdate();
			}

			// 15 is the skill cost used by the tutorial; regular quests replace it with
			// quest.skillCost.
			int skillCost = 15;
			// Only z is set explicitly: -450 for the player root and -200 for the enemy root.
			inspector.playerRoot.transform.localPosition = new Vector3(inspector.playerRoot.transform.position.x, inspector.playerRoot.transform.position.y, -450f);
			inspector.enemyRoot.transform.localPosition = new Vector3(inspector.enemyRoot.transform.position.x, inspector.enemyRoot.transform.position.y, -200f);
			ui_.setPlayerHPNumber();

			enemyList_ = new List<List<Enemy>>();
			if (!isTutorialQuest_)
			{
				int activeQuest = PlayerParam.instance().activeQuest;
				// An activeQuest of 0 falls back to quest 1.
				if (activeQuest == 0)
				{
					questId_ = 1;
				}
				else {
					questId_ = activeQuest;
				}

				QuestData quest = null;
				// The quest type selects the master list: 2 raid, 1 event, 3 sub, anything else
				// the main list; each is indexed by questId_.
				if (questType_ == 2)
				{
					quest = MasterParam.instance().GetMasterRaidQuestList()[questId_];
				}
				else if (questType_ == 1)
				{
					quest = MasterParam.instance().GetMasterEventQuestList()[questId_];
				}
				else if (questType_ == 3)
				{
					quest = MasterParam.instance().GetSubMasterQuestList()[questId_];
				}
				else {
					quest = MasterParam.instance().GetMasterQuestList()[questId_];
				}

				skillCost = quest.skillCost;
				// panelId is stored zero-based. chainPanelMax gains one for each link rate above
				// 0, added to whatever value it already holds.
				panelId = quest.panelId - 1;
				panelRate_ = quest.panelRate;
				if (panelRate_.link1 > 0)
				{
					chainPanelMax++;
				}
				if (panelRate_.link2 > 0)
				{
					chainPanelMax++;
				}

				ReadOnlyCollection<QuestEnemySetData> enemySets = quest.enemySets;
				bgid_ = quest.bgid;
				QuestBackground background = quest.background;
				stageEnd_ = 0;

				// クリア済みなら一定確率で追加ラウンド
				int extraRound = 0;
				QuestStatus status = ISingleton<QuestProgress>.instance().getProgress(questId_);
				// stageEnd_ ends as the highest round number. Sets with round -1 are extra-round
				// sets: on a cleared quest each one rolls its rate as a percentage, and any
				// success adds one stage. For example, rate 30 passes when Random.Range(0, 100)
				// returns 0 to 29.
				foreach (QuestEnemySetData enemySet in enemySets)
				{
					if (stageEnd_ < enemySet.round)
					{
						stageEnd_ = enemySet.round;
					}
					if (enemySet.round == -1 && status == QuestStatus.kCleared && Random.Range(0, 100) < enemySet.rate)
					{
						extraRound = 1;
					}
				}

				// stage is zero-based and matches sets whose round is stage + 1.
				for (int stage = 0; stage < stageEnd_ + extraRound; stage++)
				{
					List<Enemy> stageEnemies = new List<Enemy>();
					List<QuestEnemySetData> candidates = new List<QuestEnemySetData>();
					foreach (QuestEnemySetData enemySet in enemySets)
					{
						if (stage + 1 == enemySet.round)
						{
							candidates.Add(enemySet);
						}
					}
					// stage reaches stageEnd_ only when extraRound is 1, so this adds round -1
					// sets as candidates only for that extra stage.
					if (status == QuestStatus.kCleared && stage == stageEnd_)
					{
						foreach (QuestEnemySetData enemySet in enemySets)
						{
							if (enemySet.round == -1)
							{
								candidates.Add(enemySet);
							}
						}
					}

					// 出現率で敵グループを抽選
					int totalRate = 0;
					foreach (QuestEnemySetData candidate in candidates)
					{
						totalRate += candidate.rate;
					}
					int rateBase = 0;
					// Weighted pick: with rates 60 and 40, a roll of 0–59 selects the first and
					// 60–99 the second. For raids and round -1 candidates the condition holds
					// regardless of the roll, so the first candidate that yields enemies wins. A
					// total rate of 0 makes the roll 0, which falls in no window.
					int roll = Random.Range(0, totalRate);
					foreach (QuestEnemySetData candidate in candidates)
					{
						int rateEnd = candidate.rate + rateBase;
						if (rateBase <= roll && roll < rateEnd || (questType_ == 2 || candidate.round == -1))
						{
							bool isBoss = candidate.isBoss;
							foreach (QuestEnemyData enemyData in candidate.enemies)
							{
								// A raid keeps only the boss enemy. A candidate without the boss
								// adds nothing, and the loop moves on to the next candidate.
								if (questType_ == 2 && enemyData.enemyId != raidBossId_)
								{
									continue;
								}
								Enemy enemy = new Enemy(enemyData.enemyId);
								enemy.questEnemyId = enemyData.id;
								enemy.setLevel(enemyData.level);
								if (isBoss)
								{
									enemy.setBreak();
								}
								enemy.rewardSets = enemyData.rewards;
								enemy.setExp(enemyData.exp);
								foreach (EnemyPart part in enemy.getParts())
								{
									// Each part's break reward is scaled by the player's
									// breakBoxBoostScale.
									part.setPartsReward(player.breakBoxBoostScale);
								}
								stageEnemies.Add(enemy);
							}
							// A list is added only when it has enemies, so enemyList_ can hold
							// fewer entries than there are stages.
							if (stageEnemies.Count > 0)
							{
								enemyList_.Add(stageEnemies);
								break;
							}
						}
						rateBase += candidate.rate;
					}
				}
				setBackground(background);
			}

			if (isTutorialQuest_)
			{
				// The tutorial uses background id 7 with no QuestBackground and four stages; its
				// enemies come from TUTORIAL_ENEMY_IDS in preloadEffectEnd.
				bgid_ = 7;
				setBackground(null);
				stageEnd_ = 4;
			}

			cost_ = new ParameterValue<int, IntBasicArithmetic>(99);
			// The starting cost is the quest skill cost plus the player's startCost.
			cost_.set(skillCost + player_.startCost);

			Debug.Log("bg:" + bgid_);
			string questTitle = "???";
			// Several background ids share a title, and any id not listed shows "???".
			switch (bgid_)
			{
				case 1:
				case 15:
					questTitle = "平原の道";
					break;
				case 2:
				case 16:
					questTitle = "険しい山道";
					break;
				case 3:
				case 17:
					questTitle = "深い森";
					break;
				case 4:
					questTitle = "闇濃い穴";
					break;
				case 5:
					questTitle = "古の遺跡";
					break;
				case 6:
					questTitle = "城塞";
					break;
				case 7:
					questTitle = "戦禍の跡";
					break;
				case 12:
					questTitle = "霧の森";
					break;
				case 13:
					questTitle = "太古の神殿";
					break;
			}
			inspector_.questTitleText.text = questTitle;

			// Tipsに表示するキャラを抽選
			int tipsIndex = Random.Range(0, mainUnitCount);
			Kajitama tipsKajitama = playerCharacters_[tipsIndex].character.toKajitama();
			// Tips is entered before preload, so it is shown while the load chain runs.
			changeState(new Tips(this, tipsKajitama));
			preload();
			updateCostValue();
			ui_.updateEnemy(targetEnemy);
		}

		protected override void onLeave()
		{
			stopBgm(0);
			removePreload();
			// The tutorial unloads its enemy animations and party textures one by one; other
			// battles dispose the whole TextureHolder.
			if (isTutorialQuest_)
			{
				foreach (Enemy enemy in tutorialEnemies)
				{
					// Doll enemies are skipped; attack motions are unloaded only for skills found
					// in the master data, and large enemies also free their dead and emerge
					// motions.
					if (enemy.isDollUnit)
					{
						continue;
					}
					spritestudio.unload(enemy.getWaitMotion());
					spritestudio.unload(enemy.getDamageMotion());
					foreach (int skillId in enemy.routine.skills)
					{
						ActiveSkillData skill;
						if (MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId, out skill))
						{
							spritestudio.unload(enemy.getAttackMotion(skill.motion));
						}
					}
					if (enemy.isLearge)
					{
						spritestudio.unload(enemy.getDeadMotion());
						spritestudio.unload(enemy.getEmergeMotion());
					}
				}
				foreach (CharacterObject characterObject in playerCharacters_)
				{
					Kajitama kajitama = characterObject.character.toKajitama();
					TextureHolder.instance().remove(kajitama.uid, true);
				}
				TextureHolder.instance().unloadAsset("enemy");
			}
			else {
				TextureHolder.instance().dispose();
			}
		}

		protected override void onDestroy()
		{
			SaveData saveData = ISingleton<SaveData>.instance();
			saveData.feverCount = feverCount_;
			saveData.feverRound = feverRound_;
			saveData.isFever = isFerver_;
			// Speed is saved as on when battleSpeed is 1.5 or higher; isSpeedupPressed in onStart
			// reapplies it.
			saveData.isSpeedUp = inspector_.battleSpeed >= 1.5f;
			saveData.save();

			foreach (CharacterObject characterObject in getPlayerCharacters)
			{
				// Statuses are cleared on the party before base teardown, and a full collection
				// follows.
				characterObject.character.toKajitama().clearStatus();
			}
			base.onDestroy();
			GC.Collect();
		}

		/// <summary>
		/// Queues 13 animations for the character into targets. When packs is given, it also makes
		/// sure TextureHolder has an entry under the uid, using the default texture renamed
		/// "friend" as the placeholder, and queues the packed texture rule. preload passes null
		/// packs for main units.
		/// </summary>
		private void preloadPlayer(Kajitama kajitama, List<AsyncLoader.Information> targets, List<AsyncLoader.TexturePack> packs)
		{
			string[] motions = {
				kajitama.getAttackMotion(0),
				kajitama.getAttackMotion(1),
				kajitama.getAttackMotion(2),
				kajitama.getAttackMotion(3),
				kajitama.toKajitama().getStepMotion(),
				kajitama.toKajitama().getDamageMotion(),
				kajitama.toKajitama().getChainCutinEffect(),
				kajitama.toKajitama().getBodyCutinEffect(),
				kajitama.toKajitama().getWinMotion(),
				kajitama.toKajitama().getRunMotion(),
				kajitama.toKajitama().getWaitMotion(),
				kajitama.toKajitama().getLoseMotion(),
				kajitama.toKajitama().getLoseLoopMotion(),
			};
			foreach (string motion in motions)
			{
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(motion), typeof(SsAnimation), true));
			}

			if (packs != null)
			{
				if (!TextureHolder.instance().isContain(kajitama.uid))
				{
					Texture2D texture = AsyncLoader.TexturePack.defaultTexture;
					texture.name = "friend";
					TextureHolder.instance().add(kajitama.uid, texture);
				}
				packs.Add(makePackedTextureRule(kajitama));
			}
		}

		/// <summary>
		/// Like preloadPlayer, but queues only eight animations and keys the texture by
		/// enemy.textureName.
		/// </summary>
		private void preloadEnemyDoll(Enemy enemy, List<AsyncLoader.Information> targets, List<AsyncLoader.TexturePack> packs)
		{
			Kajitama kajitama = enemy.enemyKajitama;
			string[] motions = {
				kajitama.getAttackMotion(0),
				kajitama.getAttackMotion(1),
				kajitama.getAttackMotion(2),
				kajitama.getAttackMotion(3),
				kajitama.toKajitama().getStepMotion(),
				kajitama.toKajitama().getDamageMotion(),
				kajitama.toKajitama().getRunMotion(),
				kajitama.toKajitama().getWaitMotion(),
			};
			foreach (string motion in motions)
			{
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(motion), typeof(SsAnimation), true));
			}

			if (packs != null)
			{
				if (!TextureHolder.instance().isContain(enemy.textureName))
				{
					Texture2D texture = AsyncLoader.TexturePack.defaultTexture;
					texture.name = enemy.textureName;
					TextureHolder.instance().add(enemy.textureName, texture);
				}
				packs.Add(makePackedEnemyTextureRule(enemy));
			}
		}

		public void createGuarderToFront()
		{
			createButtonGuarderToFront();
		}

		public void removeGuarder()
		{
			removeButtonGuarder();
		}

		// 読み込み1: メインキャラ
		private void preload()
		{
			// Step 1 loads only the main units' animations, without texture packs. Its completion
			// runs preloadCharacterEnd, which starts step 2.
			Debug.Log("p1 Memory:" + GC.GetTotalMemory(false) / 1024L / 1024L + "MB");
			List<AsyncLoader.Information> targets = new List<AsyncLoader.Information>();
			foreach (CharacterObject characterObject in playerCharacters_)
			{
				Kajitama kajitama = characterObject.character.toKajitama();
				if (kajitama.isMainUnit)
				{
					preloadPlayer(kajitama, targets, null);
				}
			}
			loadAsync(targets, new Action(preloadCharacterEnd));
		}

		// 読み込み2: フレンドと敵のドール
		private void preloadSunCharacter()
		{
			// Step 2 loads party members that are not main units, with packs, and, outside the
			// tutorial, doll enemies from every stage list. Each doll's 128 icon is created once
			// under textureName plus "_icon", with the texture id padded to four digits (42
			// becomes 0042).
			Debug.Log("p2 Memory:" + GC.GetTotalMemory(false) / 1024L / 1024L + "MB");
			List<AsyncLoader.Information> targets = new List<AsyncLoader.Information>();
			List<AsyncLoader.TexturePack> packs = new List<AsyncLoader.TexturePack>();
			foreach (CharacterObject characterObject in playerCharacters_)
			{
				Kajitama kajitama = characterObject.character.toKajitama();
				if (!kajitama.isMainUnit)
				{
					preloadPlayer(kajitama, targets, packs);
				}
			}

			if (!isTutorialQuest_)
			{
				foreach (List<Enemy> stageEnemies in enemyList_)
				{
					foreach (Enemy enemy in stageEnemies)
					{
						// Enemies that are not dolls are loaded in step 4 by preloadEnemy.
						if (!enemy.isDollUnit)
						{
							continue;
						}
						string iconKey = enemy.textureName + "_icon";
						// Motion type 5 uses the enemy icon and preloadEnemyDoll's eight
						// animations; other dolls use the doll icon and the full preloadPlayer
						// set.
						if (enemy.data.motionType_ == 5)
						{
							if (!TextureHolder.instance().isContain(iconKey))
							{
								Texture2D icon = createSceneTexture2d(128, "enemy_" + string.Format("{0:0000}", enemy.data.texture_) + "_icon", iconKey);
								TextureHolder.instance().add(iconKey, icon);
							}
							preloadEnemyDoll(enemy, targets, packs);
						}
						else {
							if (!TextureHolder.instance().isContain(iconKey))
							{
								Texture2D icon = createSceneTexture2d(128, "doll_" + string.Format("{0:0000}", enemy.enemyKajitama.data.texture_) + "_r", iconKey);
								TextureHolder.instance().add(iconKey, icon);
							}
							preloadPlayer(enemy.enemyKajitama, targets, packs);
						}
					}
				}
			}
			loadAsync(targets, packs, new Action(preloadSubCharacterEnd));
		}

		private void preloadCharacterEnd()
		{
			preloadSunCharacter();
		}

		// 読み込み3: エフェクト
		private void preloadSubCharacterEnd()
		{
			// Step 3 runs once textures are in, so each party sprite's material is set from its
			// uid before the effect animations are queued.
			Debug.Log("p3 Memory:" + GC.GetTotalMemory(false) / 1024L / 1024L + "MB");
			foreach (CharacterObject characterObject in playerCharacters_)
			{
				setupMaterial(characterObject.sprite, characterObject.character.toKajitama().uid);
			}

			List<AsyncLoader.Information> targets = new List<AsyncLoader.Information>();
			foreach (string effect in otherPreloads)
			{
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(effect), typeof(SsAnimation), true));
			}
			if (!isTutorialQuest_)
			{
				// These result and event effects are queued only for quests, not for the tutorial.
				string[] questEffects = { "effect_result_rankup_ssa", "effect_result_doll_lvup_ssa", "intruder_effect_ssa", "emergency_effect_ssa" };
				foreach (string effect in questEffects)
				{
					targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(effect), typeof(SsAnimation), true));
				}
			}
			loadAsync(targets, new Action(preloadEffectEnd));
		}

		// 読み込み4: 敵
		private void preloadEffectEnd()
		{
			Debug.Log("p4 Memory:" + GC.GetTotalMemory(false) / 1024L / 1024L + "MB");
			noticeIcons_ = new NoticeIcons(this);

			// Both markers are created hidden. The target marker's y scale of -1 flips it
			// vertically, and the second marker sits on breakBui at half scale.
			targetMarker_ = playEffect("target_marker_ssa", new Vector2(0f, 0f), 0);
			targetMarker_.transform.parent = inspector.enemyRoot.transform;
			targetMarker_.transform.localScale = new Vector3(1f, -1f, 1f);
			targetMarker_.transform.localPosition = new Vector3(0f, 0f, -100f);
			targetMarker_.gameObject.SetActive(false);

			buiMarker_ = playEffect("target_marker_ssa", new Vector2(0f, 0f), 0);
			buiMarker_.transform.parent = inspector.breakBui.transform;
			buiMarker_.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			buiMarker_.transform.localPosition = new Vector3(0f, 0f, 0f);
			buiMarker_.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			buiMarker_.gameObject.SetActive(false);

			List<AsyncLoader.Information> targets = new List<AsyncLoader.Information>();
			if (isTutorialQuest_)
			{
				tutorialEnemies = new List<Enemy>();
				foreach (int enemyId in TUTORIAL_ENEMY_IDS)
				{
					tutorialEnemies.Add(new Enemy(enemyId));
				}
				foreach (Enemy enemy in tutorialEnemies)
				{
					preloadEnemy(enemy, targets, false);
				}
			}
			else {
				// The counter stops after stageEnd_ lists, so the extra-round stage's enemies are
				// not queued here.
				int stage = 1;
				foreach (List<Enemy> stageEnemies in enemyList_)
				{
					if (stage > stageEnd_)
					{
						break;
					}
					foreach (Enemy enemy in stageEnemies)
					{
						if (!enemy.isDollUnit)
						{
							preloadEnemy(enemy, targets, false);
						}
					}
					stage++;
				}
				// The summon enemy is queued with the last argument true, unlike the stage
				// enemies.
				if (player.isSummon)
				{
					preloadEnemy(player.summonEnemy, targets, true);
				}
			}
			// enemyloadEnd runs when this last batch has finished loading.
			loadAsync(targets, new Action(enemyloadEnd));
		}
	}
}
