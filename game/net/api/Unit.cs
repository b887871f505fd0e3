using System.Collections.Generic;

using game.character;

namespace game.net.api
{
	/// <summary>
	/// The player's dolls.
	/// </summary>
	public class Unit
	{
		private const string kName = "Unit";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 402, "所持金が不足しています。" },
			{ 404, "ドールが見つかりません。" },
			{ 413, "ドールの所持数が限界です" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		/// <summary>
		/// One entry of equipWeaponAny: the doll and its main and sub weapon ids, as the doll rows
		/// keep them (0 for none; a default weapon is none).
		/// </summary>
		public static Dictionary<string, object> buildForEquipWeaponAny(Kajitama doll, game.character.Weapon main, game.character.Weapon sub)
		{
			return new Dictionary<string, object> {
				{ "id", doll.id },
				{ "ew1", main == null || main.isDefaultWeapon ? 0L : main.id },
				{ "ew2", sub == null || sub.isDefaultWeapon ? 0L : sub.id },
			};
		}

		private readonly WebAPI api_;

		public Unit(WebAPI api)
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

		public void add(Kajitama doll)
		{
			api_.add(kName, "add", new Dictionary<string, object> { { "unit", rowOf(doll) } });
		}

		public void addAny(List<Kajitama> dolls)
		{
			var units = new Dictionary<string, object>[dolls.Count];
			for (var i = 0; i < units.Length; ++i) {
				units[i] = rowOf(dolls[i]);
			}

			api_.add(kName, "addAny", new Dictionary<string, object> { { "units", units } });
		}

		/// <summary>
		/// source and reason are for the server's log.
		/// </summary>
		public void remove(long id, string source, string reason)
		{
			api_.add(kName, "remove", new Dictionary<string, object> {
				{ "id", id },
				{ "source", source },
				{ "reason", reason },
			});
		}

		/// <summary>
		/// Sells the dolls for price.
		/// </summary>
		public void buy(List<long> ids, int price)
		{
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

		public void equipWeapon(long id, long weaponId)
		{
			api_.add(kName, "equipWeapon", new Dictionary<string, object> {
				{ "id", id },
				{ "weaponId", weaponId },
			});
		}

		public void equipSubWeapon(long id, long weaponId)
		{
			api_.add(kName, "equipSubWeapon", new Dictionary<string, object> {
				{ "id", id },
				{ "weaponId", weaponId },
			});
		}

		/// <summary>
		/// Entries made by buildForEquipWeaponAny.
		/// </summary>
		public void equipWeaponAny(List<Dictionary<string, object>> equips)
		{
			api_.add(kName, "equipWeaponAny", new Dictionary<string, object> { { "equips", equips.ToArray() } });
		}

		public void reinforce(long id, List<Kajitama> materials)
		{
			api_.add(kName, "reinforce", new Dictionary<string, object> {
				{ "id", id },
				{ "materials", idsOf(materials) },
			});
		}

		/// <summary>
		/// Sent as "evolve".
		/// </summary>
		public void evlove(long id, List<Kajitama> materials)
		{
			api_.add(kName, "evolve", new Dictionary<string, object> {
				{ "id", id },
				{ "materials", idsOf(materials) },
			});
		}

		/// <summary>
		/// A new doll as a doll row: master id, extend count and experience.
		/// </summary>
		private static Dictionary<string, object> rowOf(Kajitama doll)
		{
			return new Dictionary<string, object> {
				{ "sid", doll.data.id_ },
				{ "e", doll.extend },
				{ "exp", doll.level.totalExperience },
			};
		}

		private static long[] idsOf(List<Kajitama> dolls)
		{
			var ids = new long[dolls.Count];
			for (var i = 0; i < ids.Length; ++i) {
				ids[i] = dolls[i].id;
			}

			return ids;
		}
	}
}
