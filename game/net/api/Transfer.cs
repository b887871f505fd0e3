using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Moving an account to another device: the old device registers uuid, the new one commits
	/// it. Sent without a user id and unkeyed.
	/// </summary>
	public class Transfer
	{
		private const string kName = "Transfer";

		private readonly WebAPI api_;

		public Transfer(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		public void startTransfer(string uuid)
		{
			api_.add(kName, "startTransfer", new Dictionary<string, object> { { "uuid", uuid } });
		}

		public void commit(string uuid)
		{
			api_.add(kName, "commit", new Dictionary<string, object> { { "uuid", uuid } });
		}
	}
}
