// Stand-in for the store plug-in's calls into the store. The store knows the products it is
// asked about (at price 0: it has no price list) and takes no payment: every purchase is
// answered cancelled.
using System.Collections.Generic;

namespace StoreKit
{
	public static class StoreKitBinding
	{
		const string kNoPayment = "the store takes no payment";

		public static bool canMakePayments()
		{
			return true;
		}

		public static void requestProductData(string[] productIdentifiers)
		{
			var products = new List<StoreKitProduct>();
			foreach (var id in productIdentifiers) {
				products.Add(new StoreKitProduct(id, "0"));
			}
			StoreKitManager.productListReceived(products);
		}

		public static void purchaseProduct(string productIdentifier, int quantity)
		{
			StoreKitManager.purchaseCancelled(kNoPayment);
		}

		public static void finishPendingTransaction(string transactionIdentifier)
		{
			// no transaction is ever pending
		}
	}
}
