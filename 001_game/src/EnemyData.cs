using System.Collections.Generic;

public class EnemyData : UnitData {
	public EnemyData(Dictionary<string, object> data) : base(data) {
	}
}
