using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Draws. begin gives a nonce that the draw sends back.
	/// </summary>
	public class Gacha
	{
		private const string kName = "Gacha";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 402, "神晶石が不足しています。" },
			{ 404, "このガチャは終了しました。" },
			{ 413, "ドールの所持数が限界です" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Gacha(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// The draw counts of each gacha.
		/// </summary>
		public void getList()
		{
			api_.add(kName, "getList", new Dictionary<string, object>());
		}

		public void begin()
		{
			api_.add(kName, "begin", new Dictionary<string, object>());
		}

		/// <summary>
		/// Sent as "doNormal". nonce: begin's; setId: the gacha set drawn.
		/// </summary>
		public void doGacha(string nonce, int setId)
		{
			api_.add(kName, "doNormal", new Dictionary<string, object> {
				{ "nonce", nonce },
				{ "setId", setId },
			});
		}
	}
}
