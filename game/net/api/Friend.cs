using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Friends: the list, requests, search and the invite code. Friends are named by their user
	/// id (string).
	/// </summary>
	public class Friend
	{
		private const string kName = "Friend";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "入力内容が正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 403, "申請に失敗しました\n最新のフレンド情報を確認してください" },
			{ 404, "該当するユーザー情報がありません" },
			{ 409, "既に申請済みのユーザーです" },
			{ 412, "フレンド数が上限に達しています" },
			{ 413, "相手のフレンド枠がいっぱいです" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Friend(WebAPI api)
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
		/// Players to offer as friends or quest helpers.
		/// </summary>
		public void getNeighbors()
		{
			api_.add(kName, "getNeighbors", new Dictionary<string, object>());
		}

		public void findAtId(string id)
		{
			api_.add(kName, "findAtId", new Dictionary<string, object> { { "id", id } });
		}

		public void request(string id)
		{
			api_.add(kName, "request", new Dictionary<string, object> { { "id", id } });
		}

		public void accept(string id)
		{
			api_.add(kName, "accept", new Dictionary<string, object> { { "id", id } });
		}

		/// <summary>
		/// Rejects a request, cancels one's own, or removes a friend.
		/// </summary>
		public void reject(string id)
		{
			api_.add(kName, "reject", new Dictionary<string, object> { { "id", id } });
		}

		/// <summary>
		/// Clears the notices of rejected requests.
		/// </summary>
		public void clearStatus()
		{
			api_.add(kName, "clearStatus", new Dictionary<string, object>());
		}

		/// <summary>
		/// Sent as "inputInviteCode".
		/// </summary>
		public void inputCode(string code)
		{
			api_.add(kName, "inputInviteCode", new Dictionary<string, object> { { "code", code } });
		}
	}
}
