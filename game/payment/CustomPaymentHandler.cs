/*
 * Builds the product price table from cached shop definitions and runs the server side of each
 * payment step. Each receipt, request, purchase and complete call queues a call on a Purchase
 * bound to a new WebAPI connection, sends it with connect, and reads the named result in the
 * success callback. The ReceiptSaveData singleton is shared by every step: receipts are added,
 * merged, saved or removed there as calls succeed or fail. A purchase follows request (server
 * assigns the receipt id), then purchase (registers the store transaction), then complete (applies
 * the server's crystal balances and clears the product's stored receipts).
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using game.common;
using game.net;
using game.net.api;
using game.payment;
using game.save;
using payment;

namespace game.payment
{
	public class CustomPaymentHandler : PaymentHandler
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomPaymentHandler"/> class.
		/// </summary>
		public CustomPaymentHandler()
		{
		}

		/// <summary>
		/// Gets the products.
		/// </summary>
		/// <returns>The products.</returns>
		public override Dictionary<string, int>  getProducts()
        {
            // Maps each shop entry's productid, with the "and_" prefix, to its price; for example
            // productid "gem1" with price 120 gives "and_gem1" → 120. Add throws on a repeated
            // product id, and the casts throw if an entry lacks either key.
            var result = new Dictionary<string, int>();
            var shops = game.common.ISingleton<game.save.DefineCache>.instance().defines.shops["psd"];
            foreach(Dictionary<string, object> v in (Dictionary<string, object>[])shops)
            {
                result.Add("and_"+(string)v["productid"], (int)v["price"]);
            }
            return result;
        }

		/// <summary>
		/// Gets the receipts.
		/// </summary>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public override void getReceipts(Action<List<Receipt>> onSuccess, Action onError)
		{
			var connection = new WebAPI();
			var purchase = new Purchase(connection);
			// Only queues the call; nothing is sent until connect below.
			purchase.getReceipts();

            // Stored receipts are loaded before they are read and rewritten below.
            ISingleton<ReceiptSaveData>.instance().load();

            var rs = ISingleton<ReceiptSaveData>.instance().take();
            foreach(var r in rs)
            {
                // A receipt whose productId already starts with "and_" is kept as is; any other is
                // added again under the prefixed id with all its fields copied, so "gem1" becomes
                // "and_gem1".
                if(0 == r.productId.IndexOf("and_")){
                    continue;
                }
                string nid = "and_"+r.productId;
                Receipt newr = new Receipt(nid,r.transactionId, r.transactionReceipt, r.price);
                newr.parameter = r.parameter;
                newr.status = r.status;
                newr.transactionSignature = r.transactionSignature;
                newr.id = r.id;
                ISingleton<ReceiptSaveData>.instance().add(newr);
            }
            
			connection.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
                // Each server entry uses short keys: p, t and h become productId, transactionId
                // and transactionReceipt, ri the id and rs the signature; price starts at 0.
                var rawrs = purchase.result("getReceipts")["rs"] as Dictionary<string, object>[];

                var receipts = new List<Receipt>();
                foreach(var v in rawrs)
                {
                    var newReceipt = new Receipt((string)v["p"],(string)v["t"],(string)v["h"],0);
                    newReceipt.id = (long)v["ri"];
                    newReceipt.transactionSignature = (string)v["rs"];
                    // Keeps one receipt per product, the one with the highest ri: entries with ri
                    // 5 then 7 keep 7, and entries with ri 7 then 5 skip 5.
                    var old = receipts.Find(o=>{
                        return o.productId == newReceipt.productId;
                    });
                    if (old != null) {
                        if (newReceipt.id > old.id) {
                            receipts.Remove(old);
                        } else {
                            continue;
                        }
                    }
                    receipts.Add(newReceipt);
                
                    Debug.Log("receipt:"+newReceipt.id);
                    // Matches a stored receipt by id first, and by productId only when no id
                    // matches.
                    var defrecipt = ISingleton<ReceiptSaveData>.instance().take().Find(o=> {return o.id == newReceipt.id;});
                    if(null == defrecipt){
                        defrecipt = ISingleton<ReceiptSaveData>.instance().take().Find(o=> {return o.productId == newReceipt.productId;});
                    }
                    
                    if(null == defrecipt){
                        ISingleton<ReceiptSaveData>.instance().add(newReceipt);
                    }else{
                        // Only empty fields are filled from the server, so values already stored
                        // locally win.
                        if(string.IsNullOrEmpty(defrecipt.transactionReceipt)){
                            defrecipt.transactionReceipt = newReceipt.transactionReceipt;
                        }
                        if(string.IsNullOrEmpty(defrecipt.transactionSignature)){
                            defrecipt.transactionSignature = newReceipt.transactionSignature;
                        }
                        if(string.IsNullOrEmpty(defrecipt.transactionId)){
                            defrecipt.transactionId = newReceipt.transactionId;
                        }
                        ISingleton<ReceiptSaveData>.instance().add(defrecipt);
                    }
                }

				// The caller gets the deduplicated server list, not the merged stored list.
				onSuccess(receipts);
			}, delegate(int code, string error, Dictionary<string, object> result) {
				onError();
			});
		}

		public override void purchase(Receipt receipt, Action<Receipt> onSuccess, Action<Receipt, int> onError)
		{
			// A null receipt is reported with code -400, and no call is sent.
			if (receipt == null) {
				onError(null, -400);
				return;
			}

			var connection = new WebAPI();
			var purchase = new Purchase(connection);

            // The receipt is saved before the call, so a local record exists while the call is in
            // flight.
            ISingleton<ReceiptSaveData>.instance().add(receipt);
            ISingleton<ReceiptSaveData>.instance().save();
			purchase.purchase(receipt.productId, receipt.id, receipt.transactionId ,receipt.transactionReceipt, receipt.transactionSignature);
			connection.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
				object value;
				// If the server returns an ri that differs from the local id, the entry under the
				// old id is removed and the receipt is re-keyed before it is stored and saved
				// again.
				if (purchase.result("purchase").TryGetValue("ri", out value))
				{
					long id = (long)value;
					if (receipt.id != id) {
						ISingleton<ReceiptSaveData>.instance().remove(receipt.id);
						receipt.id = id;
					}
				}
                ISingleton<ReceiptSaveData>.instance().add(receipt);
                ISingleton<ReceiptSaveData>.instance().save();
				onSuccess(receipt);
			}, delegate(int code, string error, Dictionary<string, object> result) {
                // On failure the local record is dropped, so the receipt is not kept as pending.
                ISingleton<ReceiptSaveData>.instance().remove(receipt.id);
                ISingleton<ReceiptSaveData>.instance().save();
				onError(receipt, code);
			});
		}

		/// <summary>
		/// Requests a new receipt.
		/// </summary>
		/// <param name="receipt">Receipt.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public override void request(Receipt receipt, Action<Receipt> onSuccess, Action<Receipt, int> onError)
		{
            var old = ISingleton<ReceiptSaveData>.instance().take().Find(o=> {return o.productId == receipt.productId;});
			var connection = new WebAPI();
			var purchase = new Purchase(connection);
			purchase.request(receipt.productId);
			connection.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
                // The server's ri becomes the receipt id; the cast throws if the key is missing.
                receipt.id = (long)purchase.result("request")["ri"];
                onSuccess(receipt);
			}, delegate(int code, string error, Dictionary<string, object> result) {
				onError(receipt, code);
			});
		}

		public override void complete(Receipt receipt, Action<Receipt> onSuccess, Action<Receipt, int> onError)
		{
            Debug.Log("Complete!!!");
			// A null receipt is reported with code 0, and no call is sent.
			if (receipt == null) {
				onError(receipt, 0);
				return;
			}

            // The receipt is saved as completed before the call. A later IOSPayment.purchase on
            // this receipt then goes straight to complete.
            receipt.status = Payment.State.kCompleted;
            ISingleton<ReceiptSaveData>.instance().add(receipt);
            ISingleton<ReceiptSaveData>.instance().save();
            
			var connection = new WebAPI();
			var purchase = new Purchase(connection);
			purchase.complete(receipt.productId, receipt.id, receipt.transactionId, receipt.transactionReceipt, receipt.transactionSignature);
			connection.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
                // The server returns absolute balances, a for crystals and fa for free crystals.
                // These overwrite the saved values rather than being added to them.
                var r = purchase.result("complete");
                int crystal = (int)r["a"];
                int fcrystal = (int)r["fa"];
                ISingleton<game.save.SaveData>.instance().crystal = crystal;
                ISingleton<game.save.SaveData>.instance().freeCrystal = fcrystal;
                ISingleton<game.save.SaveData>.instance().save();
                
                // The crystal display is refreshed only when the resident UI scene exists.
                var currentScene = game.common.SceneBase<game.scene.main.UiResidentScene>.instance ();
				if(currentScene != null)
                    currentScene.updateCrystal();
                
                Debug.Log("remvoe receipt:"+receipt.productId);
                // Removes the receipt by id, then removes any other stored receipt with the same
                // productId, so the product has no pending entries left.
                ISingleton<ReceiptSaveData>.instance().remove(receipt.id);
                foreach(var p in ISingleton<ReceiptSaveData>.instance().take()){
                    if(p.productId == receipt.productId){
                        ISingleton<ReceiptSaveData>.instance().remove(p.id);
                    }
                }
                foreach(var p in ISingleton<ReceiptSaveData>.instance().take()){
                    Debug.Log("receipt:"+p.productId);
                }
                ISingleton<ReceiptSaveData>.instance().save();

				// Analytics calls run after onSuccess and send the product id and the price as a
				// string.
				onSuccess(receipt);
                FoxPlugin.addParameter ("_sku", receipt.productId);
                FoxPlugin.addParameter ("_price", receipt.price.ToString());
				FoxPlugin.sendLtv (4794, ISingleton <game.save.SaveData>.instance().fullUnique);
                FoxPlugin.sendEventPurchase ("purchase", null, null, null, receipt.productId, receipt.productId, (double)receipt.price, 1, null);

			}, delegate(int code, string error, Dictionary<string, object> result) {
				onError(receipt, code);
			});
		}
	}
}
