using System.Collections.Generic;

using game.data.types;

namespace game.net.api
{
	/// <summary>
	/// Quests: start, clear, continue, retire and the progress of each.
	/// </summary>
	public class Quest
	{
		private const string kName = "Quest";

		/// <summary>
		/// One reward of clear.
		/// </summary>
		public static Dictionary<string, object> rewardOf(ItemType type, int id, int amount)
		{
			return new Dictionary<string, object> {
				{ "type", (int)type },
				{ "id", id },
				{ "amount", amount },
			};
		}

		private readonly WebAPI api_;

		public Quest(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		public void getProgresses()
		{
			api_.add(kName, "getProgresses", new Dictionary<string, object>());
		}

		/// <summary>
		/// paramVersion: the quest parameter cache's version; friendId: the helper's user id.
		/// </summary>
		public void begin(int questId, int ap, int paramVersion, string friendId)
		{
			api_.add(kName, "begin", new Dictionary<string, object> {
				{ "questId", questId },
				{ "ap", ap },
				{ "paramVersion", paramVersion },
				{ "friendId", friendId },
			});
		}

		/// <summary>
		/// rewards and partsRewards: made by rewardOf. The bonus values are 0, 0 and none where the
		/// quest gives no bonus. nonce: the one begin gave.
		/// </summary>
		public void clear(int questId, int experience, int unitExperience, int money, long[] deckIds,
			List<Dictionary<string, object>> rewards, List<Dictionary<string, object>> partsRewards,
			int bonusExperience, int bonusMoney, int[] bonusRewards,
			int[] enemyIds, int[] rewardSetIds, int[] partsDropIds, string nonce)
		{
			api_.add(kName, "clear", new Dictionary<string, object> {
				{ "questId", questId },
				{ "experience", experience },
				{ "unitExperience", unitExperience },
				{ "money", money },
				{ "deckIds", deckIds },
				{ "rewards", rewards.ToArray() },
				{ "partsRewards", partsRewards.ToArray() },
				{ "bonusExperience", bonusExperience },
				{ "bonusMoney", bonusMoney },
				{ "bonusRewards", bonusRewards },
				{ "enemyIds", enemyIds },
				{ "rewardSetIds", rewardSetIds },
				{ "partsDropIds", partsDropIds },
				{ "nonce", nonce },
			});
		}

		/// <summary>
		/// Revives the party of the quest in play, for crystals.
		/// </summary>
		public void continueQuest(int questId)
		{
			api_.add(kName, "continueQuest", new Dictionary<string, object> { { "questId", questId } });
		}

		public void retire(int questId)
		{
			api_.add(kName, "retire", new Dictionary<string, object> { { "questId", questId } });
		}
	}
}
