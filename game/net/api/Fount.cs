using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The laboratory's gathering points.
	/// </summary>
	public class Fount
	{
		private const string kName = "Fount";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 403, "まだ収穫できません。" },
			{ 404, "採取ポイントが見つかりません。" },
			{ 413, "所持数が上限に達しています。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Fount(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// isNoGetItems: leave out the items waiting at each point.
		/// </summary>
		public void getFounts(bool isNoGetItems)
		{
			api_.add(kName, "getFounts", new Dictionary<string, object> { { "isNoGetItems", isNoGetItems } });
		}

		public void harvest(int pointId)
		{
			api_.add(kName, "harvest", new Dictionary<string, object> { { "pointId", pointId } });
		}
	}
}
