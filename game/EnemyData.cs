/*
 * Builds enemy unit data by handing the raw record to UnitData.
 */
using System.Collections.Generic;
namespace game.data {

public class EnemyData : UnitData {
	public EnemyData(Dictionary<string, object> data) : base(data) {
	}
}
}
