/*
 * Connects StoreKit events to the Payment base notifications and to the PaymentHandler server
 * calls. Restoring receipts runs handler.getReceipts, then requestProductData, and the
 * product-list event fills prices. Buying runs requestPurchase and handler.request, then StoreKit
 * purchaseProduct. The awaiting-confirmation event leads to purchase and handler.purchase, which
 * finishes the pending transaction and starts a 45-second timer. Either purchaseSuccessful or that
 * timer calls handler.complete. Receipts and prices kept in the base class are shared by all
 * handlers, and lastProductId_ links failure events back to a receipt.
 */
using UnityEngine;
using System.Collections.Generic;
using StoreKit;
using game.payment;

namespace payment
{
    internal class IOSPayment : Payment
    {
        /// <summary>
        /// Transaction ids reported as completed, each held once.
        /// </summary>
        private List<string> completed_ = new List<string>();
        /// <summary>
        /// Initializes a new instance of the <see cref="IOSPayment"/> class.
        /// </summary>
        /// <param name="handler">Handler.</param>
        internal IOSPayment(PaymentHandler handler) : base(handler)
        {
            // Each subscription here must be removed in cleanup with the same method, or the
            // static StoreKitManager events keep calling this instance.
            StoreKitManager.productPurchaseAwaitingConfirmationEvent += productPurchaseAwaitingConfirmationEvent;
            StoreKitManager.transactionUpdatedEvent += transactionUpdatedEvent;
            StoreKitManager.purchaseSuccessfulEvent += purchaseSuccessful;
            StoreKitManager.purchaseCancelledEvent += purchaseCancelled;
            StoreKitManager.purchaseFailedEvent += purchaseFailed;

            StoreKitManager.productListReceivedEvent += productListReceivedEvent;
            StoreKitManager.productListRequestFailedEvent += productListRequestFailed;
			// With auto-confirm off, StoreKit transactions stay pending until
			// finishPendingTransaction runs after the server accepts the purchase.
			StoreKitManager.autoConfirmTransactions = false;
        }

        /// <summary>
        /// The finalizer also unsubscribes from the StoreKit events.
        /// </summary>
        ~IOSPayment()
        {
            cleanup();
        }

        public override void cleanup()
        {
            trace("cleanup");
            StoreKitManager.productPurchaseAwaitingConfirmationEvent -= productPurchaseAwaitingConfirmationEvent;
            StoreKitManager.transactionUpdatedEvent -= transactionUpdatedEvent;
            StoreKitManager.purchaseSuccessfulEvent -= purchaseSuccessful;
            StoreKitManager.purchaseCancelledEvent -= purchaseCancelled;
            StoreKitManager.purchaseFailedEvent -= purchaseFailed;

            StoreKitManager.productListReceivedEvent -= productListReceivedEvent;
            StoreKitManager.productListRequestFailedEvent -= productListRequestFailed;
        }

        private void productListReceivedEvent(List<StoreKitProduct> productList)
        {
            foreach (var v in productList) {
                var key = v.productIdentifier;
                int price = 0;
                // Only positive integer prices are stored: "120" becomes 120, while "1.99" fails
                // TryParse and leaves any earlier price for that key.
                if (int.TryParse(v.price, out price) && price > 0) {
                    prices_[key] = price;
                }
            }
            trace("product list received.");
            // Receiving the product list is what completes the receipt-request phase started by
            // requestReceipts.
            notifyComplete(
                null,
                State.kRequestReceipt,
                string.Empty);
        }

        private void productListRequestFailed(string error)
        {
            trace("productListRequestFailed");
            notifyError(null, State.kRequestReceipt, string.Empty);
        }

        private void productPurchaseAwaitingConfirmationEvent(StoreKitTransaction transaction)
        {
            var receipt = findReceipt(transaction.productIdentifier);

            trace("awaiting : " + transaction.productIdentifier);
            // With no local receipt for the product, the store data is recorded and an error is
            // reported. Otherwise the transaction data and price are copied in and the receipt
            // goes to purchase.
            if (receipt == null) {
                receipt = addReceipt(
                    transaction.productIdentifier,
                    transaction.transactionIdentifier,
                    transaction.base64EncodedTransactionReceipt,
                    findPrice(transaction.productIdentifier));
                notifyError(receipt, State.kRequestPurchase,
                            "receipt is missing.");
            } else {
                receipt.transactionReceipt = transaction.base64EncodedTransactionReceipt;
                receipt.transactionId = transaction.transactionIdentifier;
                receipt.price = findPrice(receipt.productId);
                purchase(receipt);
            }
        }

        private void transactionUpdatedEvent(StoreKitTransaction transaction)
        {
            trace("update:" + transaction);
            var receipt = findReceipt(transaction.productIdentifier);
            // Failed and any unlisted state report an error. Purchasing and Deferred report
            // progress. Purchased and Restored do nothing here.
            switch (transaction.transactionState) {
                case StoreKitTransactionState.Purchasing:
                    notifyProgressing(receipt, State.kPurchase, 
                    "purchasing");
                    break;
                case StoreKitTransactionState.Purchased:
                    break;
                case StoreKitTransactionState.Failed:
                default:
                    notifyError(receipt, State.kPurchase, "failed");
                    break;
                case StoreKitTransactionState.Restored:
                    break;
                case StoreKitTransactionState.Deferred:
                    notifyProgressing(receipt, State.kPurchase, "deferred");
                    break;
            }
        }
        
