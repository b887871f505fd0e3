using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Checks the connection: the server answers the message back.
	/// </summary>
	public class APITest
	{
		private const string kName = "APITest";

		private readonly WebAPI api_;

		public APITest(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		public void ping(string message)
		{
			api_.add(kName, "ping", new Dictionary<string, object> { { "message", message } });
		}
	}
}
