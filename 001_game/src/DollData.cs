using System.Collections.Generic;

public class DollData : UnitData {
	public DollData(Dictionary<string, object> data) : base(data) {
	}
}
