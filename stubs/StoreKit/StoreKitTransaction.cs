// Stand-in for the store plug-in's transaction. The stand-in store makes none; the type carries
// what the payment code reads.
namespace StoreKit
{
	public class StoreKitTransaction
	{
		public string productIdentifier;
		public string transactionIdentifier;
		public string base64EncodedTransactionReceipt;
		public StoreKitTransactionState transactionState;

		public override string ToString()
		{
			return string.Format("<StoreKitTransaction> ID: {0}, quantity: 1, state: {1}, transactionIdentifier: {2}",
				productIdentifier, transactionState, transactionIdentifier);
		}
	}
}