        private void purchaseSuccessful(StoreKitTransaction transaction)
        {
            // The first lookup passes true; if it finds nothing, the plain product-id lookup is
            // tried before giving up.
            var receipt = findReceipt(transaction.productIdentifier, true);
            if (receipt == null) {
                trace("invalid receipt status...?");
                receipt = findReceipt(transaction.productIdentifier);
            }

            if (receipt == null) {
                notifyError(null, State.kPurchase, "fail");
                return;
            }

            receipt.status = State.kCompleted;
            try {
                // If the price lookup throws, the receipt keeps its previous price.
                receipt.price = findPrice(transaction.productIdentifier);
            } catch {
                //-- nop
            }
            // Clears the "pay" timer set in purchase, so the timer does not call complete a second
            // time.
            game.payment.PaymentSystem.system().clearTimer("pay");
            handler.complete(receipt, delegate(Receipt p) {
                notifyCompleteReceipt(p.transactionId);
                notifyComplete(p, State.kPurchase, string.Empty);
                removeReceipt(receipt);
            }, delegate(Receipt p, int code) {
                notifyError(p, State.kPurchase, code.ToString());
            });
        }

        private void purchaseFailed(string error)
        {
            trace("purchaseFailed");
            // The failure event carries no product id, so the receipt is found through the product
            // last passed to requestPurchase.
            var receipt = findReceipt(lastProductId_, true);
            notifyError(receipt, State.kPurchase, error);
        }

        private void purchaseCancelled(string error)
        {
            trace("purchaseCancelled");
            var receipt = findReceipt(lastProductId_, true);
            notifyError(receipt, State.kPurchase, "cancel");
        }

        public override void requestReceipts()
        {
            trace("requestReceipts");
            // On success, each server receipt is merged into the local list, then product data is
            // requested. The flow continues in productListReceivedEvent or
            // productListRequestFailed.
            handler.getReceipts(
                delegate(List<Receipt> receipts){
                //-- print or update receipts.
                trace("Success!!");
                foreach(Receipt p in receipts)
                {
                    var r=addReceipt(p);
                }
                foreach (Receipt p in receipts_)
                {
                    trace("receipt::"+p.id);
                }
                
                StoreKitBinding.requestProductData(products);
            },
                delegate(){

                trace("Error occurs.");
                notifyError(
                    null,
                    State.kRequestReceipt,
                    string.Empty);
            });
        }

        public override void purchase(Receipt receipt)
        {
            if (isValid() == false) {
                notifyError(null, State.kPurchase, "not valid");
                return;
            }

            trace("status:" + receipt.status);
            // addReceipt's return value is used from here on, so later steps act on the stored
            // instance.
            receipt = addReceipt(receipt);
            // A receipt already marked completed skips the server purchase step and goes straight
            // to complete.
            if (receipt.status == State.kCompleted) {
                try {
                    receipt.price = findPrice(receipt.productId);
                } catch {
                    //-- nop
                }
                handler.complete(receipt, delegate(Receipt p) {
                    notifyCompleteReceipt(p.transactionId);
                    notifyComplete(p, State.kPurchase, string.Empty);
                    removeReceipt(receipt);
                }, delegate(Receipt p, int code) {
                    notifyError(p, State.kPurchase, code.ToString());
                });
                return;
            }

            // After the server accepts, the status becomes kPurchase and a 45-second "pay" timer
            // is set to call complete unless purchaseSuccessful clears it first. The StoreKit
            // transaction is then finished.
            handler.purchase(receipt, delegate(Receipt p) {
                p.status = State.kPurchase;
                game.payment.PaymentSystem.system().setTimer("pay", 45f, delegate{
                    try {
                        p.price = findPrice(p.productId);
                    } catch {
                        //-- nop
                    }
                    handler.complete(receipt, delegate(Receipt r) {
                        notifyCompleteReceipt(r.transactionId);
                        notifyComplete(r, State.kPurchase, string.Empty);
                        removeReceipt(receipt);
                    }, delegate(Receipt r, int code) {
                        notifyError(r, State.kPurchase, code.ToString());
                    });
                });
                StoreKitBinding.finishPendingTransaction(p.transactionId);
            }, delegate(Receipt p, int code) {
                // Product data is requested again before the error is reported.
                StoreKitBinding.requestProductData(products);
                notifyError(p, State.kPurchase, code.ToString());
            });
        }

        public override void requestPurchase(string productId)
        {
            if (isValid() == false) {
                notifyError(null, State.kRequestPurchase, "not valid");
                return;
            }

            // Stored for purchaseFailed and purchaseCancelled, whose events carry no product id.
            lastProductId_ = productId;
            // The receipt starts with empty transaction fields; the store purchase opens only
            // after the server has assigned its id.
            handler.request(addReceipt(productId, string.Empty, string.Empty, getPrice(productId)), delegate(Receipt r) {
                r.status = State.kRequestPurchase;
                StoreKitBinding.purchaseProduct(productId, 1);
            }, delegate(Receipt r, int code) {
                trace("request error: " + code);
                // Code 0 goes straight to purchase. A negative code refreshes product data and
                // reports "-1", so -3 is reported as "-1". A positive code is reported as it is.
                if (code == 0) {
                    purchase(r);
                } else if (code < 0) {
                    StoreKitBinding.requestProductData(products);
                    notifyError(r, State.kRequestPurchase, "-1");
                } else {
                    notifyError(r, State.kRequestPurchase, code.ToString());
                }
            });
        }

        public override bool isValid()
        {
            return StoreKitBinding.canMakePayments();
        }

        public void notifyCompleteReceipt(string id)
        {
            if (!completed_.Contains(id)) {
                completed_.Add(id);
            }
        }
    }
}
