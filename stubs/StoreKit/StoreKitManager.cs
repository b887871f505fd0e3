// Stand-in for the store plug-in's event hub: the events the store raises to the game.
using System;
using System.Collections.Generic;

namespace StoreKit
{
	public static class StoreKitManager
	{
		// The stand-in store makes no transaction: their events are never raised.
#pragma warning disable 0067
		/// <summary>When false, transactions wait for finishPendingTransaction.</summary>
		public static bool autoConfirmTransactions = true;

		public static event Action<List<StoreKitProduct>> productListReceivedEvent;
		public static event Action<string> productListRequestFailedEvent;
		public static event Action<StoreKitTransaction> productPurchaseAwaitingConfirmationEvent;
		public static event Action<StoreKitTransaction> transactionUpdatedEvent;
		public static event Action<StoreKitTransaction> purchaseSuccessfulEvent;
		public static event Action<string> purchaseCancelledEvent;
		public static event Action<string> purchaseFailedEvent;
#pragma warning restore 0067

		internal static void productListReceived(List<StoreKitProduct> products)
		{
			if (productListReceivedEvent != null) {
				productListReceivedEvent(products);
			}
		}

		internal static void purchaseCancelled(string error)
		{
			if (purchaseCancelledEvent != null) {
				purchaseCancelledEvent(error);
			}
		}
	}
}
