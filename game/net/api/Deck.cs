using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Parties: five doll ids (0 for an empty slot) and a summon beast id (0 for none).
	/// </summary>
	public class Deck
	{
		private const string kName = "Deck";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "編成内容が正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 404, "パーティーが見つかりません。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Deck(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		public void getDecks()
		{
			api_.add(kName, "getDecks", new Dictionary<string, object>());
		}

		public void addDeck(long unit1, long unit2, long unit3, long unit4, long unit5, long summon)
		{
			api_.add(kName, "addDeck", deckOf(unit1, unit2, unit3, unit4, unit5, summon));
		}

		/// <summary>
		/// deckId: the party's index.
		/// </summary>
		public void setDeck(int deckId, long unit1, long unit2, long unit3, long unit4, long unit5, long summon)
		{
			var args = deckOf(unit1, unit2, unit3, unit4, unit5, summon);
			args.Add("deckId", deckId);

			api_.add(kName, "setDeck", args);
		}

		/// <summary>
		/// The keys of a deck row.
		/// </summary>
		private static Dictionary<string, object> deckOf(long unit1, long unit2, long unit3, long unit4, long unit5, long summon)
		{
			return new Dictionary<string, object> {
				{ "1", unit1 },
				{ "2", unit2 },
				{ "3", unit3 },
				{ "4", unit4 },
				{ "5", unit5 },
				{ "s", summon },
			};
		}
	}
}
