namespace game.character
{
	/// <summary>
	/// 属性. Values follow UnitData.elementId_ (the table's elementid minus one): [0]炎 [1]水
	/// [2]風 [3]光 [4]闇, then 無.
	/// </summary>
	public enum Element
	{
		kFire = 0,
		kWater = 1,
		kWind = 2,
		kHoly = 3,
		kDark = 4,
		kNone = 5,
	}
}
