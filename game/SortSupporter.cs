/*
 * Orders lists of weapon and doll icon objects by a selectable key. WeaponSortType_ and
 * DollSortType_ are static, so one choice is shared by every instance and stays until set again.
 * The two list methods copy the input and bubble-sort the copy, asking getIsWeaponParamRankDown or
 * getIsDollParamRankDown whether each adjacent pair must swap. getSortTypeName gives the Japanese
 * label for a key.
 */
using UnityEngine;
using System.Collections.Generic;

using game.character;

public class SortSupporter {

	// 整理順/////////////////////////////////
	public enum SortType {
		kLevel,         // Lv順
		kHP,            // HP順
		kAttack,        // 力順
		kSpeed,         // スピード順
		kHeal,          // 回復順
		kRare,       	// レア度順
		kGet,           // 入手順
		kFavorite,		// お気に入り
		kCategory,		// 属性
		kID,			// ID順
		kForteWeaponCategory // 得意武器属性
	};

	/// <summary>
	/// 整理順
	/// </summary>
	static SortType weaponSortType_ = SortType.kLevel;
	/// <summary>
	/// getIsWeaponParamRankDown reads this on every comparison, so changing it between calls
	/// changes the order of the next sort.
	/// </summary>
	public static SortType WeaponSortType_ { 
		set { weaponSortType_ = value; } 
		get { return weaponSortType_; }
	}
	static SortType dollSortType_ = SortType.kLevel;
	public static SortType DollSortType_ { 
		set { dollSortType_ = value; } 
		get { return dollSortType_; }
	}
	
	/// <summary>
	/// 整理順の名前を取得する。
	/// </summary>
	/// <returns>The sort type name.</returns>
	public string getSortTypeName(SortType sortType){
		// Values with no case below, such as a number cast to SortType outside the enum, return
		// this empty string.
		string ret = string.Empty;
		switch (sortType) {
		case SortType.kLevel:
			ret = "Lv順";
			break;
		case SortType.kHP:
			ret = "HP順";
			break;
		case SortType.kAttack:
			ret = "攻撃力順";
			break;
		case SortType.kSpeed:
			ret = "スピード順";
			break;
		case SortType.kHeal:
			ret = "回復力順";
			break;
		case SortType.kRare:
			ret = "レア度";
			break;
		case SortType.kGet:
			ret = "入手順";
			break;
		case SortType.kFavorite:
			ret = "お気に入り";
			break;
		case SortType.kCategory:
			ret = "属性";
			break;
		case SortType.kID:
			ret = "ID順";
			break;
		case SortType.kForteWeaponCategory:
			ret = "得意武器属性";
			break;
		default:
			break;
		}
		return ret;
	}

	/// <summary>
	/// 武器アイコンの並び替え処理。
	/// </summary>
	/// <returns>The sort weapon icon object list.</returns>
	/// <param name="iconList">Icon list.</param>
	public  List<GameObject> getSortWeaponIconObjectList(List<GameObject> iconList){
		// Copies the list so the caller's order is untouched; an empty list returns an empty copy.
		// Each icon must carry a WeaponIconParam, or param0 is null and reading weapon_ throws.
		List<GameObject> ret = new List<GameObject>(iconList);
		
		// Runs Count full passes of adjacent swaps. Swapping only when the comparer returns true
		// keeps equal items in their input order. Example with kLevel and levels 3,5,4: 3<5 swaps
		// to give 5,3,4, then 3<4 swaps to give 5,4,3.
		for(int i = 0; i < ret.Count; i++){
			for(int j = 0; j < ret.Count - 1; j++){
				WeaponIconParam param0 = ret[j].GetComponent<WeaponIconParam>();
				WeaponIconParam param1 = ret[j + 1].GetComponent<WeaponIconParam>();
				bool isChange = getIsWeaponParamRankDown(param0.weapon_, param1.weapon_);
				if(isChange){
					GameObject icon = ret[j];
					ret[j] = ret[j + 1];
					ret[j + 1] = icon;
				}
			}
		}
		
		return ret;
	}

