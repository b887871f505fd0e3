using game.common;
using game.data;

namespace game.character
{
	/// <summary>
	/// The weapon a doll holds when none is equipped: the master weapon whose id is the doll's
	/// weapon type. Kajitama's save-data constructor builds it before the doll's own record is
	/// set, so the weapon record and its level are looked up on first use.
	/// </summary>
	public class DefaultWeapon : Weapon
	{
		private Kajitama owner_;
		private WeaponData data_;
		private Level level_;

		public DefaultWeapon( Kajitama owner ) : base( 0 )
		{
			owner_ = owner;
		}

		private WeaponData record()
		{
			if( data_ == null && owner_ != null && owner_.data != null )
			{
				MasterParam.instance().GetMasterWeaponData().TryGetValue( owner_.data.weaponTypeId_, out data_ );
				if( data_ != null )
				{
					level_ = new Level( ExperienceTables.instance().weaponRares[ data_.rare_ - 1 ] );
				}
			}
			return data_;
		}

		public override UnitData data
		{
			get { return record(); }
		}

		public override Level level
		{
			get
			{
				record();
				return level_;
			}
		}

		public override float criticalPercentage
		{
			get { return (float)record().criticalPercentage_ * 0.01f; }
		}

		public override float criticalDamage
		{
			get { return (float)record().criticalDamage_ * 0.01f; }
		}

		public override float specialBlowPercentage
		{
			get { return (float)record().specialBlowPercentage_; }
		}

		public override int breakBlowId
		{
			get { return record().breakBlowId_; }
		}

		// The master weapon's id (the doll's weapon type), as the unit viewer reads it.
		public override int weaponId
		{
			get { return record() != null ? owner_.data.weaponTypeId_ : 0; }
		}

		public override bool isDefaultWeapon
		{
			get { return true; }
		}
	}
}
