using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace game.data {

/// <summary>
/// Excel解析後のユニットデータパラメータ
/// </summary>
public class UnitData
{
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public UnitData(Dictionary<string, object> data)
	{
		// Every key except the two mixed-exp keys is required; a missing one throws, and each
		// value must be boxed as the exact type cast here.
		id_                  = (int)data["id"];
		texture_             = (int)data["texture"];
		name_                = (string)data["name"];
		rare_                = (int)data["rare"];
		text_                = (string)data["text"];
		scale_               = (int)data["scale"];
		motionType_          = (int)data["motiontype"];
		aiType_              = (int)data["aitype"];
		unitTypeId_          = (int)data["unittypeid"];
		// The table stores element and weapon category as 1-based; subtracting one makes them
		// usable as 0-based indexes, e.g. table value 1 becomes index 0.
		elementId_ 			 = (int)data["elementid"] - 1;
		weaponCategoryId_	 = (int)data["weaponcategoryid"] - 1;
		weaponTypeId_        = (int)data["weapontypeid"];
		maxLv_               = (int)data["maxlv"];
		passiveSkillId_      = (int)data["passiveskillid"];
		activeSkillId_       = (int)data["activeskillid"];
		specialBlowId_       = (int)data["specialblowid"];
		hitPoint_            = (int)data["hitpoint"];
		maxHitPoint_         = (int)data["maxhitpoint"];
		defense_             = (int)data["defense"];
		attack_              = (int)data["attack"];
		maxAttack_           = (int)data["maxattack"];
		maxDefense_          = (int)data["maxdefense"];
		heal_                = (int)data["heal"];
		maxHeal_             = (int)data["maxheal"];
		speed_               = (int)data["speed"];
		maxSpeed_            = (int)data["maxspeed"];
		fire_                = (int)data["fire"];
		water_               = (int)data["water"];
		wind_                = (int)data["wind"];
		light_               = (int)data["light"];
		dark_                = (int)data["dark"];
		none_                = (int)data["none"];
		maxFire_             = (int)data["maxfire"];
		maxWater_            = (int)data["maxwater"];
		maxWind_             = (int)data["maxwind"];
		maxLight_            = (int)data["maxlight"];
		maxDark_             = (int)data["maxdark"];
		maxNone_             = (int)data["maxnone"];
		resistFire_          = (int)data["resistfire"];
		resistWater_         = (int)data["resistwater"];
		resistWind_          = (int)data["resistwind"];
		resistLight_         = (int)data["resistlight"];
		resistDark_          = (int)data["resistdark"];
		resistNone_          = (int)data["resistnone"];
		resistSlash_         = (int)data["resistslash"];
		resistHit_           = (int)data["resisthit"];
		resistPierce_        = (int)data["resistpierce"];
		evolutionUnitId_     = (int)data["evolutionunitid"];
		// The evolution material array is wrapped, not copied, so it stays read-only through this
		// property.
		evolutionMaterial_   = Array.AsReadOnly((int[])data["evolutionmaterial"]);
		evolutionCost_       = (int)data["evolutioncost"];
		gold_                = (int)data["gold"];
		maxGold_             = (int)data["maxgold"];
		// These defaults apply when the record omits the mixed-exp columns, so records without
		// them still load: 0 exp, maximum 100.
		mixedExp_            = 0;
		maxMixedExp_         = 100;
		
		object objMixedExp;
		// TryGetValue keeps the key optional; if present its value must still be a boxed int.
		if (data.TryGetValue ("mixedexp", out objMixedExp)) {
			mixedExp_ = (int)objMixedExp;
		}
		object objMaxMixedExp;
		if (data.TryGetValue ("maxmixedexp", out objMaxMixedExp)) {
			maxMixedExp_ = (int)objMaxMixedExp;
		}
	}
	
	/// <summary>
	/// ID
	/// </summary>
	public int id_
	{
		get; private set;
	}
	
	/// <summary>
	/// テクスチャ
	/// </summary>
	public int texture_
	{
		get; private set;
	}
	
	/// <summary>
	/// 名前
	/// </summary>
	public string name_
	{
		get; private set;
	}
	
	/// <summary>
	/// レアリティ
	/// </summary>
	public int rare_
	{
		get; private set;
	}
	
	/// <summary>
	/// テキスト
	/// </summary>
	public string text_
	{
		get; private set;
	}
	
	/// <summary>
	/// 大きさ
	/// </summary>
	public int scale_
	{
		get; private set;
	}
	
	/// <summary>
	/// モーションタイプ
	/// </summary>
	public int motionType_
	{
		get; private set;
	}
	
	/// <summary>
	/// AIタイプ
	/// </summary>
	public int aiType_
	{
		get; private set;
	}
	
	/// <summary>
	/// ユニットタイプ
	/// </summary>
	public int unitTypeId_
	{
		get; private set;
	}
	
	/// <summary>
	/// 属性ID [0]炎 [1]水 [2]風 [3]光 [4]闇
	/// </summary>
	public int elementId_
	{
		get; private set;
	}
	
	/// <summary>
	/// 武器カテゴリー
	/// </summary>
	public int weaponCategoryId_
	{
		get; private set;
	}
	
	/// <summary>
	/// 武器タイプ
	/// </summary>
	public int weaponTypeId_
	{
		get; private set;
	}
	
	/// <summary>
	/// 最大レベル
	/// </summary>
	public int maxLv_
	{
		get; private set;
	}
	
	/// <summary>
	///パッシブスキル
	/// </summary>
	public int passiveSkillId_
	{
		get; private set;
	}
	
	/// <summary>
	/// アクティブスキル
	/// </summary>
	public int activeSkillId_
	{
		get; private set;
	}
	
	/// <summary>
	/// 必殺技
	/// </summary>
	public int specialBlowId_
	{
		get; private set;
	}

	/// <summary>
	/// HP
	/// </summary>
	public int hitPoint_
	{
		get; private set;
	}
	
	/// <summary>
	/// 最大HP
	/// </summary>
	public int maxHitPoint_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 攻撃
	/// </summary>
	public int attack_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 最大攻撃
	/// </summary>
	public int maxAttack_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 防御
	/// </summary>
	public int defense_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 最大防御
	/// </summary>
	public int maxDefense_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 回復
	/// </summary>
	public int heal_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 最大回復
	/// </summary>
	public int maxHeal_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 速度
	/// </summary>
	public int speed_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 最大速度
	/// </summary>
	public int maxSpeed_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 炎
	/// </summary>
	public int fire_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 水
	/// </summary>
	public int water_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 風
	/// </summary>
	public int wind_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 光
	/// </summary>
	public int light_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 闇
	/// </summary>
	public int dark_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 無
	/// </summary>
	public int none_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 炎の最大
	/// </summary>
	public int maxFire_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 水の最大
	/// </summary>
	public int maxWater_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 風の最大
	/// </summary>
	public int maxWind_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 光の最大
	/// </summary>
	public int maxLight_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 闇の最大 
	/// </summary>
	public int maxDark_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 無しの最大
	/// </summary>
	public int maxNone_ {
		get;
		private set;
	}

	/// <summary>
	/// 炎耐性
	/// </summary>
	public int resistFire_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 水耐性
	/// </summary>
	public int resistWater_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 風耐性
	/// </summary>
	public int resistWind_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 光耐性 
	/// </summary>
	public int resistLight_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 闇耐性
	/// </summary>
	public int resistDark_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 無し耐性
	/// </summary>
	public int resistNone_ {
		get;
		private set;
	}

	/// <summary>
	/// 斬耐性
	/// </summary>
	public int resistSlash_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 打耐性
	/// </summary>
	public int resistHit_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 突耐性
	/// </summary>
	public int resistPierce_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 進化ユニットID
	/// </summary>
	public int evolutionUnitId_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 進化素材
	/// </summary>
	public ReadOnlyCollection<int> evolutionMaterial_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 進化費用
	/// </summary>
	public int evolutionCost_ {
		get;
		private set;
	}

	/// <summary>
	/// ゴールド
	/// </summary>
	public int gold_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 最大ゴールド
	/// </summary>
	public int maxGold_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 合成経験値
	/// </summary>
	public int mixedExp_ {
		get;
		private set;
	}
	
	/// <summary>
	/// 最大合成経験値
	/// </summary>
	public int maxMixedExp_ {
		get;
		private set;
	}
}
}
