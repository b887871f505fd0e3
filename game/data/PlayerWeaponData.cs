/*
 * Plain holder of a weapon's ids and level, with public setters and no logic.
 */
namespace game.data
{
	/// <summary>
	/// プレイヤーの武器情報
	/// </summary>
	public class PlayerWeaponData
	{
		public PlayerWeaponData()
		{
		}
		
		public int id_{
			set;
			get;
		}
		
		public int weaponID_{
			set;
			get;
		}
		
		public int level_{
			set;
			get;
		}
	}
}
