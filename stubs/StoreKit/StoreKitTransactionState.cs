// Stand-in for the store plug-in's transaction states.
namespace StoreKit
{
	public enum StoreKitTransactionState
	{
		Purchasing,
		Purchased,
		Failed,
		Restored,
		Deferred,
	}
}
