/*
 * Keeps payment receipts keyed by "r." plus the receipt id. Each receipt is packed with Data.from
 * from a dictionary of product id, price, transaction id and receipt body. take reads the "r"
 * dictionary, unpacks each byte[] with Data.to and rebuilds Receipt objects without deleting them.
 * remove deletes one receipt by id.
 */
using System;
using System.Collections.Generic;
using game.common;
using game.util;

namespace game.save
{
public sealed class ReceiptSaveData : Data<ReceiptSaveData>
{
	private const string kFileName = "r";

	public ReceiptSaveData() : base(kFileName) {
	}

	public void add(global::payment.Receipt receipt) {
        var data = new Dictionary<string, System.Object>{
			{"p", receipt.productId},
			{"m", receipt.price},
			{"i", receipt.transactionId},
			{"b", receipt.transactionReceipt},
		};

		this.set("r." + receipt.id, Data<ReceiptSaveData>.from(data));
	}
	
	public  System.Collections.Generic.List<global::payment.Receipt> take() {
        var all  = @get("r") as Dictionary<string, System.Object>;
		var take = new System.Collections.Generic.List<global::payment.Receipt>();
		if (all != null) {
			foreach (var pair in all) {
				// Null values are skipped, so an entry stored as null yields no receipt.
				if (pair.Value == null) {
					continue;
				}

				// Keys of the "r" dictionary are parsed as long ids, so a non-numeric key makes
				// long.Parse throw.
				var id      = long.Parse(pair.Key);
				var data    = Data<ReceiptSaveData>.to((byte[])pair.Value);
				var receipt = new global::payment.Receipt(data["p"] as string,
											data["i"] as string,
											data["b"] as string,
											(int)data["m"]);
				// The id is restored from the key, not from the packed data, which holds no id.
				receipt.id = id;
				take.Add(receipt);
			}
		}

		return take;
	}
	
	public  void remove(long id) {
		this.remove("r." + id);
	}
}
}
