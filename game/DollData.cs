/*
 * Builds doll unit data by handing the raw record to UnitData.
 */
using System.Collections.Generic;
namespace game.data {

public class DollData : UnitData {
	public DollData(Dictionary<string, object> data) : base(data) {
	}
}
}
