/*
 * Reads one enemy AI record: its id and its routine string.
 */
using System.Collections.Generic;

namespace game.data {
public class EnemyAIData {
	public int id { get; private set; }
	public string routine { get; private set; }
	public EnemyAIData(Dictionary<string, object> data) {
		id = (int)data["id"];
		routine = (string)data["routine"];
	}
}
}
