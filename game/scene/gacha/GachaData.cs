/*
 * Holds one gacha entry read from a string-keyed dictionary; the constructor casts the id, costId,
 * amount, startDate and endDate values, so a missing key or mistyped value throws.
 */
using System.Collections.Generic;

namespace game.scene.gacha {
	public class GachaData {
		public GachaData(Dictionary<string, object> data)
		{
			id_ = (int)data["id"];
			costId_ = (int)data["costId"];
			amount_ = (int)data["amount"];
			startDate_ = (System.DateTime)data["startDate"];
			endDate_ = (System.DateTime)data["endDate"];
		}

		public int id_ { get; private set; }

		public int costId_ { get; private set; }

		public int amount_ { get; private set; }

		public System.DateTime startDate_ { get; private set; }

		public System.DateTime endDate_ { get; private set; }
	}
}
