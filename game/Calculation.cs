using System.Collections.Generic;
using game.character;
using game.common;
using game.data;

namespace game
{
	/// <summary>
	/// Coins and experience of selling and reinforcing, from the master values of the owned dolls
	/// and weapons given by id. Each master pair (gold_/maxGold_, mixedExp_/maxMixedExp_) is the
	/// value at level 1 and at the highest level; levels between get the linear share, rounded
	/// down.
	/// </summary>
	public static class Calculation
	{
		/// <summary>
		/// Coins paid for each level of the base per material.
		/// </summary>
		private const int kUpgradCoinPerLevel = 100;

		public static int getSaleDollCoin(List<long> dollIds)
		{
			int coin = 0;
			foreach (Kajitama doll in findDolls(dollIds)) {
				coin += (int)byLevel(doll.level, doll.data.gold_, doll.data.maxGold_);
			}
			return coin;
		}

		public static int getSaleWeaponCoin(List<long> weaponIds)
		{
			int coin = 0;
			foreach (Weapon weapon in findWeapons(weaponIds)) {
				coin += (int)byLevel(weapon.level, weapon.data.gold_, weapon.data.maxGold_);
			}
			return coin;
		}

		public static long getUpgradDollExp(Kajitama baseDoll, List<long> dollIds)
		{
			long exp = 0;
			foreach (Kajitama doll in findDolls(dollIds)) {
				exp += byLevel(doll.level, doll.data.mixedExp_, doll.data.maxMixedExp_);
			}
			return exp;
		}

		public static int getUpgradDollCoin(Kajitama baseDoll, List<long> dollIds)
		{
			return baseDoll.level.level * kUpgradCoinPerLevel * dollIds.Count;
		}

		public static long getUpgradWeaponExp(Weapon baseWeapon, List<long> weaponIds)
		{
			long exp = 0;
			foreach (Weapon weapon in findWeapons(weaponIds)) {
				exp += byLevel(weapon.level, weapon.data.mixedExp_, weapon.data.maxMixedExp_);
			}
			return exp;
		}

		public static int getUpgradWeaponCoin(Weapon baseWeapon, List<long> weaponIds)
		{
			return baseWeapon.level.level * kUpgradCoinPerLevel * weaponIds.Count;
		}

		/// <summary>
		/// first at level 1, last at the highest level. Example: 100 and 1000 with level 50 of
		/// 99 give 100 + 900 * 49 / 98 = 550.
		/// </summary>
		private static long byLevel(Level level, long first, long last)
		{
			if (level.max <= 1) {
				return first;
			}
			return first + (last - first) * (level.level - 1) / (level.max - 1);
		}

		/// <summary>
		/// The owned dolls with these ids; an id that is not owned is skipped.
		/// </summary>
		private static List<Kajitama> findDolls(List<long> ids)
		{
			List<Kajitama> dolls = PlayerParam.instance().GetDolls();
			List<Kajitama> found = new List<Kajitama>();
			foreach (long id in ids) {
				Kajitama doll = dolls.Find((Kajitama o) => o.id == id);
				if (doll != null) {
					found.Add(doll);
				}
			}
			return found;
		}

		private static List<Weapon> findWeapons(List<long> ids)
		{
			List<Weapon> weapons = PlayerParam.instance().GetWeapons();
			List<Weapon> found = new List<Weapon>();
			foreach (long id in ids) {
				Weapon weapon = weapons.Find((Weapon o) => o.id == id);
				if (weapon != null) {
					found.Add(weapon);
				}
			}
			return found;
		}
	}
}
