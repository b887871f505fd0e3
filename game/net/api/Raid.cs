using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Raid bosses: the player's raids, joining one and leaving the battle.
	/// </summary>
	public class Raid
	{
		private const string kName = "Raid";

		private readonly WebAPI api_;

		public Raid(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		public void get()
		{
			api_.add(kName, "get", new Dictionary<string, object>());
		}

		/// <summary>
		/// Fights the boss of raid quest questId.
		/// </summary>
		public void begin(int questId)
		{
			api_.add(kName, "begin", new Dictionary<string, object> { { "questId", questId } });
		}

		/// <summary>
		/// Joins raid raidId, spending battlePoint.
		/// </summary>
		public void rescue(long raidId, int battlePoint)
		{
			api_.add(kName, "rescue", new Dictionary<string, object> {
				{ "raidId", raidId },
				{ "battlePoint", battlePoint },
			});
		}

		/// <summary>
		/// The end of a raid battle: damage done, experience, the dolls that fought, the parts
		/// broken and the damage to each part. nonce: the one begin or rescue gave.
		/// </summary>
		public void exit(long raidId, int damage, int experience, int unitExperience, List<long> unitIds,
			List<int> brokenParts, List<int> partsDamages, string nonce)
		{
			api_.add(kName, "exit", new Dictionary<string, object> {
				{ "raidId", raidId },
				{ "damage", damage },
				{ "experience", experience },
				{ "unitExperience", unitExperience },
				{ "unitIds", unitIds.ToArray() },
				{ "brokenParts", brokenParts.ToArray() },
				{ "partsDamages", partsDamages.ToArray() },
				{ "nonce", nonce },
			});
		}
	}
}
