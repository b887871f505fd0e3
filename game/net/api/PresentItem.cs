using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The items that can be given to the partner.
	/// </summary>
	public class PresentItem
	{
		private const string kName = "PresentItem";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public PresentItem(WebAPI api)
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
	}
}
