using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// The shrine definitions ("sd" of Define.getShrineData): maidens and their reactions, both
	/// keyed by id.
	/// </summary>
	public class ShrineDataSet
	{
		/// <summary>
		/// "define_shrine" and "define_shrinetouch" are required; Add throws on a duplicate id.
		/// </summary>
		public ShrineDataSet(Dictionary<string, object> data)
		{
			shrine = new Dictionary<int, ShrineData>();
			foreach (Dictionary<string, object> d in (Dictionary<string, object>[])data["define_shrine"]) {
				ShrineData newData = new ShrineData(d);
				shrine.Add(newData.id, newData);
			}

			touch = new Dictionary<int, ShrineTouchData>();
			foreach (Dictionary<string, object> d in (Dictionary<string, object>[])data["define_shrinetouch"]) {
				ShrineTouchData newData = new ShrineTouchData(d);
				touch.Add(newData.id, newData);
			}
		}

		public Dictionary<int, ShrineData> shrine { get; private set; }
		public Dictionary<int, ShrineTouchData> touch { get; private set; }
	}
}
