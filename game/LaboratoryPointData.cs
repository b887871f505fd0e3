/*
 * Builds a laboratory point from a server dictionary: key p gives the id, t the time, and l an
 * array of item dictionaries, each turned into a LaboratoryItemData in array order.
 */
using System.Collections.Generic;

public class LaboratoryPointData {
	public LaboratoryPointData(Dictionary<string, object> data) {
		// Unboxing needs the exact boxed type, so p must hold an int and t a long, or the cast
		// throws.
		id_ = (int)data["p"];
		time_ = (long)data["t"];
		var l = (Dictionary<string, object>[])data["l"];
		item_ = new List<LaboratoryItemData>();
		foreach(var i in l) {
			item_.Add(new LaboratoryItemData(i));
		}
	}
	public int id_ { get; private set; }
	public long time_ { get; private set; }
	public List<LaboratoryItemData> item_ { get; private set; }
}
public class LaboratoryItemData {
	public LaboratoryItemData(Dictionary<string, object> data) {
		itemType_ = (int)data["it"];
		itemId_ = (int)data["ii"];
		amount_ = (int)data["a"];
	}
	public int itemType_ { get; private set; }
	public int itemId_ { get; private set; }
	public int amount_ { get; private set; }
}
