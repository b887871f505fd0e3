/*
 * Builds a battle character from master doll data looked up by unit id, either fresh, as a copy of
 * another instance or from a key/value record, and derives all its combat numbers on demand. Every
 * constructor assigns the weapons before calling onSetup, because onSetup ends by filling hp_ from
 * maxHP, which reads both weapon slots; onSetup also reloads the doll data, builds the Level from
 * the rarity's experience table and applies experience_. Most stat getters layer the same way:
 * base stat, then an extend bonus scaled by extend_ and rarity, then the main weapon, then the sub
 * weapon at subWeaponScale_, then a passive multiplier. The rest turns doll and weapon ids into
 * animation, effect and texture names.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using game.data;
using game.common;
using static game.common.AsyncLoader;
using System.Collections.ObjectModel;

namespace game.character
{
	/// <summary>
	/// 精霊キャラクター格納クラス.
	/// 
	/// </summary>
	public class Kajitama : Character
	{
		/// <summary>
		/// Fresh unit with no extend level and the default weapon; experience_ keeps its default of
		/// 0, so onSetup starts the Level with no experience.
		/// </summary>
		public Kajitama( int unitId )
		{
			unitId_ = unitId;

			// The master dictionary indexer throws KeyNotFoundException for an unknown unitId, so
			// the id must exist in master data.
			DollData data = MasterParam.instance().GetMasterDollData()[unitId_];
			extend_ = 0;
			setData( data );

			character_ = data.name_;

			// scale_ is stored as a percentage: a value of 120 gives a baseScale of 1.2.
			baseScale = data.scale_ * 0.01f;
			specialRaito = 0;

			weapon_    = new DefaultWeapon( this );
			weaponSub_ = null;

			// Must run last: it reads unitId_, experience_ and both weapon slots set above.
			onSetup();
		}

		/// <summary>
		/// Same as the single-argument constructor but also records the instance id.
		/// </summary>
		public Kajitama( long id, int unitId )
		{
			this.id = id;
			unitId_ = unitId;

			DollData data = MasterParam.instance().GetMasterDollData()[unitId_];
			
			extend_ = 0;
			setData( data );

			character_ = data.name_;		
			
			baseScale = data.scale_ * 0.01f;
			specialRaito = 0;

			weapon_    = new DefaultWeapon( this );
			weaponSub_ = null;

			experience_ = 0;

			onSetup();
		}

		/// <summary> 
        /// 
        /// copy constructor
        /// 
        /// </summary>
		public Kajitama( Kajitama kajitama )
		{
			// The id is not copied, and the main weapon below is the same Weapon reference as the
			// source's, not a new one; the sub weapon is always dropped.
			unitId_ = kajitama.unitId_;


			DollData data = MasterParam.instance().GetMasterDollData()[unitId_];
			
			extend_ = kajitama.extend_;
			setData( data );
			
			character_ = data.name_;		
			
			baseScale = data.scale_ * 0.01f;
			specialRaito = 0;
			
			weapon_    = kajitama.weapon;
			weaponSub_ = null;

			experience_ = 0;

			// onSetup builds a new Level with experience_ = 0; the source's experience can only be
			// applied after that Level exists.
			onSetup();


			level.setExperience( kajitama.level.totalExperience );
		}

		/// <summary>
		/// Each entry is unboxed with an exact cast, so "id", "ew1", "ew2" and "exp" must hold
		/// boxed longs, "sid" and "e" boxed ints and "fav" a boxed bool; any other boxed type
		/// throws InvalidCastException and a missing key throws KeyNotFoundException.
		/// </summary>
		public Kajitama( System.Collections.Generic.Dictionary<string, System.Object> data )
		{
			id       = (long)data                 ["id"];
			unitId_  = (int)data				  ["sid"];
			extend_  = (int)data				  ["e"];
			isFavorite =(bool)data				  ["fav"];

			DollData dollData = MasterParam.instance().GetMasterDollData()[unitId_];

			// Here setData is not called before onSetup; onSetup performs it, so only the local
			// dollData may be read until then.
			baseScale = dollData.scale_ * 0.01f;
			specialRaito = 0;

			character_ = dollData.name_;

			// An ew1 of 0 means no equipped weapon; an id not found in the player's weapon list
			// also falls back to the default weapon, so weapon_ is never null after this block.
			long weaponId = (long)data["ew1"];
			if( weaponId == 0 )
			{
				weapon_ = new DefaultWeapon( this );
			}
			else
			{
				var weapons = PlayerParam.instance().GetWeapons();
				weapon_ = weapons.Find( o => o.id == weaponId ) ?? new DefaultWeapon( this );
			}
			if( !weapon_.isDefaultWeapon )
			{
				// Only real weapons are checked against the doll's preferred weapon type.
				weapon_.cheakIsStorong( dollData.weaponTypeId_ );
			}


			// Unlike the main slot, an ew2 id that is not found leaves the sub weapon null rather
			// than falling back to a default.
			long weaponSubId = (long)data["ew2"];
			if( weaponSubId == 0 )
			{
				weaponSub_ = null;
			}
			else
			{
				var weapons = PlayerParam.instance().GetWeapons(); 
				weaponSub_ = weapons.Find( o => o.id == weaponSubId );
			}

			experience_ = (long)data["exp"];

			onSetup();
		}

		/// <summary>
		/// Replaces the tracked current-HP value with a new one starting at hp; life exposes it.
		/// </summary>
		protected void setHP( int hp )
		{
			if( hp_ != null)
			{
				hp_ = null;
			}

			hp_ = new ParameterValue<int, IntBasicArithmetic>( hp );
		}

		/// <summary>
		/// Skipped entirely when MasterParam has no instance, leaving level and hp_ unset.
		/// </summary>
		protected override void onSetup()
		{
			int unitId = unitId_;
			if( MasterParam.instance() != null )
			{
				DollData data;
				MasterParam.instance().GetMasterDollData().TryGetValue( unitId, out data );
				setData( data );

				DollData dollData = MasterParam.instance().GetMasterDollData()[unitId_];

				ExperienceTables table =  ExperienceTables.instance();
				// rare_ must be at least 1: it selects unitRares[rare_ - 1], and rare_ = 3 reads
				// the third table.
				setLevel(new game.common.Level( table.unitRares[ dollData.rare_ - 1 ] ));
				
				level.setExperience( experience_ );

				// Current HP starts full, at the weapon- and passive-adjusted maximum.
				setHP( maxHP );
			}
		}

		public game.common.ParameterValue<int, IntBasicArithmetic> life
		{
			get{ return hp_; }
		}

		public string name
		{
			get{ return this.data.name_;}
		}

		public Weapon weapon
		{
			get{ return weapon_;}
		}

		/// <summary>
		/// Id 0 or an id missing from the player's weapons both equip a DefaultWeapon. Unlike the
		/// Weapon overload, no cheakIsStorong call happens here, and neither overload recomputes
		/// hp_.
		/// </summary>
		public void equipWeapon( long weaponID )
		{
			if( weaponID == 0 )
			{
				weapon_ = new DefaultWeapon( this );
			}
			else
			{
				weapon_ = PlayerParam.instance().GetWeapons().Find( o => o.id == weaponID ) ?? new DefaultWeapon( this );
			}
		}

		/// <summary>
		/// weapon must not be null, since isDefaultWeapon is read right away.
		/// </summary>
		public void equipWeapon( Weapon weapon )
		{
			weapon_ = weapon;
			if( !weapon_.isDefaultWeapon )
			{
				weapon_.cheakIsStorong( data.weaponTypeId_ );
			}
		}

		public Weapon weaponSub
		{
			get{ return weaponSub_; }
		}

		/// <summary>
		/// Id 0 or an unknown id both leave the sub slot empty.
		/// </summary>
		public void equipWeaponSub( long weaponSubID )
		{
			if( weaponSubID == 0 )
			{
				weaponSub_ = null;
			}
			else
			{
				weaponSub_ = PlayerParam.instance().GetWeapons().Find( o => o.id == weaponSubID );
			}
		}

		public void equipWeaponSub( Weapon weaponSub )
		{
			weaponSub_ = weaponSub;
		}

		/// <summary>
		/// An evolutionUnitId_ of -1 means no evolution and nothing changes. Otherwise the unit
		/// switches to the evolved doll's id and data and gets a new Level from the evolved
		/// rarity's table; no experience is applied to that Level here and hp_ is left as it was.
		/// </summary>
		public void setupEvolution()
		{
			if( data.evolutionUnitId_ != -1 )
			{
				unitId_ = data.evolutionUnitId_;

				DollData dollData;
				MasterParam.instance().GetMasterDollData().TryGetValue( unitId_, out dollData );
				setData( dollData );

				ReadOnlyCollection<long> exps = ExperienceTables.instance().unitRares[ dollData.rare_ - 1 ];
				setLevel( new game.common.Level( exps ) );
			}
		}

		/// <summary>
		/// With extend_ = 5 the result is the doll name followed by "+5"; with 0 it is the plain
		/// name.
		/// </summary>
		public string getName()
		{
			var text = this.data.name_;
			if( extend_ > 0 )
			{
				text = text + "+" + extend_;
			}
			return text;
		}
		
		/// <summary>
		/// HpのMax値
		/// </summary>
		public override int maxHP{
			// Example: hp 927, main weapon hp 100 and a sub weapon maxHP of 61 give 927 + 100 +
			// ceil(61 * 0.5) = 1058; with passiveHpScale_ 1.2 that becomes ceil(1269.6) = 1270.
			get
			{ 
				var hp = this.hp;
				
				if( weapon_ != null )
				{
					hp = hp + weapon_.hp;
				}

				if( weaponSub_ != null )
				{
					hp = hp + Mathf.CeilToInt( weaponSub_.maxHP * subWeaponScale_ );
				}

				return Mathf.CeilToInt( hp * passiveHpScale_ );
			}
		}

		/// <summary>
		/// Unit HP without weapons: the base maximum plus the extend bonus.
		/// </summary>
		public int hp
		{ 
			get
			{ 
				return base.maxHP + extendHp;
			}
		}

		/// <summary>
		/// The extend bonus cap is half the doll's max HP divided by rarity: maxHitPoint_ 1000 at
		/// rare_ 2 gives ceil(1000 * 0.25) = 250.
		/// </summary>
		public int extendMaxHp
		{
			get
			{
				float extend_max_hp = data.maxHitPoint_ * ( 0.5f / data.rare_ );
				return Mathf.CeilToInt( extend_max_hp );
			}
		}

		public int extendHp
		{
			get
			{
				// Grows linearly with extend_ and reaches about the full cap at extend_ 99; with a
				// cap of 250 and extend_ 50 it is 250 * 0.505 = 126.3, rounded up to 127.
				float extend_hp = extendMaxHp * ( ((float)extend_) * 1.010101f * 0.01f ); //(extend_ / extend_max)
				return Mathf.CeilToInt( extend_hp );
			}
		}


		/// <summary>
		/// weapon_ is read without a null check here, as in speed, heal, weight and the element
		/// getters, so a weapon must always be equipped.
		/// </summary>
		public override int attack
		{
			get
			{ 
				var attack = unitAttack + weapon_.attack; 

				if( weaponSub_ != null )
				{
					attack = attack + Mathf.CeilToInt( weaponSub_.attack * subWeaponScale_ );
				}
				return Mathf.CeilToInt( attack * passiveAttackScale_ );
			}
		}

		// キャラクタの攻撃力（武器の効果を含まない）
		public int unitAttack
		{
			get
			{ 
				var attack = base.attack + extendAttack;	
				return attack;
			}
		}

		public int extendMaxAttack
		{
			get
			{
				// Same cap rule as HP: half the doll's max attack divided by rarity, rounded up.
				float extend_max_attack = this.data.maxAttack_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_attack );
			}
		}

		
		public int extendAttack
		{
			get
			{

				// Written as cap minus cap * (r - 1)^2 with r about extend_ / 99, so it rises
				// quickly at first and flattens near the cap: 0 at extend_ 0, about the full cap
				// at 99. With a cap of 200 and extend_ 50, r - 1 is about -0.495, giving roughly
				// 151.0, which CeilToInt lifts to 152.
				float extend_attack = extendMaxAttack - ( extendMaxAttack * 
				                                         ( ((float)extend_) * 1.010101f * 0.01f - 1 ) * ( ((float)extend_) * 1.010101f * 0.01f - 1 ) );

				return Mathf.CeilToInt( extend_attack );
			}
		}

		
		
		/// <summary>
		/// Same layering as attack, but scaled by the passive speed multiplier.
		/// </summary>
		public override int speed
		{
			get
			{
				var speed = unitSpeed + weapon_.speed;

				if( weaponSub_ != null )
				{
					speed = speed + Mathf.CeilToInt( weaponSub_.speed * subWeaponScale_ );
				}
				
				return Mathf.CeilToInt( speed * passiveSpeedScale );
			}
		}

		// キャラクタの速さ（武器の効果を含まない）
		public int unitSpeed
		{
			get
			{
				var speed = base.speed + extendSpeed;				
				return speed;
			}
		}

		public int extendMaxSpeed
		{
			get
			{
				float extend_max_speed = this.data.maxSpeed_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_speed );
			}
		}
		
		public int extendSpeed
		{
			get
			{				
				// Linear like extendHp rather than curved like extendAttack.
				float extend_speed = extendMaxSpeed * ( ( (float)extend_ ) * 1.010101f * 0.01f ); //(extend_ / extend_max) 
				return Mathf.CeilToInt( extend_speed );
			}
		}

		/// <summary>
		/// Heal also applies speedBlowHealValue_, which clearBlowStatus resets to 1.
		/// </summary>
		public override int heal
		{
			get
			{
				int heal = unitHeal + weapon_.heal;

				if( weaponSub_ != null )
				{
					heal = heal + Mathf.CeilToInt( weaponSub_.heal * subWeaponScale_ );
				}
				return Mathf.CeilToInt( heal * speedBlowHealValue_ * passiveHealScale_ );
			}
		}
		
		// キャラクタの回復力（武器の効果を含まない）
		public int unitHeal
		{
			get
			{ 
				var heal = base.heal + extendHeal;
				return heal;
			}
		}
		
		public int extendMaxHeal
		{
			get
			{
				float extend_max_heal = this.data.maxHeal_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_heal );
			}
		}

		public int extendHeal
		{
			get
			{		
				// Same curve as extendAttack: full cap at about extend_ 99, zero at 0.
				float extend_heal = extendMaxHeal - ( extendMaxHeal * 
				                                     ( ((float)extend_) * 1.010101f * 0.01f - 1 ) * ( ((float)extend_) * 1.010101f * 0.01f - 1 ) );
				return Mathf.CeilToInt( extend_heal );
			}
		}

		public float passiveHpScale
		{
			get{ return passiveHpScale_; }
			set{ passiveHpScale_ = value; }
		}

		public float passiveAttackScale
		{
			get{ return passiveAttackScale_; }
			set{ passiveAttackScale_ = value;}
		}

		public float passiveSpeedScale
		{
			get{ return passiveSpeedScale_; }
			set{ passiveSpeedScale_ = value;}
		}

		public float passiveHealScale
		{
			get{ return passiveHealScale_; }
			set{ passiveHealScale_ = value; }
		}

		/// <summary>
		/// Defaults to true; nothing else in this class reads it.
		/// </summary>
		public bool isMainUnit{ get{ return isMainUnit_; } set{ isMainUnit_ = value; } }

		/// <summary>
		/// Writing extend does not refresh hp_; the derived stats change on their next read.
		/// </summary>
		public int extend
		{
			get{ return extend_; }
			set{ extend_ = value; }
		}

		public float specialRaito
		{
			get;
			set;
		}

		public float speedBlowMultiplicationValue
		{
			get{ return speedBlowMultiplicationValue_; }
			set{ speedBlowMultiplicationValue_ = value; }
		}

		public float speedBlowHealValue
		{
			get{ return speedBlowHealValue_; }
			set{ speedBlowHealValue_ = value; }
		}

		/// <summary>
		/// 重さ
		/// </summary>
		public override int weight{
			// Weight adds the weapons' speed values, the sub weapon at full value rather than
			// scaled, clamps a negative sum to 0, then applies the passive speed multiplier.
			get
			{
				var weight = base.weight + weapon_.speed;

				if( weaponSub_ != null )
				{
					weight = weight + weaponSub_.speed;
				}

				if( weight <= 0 )
				{
					weight = 0;
				}

				return Mathf.CeilToInt( weight * passiveSpeedScale_ ); 
			}
		}

		/// <summary>
		/// All six element getters follow this pattern and share passiveAttackScale_ as their
		/// multiplier.
		/// </summary>
		public override int fire
		{
			get
			{ 
				var fire = base.fire + extendFire + weapon_.fire; 

				if( weaponSub_ != null )
				{
					fire = fire + Mathf.CeilToInt( weaponSub_.fire * subWeaponScale_ );
				}
				return Mathf.CeilToInt( fire * passiveAttackScale_ ); 
			}
		}

		public int extendMaxFire
		{
			get
			{
				float extend_max_fire = this.data.maxFire_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_fire );
			}
		}
		
		public int extendFire
		{
			get
			{						
				// Same curve as extendAttack, using the doll's max fire value.
				float extend_fire = extendMaxFire - ( extendMaxFire * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) ) ;
				return Mathf.CeilToInt( extend_fire );
			}
		}

		public override int water
		{ 
			get
			{ 
				var water = base.water + extendWater + weapon_.water; 

				if( weaponSub_ != null )
				{
					water = water + Mathf.CeilToInt( weaponSub_.water * subWeaponScale_ );
				}
				return Mathf.CeilToInt( water * passiveAttackScale_ ); 
			}
		}
		
		public int extendMaxWater
		{
			get
			{
				float extend_max_water = this.data.maxWater_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_water );
			}
		}
		
		public int extendWater
		{
			get
			{				
				// Same curve, using the doll's max water value.
				float extend_water = extendMaxWater - ( extendMaxWater * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) );
				return Mathf.CeilToInt( extend_water );
			}
		}

		public override int wind{ 
			get
			{ 
				var wind = base.wind + extendWind + weapon_.wind; 

				if( weaponSub_ != null )
				{
					wind = wind + Mathf.CeilToInt( weaponSub_.wind * subWeaponScale_ );
				}
				return Mathf.CeilToInt( wind * passiveAttackScale_ ); 
			}
		}
		
		public int extendMaxWind
		{
			get
			{
				float extend_max_wind	= this.data.maxWind_ * ( 0.5f / this.data.rare_ );  
				return Mathf.CeilToInt( extend_max_wind );
			}
		}
		
		public int extendWind
		{
			get
			{				
				// Same curve, using the doll's max wind value.
				float extend_wind = extendMaxWind - ( extendMaxWind * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) );
				return Mathf.CeilToInt( extend_wind );
			}
		}

		public override int light{ 
			get
			{ 
				var light = base.light + extendLight + weapon_.light; 

				if( weaponSub_ != null )
				{
					light = light + Mathf.CeilToInt( weaponSub_.light * subWeaponScale_ );
				}
				
				return Mathf.CeilToInt( light * passiveAttackScale_ );
			}
		}
		
		public int extendMaxLight
		{
			get
			{
				float extend_max_light = this.data.maxLight_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_light );
			}
		}

		public int extendLight
		{
			get
			{				
				// Same curve, using the doll's max light value.
				float extend_light = extendMaxLight - ( extendMaxLight * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) );
				return Mathf.CeilToInt( extend_light );
			}
		}

		public override int dark{ 
			get
			{ 
				var dark = base.dark + extendDark + weapon_.dark; 

				if( weaponSub_ != null )
				{
					dark = dark + Mathf.CeilToInt( weaponSub_.dark * subWeaponScale_ );
				}
				return Mathf.CeilToInt( dark * passiveAttackScale_ ); 
			}
		}
		
		public int extendMaxDark
		{
			get
			{
				float extend_max_dark = this.data.maxDark_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_dark );
			}
		}
		
		public int extendDark
		{
			get
			{
				// Same curve, using the doll's max dark value.
				float extend_dark = extendMaxDark - ( extendMaxDark * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) );
				return Mathf.CeilToInt( extend_dark );
			}
		}

		public override int none{ 
			get
			{ 
				var none = base.none + extendNone + weapon_.none; 

				if( weaponSub_ != null )
				{
					none = none + Mathf.CeilToInt( weaponSub_.none * subWeaponScale_ );
				}
				return Mathf.CeilToInt( none * passiveAttackScale_ ); 
			}
		}
		
		public int extendMaxNone
		{
			get
			{
				float extend_max_none = this.data.maxNone_ * ( 0.5f / this.data.rare_ );
				return Mathf.CeilToInt( extend_max_none );
			}
		}
		
		public int extendNone
		{
			get
			{
				// Same curve, using the doll's max none value.
				float extend_none = extendMaxNone - ( extendMaxNone * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) * ( ( (float)extend_ ) * 1.010101f * 0.01f - 1 ) );
				return Mathf.CeilToInt( extend_none );
			}
		}

		/// <summary>
		/// The main weapon's value acts as a percentage of the unit's resistance with integer
		/// division: 50 * 80 / 100 = 40, and a fractional result is truncated. The sub weapon does
		/// not take part.
		/// </summary>
		public override int fireResistance
		{
			get
			{
				return base.fireResistance * weapon.fireResistance / 100;
			}
		}
		
		public override int waterResistance
		{
			get
			{
				return base.waterResistance * weapon.waterResistance/ 100;
			}
		}
		
		public override int windResistance
		{
			get
			{
				return base.windResistance * weapon.windResistance/ 100;
			}
		}
		
		public override int lightResistance
		{
			get
			{
				return base.lightResistance * weapon.lightResistance/ 100;
			}
		}
		
		public override int darkResistance
		{
			get
			{
				return base.darkResistance * weapon.darkResistance/ 100;
			}
		}
		
		public override int noneResistance
		{
			get
			{
				return base.noneResistance * weapon.noneResistance/ 100;
			}
		}

		public override int slashResistance
		{
			get
			{
				return base.slashResistance * weapon.slashResistance/ 100;
			}
		}
		
		public override int hitResistance
		{
			get
			{
				return base.hitResistance * weapon.hitResistance/ 100;
			}
		}
		
		public override int pierceResistance
		{
			get
			{
				return base.pierceResistance * weapon.pierceResistance/ 100;
			}
		}

		/// <summary>
		/// Returns the type's default value when the doll's skill id has no master entry.
		/// </summary>
		public ActiveSkillData activeSkill
		{
			get
			{
				ActiveSkillData asd;
				if( !MasterParam.instance().GetMasterActiveSkillData().TryGetValue( data.activeSkillId_, out asd ))
				{
					MasterParam.instance().GetMasterActiveSkillData().TryGetValue( data.activeSkillId_, out asd );
				}

				return asd;
			}
		}

		public PassiveSkillData passiveSkill
		{
			get
			{
				PassiveSkillData psd;
				if( !MasterParam.instance().GetMasterPassiveSkillData().TryGetValue( data.passiveSkillId_, out psd ) )
				{
					MasterParam.instance().GetMasterPassiveSkillData().TryGetValue( data.passiveSkillId_, out psd );
				}
				
				return psd;
			}
		}

		/// <summary>
		/// Keyed on the main weapon's data, not on the doll; an unknown id yields the type's
		/// default value.
		/// </summary>
		public SpecialBlowData specialBlow
		{
			get
			{
				SpecialBlowData sbd;
				if( !MasterParam.instance().GetMasterSpecialBlowData().TryGetValue( weapon.data.specialBlowId_, out sbd ) )
				{
					MasterParam.instance().GetMasterSpecialBlowData().TryGetValue( weapon.data.specialBlowId_, out sbd );
				}
				return sbd;
			}
		}

		/// <summary>
		/// Same lookup, keyed on the weapon's breakBlowId.
		/// </summary>
		public SpecialBlowData breakBlow
		{
			get
			{
				SpecialBlowData sbd;
				if( !MasterParam.instance().GetMasterSpecialBlowData().TryGetValue( weapon.breakBlowId, out sbd ) )
				{
					MasterParam.instance().GetMasterSpecialBlowData().TryGetValue( weapon.breakBlowId, out sbd );
				}
				return sbd;
			}
		}

		public int calculateWeaponAttack( WeaponKind kind )
		{
			// A matching kind gives 1.5 times attack with integer math: attack 101 becomes 15150 /
			// 100 = 151.
			return kind == weapon_.weaponKind ? attack * 150 / 100 : attack; 
		}

		public override string ToString ()
		{
			// Argument {19} is the current level and {20} the weapon id, or the text
			// default-weapon when a DefaultWeapon is equipped.
			return string.Format ("{0}/{19}({20}):\r\nattack={1}({2}-{3})\r\ndeffence={4}({5}-{6})\r\nhp={7}({8}-{9})\r\nweapon-attack={10}({11}-{12})\r\nweapon-deffence={13}({14}-{15})\r\nweapon-hp={16}({17}-{18})", 
			                      name, attack, data.attack_, data.maxAttack_, deffence, data.defense_, data.maxDefense_, hp, data.hitPoint_, data.maxHitPoint_, weapon.attack, weapon.data.attack_, weapon.data.maxAttack_, 
			                      weapon.deffence, weapon.data.defense_, weapon.data.maxDefense_, weapon.hp, weapon.data.hitPoint_, weapon.data.maxHitPoint_, level.level, weapon.GetType() == typeof(DefaultWeapon)? "default-weapon" : weapon.id.ToString() );
		}

		
		/// <summary>
		/// uid must already name a texture known to TextureHolder; the icon is cut from the 127 by
		/// 127 region at (895, 385) of that texture.
		/// </summary>
		public override void setNoticeIcon( UI2DSprite sprites, Sprite[] weaponIcons ) //weaponIcons[index_ + rare_with_offset_index]
		{
			GameObject defaultIcon = sprites.transform.parent.transform.FindChild("ui_b_front_attacker_icon").gameObject;
			defaultIcon.SetActive( false );
			
			string fid = data.id_.ToString();
			int fill_number = 4 - fid.ToString().Length;
			for(var num = 0; num < fill_number; num++){
				fid = "0"+fid;
			}


			
			iconSprite_ = Sprite.Create( TextureHolder.instance().find(uid), new Rect( 895, 385, 127, 127 ), Vector2.zero );
			sprites.sprite2D = iconSprite_;
			sprites.enabled = true;

			
			int index_ = (int) (this.weapon.weaponCategory);
			// Icons are laid out six per weapon category, one per rarity: category 2 at rare_ 3
			// selects cell 14, so weaponIcons needs enough entries for every category.
			int cell = index_ * 6 + data.rare_ - 1;
			UI2DSprite weaponIcon = ((Transform)sprites.transform.FindChild("d_icon_zan_sr")).GetComponent<UI2DSprite>();
			weaponIcon.sprite2D = weaponIcons[cell];
			weaponIcon.enabled = true;;
		}

		private static Sprite LoadSprite(string fileName, string spriteName) 
		{
			Sprite[] sprites = Resources.LoadAll<Sprite>(fileName);
			return Array.Find(sprites, (Sprite sprite) =>
		   {
				return sprite.name.Equals(spriteName);
			});
		}

		/// <summary>
		/// Holy maps to light and none maps to zero; any unlisted element also falls back to light.
		/// </summary>
		public string getElementText()
		{
			switch( element )
			{
			case Element.kHoly:
				{
					return "light";
				}
			case Element.kWater:
				{
					return "water";
				}
			case Element.kWind:
				{
					return "wind";
				}
			case Element.kFire:
				{
					return "fire";
				}
			case Element.kDark:
				{
					return "dark";
				}
			case Element.kNone:
				{
					return "zero";
				}
			default:
				{
					return "light";
				}
			}
		}

		public override string getWaitMotion()
		{
			var motionTypeId = data.motionType_.ToString();
			// Ids below 10 are padded to two digits: motionType_ 3 with weapon type 12 gives
			// b03_w12_wait_ssa. Larger ids are used as they are.
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;
			
			var weaponTypeId = weapon_.data.weaponTypeId_.ToString();
			if( weaponTypeId.Length == 1 ) weaponTypeId = "0" + weaponTypeId;

			var text = "b" + motionTypeId + "_w" + weaponTypeId + "_wait_ssa";

			return text;
		}

		public string getFlatMotion()
		{
			var text = "b01_w00_flat_ssa";
			
			return text;
		}

		public override string getAttackMotion( Boolean isCritical )
		{
			var attack_type = string.Empty;

			if( !isCritical ) {
				attack_type = "attack";
			} else {
				attack_type = "sp";
			}

			// The category number is shifted by one and written after a literal 0: category value
			// 0 gives wtype_01_attack_ssa, and a critical hit uses sp instead of attack.
			return "wtype_0" + (WeaponCategoryOperator.toInt( weapon_.weaponCategory ) + 1) + "_" + attack_type + "_ssa" ;
		}

		/// <summary>
		/// 通常攻撃,特殊攻撃,アクティブスキルの時のモーション取得 type_ 通常 : 0, 特殊 : 1, スキル : 2
		/// </summary>
		public override string getAttackMotion( int type )
		{	//キャラ差分
			var motionTypeId = data.motionType_.ToString();
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;
			
			var weaponTypeId = weapon_.data.weaponTypeId_.ToString();
			if( weaponTypeId.Length == 1 ) weaponTypeId = "0" + weaponTypeId;

			var attack_type = string.Empty;

			// A type other than 0 to 3 leaves attack_type empty and yields a name such as
			// b03_w12__normal_ssa.
			if( type == 0 ) {
				attack_type = "attack";
			} else if( type == 1 ) {
				attack_type = "sp";
			} else if( type == 2 ) {
				attack_type = "askill";
			} else if( type == 3 ) {
				attack_type = "cr";
			}

			var text = "b" + motionTypeId + "_w" + weaponTypeId + "_" + attack_type + "_";
			text += "normal";

			text += "_ssa";
			return text;
		}

		public string getStepMotion()
		{
			var motionTypeId = data.motionType_.ToString();
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;
			
			var weaponTypeId = weapon_.data.weaponTypeId_.ToString();
			if( weaponTypeId.Length == 1 ) weaponTypeId = "0" + weaponTypeId;

			var text = "b" + motionTypeId + "_w" + weaponTypeId + "_step_ssa";
			
			return text;
		}

		public string getRunMotion()
		{
			var motionTypeId = data.motionType_.ToString();
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;

			// Run, win and lose motions always use weapon slot w00, whatever is equipped.
			var text = "b" + motionTypeId + "_w00_run_ssa";
			
			return text;
		}

		public string getWinMotion()
		{
			var motionTypeId = data.motionType_.ToString();
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;

			var text = "b" + motionTypeId + "_w00_win_ssa";
			
			return text;
		}

		public string getLoseMotion()
		{
			var motionTypeId = data.motionType_.ToString();
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;

			var text = "b" + motionTypeId + "_w00_lose_ssa";
			
			return text;
		}

		public string getLoseLoopMotion()
		{
			var motionTypeId = data.motionType_.ToString();
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;
			
			var text = "b" + motionTypeId + "_w00_lose_loop_ssa";

			return text;
		}

		public string getAttackEffect()
		{
			var type = string.Empty;

			// A category other than these three leaves type empty, producing names such as
			// hit__fire_ssa.
			if( weapon_.weaponCategory == WeaponCategory.kSlash )
			{
				type = "sword";
			}
			else if( weapon_.weaponCategory == WeaponCategory.kPierce )
			{
				type = "totu";
			}
			else if( weapon_.weaponCategory == WeaponCategory.kHit )
			{
				type = "dageki";
			}

			return "hit_" + type + "_" + getElementText() + "_ssa";
		}

		public override string getDamageMotion()
		{
			var motionTypeId = data.motionType_.ToString();
			if( motionTypeId.Length == 1 ) motionTypeId = "0" + motionTypeId;
			
			var weaponTypeId = weapon_.data.weaponTypeId_.ToString();
			if( weaponTypeId.Length == 1 ) weaponTypeId = "0" + weaponTypeId;
			
			return "b" + motionTypeId + "_w" + weaponTypeId + "_damage_ssa";
		}

		public string getChainCutinEffect()
		{
			var type = string.Empty;
			
			if( weapon_.weaponCategory == WeaponCategory.kSlash )
			{
				type = "slash";
			}
			else if( weapon_.weaponCategory == WeaponCategory.kPierce )
			{
				type = "pierce";
			}
			else if( weapon_.weaponCategory == WeaponCategory.kHit )
			{
				type = "hit";
			}

			var text = "cutin_eye_" + type + "_ssa";

			return text;
		}

		public string getBodyCutinEffect()
		{
			var text = "cutin_all_normal_ssa";
			
			return text;
		}

		public override string getCutinEffect()
		{
			// Holy units use their own cutin; every other element shares one name.
			if( element == Element.kHoly )
			{
				return "cutin_mikotama_0001_ssa";
			}
			else
			{
				return "kajitama_cutin_ssa";
			}
		}

		public override string getSpecialAttackMotion()
		{
			if( element == Element.kHoly )
			{
				return "mikotama_0001_attack3_ssa";
			}
			else
			{
				return "kajitama_attack3_ssa";
			}
		}

		public override void AddPackedTextureRule( List<TexturePack.Rule> rules )
		{
			// The {0:0000} format pads to four digits, so id 12 becomes 0012; weapon textures
			// below are padded to five.
			var upid = string.Format( "{0:0000}", data.id_ );
			var upTextureId = string.Format( "{0:0000}", data.texture_ );

			// Each rule pairs a texture path with an offset inside the packed texture; the body
			// starts at the origin and the weapon at (0, 512).
			var doll = "textures/chara/doll_ss/doll_"+upTextureId+"_b01";
			rules.Add( new TexturePack.Rule( doll,0,0 ));

			var weapon = "textures/chara/" + string.Format( "weapon/weapon_{0:00000}", weapon_.data.texture_ );
			rules.Add( new TexturePack.Rule( weapon,0,512 ));

			var unitCutIn = "textures/chara/doll_cutin/doll_" + upid + "_cutin";
			rules.Add( new TexturePack.Rule( unitCutIn,512,0 ));

			var eyeCutIn = "textures/chara/doll_eyecutin/doll_" + upid + "_eyecutin";
			rules.Add( new TexturePack.Rule( eyeCutIn,512,646 ));

			var icon = "textures/chara/doll_icon/doll_" + upid + "_icon";
			rules.Add( new TexturePack.Rule( icon,895,512 ));
		}

		public void AddAdventureTextureRule( List<TexturePack.Rule> rules )
		{
			var upid = string.Format( "{0:0000}", data.id_ );
			var upTextureId = string.Format( "{0:0000}", data.texture_ );
			
			var doll = "textures/chara/doll_ss/doll_"+upTextureId+"_b01";
			rules.Add( new TexturePack.Rule( doll,0,0 ));
		}

		public void AddPackedTipsTexture( List<TexturePack.Rule> rules )
		{
			var upid = string.Format( "{0:0000}", data.id_ );
			var upTextureId = string.Format( "{0:0000}", data.texture_ );
			
			var doll = "textures/chara/doll_ss/doll_"+upTextureId+"_b01";
			rules.Add( new TexturePack.Rule( doll,0,0 ));
			
			var unitCutIn = "textures/chara/doll_cutin/doll_" + upid + "_cutin";
			rules.Add( new TexturePack.Rule( unitCutIn,512,0 ));
			
			var weapon = "textures/chara/" + string.Format( "weapon/weapon_{0:00000}", weapon_.data.texture_ );
			rules.Add( new TexturePack.Rule( weapon,0,512 ));

		}

		public void AddPackedGachaTextureRule( List<TexturePack.Rule> rules )
		{
			var upid = string.Format( "{0:0000}", data.id_ );
			var upTextureId = string.Format( "{0:0000}", data.texture_ );
			
			var doll = "textures/chara/doll_ss/doll_"+upTextureId+"_b01";
			rules.Add( new TexturePack.Rule( doll,0,0 ));
			
			var weapon = "textures/chara/" + string.Format( "weapon/weapon_{0:00000}", weapon_.data.texture_ );
			rules.Add( new TexturePack.Rule( weapon,0,512 ));
		}

		/// <summary>
		/// Uses only the ids passed in, not this unit's doll or weapon.
		/// </summary>
		public void AddPackedEnemyTextureRule( List<TexturePack.Rule> rules, int unitId, int weaponId )
		{
			var upTextureId = string.Format( "{0:0000}", unitId );
			
			var enemy = "textures/chara/enemy/enemy_"+upTextureId+"_n";
			rules.Add( new TexturePack.Rule( enemy,0,0 ));
			
			var weapon = "textures/chara/" + string.Format( "weapon/weapon_{0:00000}", weaponId );
			rules.Add( new TexturePack.Rule( weapon,0,512 ));
		}

		#region PROPERTY
		public string uid
		{
			get;
			set;
		}
		#endregion

		#region accessor
		public bool isDead
		{
			get{ return isDead_; }
		}

		public UnityEngine.Sprite iconSprite
		{
			get{ return iconSprite_; }
		}
		#endregion

		/// <summary>
		/// Resets every passive multiplier to 1 and the special ratio to 0, then also clears the
		/// blow state.
		/// </summary>
		public override void clearStatus()
		{
			passiveHpScale_ = 1;
			passiveAttackScale_ = 1;
			passiveSpeedScale_ = 1;
			passiveHealScale_ = 1;
			specialRaito = 0;
			clearBlowStatus();
		}

		/// <summary>
		/// base.clearStatus calls the Character version, not this class's override, so it does not
		/// recurse back into clearStatus.
		/// </summary>
		public void clearBlowStatus()
		{
			speedBlowHealValue_ = 1;

			// attack,deffenceもリセットする。
			base.clearStatus();
		}

		/// <summary>
		/// isDead_ is only ever set to true; this class offers no way to clear it.
		/// </summary>
		public void setDead()
		{
			isDead_ = true;
		}

		/// <summary>
		/// Bypasses the player's weapon list and does not run cheakIsStorong.
		/// </summary>
		public void weaponForceChange( int id )
		{
			weapon_ = new Weapon( id );
		}

#region variables
		private int unitId_;
		/// <summary>
		/// Extend level read by every extend* getter; the bonus formulas reach their full value
		/// near 99.
		/// </summary>
		private int extend_;

		private ParameterValue<int,IntBasicArithmetic> hp_;
		
		private bool isDead_ = false;

		private float subWeaponParamRate_ = 1;

		private bool isMainUnit_ = true;

		/// <summary>
		/// Fraction of each sub weapon stat added to the unit, rounded up per stat.
		/// </summary>
		private float subWeaponScale_ = 0.5f;
		
		private float speedBlowMultiplicationValue_ = 1;
		private float speedBlowHealValue_ = 1;

		/// <summary>
		/// Passive multipliers start at 1 and are restored to 1 by clearStatus.
		/// </summary>
		private float passiveHpScale_ = 1;
		private float passiveAttackScale_ = 1;
		private float passiveSpeedScale_ = 1;
		private float passiveHealScale_ = 1;


		private UnityEngine.Sprite iconSprite_;

		private long experience_;

		private Weapon weapon_;
		private Weapon weaponSub_;

		private string character_;
#endregion
	}


}
