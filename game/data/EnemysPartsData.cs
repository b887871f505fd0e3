/*
 * Holds one enemy part's master record, read from a dictionary keyed by lowercase column names,
 * plus the items that part can drop. The constructor casts each column directly, so a missing key
 * throws KeyNotFoundException and a value of another boxed type throws InvalidCastException. Array
 * columns are wrapped read-only without copying. Drop items arrive later through addDropItem, each
 * built from its own record.
 */
using System;
using System.Collections.Generic;

namespace game.data {
public class EnemysPartsData {
	/// <summary>
	/// One drop entry: its partsId comes from the record's id column, while id is the dropped
	/// item's own id from dropitemid.
	/// </summary>
	public class DropItem {
		internal DropItem(Dictionary<string, object> data) {
			partsId = (int)data["id"];
			// The int is cast to ItemType with no range check, so an unknown number yields an enum
			// value with no named member.
			type = (types.ItemType)(int)data["itemtype"];
			id = (int)data["dropitemid"];
			amount = (int)data["dropitemcount"];
			rate = (int)data["dropitemrate"];
		}
		public int partsId { get; private set; }
		public types.ItemType type { get; private set; }
		public int id { get; private set; }
		public int amount { get; private set; }
		public int rate { get; private set; }
	}

	public int id { get; private set; }
	public string defaultName { get; private set; }
	public string breakName { get; private set; }
	public int partsHitPoint { get; private set; }
	public int enemyId { get; private set; }
	public int hitPoint { get; private set; }
	public int attack { get; private set; }
	public int speed { get; private set; }

	public int fire { get; private set; }	//火属性確率[%]
	public int water { get; private set; }	//水属性確率[%]
	public int wind { get; private set; }	//風属性確率[%]
	public int light { get; private set; }	//光属性確率[%]
	public int dark { get; private set; }	//闇属性確率[%]
	public int none { get; private set; }	//無属性確率[%]
	public int resistFire { get; private set; }	//火属性耐性値
	public int resistWater { get; private set; }	//水属性耐性値
	public int resistWind { get; private set; }	//風属性耐性値
	public int resistLight { get; private set; }	//光属性耐性値
	public int resistDark { get; private set; }	//闇属性耐性値、
	public int resistNone { get; private set; }	//無属性耐性値

	public int resistSlash { get; private set; }	//特殊斬耐性値
	public int resistHit { get; private set; }	//特殊打耐性値
	public int resistPierce { get; private set; }	//特殊突耐性値
	public System.Collections.ObjectModel.ReadOnlyCollection<int> breakableWeaponCategory { get; private set; }
	/// <summary>
	/// hpBWC and hpBWT are wrapped exactly as read from their columns and are not shifted like
	/// breakableWeaponCategory.
	/// </summary>
	public System.Collections.ObjectModel.ReadOnlyCollection<int> hpBWC { get; private set; }
	public System.Collections.ObjectModel.ReadOnlyCollection<int> breakableWeaponType { get; private set; }
	public System.Collections.ObjectModel.ReadOnlyCollection<int> hpBWT { get; private set; }
	public System.Collections.ObjectModel.ReadOnlyCollection<string> partsNames { get; private set; }
	public System.Collections.ObjectModel.ReadOnlyCollection<DropItem> dropItems { get; private set; }
	/// <summary>
	/// Backing list shared with dropItems; the field initializer runs before the constructor body,
	/// so the list exists when the constructor wraps it.
	/// </summary>
	private List<DropItem> dropItems_ = new List<DropItem>();
	/// <summary>
	/// Drop items added after construction still appear in dropItems, which wraps this same list.
	/// </summary>
	public void addDropItem(Dictionary<string, object> data) { dropItems_.Add(new DropItem(data)); }
	/// <summary>
	/// Every listed key must be present and hold exactly the cast type; int columns must hold boxed
	/// int, not long or another numeric type.
	/// </summary>
	public EnemysPartsData(Dictionary<string, object> data) {
		id = (int)data["id"];
		defaultName = (string)data["defaultname"];
		breakName = (string)data["breakname"];
		partsHitPoint = (int)data["partshitpoint"];
		enemyId = (int)data["enemyid"];
		hitPoint = (int)data["hitpoint"];
		attack = (int)data["attack"];
		speed = (int)data["speed"];

		fire = (int)data["fire"];
		water = (int)data["water"];
		wind = (int)data["wind"];
		light = (int)data["light"];
		dark = (int)data["dark"];
		none = (int)data["none"];
		resistFire = (int)data["resistfire"];
		resistWater = (int)data["resistwater"];
		resistWind = (int)data["resistwind"];
		resistLight = (int)data["resistlight"];
		resistDark = (int)data["resistdark"];
		resistNone = (int)data["resistnone"];

		resistSlash = (int)data["resistslash"];
		resistHit = (int)data["resisthit"];
		resistPierce = (int)data["resistpierce"];
		// Categories are shifted down by one in place, so master value 1 becomes 0; the source
		// array is changed too.
		var wc = (int[])data["breakableweaponcategory"];
		// Building twice from one dictionary decrements the same array again, which shifts the
		// categories for both objects.
		for(var i = 0; i < wc.Length; ++i) { --wc[i]; }
		breakableWeaponCategory = Array.AsReadOnly(wc);
		hpBWC = Array.AsReadOnly((int[])data["hpbwc"]);
		breakableWeaponType = Array.AsReadOnly((int[])data["breakableweapontype"]);
		hpBWT = Array.AsReadOnly((int[])data["hpbwt"]);
		partsNames = Array.AsReadOnly((string[])data["partsnames"]);
		// dropItems stays empty until addDropItem is called.
		dropItems = dropItems_.AsReadOnly();
	}
}
}
