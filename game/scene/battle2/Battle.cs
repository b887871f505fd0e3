/*
 * Part of the battle scene that gathers enemy animation and texture assets before a battle, frees
 * the same assets afterwards, and starts the first run state once loading is done. preloadEnemy
 * fills a list of asset requests that removeEnemyPreload and removePreload mirror when they
 * unload, so the two sides must change together. Most of the target and turn queries read the CTB
 * list (ctb_.list and ctb_.now) and rely on enemies_ and enemyCharacters_ lining up by index. The
 * remaining helpers build background sprites from sliced textures and spawn floating number labels
 * under one shared font root.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


using game.common;
using game.scene.battle2.state;
using game.character;
using game.data;
using game.scene.loading;

namespace game.scene.battle2
{
	// The scene file's root also holds the Renderer2D that SceneBase reads (setupMaterial).
	[RequireComponent(typeof(lib.system.Renderer2D))]
	public partial class Battle : SceneBase<Battle>
	{
		/// <summary>
		/// Adds the motions for one enemy to targets. A summoned enemy gets only its wait motion
		/// and one attack motion taken from player.summon. Any other enemy gets damage, wait and
		/// one attack motion per skill, and a large enemy also gets dead and emerge motions. The
		/// texture is created once per textureName: 1024 for large enemies and 512 otherwise, and a
		/// name already held in TextureHolder is skipped.
		/// </summary>
		private void preloadEnemy(Enemy e, List<AsyncLoader.Information> targets, bool isSummon)
		{
			if (!isSummon)
			{
				// ダメージフレーム
				targets.Add(new AsyncLoader.Information(global::game.common.spritestudio.CustomSsAssetDataBase.getPath(e.getDamageMotion()), typeof(SsAnimation), true));
	
				if (e.isLearge)
				{
					// 死亡フレーム
					targets.Add(new AsyncLoader.Information(global::game.common.spritestudio.CustomSsAssetDataBase.getPath(e.getDeadMotion()), typeof(SsAnimation), true));
	
					// 登場フレーム
					targets.Add(new AsyncLoader.Information(global::game.common.spritestudio.CustomSsAssetDataBase.getPath(e.getEmergeMotion()), typeof(SsAnimation), true));
				}
			}

			// 待機
			targets.Add(new AsyncLoader.Information(global::game.common.spritestudio.CustomSsAssetDataBase.getPath(e.getWaitMotion()), typeof(SsAnimation), true));

			if (!isSummon)
			{
				// 攻撃フレーム
				foreach (int skillId in e.routine.skills)
				{
					ActiveSkillData activeSkillData;
					// Skill ids with no master entry are skipped, so no attack motion is queued
					// for them, and the unload loops skip the same ids.
					if (MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId, out activeSkillData))
					{
						targets.Add(new AsyncLoader.Information(global::game.common.spritestudio.CustomSsAssetDataBase.getPath(e.getAttackMotion(activeSkillData.motion)), typeof(SsAnimation), true));
					}
				}
			}
			else
			{
				// The summon path reads player.summon rather than the enemy's own skills, so the
				// player's summon must be set before this runs.
				targets.Add(new AsyncLoader.Information(global::game.common.spritestudio.CustomSsAssetDataBase.getPath(e.getAttackMotion(player.summon.motion)), typeof(SsAnimation), true));
			}

			// Because the texture is keyed by name, enemies that share a texture create it only
			// once.
			if (!TextureHolder.instance().isContain(e.textureName))
			{
				string filePath = "textures/chara/enemy/" + e.textureName;
				Texture2D texture;
				if (e.isLearge)
				{
					texture = createSceneTexture2d(1024, filePath, e.textureName);
				}
				else
				{
					texture = createSceneTexture2d(512, filePath, e.textureName);
				}
				TextureHolder.instance().add(e.textureName, texture);
			}
		}

		/// <summary>
		/// Unloads what preloadEnemy queued for every enemy in every wave of enemyList_. The unload
		/// conditions match the load conditions: damage, wait and skill motions for all enemies,
		/// and dead and emerge motions only when isLearge.
		/// </summary>
		private void removeEnemyPreload()
		{
			// 敵アニメーション個別解放
			for (int i=0; i<enemyList_.Count; ++i)
			{
				foreach (game.character.Enemy enemy in enemyList_[i]) {
					// Doll unit enemies are unloaded through their Kajitama animation set, which
					// is the same fixed list that removePreload uses for player characters.
					if (!enemy.isDollUnit) {
						spritestudio.unload(enemy.getWaitMotion());
						spritestudio.unload(enemy.getDamageMotion());
	
	
						foreach (int skillId in enemy.routine.skills)
						{
							ActiveSkillData activeSkillData;
							if (MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId, out activeSkillData))
							{
								spritestudio.unload(enemy.getAttackMotion(activeSkillData.motion));
							}
						}
	
						if (enemy.isLearge)
						{
							spritestudio.unload(enemy.getDeadMotion());
							spritestudio.unload(enemy.getEmergeMotion());
						}
					}
					else {
						global::game.character.Kajitama k = enemy.enemyKajitama;
						spritestudio.unload(k.getWaitMotion());
						spritestudio.unload(k.getRunMotion());
						spritestudio.unload(k.getWinMotion());
						spritestudio.unload(k.getDamageMotion());
						spritestudio.unload(k.getLoseMotion());
						spritestudio.unload(k.getLoseLoopMotion());
						spritestudio.unload(k.getStepMotion());
						spritestudio.unload(k.getChainCutinEffect());
						spritestudio.unload(k.getBodyCutinEffect());
						spritestudio.unload(k.getAttackMotion(0));
						spritestudio.unload(k.getAttackMotion(1));
						spritestudio.unload(k.getAttackMotion(2));
						spritestudio.unload(k.getAttackMotion(3));
					}
				}
			}
		}

		/// <summary>
		/// Frees all battle animations. Enemy waves are freed first, then a summon that is still
		/// active, then player characters, then the otherPreloads names and the result effects.
		/// </summary>
		private void removePreload()
		{
			removeEnemyPreload();

			// 召喚中の敵が残っていた場合削除
			if (player.isSummon)
			{
				// Uses the same unload set as a non-summon enemy in removeEnemyPreload, including
				// skill-based attack motions.
				global::game.character.Enemy enemy = player.summonEnemy;
				spritestudio.unload(enemy.getWaitMotion());
				spritestudio.unload(enemy.getDamageMotion());


				foreach (int skillId in enemy.routine.skills)
				{
					ActiveSkillData activeSkillData;
					if (MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId, out activeSkillData))
					{
						spritestudio.unload(enemy.getAttackMotion(activeSkillData.motion));
					}
				}

				if (enemy.isLearge)
				{
					spritestudio.unload(enemy.getDeadMotion());
					spritestudio.unload(enemy.getEmergeMotion());
				}
			}

			// プレイヤーアニメーション解放
			foreach (CharacterObject characterObject in getPlayerCharacters)
			{
				global::game.character.Kajitama k = characterObject.character.toKajitama();
				spritestudio.unload(k.getWaitMotion());
				spritestudio.unload(k.getRunMotion());
				spritestudio.unload(k.getWinMotion());
				spritestudio.unload(k.getDamageMotion());
				spritestudio.unload(k.getLoseMotion());
				spritestudio.unload(k.getLoseLoopMotion());
				spritestudio.unload(k.getStepMotion());
				spritestudio.unload(k.getChainCutinEffect());
				spritestudio.unload(k.getBodyCutinEffect());
				spritestudio.unload(k.getAttackMotion(0));
				spritestudio.unload(k.getAttackMotion(1));
				spritestudio.unload(k.getAttackMotion(2));
				spritestudio.unload(k.getAttackMotion(3));
			}

			string[] others = otherPreloads;
			for (int i=0; i<others.Length; ++i)
			{
				spritestudio.unload(others[i]);
			}

			// These four effects are unloaded only outside tutorial quests.
			if (!isTutorialQuest_)
			{
				spritestudio.unload("effect_result_rankup_ssa");
				spritestudio.unload("effect_result_doll_lvup_ssa");
				
				spritestudio.unload("intruder_effect_ssa");
				spritestudio.unload("emergency_effect_ssa");
			}
		}

		/// <summary>
		/// Runs when enemy loading finishes. It shows the notice icons, removes the loading screen,
		/// starts looping BGM, enters RunStageFirst and then sets isPreloadEnd_. BGM is chosen by
		/// questType_ and bgid_ as below.
		/// </summary>
		private void enemyloadEnd()
		{
			noticeIcons_.FirstIn();

			// ロード画面削除
			Loading.destroy();

			// With questType_ 2 every bgid_ plays the raid boss loop. Otherwise bgid_ picks the
			// track: for example bgid_ 13 plays shinden5_loop, bgid_ 6 or 7 plays
			// CastleTown2_loop, and any value not listed falls back to heigen_loop.
			if(questType_ != 2)
			{
				// バトル中BGM再生
				if ((bgid_ == 1) || (bgid_ == 3) || (bgid_ == 12) || (bgid_ == 15) || (bgid_ == 17))
				{
					this.onBGM("heigen_loop.akb", 500);
				}
				else if ((bgid_ == 2) || (bgid_ == 4) || (bgid_ == 16))
				{
					this.onBGM("RuinsCave2_loop.akb", 500);
				}
				else if ((bgid_ == 5) || (bgid_ == 13))
				{
					this.onBGM("shinden5_loop.akb", 500);
				}
				else if (bgid_ == 6)
				{
					this.onBGM("CastleTown2_loop.akb", 500);
				}
				else if (bgid_ == 7)
				{
					this.onBGM("CastleTown2_loop.akb", 500);
				}
				else
				{
					this.onBGM("heigen_loop.akb", 500);
				}
			}
			else
			{
				// バトル中BGM再生
				this.onBGM("raide_boss_loop.akb", 500);
			}

			// The state changes before isPreloadEnd_ is set, so code run while RunStageFirst is
			// entered still sees the flag as false.
			changeState(new RunStageFirst(this));

			// 戦闘のフラグ
			isPreloadEnd_ = true;
			// GetTotalMemory returns bytes, and integer division turns them into whole megabytes:
			// 52,428,800 bytes logs as 50MB.
			UnityEngine.Debug.Log("battle End Memory:" + System.GC.GetTotalMemory(false) / 1024 / 1024 + "MB");
		}
		
		/// <summary>
		/// Activates one background set chosen by systemId and builds its sprites from two
		/// textures, the main one and the fever one. Each texture is sliced into loop, boss and
		/// distance regions. When isFerver_ is true it shows the fever sprites at full alpha in
		/// place of the main ones.
		/// </summary>
		public void setBackground(QuestBackground backgroundData)
		{
			
			int backgroundId = 0;
			int backgroundSystemId = 0;
			int feverId = 0;
			
			// A null backgroundData leaves all three ids at 0.
			if (backgroundData != null)
			{
				backgroundId = backgroundData.id;
				backgroundSystemId = backgroundData.systemId;
				feverId  = backgroundData.feverId;
			}
			
			// A tutorial quest always uses master background entry 7 and ignores backgroundData.
			if (isTutorialQuest_)
			{
				QuestBackground masterBackgroundData = MasterParam.instance().GetMasterBackgroundData()[7];
				backgroundId  = masterBackgroundData.id;
				backgroundSystemId = masterBackgroundData.systemId;
				feverId = masterBackgroundData.feverId;
				
			}
			
			
			// systemId is 1-based, while the inspector arrays are 0-based: systemId 3 selects
			// element 2 of all three arrays.
			int backgroundIndex = backgroundSystemId - 1;

			backgroundMain_ = inspector_.backGroundSystems[backgroundIndex];
			backgroundObj_ = inspector_.backGroundObjs[backgroundIndex];
			backgroundDistance_ = inspector_.backGroundDistances[backgroundIndex];

			backgroundMain_.SetActive(true);
			backgroundObj_.SetActive(true);
			backgroundDistance_.SetActive(true);
			
			// The fever id is padded to three digits and the background id to four: feverId 5
			// gives battle_bg_fever_005 and backgroundId 12 gives battle_bg_0012.
			UnityEngine.Texture2D feverTexture = createSceneTexture2d(1024, "textures/battle_bg/battle_bg_fever_" + string.Format("{0:000}", feverId), "feverTexture");
			UnityEngine.Texture2D mainTexture = createSceneTexture2d(1024, "textures/battle_bg/battle_bg_" + string.Format("{0:0000}", backgroundId), "feverTmainTextureexture");
			
			// Slice rectangles in texture pixels. The loop strip is 320x960 at x=2 and the boss
			// strip is the same size at x=647 (325+322). The two distance slices are 320x480, at
			// y=542 and y=60.
			Rect bgRect = new Rect(2, 62, 320, 960);
			Rect bgRectBoss = new Rect(325 + 322, 62, 320, 960);
			Rect bgRectDist = new Rect(325, 480 + 62, 320, 480);
			Rect bgRectDistObj = new Rect(325, 60, 320, 480);
			
			UnityEngine.Sprite mainSprite = createSprite(mainTexture, bgRect, Vector2.zero);
			UnityEngine.Sprite feverSprite = createSprite(feverTexture, bgRect, Vector2.zero);
			
			UI2DSprite loop = backgroundMain_.transform.FindChild("battle_bg_loop").GetComponent<UI2DSprite>();
			UI2DSprite loop_left = loop.transform.FindChild("battle_bg_loop_left").GetComponent<UI2DSprite>();
			UI2DSprite loop_right = loop.transform.FindChild("battle_bg_loop_right").GetComponent<UI2DSprite>();
			UI2DSprite boss = loop.transform.FindChild("battle_bg_boss").GetComponent<UI2DSprite>();
			
			// The centre, left and right loop pieces share one sprite, so the tiled strip repeats
			// the same image.
			loop.sprite2D = mainSprite;
			loop_left.sprite2D = mainSprite;
			loop_right.sprite2D = mainSprite;
			
			UI2DSprite loop_fever = loop.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite loop_left_fever = loop_left.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite loop_right_fever = loop_right.transform.FindChild("fever").GetComponent<UI2DSprite>();
			
			loop_fever.sprite2D = feverSprite;
			loop_left_fever.sprite2D = feverSprite;
			loop_right_fever.sprite2D = feverSprite;
			
			UnityEngine.Sprite bossSprite = createSprite(mainTexture, bgRectBoss, Vector2.zero);
			UnityEngine.Sprite feverBossSprite = createSprite(feverTexture, bgRectBoss, Vector2.zero);
			
			boss.sprite2D = bossSprite;
			boss.enabled = true;
			UI2DSprite boss_fever = boss.transform.FindChild("fever").GetComponent<UI2DSprite>();
			boss_fever.sprite2D = feverBossSprite;
			// The boss and distance fever sprites start disabled and become visible only in the
			// isFerver_ branch.
			boss_fever.enabled = false;
			
			
			UnityEngine.Sprite distMainSprite = createSprite(mainTexture, bgRectDist, Vector2.zero);
			UnityEngine.Sprite distFeverSprite = createSprite(feverTexture, bgRectDist, Vector2.zero);
			UI2DSprite distMain = backgroundDistance_.transform.FindChild("distance").GetComponent<UI2DSprite>();
			
			distMain.sprite2D = distMainSprite;
			
			
			UI2DSprite distFever = distMain.transform.FindChild("fever").GetComponent<UI2DSprite>();
			distFever.sprite2D = distFeverSprite;
			distFever.enabled = false;
			
			// The obj child can be missing from a background set, so it is only filled when
			// FindChild finds it.
			UnityEngine.Transform distObj = backgroundObj_.transform.FindChild("obj");
			
			if (distObj != null)
			{
				UnityEngine.Sprite distMainObjSprite = createSprite(mainTexture, bgRectDistObj, Vector2.zero);
				distObj.GetComponent<UI2DSprite>().sprite2D = distMainObjSprite;
			}
			
			// In fever the depths are set before the normal sprites are swapped out, and each
			// fever sprite is forced to alpha 1 so it is fully shown at once.
			if (isFerver_)
			{
				loop.depth = -5;
				loop_left.depth = -10;
				loop_right.depth = -10;
				boss.depth = -5;
				distMain.depth = -10;
				
				// Main
				loop.enabled = false;
				
				loop_fever.enabled = true;
				loop_fever.alpha = 1.0f;
				
				// Left
				loop_left.enabled = false;
				
				loop_left_fever.enabled = true;
				loop_left_fever.alpha = 1.0f;
				
				// right
				loop_right.enabled = false;
				
				loop_right_fever.enabled = true;
				loop_right_fever.alpha = 1.0f;
				
				
				
				//boss
				boss.enabled = false;
				
				boss_fever.enabled = true;
				boss_fever.alpha = 1.0f;
				
				
				// dist
				distMain.enabled = false;
				
				distFever.enabled = true;
				distFever.alpha = 1.0f;
			}
			
			
			
		}

		/// <summary>
		/// Compares the current cost pool with the character's active skill condition cost: current
		/// 3 against cost 5 returns false, and an equal value returns true.
		/// </summary>
		public bool canUseSkill(Character character)
		{
			return cost.current >= getPlayerUseCost(character);
		}

		public int getPlayerUseCost(Character character)
		{
			// This local cost shadows the cost member that canUseSkill reads.
			int cost = character.toKajitama().activeSkill.conditionCost;
			return cost;
		}

		public void setHistoryPanelCount(int historyCount)
		{
			historyPanelCount_ = historyCount;
		}

		public void setActiveSkillUsed()
		{
			isSkillAttackUsed_ = true;
		}

		public void clearActiveSkillUsed()
		{
			isSkillAttackUsed_ = false;
		}

		public void setEnemyEscaped()
		{
			isEnemyEscaped_ = true;
		}

		public void setPlayerRemoved()
		{
			isPlayerRemoved_ = true;
		}

		public void clearPlayerRemoved()
		{
			isPlayerRemoved_ = false;
		}

		public void setTargetEnemy(global::game.character.Enemy enemy)
		{
			targetEnemy_ = enemy;
		}

		/// <summary>
		/// Stores whoever activePlayerCharacter resolves to at call time, so calling it later can
		/// store a different character.
		/// </summary>
		public void setTargetPlayerCharacter()
		{
			targetPlayerCharacter_ = activePlayerCharacter;
		}
		
		/// <summary>
		/// Returns living player characters ordered by positionNumber 0, 1, then 2. Characters with
		/// any other position are left out, and two characters on the same position both appear in
		/// list order.
		/// </summary>
		public List<CharacterObject> forardTargetPlayerCharacters()
		{
			List<CharacterObject> playerList = new List<CharacterObject>();
			
			for (int i = 0; i <= 2; i++)
			{
				foreach (CharacterObject co in getPlayerCharacters)
				{
					if (co.positionNumber == i)
					{
						playerList.Add(co);
					}
				}
			}
			
			return playerList;
		}
		
		public bool isAppearEnemy
		{
			get { return isAppearEnemy_; }
		}

		/// <summary>
		/// ボスバトルか調べます。
		/// </summary>
		public bool isBossBattle
		{
			get
			{
				// True when the next stage count reaches stageEnd_ and setNotBossBattle has not
				// been called: stageEnd_ 3 with stageCount_ 2 gives 3 >= 3, which is true.
				if (stageCount_ + 1 >= stageEnd_ && !isNotBossBattle_)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 敵のリストを返します。
		/// </summary>
		public List<Enemy> enemies
		{
			get { return enemies_; }
		}

		/// <summary>
		/// 敵の着ぐるみのリストを返します。
		/// </summary>
		public List<CharacterObject> enemyCharacters
		{
			get { return enemyCharacters_; }
		}

		/// <summary>
		/// ターゲットになっている敵を返します。
		/// </summary>
		public Enemy targetEnemy
		{
			// Reading this property can change targetEnemy_. When the stored target is null or
			// dead, the first living enemy in enemies_ order becomes the new target. It returns
			// null only when every enemy is dead.
			get
			{
				if (targetEnemy_ != null && !targetEnemy_.isDead)
				{
					return targetEnemy_;
				}
				else
				{
					for (int i=0; i<enemies_.Count; ++i)
					{
						if (!enemies_[i].isDead)
						{
							targetEnemy_ = enemies_[i];
							return targetEnemy_;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// ターゲットになっている敵を表す着ぐるみを返します。
		/// </summary>
		public CharacterObject targetEnemyCharacter
		{
			get
			{
				// enemyCharacters_ is indexed in parallel with enemies_, so the target's list
				// position picks its sprite object.
				int index = enemies_.IndexOf(targetEnemy);

				if (index >= 0)
				{
					return enemyCharacters_[index];
				}
				return null;
			}
		}

		/// <summary>
		/// ターゲットになっているプレイヤーを表す着ぐるみを返します。
		/// </summary>
		public CharacterObject targetPlayerCharacter
		{
			get { return targetPlayerCharacter_; }
		}

		/// <summary>
		/// 行動中の敵を返します。
		/// </summary>
		public Enemy activeEnemy
		{
			get
			{
				// Reads the character whose turn is current in the CTB, and returns null when that
				// character is a player.
				Character character = ctb_.now.character;

				if (character.isEnemy())
				{
					return character as Enemy;
				}
				return null;
			}
		}

		/// <summary>
		/// 行動中の敵を表す着ぐるみを返します。
		/// </summary>
		public CharacterObject activeEnemyCharacter
		{
			get
			{
				Enemy enemy = activeEnemy;

				if (enemy != null)
				{
					int index = enemies_.IndexOf(enemy);

					// Unlike targetEnemyCharacter, this also checks the index against
					// enemyCharacters_.Count before indexing.
					if (0 <= index && index < enemyCharacters_.Count)
					{
						return enemyCharacters_[index];
					}
				}

				return null;
			}
		}
		
		/// <summary>
		/// リング表示に使用している敵の数を返す
		/// </summary>
		public int arriveEnemyCount()
		{
			int count = 0;
			foreach(game.character.Enemy enemy in enemies)
			{
				if(enemy.isDead)
				{
					continue;
				}
				count++;
			}
			return count;
		}

		/// <summary>
		/// 行動中のプレイヤーを表す着ぐるみを返します。
		/// </summary>
		public CharacterObject activePlayerCharacter
		{
			get
			{
				Character character = ctb_.now.character;

				foreach (CharacterObject playerCharacter in playerCharacters_)
				{
					if (playerCharacter.character == character)
					{
						return playerCharacter;
					}
				}

				// When the current CTB character is not a player character, this falls back to the
				// first player entry in CTB order.
				return getPlayerCharacter(0);
			}
		}

		/// <summary>
		/// 次行動するプレイヤーをを表す着ぐるみを返します。
		/// </summary>
		public List<CharacterObject> nextPlayerCharacters
		{
			// Walks the CTB list in order and collects player objects for upcoming player entries.
			// It skips the active player and adds each object once, even if that player appears in
			// the list several times.
			get {
				List<CharacterObject> resultPlayerCharacter = new List<CharacterObject>();



				foreach (CTBItem ctb_item in ctb.list)
				{
					if(ctb_item.character.isEnemy()==false)
					{	///plのみ
						foreach (CharacterObject playerCharacter in playerCharacters_)
						{
							// activePlayerCharacter is resolved again on every check, so a change
							// to ctb_.now during the walk would change the result.
							if (playerCharacter.character == ctb_item.character && activePlayerCharacter.character!=ctb_item.character && !resultPlayerCharacter.Contains(playerCharacter))
							{
								resultPlayerCharacter.Add(playerCharacter);
							}
						}
					}
				}

				return resultPlayerCharacter;
			}
		}

		/// <summary>
		/// プレイヤーを表す着ぐるみのリストを返します。
		/// </summary>
		public List<CharacterObject> getPlayerCharacters
		{
			get
			{
				// Builds a new list on each read, holding only characters whose Kajitama isDead is
				// false.
				List<CharacterObject> characterList = new List<CharacterObject>();
			
				foreach (CharacterObject co in playerCharacters_)
				{
					if (!co.character.toKajitama().isDead)
					{
						characterList.Add(co);
					}
				}
				
				return characterList;
			}
		}
		
		public List<CharacterObject> getPlayerCharactersAll
		{
			get
			{
				// Returns the backing list itself, dead characters included, so changes made by
				// callers change the battle's own list.
				return playerCharacters_;
			}
		}

		/// <summary>
		/// プレイヤーを操作するステッパーを表す着ぐるみのリストを返します。
		/// </summary>
		public List<PlayerStepper> playerSteppers
		{
			get { return playerSteppers_; }
		}

		/// <summary>
		/// 通知のリストを返します
		/// </summary>
		public NoticeIcons noticeIcons
		{
			get
			{
				return noticeIcons_;
			}
		}

		/// <summary>
		/// 行動予定のプレイヤーを表す着ぐるみを返します。
		/// </summary>
		/// <param name="no">行動予定の番号.</param>
		public CharacterObject getPlayerCharacter(int no)
		{
			// no counts player entries in CTB order, and the pre-decrement stops at the no-th one:
			// no=2 takes the second player entry, while 0 and 1 both take the first. It returns
			// null when there are fewer player entries or no matching object.
			List<CTBItem> items = ctb_.list;

			Character character = null;

			foreach (CTBItem item in items)
			{
				if (!item.character.isEnemy())
				{
					if ((--no) <= 0)
					{
						character = item.character;
						break;
					}
				}
			}

			if (character != null)
			{
				foreach (CharacterObject playerCharacter in playerCharacters_)
				{
					if (playerCharacter.character == character)
					{
						return playerCharacter;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// プレイヤーの情報を返します。
		/// </summary>
		public game.character.Player player
		{
			get { return player_; }
		}

		/// <summary>
		/// CTBの情報を返します。
		/// </summary>
		public CTB ctb
		{
			get { return ctb_; }
		}

		/// <summary>
		/// 背景を引いた状態で移動させます。
		/// </summary>
		public void zoomOut()
		{
			// Both zoom methods run the zoomer's coroutine on this scene component, so the
			// movement spans several frames.
			StartCoroutine(bgZoomer_.zoomOut());
		}

		/// <summary>
		/// 背景を寄った状態で移動させます。
		/// </summary>
		public void zoomIn()
		{
			StartCoroutine(bgZoomer_.zoomIn());
		}

		/// <summary>
		/// ボスバトルでないことを示す。
		/// </summary>
		public void setNotBossBattle()
		{
			isNotBossBattle_ = true;
		}

		/// <summary>
		/// Hpバーを消す・出現させます。
		/// </summary>
		/// <param name="enabled">Whetherprogress bar enabled.</param>
		public void setHpProssBerEnabled(bool enabled)
		{
			// Does nothing in tutorial quests. In a boss battle it toggles the single boss bar.
			// Otherwise it toggles the bar at the target enemy's index in enemyHpObjects.
			if (!isTutorialQuest_)
			{
				// ボス・ザコ
				if (isBossBattle)
				{
					GameObject bossHpObject = inspector.bossHpObject;
					Transform transform = bossHpObject.transform.FindChild("nokori");
					UI2DSprite nokori = transform.GetComponent<UI2DSprite>();
					nokori.enabled = enabled;
				}
				else
				{
					int index = enemies_.IndexOf(targetEnemy);
	
					Transform transform = inspector.enemyHpObjects[index].transform ;
					UI2DSprite nokori = transform.FindChild("nokori").GetComponent<UI2DSprite>();
					nokori.enabled = enabled;
				}
			}
		}

		/// <summary>
		/// Spawns a damage label beside an enemy. Before parenting, damageFontRoot is aligned to
		/// enemyRoot's scale and position so the offsets are in enemy space. The negative y scale
		/// flips the label vertically.
		/// </summary>
		public GameObject CreateDamageFont (int damage, bool isCritical, CharacterObject enemyCharacter)
		{
			if (isCritical)
			{
				GameObject x = UnityEngine.Object.Instantiate(inspector_.criticalDamageFont) as GameObject;
				x.SetActive(true);

				GameObject root = inspector.damageFontRoot;
				root.transform.localScale = inspector.enemyRoot.transform.localScale;
				root.transform.localPosition = inspector.enemyRoot.transform.localPosition;

				x.transform.parent = root.transform;
				x.transform.localScale = new Vector3(1.5f, -1.5f, 1.0f);
				// Range(0,150) with int arguments yields 0 to 149. The offset slides along a
				// diagonal: randX 100 gives (-450, -400), so repeated hits do not stack exactly.
				int randX = UnityEngine.Random.Range(0, 150);
				x.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-350 - randX, -500 + randX, 0f);

				// In the critical prefab damage_num2 is nested under damage_num1, while in the
				// normal prefab both are direct children.
				Transform temp = x.transform.FindChild("damage_num1");
				temp.GetComponent<UILabel>().text = damage.ToString();
				temp.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();

				return x;
			}
			else
			{
				GameObject x = UnityEngine.Object.Instantiate(inspector_.damageFont) as GameObject;
				x.SetActive(true);

				GameObject root = inspector.damageFontRoot;
				root.transform.localScale = inspector.enemyRoot.transform.localScale;
				root.transform.localPosition = inspector.enemyRoot.transform.localPosition;

				x.transform.parent = root.transform;
				x.transform.localScale = new Vector3(1.5f, -1.5f, 1.0f);
				int randX = UnityEngine.Random.Range(0, 150);
				x.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-350 - randX, -500 + randX, 0f);

				x.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
				x.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();

				return x;
			}
		}

		/// <summary>
		/// OVERKILL時の文字を生成する
		/// <returns>生成した文字</returns>
		/// <param name="enemyCharacter">生成するモンスターの背景</param>
		/// </summary>
		public GameObject CreateOverKillFont (CharacterObject enemyCharacter)
		{
			GameObject x = UnityEngine.Object.Instantiate(inspector_.overKillFont) as GameObject;
			x.SetActive(true);

			GameObject root = inspector.damageFontRoot;
			root.transform.localScale = inspector.enemyRoot.transform.localScale;
			root.transform.localPosition = inspector.enemyRoot.transform.localPosition;

			x.transform.parent = root.transform;
			x.transform.localScale = new Vector3(2.0f, -2.0f, 1.0f);
			x.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-1000f, -1150f, 0f);

			return x;
		}

		/// <summary>
		/// OVERKILLのアニメーション
		/// 0.65秒で削除すること
		///</summary>
		public IEnumerator overKill (CharacterObject enemyCharacter)
		{
			// The coroutine creates the label, waits 0.65 seconds of scaled time, and then
			// destroys it.
			GameObject font = CreateOverKillFont(enemyCharacter);
			yield return new WaitForSeconds(0.65f);
			DestoryObject(font);
		}

		/// <summary>
		/// プレイヤーがダメージを食らったときのフォントを生成する
		///</summary>
		public GameObject CreateDamageFont (int damage, CharacterObject playerCharacter)
		{
			GameObject x = UnityEngine.Object.Instantiate(inspector_.damageEnemyFont) as GameObject;
			x.SetActive(true);

			GameObject root = inspector.damageFontRoot;
			root.transform.localScale = inspector.playerRoot.transform.localScale;
			root.transform.localPosition = inspector.playerRoot.transform.localPosition;

			x.transform.parent = root.transform;
			x.transform.localScale = new Vector3(2.0f, -2.0f, 1.0f);
			x.transform.localPosition = new Vector3(0, 0, 0);

			x.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
			x.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();

			return x;
		}

		/// <summary>
		/// 回復したダメージフォントを生成する
		///</summary>
		public GameObject CreateRecoveryFont (int damage, CharacterObject playerCharacter)
		{
			GameObject x = UnityEngine.Object.Instantiate(inspector_.recoveryFontRoot) as GameObject;
			x.SetActive(true);

			GameObject root = inspector.damageFontRoot;
			root.transform.localScale = inspector.playerRoot.transform.localScale;
			root.transform.localPosition = inspector.playerRoot.transform.localPosition;

			x.transform.parent = root.transform;
			x.transform.localScale = new Vector3(2.0f, -2.0f, 1.0f);
			x.transform.localPosition = new Vector3(0, 0, 0);

			x.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
			x.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();

			return x;
		}
		/// <summary>
		/// 回復したダメージフォントを生成する(エネミー回復時)
		///</summary>
		public GameObject CreateEnemyRecoveryFont (int damage, CharacterObject playerCharacter)
		{
			GameObject x = UnityEngine.Object.Instantiate(inspector_.recoveryFontRoot) as GameObject;
			x.SetActive(true);

			GameObject root = inspector.damageFontRoot;
			root.transform.localScale = inspector.playerRoot.transform.localScale;
			root.transform.localPosition = inspector.playerRoot.transform.localPosition;

			x.transform.parent = root.transform;
			x.transform.localScale = new Vector3(2.0f, -2.0f, 1.0f);
			// Same as the player recovery label but shifted 350 units along x, and still placed in
			// playerRoot space.
			x.transform.localPosition = new Vector3(350, 0, 0);

			x.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
			x.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();


			return x;
		}

		/// <summary>
		/// 経験値を獲得したフォントを生成する
		///</summary>
		public GameObject CreateGetExpFont (int exp, CharacterObject enemyCharacter)
		{
			GameObject x = UnityEngine.Object.Instantiate(inspector_.expFontRoot) as GameObject;
			x.SetActive(true);

			GameObject root = inspector.damageFontRoot;
			root.transform.localScale = inspector.enemyRoot.transform.localScale;
			root.transform.localPosition = inspector.enemyRoot.transform.localPosition;

			x.transform.parent = root.transform;
			x.transform.localScale = new Vector3(2.0f, -2.0f, 1.0f);
			x.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-890f, -1310f, 0f);

			// Both labels show the amount with an EXP suffix, so 120 reads "120 EXP", and the
			// animator runs at 0.7 speed.
			x.transform.FindChild("ui_battle_expnum").GetComponent<UILabel>().text = exp.ToString() + " EXP";
			x.transform.FindChild("ui_battle_expnum").FindChild("exp_num").GetComponent<UILabel>().text = exp.ToString() + " EXP";
			x.transform.FindChild("ui_battle_expnum").GetComponent<Animator>().speed = 0.7f;

			return x;
		}

		/// <summary>
		/// トータルダメージのフォントを生成する
		///</summary>
		public GameObject CreateTotalDamageFont (int damage, CharacterObject enemyCharacter)
		{
			GameObject x = UnityEngine.Object.Instantiate(inspector_.damageTotalFontRoot) as GameObject;
			x.SetActive(true);

			GameObject root = inspector.damageFontRoot;
			root.transform.localScale = inspector.enemyRoot.transform.localScale;
			root.transform.localPosition = inspector.enemyRoot.transform.localPosition;

			x.transform.parent = root.transform;
			x.transform.localScale = new Vector3(1.5f, -1.5f, 1.0f);
			// The total damage label uses scale 1.5 and a fixed offset (-710, -680) from the enemy
			// sprite.
			x.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-710f, -680f, 0f);

			x.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
			x.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();
			
			
			

			return x;
		}
		
		/// <summary>
		/// Creates one result slot, named after its index and placed in a row 93 units apart: index
		/// 0 is at x=-124 and index 4 at x=248. Slots from index 5 upward are created but left
		/// inactive. The item sprite, collider and button start disabled.
		/// </summary>
		public GameObject CreateResultBox(GameObject obj, Transform root, Sprite itemSprite, int index, int rarerity, string name)
		{
			GameObject box = UnityEngine.Object.Instantiate(obj) as GameObject;
			box.SetActive(true);
			box.transform.parent = root;
			
			box.name = index.ToString();
			
			Vector3 v = box.transform.localPosition;				
			box.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			box.transform.localPosition = new Vector3(-124 + (93 * index), 87, 0);
			
			
			UI2DSprite itemBox = box.transform.FindChild("item").GetComponent<UI2DSprite>();
			itemBox.sprite2D = itemSprite;
			itemBox.enabled = false;
			
			// The child called name is renamed to the given string, and no label text is set here.
			itemBox.transform.FindChild("name").name = name;
			
			
			
			itemBox.transform.GetComponent<BoxCollider>().enabled = false;
			itemBox.transform.GetComponent<UIButton>().enabled = false;
			
			if (index >= 5)
			{
				box.SetActive(false);
			}
			
			return box;
		}

		/// <summary>
		/// オブジェクトを削除する
		///</summary>
		public void DestoryObject(GameObject obj)
		{
			// Unity's Destroy takes effect at the end of the current frame, not immediately.
			UnityEngine.Object.Destroy(obj);
		}

		/// <summary>
		/// PanelZoomerの情報を取得する
		/// <returns>PanelZoomerインスタンス</returns>
		/// </summary>
		public PanelZoomer panelZoomer
		{
			get
			{
				return panelZoomer_;
			}
		}
	}
}