	/// <summary>
	/// カジタマアイコンの並び替え処理。
	/// </summary>
	/// <returns>The sort doll icon object list.</returns>
	/// <param name="iconList">Icon list.</param>
	public List<GameObject> getSortDollIconObjectList(List<GameObject> iconList){
		// Works like the weapon version but reads DollIconParam.doll_ and compares with
		// dollSortType_; each icon needs a DollIconParam.
		List<GameObject> ret = new List<GameObject>(iconList);
		
		for(int i = 0; i < ret.Count; i++){
			for(int j = 0; j < ret.Count - 1; j++){
				DollIconParam param0 = ret[j].GetComponent<DollIconParam>();
				DollIconParam param1 = ret[j + 1].GetComponent<DollIconParam>();
				bool isChange = getIsDollParamRankDown(param0.doll_, param1.doll_);
				if(isChange){
					GameObject icon = ret[j];
					ret[j] = ret[j + 1];
					ret[j + 1] = icon;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// 武器要素ソート
	/// </summary>
	bool getIsWeaponParamRankDown(game.character.Weapon weapon1,game.character.Weapon weapon2) {
		
		// True means weapon1 belongs after weapon2. Level, HP, attack, speed, heal, rarity and ID
		// therefore sort highest first, while kGet and kCategory put the lower value first.
		bool ret = false;
		
		switch (weaponSortType_) {
		case SortType.kLevel:
			ret = weapon1.level.level < weapon2.level.level;
			break;
			
		case SortType.kHP:
			ret = weapon1.maxHP < weapon2.maxHP;
			break;
			
		case SortType.kAttack:
			ret = weapon1.attack < weapon2.attack;
			break;
			
		case SortType.kSpeed:
			ret = weapon1.speed < weapon2.speed;
			break;
			
		case SortType.kHeal:
			ret = weapon1.heal < weapon2.heal;
			break;
			
		case SortType.kRare:
			ret = weapon1.data.rare_ < weapon2.data.rare_;
			break;
			
		case SortType.kGet:
			ret = weapon1.id > weapon2.id;
			break;
			
		case SortType.kFavorite:
			// Favorites move ahead of non-favorites; two items with the same flag never swap.
			if(weapon1.isFavorite == weapon2.isFavorite){
				ret = false;
			}
			else{
				ret = !weapon1.isFavorite;
			}
			break;
		case SortType.kCategory:
			ret = weapon1.data.weaponCategoryId_ > weapon2.data.weaponCategoryId_;
			break;
		case SortType.kID:
			ret = weapon1.data.id_ < weapon2.data.id_;
			break;
		// kForteWeaponCategory has no case here, so it reaches this branch, logs, and leaves the
		// pair as it is.
		default:
			Debug.Log("SortSupporter Error!");
			break;
		}
		
		return ret;
	}
	
	/// <summary>
	/// カジタマ要素ソート
	/// </summary>
	bool getIsDollParamRankDown(game.character.Kajitama doll1,game.character.Kajitama doll2) {
		bool ret = false;
		
		switch (dollSortType_) {
		case SortType.kLevel:
			ret = doll1.level.level < doll2.level.level;
			break;
		case SortType.kHP:
			ret = doll1.maxHP < doll2.maxHP;
			break;	
		case SortType.kAttack:
			ret = doll1.attack < doll2.attack;
			break;			
		case SortType.kSpeed:
			ret = doll1.speed < doll2.speed;
			break;
		case SortType.kHeal:
			ret = doll1.heal < doll2.heal;
			break;
		case SortType.kRare:
			ret = doll1.data.rare_ < doll2.data.rare_;
			break;	
		case SortType.kGet:
			ret = doll1.id > doll2.id;
			break;
		case SortType.kFavorite:
			if(doll1.isFavorite == doll2.isFavorite){
				ret = false;
			}
			else{
				ret = !doll1.isFavorite;
			}
			break;
		// Dolls use kForteWeaponCategory where weapons use kCategory; for dolls, kCategory falls
		// to default and never swaps.
		case SortType.kForteWeaponCategory:
			ret = doll1.data.weaponCategoryId_ > doll2.data.weaponCategoryId_;
			break;
		case SortType.kID:
			ret = doll1.data.id_ < doll2.data.id_;
			break;
		default:
			Debug.Log("SortSupporter Error!");
			break;
		}
		
		return ret;
	}
}
