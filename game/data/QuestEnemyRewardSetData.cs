using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace game.data
{
	/// <summary>
	/// Drop set of an enemy.
	/// </summary>
	public class QuestEnemyRewardSetData
	{
		/// <summary>
		/// One row of an enemy's "rewards". rate is the drop chance in percent; when it drops, one
		/// of rewards is drawn by their own rates.
		/// </summary>
		public QuestEnemyRewardSetData(Dictionary<string, object> data)
		{
			rate = (int)data["rate"];

			List<QuestEnemyRewardData> rewards = new List<QuestEnemyRewardData>();
			foreach (Dictionary<string, object> d in (Dictionary<string, object>[])data["rewards"]) {
				rewards.Add(new QuestEnemyRewardData(d));
			}
			this.rewards = rewards.AsReadOnly();
		}

		/// <summary>
		/// Drop chance in percent
		/// </summary>
		public int rate { get; private set; }

		/// <summary>
		/// Candidate rewards
		/// </summary>
		public ReadOnlyCollection<QuestEnemyRewardData> rewards { get; private set; }
	}
}
