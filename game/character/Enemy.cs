/*
 * Builds a battle enemy from the master tables and tracks its combat state. The constructor calls
 * onSetup, which loads the enemy and AI data, creates the parts and picks texture and motion
 * names. Doll motion types hand their textures and motions to a Kajitama instead. The constructor
 * then gathers the anger entries for this enemy. Battle code feeds the counters through
 * turnUpdate, action and the damage and break counters, asks isChangeAnger, then calls setAnger or
 * clearAnger to swap the AI routine. The stat getters combine base values, part percentages, anger
 * percentages and the accumulated scales; setLevel must run before hp is read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using game.common;
using game.data;
using game.character.routine;

namespace game.character
{
	public class Enemy : Character
	{
		private int id_;
		/// <summary>
		/// Stays null until setHP runs, which happens inside setLevel, so hp and the overkill and
		/// anger checks need setLevel to have run first.
		/// </summary>
		private ParameterValue<int, IntBasicArithmetic> hp_;

		private List<EnemyPart> parts_;
		private List<game.data.QuestEnemyRewardData> rewards_;
		private EnemyRoutine routine_;
		private int previousSkill_;
		private bool isHpActive_;
		/// <summary>
		/// Set by onSetup when the enemy has three or more parts; it selects the "_b" assets and
		/// the large icon rectangles.
		/// </summary>
		private bool isLearge_;
		private bool isBreak_;
		private bool isAnger_;
		private string motionBaseName_;
		private string textureName_;
		private Sprite iconSprite_;
		private List<game.data.AngerData> angers_;
		/// <summary>
		/// Written only by isChangeAnger when it returns true; setAnger and clearAnger read its
		/// counts, so one of those true results has to come first.
		/// </summary>
		private game.data.AngerData anger_;
		private Kajitama enemyKajitama_;
		private bool isDollUnit_;
		private bool isDollSpecial_;
		/// <summary>
		/// These four scales start at 1 and are multiplied in place by their setters, so repeated
		/// calls compound until cleared.
		/// </summary>
		private float playerSpAttackScale_ = 1f;
		private float attackScale_ = 1f;
		private float speedScale_ = 1f;
		private float damageScale_ = 1f;
		private float motionSpeed_ = 1f;

		/// <summary>
		/// Counters that feed the anger conditions; clearAnger resets the damage, break and turn
		/// counters to zero and restarts angerInterVal_ as a cooldown.
		/// </summary>
		private int angerActionCount_;
		private int angerInterVal_;
		private int turn_;
		private int breakPartsCount_;
		private int damageCount_;
		private int damageSpCount_;
		private int damageBreakCount_;
		private int attackChargeCount_;
		/// <summary>
		/// One damage multiplier per index 0 to 2; setZokuseiDamageScale accepts no other index.
		/// </summary>
		private float[] zokuseiDamageScales_;

		private int exp_;
		private int overKillPoint_;
		/// <summary>
		/// HP recorded by setLevel and by each checkOverKill, used as the HP before the next hit.
		/// </summary>
		private int oldHp_;
		private int questEnemyId_;
		private bool isDead_;

		public Enemy(int id)
		{
			id_ = id;
			this.onSetup();
			// Every part starts unmarked, so checkBrokenParts hides nothing until a part is marked
			// again.
			if (parts_ != null)
			{
				foreach (var part in parts_)
				{
					part.breakMark = false;
				}
			}
			// Plain dolls keep angers_ null; setBreak ignores dolls, so for them isChangeAnger
			// returns before it reaches the loop.
			if ((!this.isDollUnit_) || this.isDollSpecial_)
			{
				this.angers_ = new List<game.data.AngerData>();
				Dictionary<int, game.data.AngerData> dictionary = game.data.MasterParam.instance().GetMasterAngerData();
				game.data.AngerSetData angerSetData = this.angerSet;
				// Keeps entries whose angerSetId matches this enemy's anger set; a null angerSet
				// gives an empty list, so the enemy can never enter anger.
				IEnumerable<game.data.AngerData> angerList = from o in dictionary
										   where angerSetData != null && o.Value.angerSetId == angerSetData.id
										   select o.Value;
				foreach (game.data.AngerData current in angerList)
				{
					this.angers_.Add(current);
				}
			}
			// Neutral multipliers; clearDamageScale restores these same values.
			zokuseiDamageScales_ = new float[3];
			zokuseiDamageScales_[0] = 1.0f;
			zokuseiDamageScales_[1] = 1.0f;
			zokuseiDamageScales_[2] = 1.0f;
		}

		protected void setHP(int hp)
		{
			hp_ = new ParameterValue<int, IntBasicArithmetic>(hp);
		}

		public ParameterValue<int, IntBasicArithmetic> hp
		{
			get
			{
				return this.hp_;
			}
		}

		public  ReadOnlyCollection<game.data.QuestEnemyRewardSetData> rewardSets
		{
			get;
			set;
		}

		public EnemyRoutine routine
		{
			get
			{
				return this.routine_;
			}
		}

		public int questEnemyId
		{
			get
			{
				return questEnemyId_;
			}
			set
			{
				questEnemyId_ = value;
			}
		}
		public int previousSkill
		{
			get
			{
				return this.previousSkill_;
			}
		}
		public Kajitama enemyKajitama
		{
			get
			{
				return this.enemyKajitama_;
			}
		}
		public int attackChargeCount
		{
			get
			{
				return attackChargeCount_;
			}
		}
		public int exp
		{
			get
			{
				return exp_;
			}
		}
		public bool isDead
		{
			get
			{
				return isDead_;
			}
		}
		public bool isLearge
		{
			get
			{
				return isLearge_;
			}
		}
		public bool isBreak
		{
			get
			{
				return isBreak_;
			}
		}
		public bool isAnger
		{
			get
			{
				return isAnger_;
			}
		}
		public bool isHpActive
		{
			get
			{
				return isHpActive_;
			}
		}
		public float attackScale
		{
			get
			{
				return this.attackScale_;
			}
		}
		public float speedScale
		{
			get
			{
				return this.speedScale_;
			}
		}
		public float motionSpeed
		{
			get
			{
				return motionSpeed_;
			}
		}
		public float damageScale
		{
			get
			{
				return damageScale_;
			}
		}
		public float[] zokuseiDamageScales
		{
			get
			{
				return zokuseiDamageScales_;
			}
		}
		public bool isDollUnit
		{
			get
			{
				return isDollUnit_;
			}
		}

		public bool isDollSpecial
		{
			get
			{
				return isDollSpecial_;
			}
		}
		public string textureName
		{
			get
			{
				return textureName_;
			}
		}
		public List<game.data.QuestEnemyRewardData> rewards
		{
			get
			{
				return rewards_;
			}
		}
		public Sprite iconSprite
		{
			get
			{
				return iconSprite_;
			}
		}
		public float playerSpAttackScale
		{
			get
			{
				return playerSpAttackScale_;
			}
			set
			{
				playerSpAttackScale_ = value;
			}
		}

		public int overKillPoint
		{
			get
			{
				return overKillPoint_;
			}
		}
		/// <summary>
		/// Multiplies rather than assigns: two calls with 1.5 give 2.25 until clearStatus resets it
		/// to 1.
		/// </summary>
		public void setAttackScale(float value)
		{
			attackScale_ *= value;
		}

		public void setSpeedScale(float value)
		{
			speedScale_ *= value;
		}

		public override void clearStatus()
		{
			attackScale_ = 1f;
			speedScale_ = 1f;
		}

		public  void setZokuseiDamageScale(int index,float value)
		{
			// Index must be 0, 1 or 2, the size the constructor allocates.
			zokuseiDamageScales_[index] *= value;
		}

		public void setDamageScale(float value){
			damageScale_ *= value;
		}
		public void clearDamageScale()
		{
			zokuseiDamageScales_[0] = 1.0f;
			zokuseiDamageScales_[1] = 1.0f;
			zokuseiDamageScales_[2] = 1.0f;
			damageScale_ = 1.0f;
		}
		public game.data.AngerSetData angerSet
		{
			get
			{
				Dictionary<int, game.data.AngerSetData> dictionary = game.data.MasterParam.instance().GetMasterAngerSetData();
				game.data.AngerSetData result;
				// Keyed by the enemy's motion type, not by an anger set id; when the key is
				// missing the repeated lookup also misses and the result is null.
				if (!dictionary.TryGetValue(this.data.motionType_, out result))
				{
					game.data.MasterParam.instance().GetMasterAngerSetData().TryGetValue(this.data.motionType_, out result);
				}
				return result;
			}
		}

		protected override void onSetup()
		{
			rewards_ = new List<game.data.QuestEnemyRewardData>();
			int id = id_;
			if (game.data.MasterParam.instance() != null)
			{
				EnemyData eData;
				// The id must exist in the enemy table, and its aiType_ in the AI table, or the
				// reads of eData and eAIData below fail.
				game.data.MasterParam.instance().GetMasterEnemyData().TryGetValue(id, out eData);
				setData(eData);
				// Level table whose entry i holds i, for indexes 0 to 99.
				long[] levelTable = new long[100];
				for (int i = 0; i < levelTable.Length; i++)
				{
					levelTable[i] = i;
				}
				setLevel(new Level(levelTable.ToList().AsReadOnly()));
				int aiType = eData.aiType_;
				game.data.EnemyAIData eAIData;
				game.data.MasterParam.instance().GetMasterEnemyAIData().TryGetValue(aiType, out eAIData);

				routine_ = EnemyRoutine.build(eAIData.routine);

				EnemyData enemyData = game.data.MasterParam.instance().GetMasterEnemyData()[id_];
				// Scale is stored as a percent: 150 becomes 1.5.
				baseScale = (float)enemyData.scale_ * 0.01f;
				parts_ = EnemyPart.createParts(this);
				int motionType = eData.motionType_;
				// Motion type 17 is a doll drawn with the enemy's own texture id; type 5 below
				// builds its doll from the fixed id 10001.
				if (motionType == 17)
				{
					this.isDollUnit_ = true;
					int texture = eData.texture_;
					this.enemyKajitama_ = new Kajitama(texture);
					// The uid also serves as textureName_, so icon lookups use "otherDoll" plus
					// the enemy id.
					this.enemyKajitama_.uid = "otherDoll" + eData.id_;
					this.textureName_ = this.enemyKajitama_.uid;
					this.enemyKajitama_.weaponForceChange(eData.weaponTypeId_);
					if (eData.specialBlowId_ == 1)
					{
						this.isDollSpecial_ = true;
					}
				}
				else if (motionType == 5)
				{
					this.isDollUnit_ = true;
					int texture = eData.texture_;
					this.enemyKajitama_ = new Kajitama(10001);
					this.enemyKajitama_.uid = "otherDoll" + eData.id_;
					this.textureName_ = this.enemyKajitama_.uid;
					this.enemyKajitama_.weaponForceChange(eData.weaponTypeId_);
					if (eData.specialBlowId_ == 1)
					{
						this.isDollSpecial_ = true;
					}
				}
				else
				{
					// Texture id padded to four digits and motion type to three: texture 7 and
					// motion 12 give "enemy_0007" and "enemy_012".
					string text = string.Format("{0:0000}", eData.texture_);
					string text2 = string.Format("{0:000}", eData.motionType_);
					this.textureName_ = "enemy_" + text;
					this.motionBaseName_ = "enemy_" + text2;
					if (parts_.Count >= 3)
					{
						this.isLearge_ = true;
						this.textureName_ += "_b";
						// Motion type 12 folds the texture id into its motion name:
						// "enemy_012_0007_b".
						if (eData.motionType_ == 12)
						{
							this.motionBaseName_ = this.motionBaseName_ + "_" + text + "_b";
						}
						else
						{
							this.motionBaseName_ += "_b";
						}
					}
					else
					{
						// Enemies with fewer than three parts use the "_n" assets.
						this.textureName_ += "_n";
						this.motionBaseName_ += "_n";
					}
				}
			}
		}

		/// <summary>
		/// Sets both HP and oldHp_ to the new maximum and refills every part, so it also works as a
		/// full reset between battles.
		/// </summary>
		public void setLevel(int num)
		{
			level.setLevel(num);
			setHP(maxHP);
			oldHp_ = maxHP;
			foreach (EnemyPart part in parts_)
			{
				part.setHp();
				part.hp.heal(part.hp.max);
			}
		}

		/// <summary>
		/// Weighted pick of one reward. With rates 20, 30 and 50 the total is 100; a roll of 35
		/// falls in [20, 50) and adds the second reward. Random.Range with ints excludes the upper
		/// bound, so every roll lands in some slot when the total is positive. With a zero total,
		/// or an empty set, no slot matches and nothing is added.
		/// </summary>
		public void addReward(game.data.QuestEnemyRewardSetData rewardSet)
		{
			int rateTotal = 0;
			foreach (game.data.QuestEnemyRewardData current in rewardSet.rewards)
			{
				rateTotal += current.rate;
			}
			int start = 0;
			int roll = UnityEngine.Random.Range(0, rateTotal);
			foreach (game.data.QuestEnemyRewardData reward in rewardSet.rewards)
			{
				int from = start;
				int to = start + reward.rate;
				if (from <= roll && roll < to)
				{
					this.rewards_.Add(reward);
					break;
				}
				start += reward.rate;
			}
		}
		public void setExp(int exp)
		{
			exp_ = exp;
		}
		public void setHpActive()
		{
			isHpActive_ = true;
		}
		public void setBreak()
		{
			// Dolls never become break enemies, which keeps plain dolls out of anger.
			if (!this.isDollUnit_)
			{
				isBreak_ = true;
			}
		}
		public void setDead()
		{
			isDead_ = true;
		}
		public EnemyPart getPart(int id)
		{
			EnemyPart enemyPart = this.parts_.Find((EnemyPart o) => o.id == id);
			// An unknown part id falls back to EnemyPart.makeDummy rather than returning Find's
			// null.
			if (enemyPart == null)
			{
				enemyPart = EnemyPart.makeDummy(this, id);
			}
			return enemyPart;
		}

		public ReadOnlyCollection<EnemyPart> getParts()
		{
			return this.parts_.AsReadOnly();
		}
		public void hidePart(SsSprite sprite, EnemyPart part)
		{
			foreach (string current in part.partsNames)
			{
				// Only the parts actually present on this sprite are toggled; missing names are
				// skipped.
				if (sprite.GetPart(current) != null)
				{
					sprite.GetPart(current).ForceShow(false);
				}
			}
		}
		public void showPart(SsSprite sprite, EnemyPart part)
		{
			foreach (string current in part.partsNames)
			{
				if (sprite.GetPart(current) != null)
				{
					sprite.GetPart(current).ForceShow(true);
				}
			}
		}

		/// <summary>
		/// The anger AI is stored 10000 above the normal one, so aiType 3 uses entry 10003. If that
		/// entry is missing, the normal routine stays and an error is logged, but the enemy still
		/// counts as angry.
		/// </summary>
		public void setAnger()
		{
			isAnger_ = true;
			angerActionCount_ = anger_.angerEndAttackCount;
			int aiType = data.aiType_ + 10000;
			game.data.EnemyAIData eAIData;
			game.data.MasterParam.instance().GetMasterEnemyAIData().TryGetValue(aiType, out eAIData);
			if (eAIData != null)
			{
				routine_ = EnemyRoutine.build(eAIData.routine);
			}
			else
			{
				Debug.LogError("routine error");
			}
		}

		public void clearAnger()
		{
			isAnger_ = false;
			angerActionCount_ = 0;
			// Starts the cooldown that isChangeAnger waits out before it tests the conditions
			// again.
			angerInterVal_ = anger_.angerInterval;
			turn_ = 0;
			breakPartsCount_ = 0;
			damageCount_ = 0;
			damageSpCount_ = 0;
			damageBreakCount_ = 0;
			int aiType = data.aiType_;
			game.data.EnemyAIData eAIData;
			game.data.MasterParam.instance().GetMasterEnemyAIData().TryGetValue(aiType, out eAIData);
			// Rebuilds the normal routine from the same AI entry onSetup used.
			routine_ = EnemyRoutine.build(eAIData.routine);
			motionSpeed_ = 1f;
		}

		public void action()
		{
			// Counts down the anger actions; IsAngerContinue turns false once the count reaches 0.
			if (isAnger_)
			{
				angerActionCount_--;
			}
		}

		public void turnUpdate()
		{
			// Cooldown falls by one per turn and is floored at 0; turn_ keeps counting for the
			// turn-based anger conditions.
			if (angerInterVal_ > 0)
			{
				angerInterVal_--;
				if (angerInterVal_ <= 0)
				{
					angerInterVal_ = 0;
				}
			}
			turn_++;
		}

		public void setDamageCount()
		{
			damageCount_++;
		}

		public void setSpDamageCount()
		{
			damageSpCount_++;
		}

		public void setBreakDamageCount()
		{
			damageBreakCount_++;
		}

		public void setPreviousSkill(int id)
		{
			previousSkill_ = id;
		}

		public void setAttackCharge(int count)
		{
			attackChargeCount_ = count;
		}

		public void updateAttackCharge()
		{
			attackChargeCount_--;
		}

		public void clearAttackCharge()
		{
			attackChargeCount_ = 0;
		}
		public bool IsAngerContinue()
		{
			// With angerEndAttackCount 3, three action calls bring the count to 0 and this returns
			// false.
			bool result = true;
			if (angerActionCount_ <= 0)
			{
				result = false;
			}
			return result;
		}
		public bool isChangeAnger()
		{
			// Needs the cooldown to be over, a break enemy or special doll, and no active anger.
			// Entries are tested in list order and the first match wins.
			if (angerInterVal_ <= 0 && (this.isBreakEnemy || this.isDollSpecial_))
			{
				if (this.isAnger_)
				{
					return false;
				}
				foreach (game.data.AngerData current in this.angers_)
				{
					// angerFlag minus one selects the condition: 0 absolute HP, 1 HP percent, 2 to
					// 4 the damage counters, 5 broken parts, 6 and 7 turns. Other values never
					// trigger.
					int num = current.angerFlag - 1;
					int angerFlagPoint = current.angerFlagPoint;
					if (num == 0)
					{
						if (this.hp.current < angerFlagPoint)
						{
							this.anger_ = current;
							return true;
						}
					}
					else if (num == 1)
					{
						// Percent of max HP: a point of 30 with max 1000 triggers below 300.
						float num2 = (float)angerFlagPoint * 0.01f;
						if ((float)this.hp.current < (float)this.hp.max * num2)
						{
							this.anger_ = current;
							return true;
						}
					}
					else if (num == 6 || num == 7)
					{
						if (this.turn_ >= angerFlagPoint)
						{
							this.anger_ = current;
							return true;
						}
					}
					else if (num == 5)
					{
						if (this.breakPartsCount_ >= angerFlagPoint)
						{
							this.anger_ = current;
							return true;
						}
					}
					else if (num == 2)
					{
						if (this.damageCount_ >= angerFlagPoint)
						{
							this.anger_ = current;
							return true;
						}
					}
					else if (num == 3)
					{
						if (this.damageSpCount_ >= angerFlagPoint)
						{
							this.anger_ = current;
							return true;
						}
					}
					else if (num == 4)
					{
						if (this.damageBreakCount_ >= angerFlagPoint)
						{
							this.anger_ = current;
							return true;
						}
					}
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Only acts while angry. It tints the sprite and runs wait and damage animations at 1.5
		/// times the battle speed, so it needs a non-null system whenever the enemy is angry.
		/// </summary>
		void changeAnger(SsSprite sprite, game.scene.battle2.Battle system)
		{
			if (isAnger_)
			{
				ColorOffset co = new ColorOffset(0.3f, 0, 0);
				game.common.SceneBase<game.scene.battle2.Battle>.changeAnimationColor(sprite, co);
				if(sprite.Animation.name.IndexOf("wait") >= 0 || sprite.Animation.name.IndexOf("damage") >= 0)
				{
					motionSpeed_ = 1.5f;
				}
				else
				{
					motionSpeed_ = 1f;
				}
				sprite.Speed = motionSpeed_ * system.inspector.battleSpeed;
			}
		}
		public void checkBrokenParts(SsSprite sprite, game.scene.battle2.Battle system = null)
		{
			foreach (EnemyPart part in parts_)
			{
				// A part is hidden only when it is both marked and out of HP.
				if (part.breakMark && part.hp.current <= 0)
				{
					hidePart(sprite, part);
				}
			}
			changeAnger(sprite, system);
		}
		public void setPartsBreak()
		{
			breakPartsCount_++;
		}

		public bool isBreakEnemy
		{
			get
			{
				return isBreak_;
			}
		}

		public  bool consumeTurn()
		{
			bool result = false;
			return result;
		}

		public override bool isEnemy()
		{
			return true;
		}

		/// <summary>
		/// Measures the hit against oldHp_, the HP before this damage. For example, with oldHp_
		/// 200, damage 900 and max 1000, the excess is 700, which is in [500, 1500) and gives 1.
		/// Excess above 3000 gives 5. Call it after HP has dropped, since it ends by storing the
		/// current HP for the next hit.
		/// </summary>
		public void checkOverKill(int damage)
		{
			int previousHp = oldHp_;
			if (previousHp <= damage)
			{
				float halfMax = (float)hp.max * 0.5f;
				int excess = damage - previousHp;
				if ((float)excess > halfMax)
				{
					if ((float)hp.max * 3f < (float)excess)
					{
						overKillPoint_ = 5;
					}
					else if ((float)hp.max * 2f < (float)excess && (float)excess < (float)hp.max * 3f)
					{
						overKillPoint_ = 3;
					}
					else if ((float)hp.max * 1.5f < (float)excess && (float)excess < (float)hp.max * 2f)
					{
						overKillPoint_ = 2;
					}
					if ((float)hp.max * 0.5f <= (float)excess && (float)excess < (float)hp.max * 1.5f)
					{
						overKillPoint_ = 1;
					}
				}
			}
			oldHp_ = (int)hp.current;
		}

		/// <summary>
		/// Hides the attacker marker, shows this enemy's icon, and picks the weapon icon at 18 plus
		/// the weapon category: category 2 uses index 20.
		/// </summary>
		public override void setNoticeIcon(UI2DSprite sprites, Sprite[] weaponIcons)
		{
			sprites.enabled = true;
			GameObject gameObject = sprites.transform.parent.transform.FindChild("ui_b_front_attacker_icon").gameObject;
			gameObject.SetActive(false);
			sprites.sprite2D = createIconSprite();
			sprites.enabled = true;
			UI2DSprite component;
			component = sprites.transform.FindChild("d_icon_zan_sr").GetComponent<UI2DSprite>();
			component.enabled = true;
			component.sprite2D = weaponIcons[18 + data.weaponCategoryId_];
		}

		public Sprite createIconSprite()
		{
			// Normal enemies cut a 128-pixel square from their texture, at (383,1) or at (895,2)
			// when large. Dolls use a separate "_icon" texture from its origin. The result is
			// cached in iconSprite_.
			Rect rect = new Rect(383f, 1f, 128f, 128f);
			Texture2D texture = null;
			if(isDollUnit_)
			{
				texture = game.common.TextureHolder.instance().find(textureName_ + "_icon");
				rect = new Rect(0f, 0f, 128f, 128f);
			}
			else
			{
				texture = game.common.TextureHolder.instance().find(textureName_);
				if (this.isLearge_)
				{
					rect = new Rect(895f, 2f, 128f, 128f);
				}
			}
			this.iconSprite_ = Sprite.Create(texture, rect, Vector2.zero);
			return this.iconSprite_;
		}

		/// <summary>
		/// Same rectangles as the other overload, but for a given texture and with no doll case.
		/// </summary>
		public Sprite createIconSprite(Texture2D texture)
		{
			Rect rect = new Rect(383f, 1f, 128f, 128f);
			if (this.isLearge_)
			{
				rect = new Rect(895f, 2f, 128f, 128f);
			}
			this.iconSprite_ = Sprite.Create(texture, rect, Vector2.zero);
			return this.iconSprite_;
		}
		/// <summary>
		/// Large enemies have three panels stacked 86 pixels apart for ids 0 to 2; any other id
		/// keeps a zero rectangle. Small enemies use a single panel whatever the id.
		/// </summary>
		public Sprite getPanelSprite(int id,bool isLaerge)
		{
			Rect rect = new Rect(0f, 0f, 0f, 0f);
			if (isLaerge)
			{
				if (id == 0)
				{
					rect = new Rect(941f, 305f, 82f, 82f);
				}
				if (id == 1)
				{
					rect = new Rect(941f, 219f, 82f, 82f);
				}
				if (id == 2)
				{
					rect = new Rect(941f, 133f, 82f, 82f);
				}
			}
			else
			{
				rect = new Rect(301f, 1f, 82f, 84f);
			}
			Texture2D texture = game.common.TextureHolder.instance().find(textureName_);
			Sprite sprite = Sprite.Create(texture, rect, Vector2.zero);
			return sprite;
		}

		/// <summary>
		/// Returns the first sprite in the resource sheet with the given name, or null when none
		/// matches.
		/// </summary>
		private static Sprite LoadSprite(string fileName, string spriteName)
		{
			Sprite[] array = Resources.LoadAll<Sprite>(fileName);
			return Array.Find<Sprite>(array, (Sprite sprite) => sprite.name.Equals(spriteName));
		}

		public override  string getWaitMotion()
		{
			if (isDollUnit_)
			{
				return enemyKajitama_.getWaitMotion();
			}
		
			// For example "enemy_012_n_wait_ssa".
			string text = this.motionBaseName_ + "_wait_ssa";
			return text;

		}

		public override string getAttackMotion(bool isCritical)
		{
			// Returns one fixed motion name whatever isCritical is; getSpecialAttackMotion uses
			// this result.
			string result = "enemy_001_n_wait_ssa";
			return result;
		}

		public override string getAttackMotion(int id)
		{
			if (isDollUnit_)
			{
				int dollAttackId = 0;
				// Doll skill ids 9 to 12 map to Kajitama attacks 0, 3, 1 and 2; any other id uses
				// attack 0.
				if (id == 9)
				{
					dollAttackId = 0;
				}
				else if (id == 10)
				{
					dollAttackId = 3;
				}
				else if (id == 11)
				{
					dollAttackId = 1;
				}
				else if (id == 12)
				{
					dollAttackId = 2;
				}
				return enemyKajitama_.getAttackMotion(dollAttackId);
			}
			string text = string.Empty;
			// Id 13 is the basic attack, named "_attack1" on large enemies. Any id other than 13
			// to 15 leaves the suffix empty and yields base plus "_ssa".
			if (id == 13)
			{
				if (isLearge_)
				{
					text = "_attack1";
				}
				else
				{
					text = "_attack";
				}
			}
			else if (id == 14)
			{
				text = "_attack2";
			}
			else if (id == 15)
			{
				text = "_sp";
			}
			string text2 = motionBaseName_ + text + "_ssa";
			return text2;
		}

		public override string getDamageMotion()
		{
			if (isDollUnit_)
			{
				return enemyKajitama_.getDamageMotion();
			}
			string text = motionBaseName_ + "_damage_ssa";
			return text;
		}

		public override string getCutinEffect()
		{
			return string.Empty;
		}

		public override string getSpecialAttackMotion()
		{
			return getAttackMotion(true);
		}

		public string getEmergeMotion()
		{
			string text = motionBaseName_ + "_emerge_ssa";
			return text;
		}

		public string getDeadMotion()
		{
			string text = motionBaseName_ + "_dead_ssa";
			return text;
		}

		public override int weight
		{
			get
			{
				// Floors the scaled weight: 35 times 1.5 is 52.5, which gives 52.
				int num = Mathf.FloorToInt((float)base.weight * speedMultiplicationValue);
				return num;
			}
		}

		public int healCost
		{
			get
			{
				int num = 10;
				return num;
			}
		}

		public override void AddPackedTextureRule(List<game.common.AsyncLoader.TexturePack.Rule> rules)
		{
		}

		public game.data.ActiveSkillData getActiveSkill(int id)
		{
			Dictionary<int, game.data.ActiveSkillData> dictionary = game.data.MasterParam.instance().GetMasterActiveSkillData();
			game.data.ActiveSkillData result;
			// Returns null when the id is absent; the repeated lookup reads the same table.
			if (!dictionary.TryGetValue(id, out result))
			{
				game.data.MasterParam.instance().GetMasterActiveSkillData().TryGetValue(id, out result);
			}
			return result;
		}

		public override int attack
		{
			get
			{
				int num = base.attack;
				// Parts add their attack percent minus 100: parts of 150 and 120 give 170/100 = 1.7.
				// Rage and attackScale_ then multiply and the result is rounded up.
				float b = (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.attack - 100)) / 100.0f;
				// Example: base 200, parts factor 1.7 and playerSpAttackScale 1 give 340; an anger
				// attack of 120 makes 408; attackScale 1.5 makes 612.
				float num2 = (float)num * b * this.playerSpAttackScale_;
				if (this.isAnger_)
				{
					float num3 = (float)this.angerSet.attack * 0.01f;
					num2 *= num3;
				}
				num2 *= this.attackScale_;
				return Mathf.CeilToInt(num2);
			}
		}

		public override int deffence
		{
			get
			{
				int num = base.deffence;
				return num;
			}
		}

		public override int speed
		{
			get
			{
				// Same part-percent scheme as attack, then the anger percent and speedScale_,
				// rounded up.
				float num = (float)base.speed * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.speed - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.speed * 0.01f;
					num *= num2;
				}
				num *= this.speedScale_;
				return Mathf.CeilToInt(num);
			}
		}

		public override int heal
		{
			get
			{
				// Heal gets no part factor, only the anger percent.
				float num = (float)base.heal;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.heal * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int fire
		{
			get
			{
				// Integer math that truncates: base 55 with one part at 110 gives 6050 / 100 = 60.
				// Element values ignore anger.
				int num = base.fire * (100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.fire - 100)) / 100;
				return num;
			}
		}

		public override int water
		{
			get
			{
				int num = base.water * (100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.water - 100)) / 100;
				return num;
			}
		}

		public override int wind
		{
			get
			{
				int num = base.wind * (100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.wind - 100)) / 100;
				return num;
			}
		}

		public override int light
		{
			get
			{
				int num = base.light * (100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.light - 100)) / 100;
				return num;
			}
		}

		public override int dark
		{
			get
			{
				int num = base.dark * (100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.dark - 100)) / 100;
				return num;
			}
		}

		public override int none
		{
			get
			{
				int num = base.none * (100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.none - 100)) / 100;
				return num;
			}
		}

		public override int fireResistance
		{
			get
			{
				// Resistances scale by parts in float, then by the anger percent, then round up:
				// base 40 with a part at 125 gives 50, and an anger value of 80 gives 40.
				float num = (float)base.fireResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistFire - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistFire * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int waterResistance
		{
			get
			{
				float num = (float)base.waterResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistWater - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistWater * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int windResistance
		{
			get
			{
				float num = (float)base.windResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistWind - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistWind * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int lightResistance
		{
			get
			{
				float num = (float)base.lightResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistLight - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistLight * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int darkResistance
		{
			get
			{
				float num = (float)base.darkResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistDark - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistDark * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int noneResistance
		{
			get
			{
				float num = (float)base.noneResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistNone - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistNone * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int slashResistance
		{
			get
			{
				// The physical resistances follow the same part, anger and round-up pattern as the
				// element resistances.
				float num = (float)base.slashResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistSlash - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistSlash * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int hitResistance
		{
			get
			{
				float num = (float)base.hitResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistHit - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistHit * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}

		public override int pierceResistance
		{
			get
			{
				// Pierce uses resistPierce from each part and from the anger set.
				float num = (float)base.pierceResistance * (float)(100 + CommonParameter.sum<EnemyPart>(this.parts_, (EnemyPart o) => o.data.resistPierce - 100)) / 100.0f;
				if (this.isAnger_)
				{
					float num2 = (float)this.angerSet.resistPierce * 0.01f;
					num *= num2;
				}
				return Mathf.CeilToInt(num);
			}
		}
	}
}
