/*
 * Holds one login response: the first-login flag is required, the day count defaults to 0, and
 * each bonus list is null when its key is absent.
 */
using System.Collections.Generic;

namespace game.data {
public class LoginData {
	public bool firstLogin_ { get; private set; }
	public int loginDays_ { get; private set; }
	public
	Dictionary<string, object>[] specialBonusItemList_ { get; private set; }
	public
	Dictionary<string, object>[] specialBonusGetItems_ { get; private set; }
	public
	Dictionary<string, object>[] dailyBonusItemList_ { get; private set; }
	public
	Dictionary<string, object>[] dailyBonusGetItems_ { get; private set; }
	public LoginData (Dictionary<string, object> data) {
		firstLogin_ = (bool)data["if"];
		loginDays_ = 0;
		if(data.ContainsKey("cc")) {
			loginDays_ = (int)data["cc"];
		}
		// Each array stays null unless its key is present, so readers need a null check.
		specialBonusItemList_ = null;
		if(data.ContainsKey("llb")) {
			specialBonusItemList_ = (Dictionary<string, object>[])data["llb"];
		}
		specialBonusGetItems_ = null;
		if(data.ContainsKey("lb")) {
			specialBonusGetItems_ = (Dictionary<string, object>[])data["lb"];
		}
		dailyBonusItemList_ = null;
		if(data.ContainsKey("llc")) {
			dailyBonusItemList_ = (Dictionary<string, object>[])data["llc"];
		}
		dailyBonusGetItems_ = null;
		if(data.ContainsKey("lc")) {
			dailyBonusGetItems_ = (Dictionary<string, object>[])data["lc"];
		}
	}
	/// <summary>
	/// Clears the first-login flag in this object only; nothing is sent elsewhere.
	/// </summary>
	public void setGetBonusItem() { firstLogin_ = false; }
}
}
