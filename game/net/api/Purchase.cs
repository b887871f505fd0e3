using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// Crystal purchases (store receipts) and what crystals buy.
	/// </summary>
	public class Purchase
	{
		private const string kName = "Purchase";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 402, "神晶石が不足しています。" },
			{ 404, "商品が見つかりません。" },
			{ 409, "この購入は既に処理されています。" },
			{ 413, "拡大上限に達しています。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Purchase(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// Buys shop item shopId with crystals.
		/// </summary>
		public void buy(int shopId)
		{
			api_.add(kName, "buy", new Dictionary<string, object> { { "shopId", shopId } });
		}

		/// <summary>
		/// Finishes the work on workbench slot with crystals.
		/// </summary>
		public void buyWeaponTerminateForce(int slot)
		{
			api_.add(kName, "buyWeaponTerminateForce", new Dictionary<string, object> { { "slot", slot } });
		}

		/// <summary>
		/// The receipts the server has not completed.
		/// </summary>
		public void getReceipts()
		{
			api_.add(kName, "getReceipts", new Dictionary<string, object>());
		}

		/// <summary>
		/// Opens a receipt for productId before the store purchase.
		/// </summary>
		public void request(string productId)
		{
			api_.add(kName, "request", new Dictionary<string, object> { { "productId", productId } });
		}

		/// <summary>
		/// The store's transaction for receipt id.
		/// </summary>
		public void purchase(string productId, long id, string transactionId, string transactionReceipt, string transactionSignature)
		{
			api_.add(kName, "purchase", receiptOf(productId, id, transactionId, transactionReceipt, transactionSignature));
		}

		/// <summary>
		/// Grants the crystals of receipt id.
		/// </summary>
		public void complete(string productId, long id, string transactionId, string transactionReceipt, string transactionSignature)
		{
			api_.add(kName, "complete", receiptOf(productId, id, transactionId, transactionReceipt, transactionSignature));
		}

		private static Dictionary<string, object> receiptOf(string productId, long id, string transactionId, string transactionReceipt, string transactionSignature)
		{
			return new Dictionary<string, object> {
				{ "productId", productId },
				{ "id", id },
				{ "transactionId", transactionId },
				{ "transactionReceipt", transactionReceipt },
				{ "transactionSignature", transactionSignature },
			};
		}
	}
}
