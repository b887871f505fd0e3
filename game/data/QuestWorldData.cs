using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// Quest world master data.
	/// </summary>
	public class QuestWorldData
	{
		/// <summary>
		/// id, name, x and y are required. Raid and event world rows carry their areas under
		/// "areas"; the rows of the quest fragment do not.
		/// </summary>
		public QuestWorldData(Dictionary<string, object> data)
		{
			id   = (int)data["id"];
			name = (string)data["name"];
			x    = (int)data["x"];
			y    = (int)data["y"];

			object o;
			if (data.TryGetValue("areas", out o)) {
				areas_ = new List<QuestAreaData>();
				foreach (Dictionary<string, object> area in (Dictionary<string, object>[])o) {
					areas_.Add(new QuestAreaData(area));
				}
			}
		}

		/// <summary>
		/// ID
		/// </summary>
		public int id {
			get; private set;
		}

		/// <summary>
		/// World name
		/// </summary>
		public string name {
			get; private set;
		}

		/// <summary>
		/// Map x
		/// </summary>
		public int x {
			get; private set;
		}

		/// <summary>
		/// Map y
		/// </summary>
		public int y {
			get; private set;
		}

		/// <summary>
		/// Areas of the world
		/// </summary>
		public List<QuestAreaData> areas {
			get {
				if (areas_ != null) {
					return areas_;
				}

				// Without nested rows, the areas are those of the master area list with this world
				// id, built on every read.
				List<QuestAreaData> areas = new List<QuestAreaData>();
				foreach (KeyValuePair<int, QuestAreaData> entry in MasterParam.instance().GetMasterQuestAreaList()) {
					if (entry.Value.worldId == id) {
						areas.Add(entry.Value);
					}
				}
				return areas;
			}
		}

		private List<QuestAreaData> areas_;
	}
}
