// Stand-in for the ad-tracking plug-in (conversion and purchase reports). It sends nothing: each
// report is only logged.
using UnityEngine;

public static class FoxPlugin
{
	public static void sendLtv(int conversionId)
	{
		Debug.Log("FoxPlugin.sendLtv " + conversionId);
	}

	public static void sendLtv(int conversionId, string buid)
	{
		Debug.Log("FoxPlugin.sendLtv " + conversionId + " " + buid);
	}

	public static void addParameter(string name, string value)
	{
	}

	public static void sendEventPurchase(string eventName, string action, string label, string orderId,
		string sku, string itemName, double price, int quantity, string currency)
	{
		Debug.Log("FoxPlugin.sendEventPurchase " + eventName + " " + sku + " " + price + " x" + quantity);
	}
}
