using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace game.data
{
	/// <summary>
	/// Enemy group of a quest.
	/// </summary>
	public class QuestEnemySetData
	{
		/// <summary>
		/// One enemy group of a quest row's "enemies". round -1 marks a group of the extra round of
		/// a cleared quest; rate weighs the groups of one round against each other.
		/// </summary>
		public QuestEnemySetData(Dictionary<string, object> data)
		{
			round  = (int)data["round"];
			rate   = (int)data["rate"];
			isBoss = (bool)data["isboss"];

			List<QuestEnemyData> enemies = new List<QuestEnemyData>();
			foreach (Dictionary<string, object> d in (Dictionary<string, object>[])data["enemies"]) {
				enemies.Add(new QuestEnemyData(d));
			}
			this.enemies = enemies.AsReadOnly();
		}

		/// <summary>
		/// Round number
		/// </summary>
		public int round { get; private set; }

		/// <summary>
		/// Appearance weight
		/// </summary>
		public int rate { get; private set; }

		/// <summary>
		/// Whether the group is a boss group
		/// </summary>
		public bool isBoss { get; private set; }

		/// <summary>
		/// Enemies of the group
		/// </summary>
		public ReadOnlyCollection<QuestEnemyData> enemies { get; private set; }
	}
}
