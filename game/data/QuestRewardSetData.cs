using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// Quest clear reward.
	/// </summary>
	public class QuestRewardSetData
	{
		/// <summary>
		/// One row of a quest's "rewards"; the server reports the ids that were granted, and text
		/// is the message shown for each.
		/// </summary>
		public QuestRewardSetData(Dictionary<string, object> data)
		{
			id   = (int)data["id"];
			text = (string)data["text"];
		}

		public int id { get; private set; }
		public string text { get; private set; }
	}
}
