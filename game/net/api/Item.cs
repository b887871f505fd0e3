/*
 * Queues item calls under the class name "Item" on a shared WebAPI; its connect sends them with
 * any other queued calls, and result(method) reads each reply afterwards.
 */
using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The player's items.
	/// </summary>
	public class Item
	{
		private const string kName = "Item";

		private readonly WebAPI api_;

		public Item(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		public void getList()
		{
			api_.add(kName, "getList", new Dictionary<string, object>());
		}

		/// <summary>
		/// Only queues the server's "add" call with itemId and amount; nothing is sent here.
		/// </summary>
		public void add(int itemId, int amount)
		{
			api_.add(kName, "add", new Dictionary<string, object> {
				{ "itemId", itemId },
				{ "amount", amount },
			});
		}

		/// <summary>
		/// reason is for the server's log.
		/// </summary>
		public void use(int itemId, int amount, string reason)
		{
			api_.add(kName, "use", new Dictionary<string, object> {
				{ "itemId", itemId },
				{ "amount", amount },
				{ "reason", reason },
			});
		}
	}
}
