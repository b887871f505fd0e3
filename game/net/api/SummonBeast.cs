using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The player's summon beasts.
	/// </summary>
	public class SummonBeast
	{
		private const string kName = "SummonBeast";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 404, "召喚獣が見つかりません。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public SummonBeast(WebAPI api)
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
		/// Gives the beast of master id beastId.
		/// </summary>
		public void add(int beastId)
		{
			api_.add(kName, "add", new Dictionary<string, object> { { "beastId", beastId } });
		}
	}
}
