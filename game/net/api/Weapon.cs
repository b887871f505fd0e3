/*
 * Builds the client's weapon requests to the server. Each call queues a named method and its
 * parameters on the shared WebAPI under the "Weapon" group, and result reads back what the WebAPI
 * holds for that method. New weapons travel as rows built by rowOf; the other calls carry weapon
 * ids. kErrorData maps status codes to user messages.
 */
using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The player's weapons.
	/// </summary>
	public class Weapon
	{
		/// <summary>
		/// Passed with every add and resultOf call, so this class's requests and their results
		/// share one group name.
		/// </summary>
		private const string kName = "Weapon";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 402, "所持金が不足しています。" },
			{ 404, "武器が見つかりません。" },
			{ 413, "武器所持数オーバーです" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Weapon(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			// Pass the same method string the request used, such as "getList" or "addAny".
			return api_.resultOf(kName, method);
		}

		public void getList()
		{
			api_.add(kName, "getList", new Dictionary<string, object>());
		}

		public void add(game.character.Weapon weapon)
		{
			api_.add(kName, "add", new Dictionary<string, object> { { "weapon", rowOf(weapon) } });
		}

		public void addAny(List<game.character.Weapon> weapons)
		{
			// Sends one array with a row per weapon, in list order; an empty list sends an empty
			// array.
			var rows = new Dictionary<string, object>[weapons.Count];
			for (var i = 0; i < rows.Length; ++i) {
				rows[i] = rowOf(weapons[i]);
			}

			api_.add(kName, "addAny", new Dictionary<string, object> { { "weapons", rows } });
		}

		public void remove(long id)
		{
			api_.add(kName, "remove", new Dictionary<string, object> { { "id", id } });
		}

		/// <summary>
		/// Sells the weapons for price.
		/// </summary>
		public void buy(List<long> ids, int price)
		{
			// The ids list is sent as an array made by ToArray, in list order.
			api_.add(kName, "buy", new Dictionary<string, object> {
				{ "ids", ids.ToArray() },
				{ "price", price },
			});
		}

		public void changeFavorite(long id, bool isFavorite)
		{
			api_.add(kName, "changeFavorite", new Dictionary<string, object> {
				{ "id", id },
				{ "favorite", isFavorite },
			});
		}

		public void reinforce(long id, List<game.character.Weapon> materials)
		{
			// Materials are sent by id in list order: materials with ids 5 and 9 give [5, 9].
			var ids = new long[materials.Count];
			for (var i = 0; i < ids.Length; ++i) {
				ids[i] = materials[i].id;
			}

			api_.add(kName, "reinforce", new Dictionary<string, object> {
				{ "id", id },
				{ "materials", ids },
			});
		}

		public void qualityUp(long id)
		{
			api_.add(kName, "qualityUp", new Dictionary<string, object> { { "id", id } });
		}

		/// <summary>
		/// A new weapon as a weapon row: master id and experience.
		/// </summary>
		private static Dictionary<string, object> rowOf(game.character.Weapon weapon)
		{
			// weaponId is the master id; the weapon's own id is not part of the row.
			return new Dictionary<string, object> {
				{ "wid", weapon.weaponId },
				{ "exp", weapon.level.totalExperience },
			};
		}
	}
}
