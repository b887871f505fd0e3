/*
 * Sends Material calls through the given WebAPI: getList and buy each add a call named by kName
 * and a method with its arguments, and result looks up a method's reply under the same kName.
 */
using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The player's materials.
	/// </summary>
	public class Material
	{
		private const string kName = "Material";

		private readonly WebAPI api_;

		public Material(WebAPI api)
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
		/// Sells amount of material materialId for price.
		/// </summary>
		public void buy(int materialId, int amount, int price)
		{
			// Values are passed on unchecked, so a zero or negative amount or price reaches the
			// server as given.
			api_.add(kName, "buy", new Dictionary<string, object> {
				{ "materialId", materialId },
				{ "amount", amount },
				{ "price", price },
			});
		}
	}
}
