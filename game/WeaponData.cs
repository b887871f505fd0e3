/*
 * Adds four weapon-only integers to the unit parameters, read from the same row dictionary that
 * the base constructor parses first.
 */
using UnityEngine;
using System.Collections.Generic;
namespace game.data {

public class WeaponData : UnitData
{
	public WeaponData (Dictionary<string,object> data) : base(data)
	{
		// A row lacking any of these keys throws KeyNotFoundException; a value boxed as anything
		// but int throws InvalidCastException.
		criticalPercentage_ = (int)data ["criticalpercentage"];
		criticalDamage_ = (int)data ["criticaldamage"];
		specialBlowPercentage_ = (int)data ["specialblowpercentage"];
		breakBlowId_ = (int)data ["breakblowid"];
	}
	
	/// <summary>
	/// クリティカル率
	/// </summary>
	public int criticalPercentage_ {
		get;
		private set;
	}
	
	/// <summary>
	/// クリティカルのダメージ
	/// </summary>
	public int criticalDamage_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 必殺技の発動率
	/// </summary>
	public int specialBlowPercentage_ {
		get;
		private set;
	}
	
	/// <summary>
	/// ブレイクブロー
	/// </summary>
	public int breakBlowId_ {
		get;
		private set;
	}
}
}
