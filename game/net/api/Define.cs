/*
 * Queues master-data requests under the class name "Define" on a shared WebAPI. Each method adds
 * one call whose args carry the version or versions the game holds, and nothing goes out until
 * that WebAPI's connect sends the queue. Afterwards, result(method) with the same wire name, such
 * as "getShopData", gives that call's reply sub-dictionary, or an empty one when the reply lacks
 * it.
 */
using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Master data. Each call sends the version the game holds; the reply carries the server's
	/// version and, when they differ, the rows.
	/// </summary>
	public class Define
	{
		private const string kName = "Define";

		private readonly WebAPI api_;

		/// <summary>
		/// Every API class built on the same WebAPI shares its queue, so these calls go out in one
		/// request with theirs, in the order queued.
		/// </summary>
		public Define(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// versions: table name ("Weapons", "Units", ...) to the version held.
		/// </summary>
		public void get(Dictionary<string, int> versions)
		{
			// Copies the versions into a Dictionary<string, object>, the value type the wire frame
			// uses; a null versions throws here, before anything is queued.
			var v = new Dictionary<string, object>();
			foreach (var pair in versions) {
				v.Add(pair.Key, pair.Value);
			}

			api_.add(kName, "get", new Dictionary<string, object> { { "versions", v } });
		}

		public void getExperienceTable(int version)
		{
			api_.add(kName, "getExperienceTable", new Dictionary<string, object> { { "version", version } });
		}

		/// <summary>
		/// tables: the fragments wanted ("questworlds", "questareas", "quests").
		/// </summary>
		public void getQuestDataFragment(int version, string[] tables)
		{
			// The tables array is queued as given, and serialized only at connect, so changing it
			// before then changes what is sent.
			api_.add(kName, "getQuestDataFragment", new Dictionary<string, object> {
				{ "version", version },
				{ "tables", tables },
			});
		}

		public void getSubQuestDataFragment(int version, string[] tables)
		{
			api_.add(kName, "getSubQuestDataFragment", new Dictionary<string, object> {
				{ "version", version },
				{ "tables", tables },
			});
		}

		public void getEventQuestDataFragment(int version, string[] tables)
		{
			api_.add(kName, "getEventQuestDataFragment", new Dictionary<string, object> {
				{ "version", version },
				{ "tables", tables },
			});
		}

		public void getRaidQuestData(int version)
		{
			api_.add(kName, "getRaidQuestData", new Dictionary<string, object> { { "version", version } });
		}

		public void getShrineData(int version)
		{
			api_.add(kName, "getShrineData", new Dictionary<string, object> { { "version", version } });
		}

		public void getMissionData(int version)
		{
			api_.add(kName, "getMissionData", new Dictionary<string, object> { { "version", version } });
		}

		public void getBannerData(int version)
		{
			api_.add(kName, "getBannerData", new Dictionary<string, object> { { "version", version } });
		}

		public void getShopData(int version)
		{
			api_.add(kName, "getShopData", new Dictionary<string, object> { { "version", version } });
		}
	}
}
