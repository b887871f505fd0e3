using System.Collections.Generic;
using UnityEngine;
using game.common;

namespace game.character
{
	/// <summary>
	/// A fighter in battle: a doll (Kajitama) or an enemy (Enemy). Adds to the shared parameters
	/// the sprite scale, the blow multipliers and the motion and effect names each kind supplies.
	/// </summary>
	public abstract class Character : CommonParameter
	{
		private float attackMultiplicationValue_ = 1;
		private float speedMultiplicationValue_ = 1;

		/// <summary>
		/// Sprite scale from the master record (scale_ percent), set by each constructor.
		/// </summary>
		public float baseScale { get; set; }

		/// <summary>
		/// Multiplies the element part of a doll's attack. 1 until a blow changes it.
		/// </summary>
		public float attackMultiplicationValue
		{
			get { return attackMultiplicationValue_; }
			set { attackMultiplicationValue_ = value; }
		}

		/// <summary>
		/// Multiplies an enemy's weight; slowdowns stack as products. 1 until a blow changes it.
		/// </summary>
		public float speedMultiplicationValue
		{
			get { return speedMultiplicationValue_; }
			set { speedMultiplicationValue_ = value; }
		}

		/// <summary>
		/// 属性: the record's 0-based element id.
		/// </summary>
		public Element element
		{
			get { return (Element)data.elementId_; }
		}

		/// <summary>
		/// 0-based rarity: the record's rare_ 1 gives 0.
		/// </summary>
		public int rare
		{
			get { return data.rare_ - 1; }
		}

		/// <summary>
		/// 重さ: the unit's own speed at its level. Kajitama adds its weapons, Enemy its slowdowns.
		/// </summary>
		public virtual int weight
		{
			get { return grow( data.speed_, data.maxSpeed_ ); }
		}

		public Kajitama toKajitama()
		{
			return this as Kajitama;
		}

		public Enemy toEnemy()
		{
			return this as Enemy;
		}

		public virtual bool isEnemy()
		{
			return false;
		}

		/// <summary>
		/// Resets the blow multipliers to 1.
		/// </summary>
		public virtual void clearStatus()
		{
			attackMultiplicationValue_ = 1;
			speedMultiplicationValue_ = 1;
		}

		public abstract string getWaitMotion();

		public abstract string getAttackMotion( bool isCritical );

		public abstract string getAttackMotion( int id );

		public abstract string getDamageMotion();

		public abstract string getCutinEffect();

		public abstract string getSpecialAttackMotion();

		public abstract void setNoticeIcon( UI2DSprite sprites, Sprite[] weaponIcons );

		public abstract void AddPackedTextureRule( List<AsyncLoader.TexturePack.Rule> rules );
	}
}
