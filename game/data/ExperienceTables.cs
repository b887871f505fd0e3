/*
 * Read-only experience tables parsed from the nested et dictionary. build parses the data and
 * stores the single shared instance that instance() returns; instance() returns null before any
 * build.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using game.character;
using game.common;
using game.util;

namespace game.data {
public class ExperienceTables {
	public readonly List<ReadOnlyCollection<long>> unitRares;
	public readonly List<ReadOnlyCollection<long>> weaponRares;
	public ReadOnlyCollection<long> player { get; private set; }
	public ReadOnlyCollection<long> enemy { get; private set; }
	public ReadOnlyCollection<long> miko { get; private set; }
	private static ExperienceTables instance_;
	private ExperienceTables(Dictionary<string, object> data) {
		data = data["et"] as Dictionary<string, object>;
		this.player = Array.AsReadOnly((long[])data["playerlv"]);
		unitRares = new List<ReadOnlyCollection<long>>();
		weaponRares = new List<ReadOnlyCollection<long>>();
		// Rarities 1 to 7 read keys unitrare1 and weaponrare1 onward, so rarity r lives at index r
		// - 1.
		for(int i = 1; i <= 7; ++i) {
			unitRares.Add(Array.AsReadOnly((long[])data["unitrare" + i.ToString()]));
			weaponRares.Add(Array.AsReadOnly((long[])data["weaponrare" + i]));
		}
		this.miko = Array.AsReadOnly((long[])data["mikolv"]);
		// 今は100までしかなので、敵に他テーブルは読ませない
		var list = new List<long>(100);
		// The enemy table is built here with 100 entries from Range.each(100), not read from the
		// data.
		foreach(var i in Range.each(100)) {
			list.Add(i);
		}
		this.enemy = list.AsReadOnly();
	}
	static public ExperienceTables instance() { return instance_; }
	static public ExperienceTables build(Dictionary<string, object> data) {
		return instance_ = new ExperienceTables(data);
	}
}
}
