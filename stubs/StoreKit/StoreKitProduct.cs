// Stand-in for the store plug-in's product: an identifier and its price as the store shows it.
namespace StoreKit
{
	public class StoreKitProduct
	{
		public string productIdentifier;
		public string price;

		public StoreKitProduct(string productIdentifier, string price)
		{
			this.productIdentifier = productIdentifier;
			this.price = price;
		}

		public override string ToString()
		{
			return string.Format("<StoreKitProduct> identifier: {0}, price: {1}", productIdentifier, price);
		}
	}
}
