/*
 * Unity component holding serialized icon lists per weapon category; getIcon maps a weapon's
 * category id to one list and picks the sprite by rarity.
 */
using System.Collections.Generic;
using UnityEngine;
using game.data;
using game.character;
using game.common.scene;

namespace game.common.scene {
public class WeaponTypeIcon : MonoBehaviour {
	[SerializeField]
	private List<Sprite> slashIcons_;
	[SerializeField]
	private List<Sprite> hitIcons_;
	[SerializeField]
	private List<Sprite> pierceIcons_;
	public Sprite getIcon(UnitData weapon) {
		switch(WeaponCategoryOperator.fromInt(weapon.weaponCategoryId_)) {
		case WeaponCategory.kHit:
			return getHitIcon(weapon.rare_);
		case WeaponCategory.kPierce:
			return getPierceIcon(weapon.rare_);
		case WeaponCategory.kSlash:
		// Slash and any unrecognized category both fall back to the slash icons.
		default:
			return getSlashIcon(weapon.rare_);
		}
	}
	/// <summary>
	/// Rarity is 1-based, so rare 3 reads index 2; rare 0 or a value above the list size throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public Sprite getSlashIcon(int rare) {
		return slashIcons_[rare - 1];
	}
	public Sprite getHitIcon(int rare) {
		return hitIcons_[rare - 1];
	}
	public Sprite getPierceIcon(int rare) {
		return pierceIcons_[rare - 1];
	}
}
}
