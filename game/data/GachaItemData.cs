/*
 * Tracks gacha play counts by id, seeded from the us array of entries with i and c keys; a
 * duplicate id in us throws from Add.
 */
using System.Collections.Generic;

namespace game.data {
public class GachaItemData {
	public Dictionary<int, int> playCountList_ { get; private set; }
	public GachaItemData(Dictionary<string, object> data) {
		playCountList_ = new Dictionary<int, int>();
		var us = (Dictionary<string, object>[])data["us"];
		foreach(var i in us) {
			var itemId = (int)i["i"];
			var playCount = (int)i["c"];
			playCountList_.Add(itemId, playCount);
		}
	}
	/// <summary>
	/// An unseen id starts at 1; a known id is incremented in place.
	/// </summary>
	public void addPlayCount(int setId) {
		if(playCountList_.ContainsKey(setId)) {
			++playCountList_[setId];
		} else {
			playCountList_.Add(setId, 1);
		}
	}
}
}
