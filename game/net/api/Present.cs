using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The message box's presents and serial codes.
	/// </summary>
	public class Present
	{
		private const string kName = "Present";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "入力されたコードは正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 404, "プレゼントが見つかりません。\n受け取り期限が過ぎている可能性があります。" },
			{ 409, "このコードは既に使用されています。" },
			{ 413, "所持数が上限に達しているため\n受け取ることができませんでした。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Present(WebAPI api)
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

		public void receive(List<long> ids)
		{
			api_.add(kName, "receive", new Dictionary<string, object> { { "ids", ids.ToArray() } });
		}

		/// <summary>
		/// A serial code; its present goes to the message box.
		/// </summary>
		public void inputCode(string code)
		{
			api_.add(kName, "inputCode", new Dictionary<string, object> { { "code", code } });
		}
	}
}
