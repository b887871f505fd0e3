using System;
using System.Collections.Generic;
using game.common;
using game.data;

namespace game.character
{
	/// <summary>
	/// Parameters shared by units, enemies and weapons: the master record, the level, and the
	/// stats read from them. A stat grows in a straight line from its base column at level 1 to
	/// its max column at the top level; resistances are percentages taken as they are.
	/// </summary>
	public abstract class CommonParameter
	{
		private UnitData data_;
		private Level level_;

		public long id { get; set; }

		public bool isFavorite { get; set; }

		public virtual UnitData data
		{
			get { return data_; }
		}

		public virtual Level level
		{
			get { return level_; }
		}

		protected void setData( UnitData data )
		{
			data_ = data;
		}

		protected void setLevel( Level level )
		{
			level_ = level;
		}

		/// <summary>
		/// Reads the master record and builds the level. Each constructor calls it.
		/// </summary>
		protected abstract void onSetup();

		/// <summary>
		/// Value at the current level: base at level 1, max at level.max, integer steps between.
		/// For example, 100 to 200 over 50 levels gives 151 at level 26.
		/// </summary>
		protected int grow( int baseValue, int maxValue )
		{
			Level lv = level;
			if( lv.max <= 1 )
			{
				return baseValue;
			}
			return baseValue + ( maxValue - baseValue ) * ( lv.level - 1 ) / ( lv.max - 1 );
		}

		public virtual int maxHP { get { return grow( data.hitPoint_, data.maxHitPoint_ ); } }

		public virtual int attack { get { return grow( data.attack_, data.maxAttack_ ); } }

		public virtual int deffence { get { return grow( data.defense_, data.maxDefense_ ); } }

		public virtual int heal { get { return grow( data.heal_, data.maxHeal_ ); } }

		public virtual int speed { get { return grow( data.speed_, data.maxSpeed_ ); } }

		public virtual int fire { get { return grow( data.fire_, data.maxFire_ ); } }

		public virtual int water { get { return grow( data.water_, data.maxWater_ ); } }

		public virtual int wind { get { return grow( data.wind_, data.maxWind_ ); } }

		public virtual int light { get { return grow( data.light_, data.maxLight_ ); } }

		public virtual int dark { get { return grow( data.dark_, data.maxDark_ ); } }

		public virtual int none { get { return grow( data.none_, data.maxNone_ ); } }

		// 耐性 (100 = no change)
		public virtual int fireResistance { get { return data.resistFire_; } }

		public virtual int waterResistance { get { return data.resistWater_; } }

		public virtual int windResistance { get { return data.resistWind_; } }

		public virtual int lightResistance { get { return data.resistLight_; } }

		public virtual int darkResistance { get { return data.resistDark_; } }

		public virtual int noneResistance { get { return data.resistNone_; } }

		public virtual int slashResistance { get { return data.resistSlash_; } }

		public virtual int hitResistance { get { return data.resistHit_; } }

		public virtual int pierceResistance { get { return data.resistPierce_; } }

		/// <summary>
		/// The kind follows the record's 0-based weapon category.
		/// </summary>
		public WeaponKind weaponKind
		{
			get { return WeaponKindOperator.fromInt( data.weaponCategoryId_ ); }
		}

		/// <summary>
		/// Sum of selector over items; 0 for an empty list.
		/// </summary>
		public static int sum<T>( IEnumerable<T> items, Func<T, int> selector )
		{
			int result = 0;
			foreach( T item in items )
			{
				result += selector( item );
			}
			return result;
		}
	}
}
