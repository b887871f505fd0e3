using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Panel missions.
	/// </summary>
	public class Mission
	{
		private const string kName = "Mission";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 404, "ミッションが見つかりません。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Mission(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// The current mission set and the missions done.
		/// </summary>
		public void check()
		{
			api_.add(kName, "check", new Dictionary<string, object>());
		}
	}
}
