/*
 * Holds one anger set: a motion type plus per-stat and per-resistance rise rates, each read from
 * the same-named lowercase key of a dictionary.
 */
using System.Collections.Generic;

namespace game.data {
public class AngerSetData {
	public int id { get; private set; }
	public int motionType { get; private set; }	//武器振りモーションタイプ
	public int attack { get; private set; }	//攻撃力上昇率
	public int defense { get; private set; }	//防御力上昇率
	public int heal { get; private set; }	//回復力上昇率
	public int speed { get; private set; }	//スピード上昇率
	public int resistFire { get; private set; }	//火属性耐性上昇率
	public int resistWater { get; private set; }	//水属性耐性上昇率
	public int resistWind { get; private set; }	//風属性耐性上昇率
	public int resistLight { get; private set; }	//光属性耐性上昇率
	public int resistDark { get; private set; }	//闇属性耐性上昇率
	public int resistNone { get; private set; }	//無属性耐性上昇率
	public int resistSlash { get; private set; }	//特殊斬耐性上昇率
	public int resistHit { get; private set; }	//特殊打耐性上昇率
	public int resistPierce { get; private set; }	//特殊突耐性上昇率
	/// <summary>
	/// Every key is required and must hold a boxed int; a missing key or a long value throws, so
	/// one bad field fails the whole record. Values are stored as given, with no scaling here.
	/// </summary>
	public AngerSetData(Dictionary<string, object> data) {
		id = (int)data["id"];
		motionType = (int)data["motiontype"];
		attack = (int)data["attack"];
		defense = (int)data["defense"];
		heal = (int)data["heal"];
		speed = (int)data["speed"];
		resistFire = (int)data["resistfire"];
		resistWater = (int)data["resistwater"];
		resistWind = (int)data["resistwind"];
		resistLight = (int)data["resistlight"];
		resistDark = (int)data["resistdark"];
		resistNone = (int)data["resistnone"];
		resistSlash = (int)data["resistslash"];
		resistHit = (int)data["resisthit"];
		resistPierce = (int)data["resistpierce"];
	}
}
}
