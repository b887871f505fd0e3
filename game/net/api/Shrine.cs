using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The shrine maidens: amity, presents and the partner.
	/// </summary>
	public class Shrine
	{
		private const string kName = "Shrine";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 402, "アイテムが不足しています。" },
			{ 404, "巫女が見つかりません。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Shrine(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// The partner and each maiden's amity.
		/// </summary>
		public void getShrines()
		{
			api_.add(kName, "getShrines", new Dictionary<string, object>());
		}

		/// <summary>
		/// Records a visit to the shrine.
		/// </summary>
		public void visit()
		{
			api_.add(kName, "visit", new Dictionary<string, object>());
		}

		public void setPartner(int mikoId)
		{
			api_.add(kName, "setPartner", new Dictionary<string, object> { { "mikoId", mikoId } });
		}

		public void increaseAmity(int mikoId, int amount)
		{
			api_.add(kName, "increaseAmity", new Dictionary<string, object> {
				{ "mikoId", mikoId },
				{ "amount", amount },
			});
		}

		/// <summary>
		/// Gives present item itemId to mikoId.
		/// </summary>
		public void present(int mikoId, int itemId)
		{
			api_.add(kName, "present", new Dictionary<string, object> {
				{ "mikoId", mikoId },
				{ "itemId", itemId },
			});
		}
	}
}
