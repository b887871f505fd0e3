namespace game.data.types
{
	/// <summary>
	/// Kind of a reward or owned thing, as numbered in master data and server replies.
	/// </summary>
	public enum ItemType
	{
		kMaterial = 1,
		kMoney,
		kItem,
		kPresent,		// 4
		kWeapon,
		kUnit,			// 6
		kSummon,
		kCrystal,
		kFriendPoint,
		kRaidPoint,
	}
}
