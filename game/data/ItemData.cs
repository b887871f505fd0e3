/*
 * Holds one item record; the ammount property is filled from the amount key, and every key is
 * required.
 */
using System.Collections.Generic;

namespace game.data {
public class ItemData {
	public int id { get; private set; }
	public string name { get; private set; }
	public int effect { get; private set; }
	public int ammount { get; private set; }
	public ItemData(Dictionary<string, object> data) {
		id = (int)data["id"];
		name = (string)data["name"];
		effect = (int)data["effect"];
		ammount = (int)data["amount"];
	}
}
}
