using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Tutorial progress: the steps reached and the help pages seen.
	/// </summary>
	public class Tutorial
	{
		private const string kName = "Tutorial";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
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

		public Tutorial(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// Marks help page tutorialId as seen.
		/// </summary>
		public void view(int tutorialId)
		{
			api_.add(kName, "view", new Dictionary<string, object> { { "tutorialId", tutorialId } });
		}

		/// <summary>
		/// Records that the tutorial reached step anchorId.
		/// </summary>
		public void anchor(int anchorId)
		{
			api_.add(kName, "anchor", new Dictionary<string, object> { { "anchorId", anchorId } });
		}
	}
}
