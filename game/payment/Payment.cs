using System;
using System.Collections.Generic;
using UnityEngine;

namespace payment
{
    /// <summary>
    /// Base of the store payments. It keeps the receipts in progress (one per product), the
    /// prices, and the events the screens listen to. Without a store (this class alone) the
    /// receipts can be listed from the server, but nothing can be bought: a purchase completes
    /// only through a store's confirmation, which a subclass brings.
    /// </summary>
    public abstract class Payment
    {
        /// <summary>
        /// The step an event reports on.
        /// </summary>
        public enum State
        {
            kRequestReceipt,
            kRequestPurchase,
            kPurchase,
            kCompleted,
        }

        public event Action<Receipt, State, string> errorOccursEvent;
        public event Action<Receipt, State, string> successEvent;
        public event Action<Receipt, State, string> progressingEvent;

        protected List<Receipt> receipts_ = new List<Receipt>();

        /// <summary>
        /// Prices the store reported, by product id.
        /// </summary>
        protected Dictionary<string, int> prices_ = new Dictionary<string, int>();

        /// <summary>
        /// Product of the purchase in progress.
        /// </summary>
        protected string lastProductId_ = string.Empty;

        protected Payment(PaymentHandler handler)
        {
            this.handler = handler;
        }

        protected PaymentHandler handler { get; private set; }

        /// <summary>
        /// Product ids of the game's shop table.
        /// </summary>
        protected string[] products
        {
            get { return new List<string>(handler.getProducts().Keys).ToArray(); }
        }

        //--------------------------------------------------------------------------------------
        // overridable

        /// <summary>
        /// Lists the server's receipts into this payment.
        /// </summary>
        public virtual void requestReceipts()
        {
            handler.getReceipts(
                delegate(List<Receipt> receipts) {
                    foreach (Receipt p in receipts) {
                        addReceipt(p);
                    }
                    notifyComplete(null, State.kRequestReceipt, string.Empty);
                },
                delegate() {
                    notifyError(null, State.kRequestReceipt, string.Empty);
                });
        }

        public virtual Receipt[] getReceipts()
        {
            return receipts_.ToArray();
        }

        /// <summary>
        /// No store: the purchase is refused.
        /// </summary>
        public virtual void purchase(Receipt receipt)
        {
            notifyError(receipt, State.kPurchase, "not valid");
        }

        /// <summary>
        /// No store: the purchase is refused.
        /// </summary>
        public virtual void requestPurchase(string productId)
        {
            notifyError(null, State.kRequestPurchase, "not valid");
        }

        /// <summary>
        /// Whether a store can take payments.
        /// </summary>
        public virtual bool isValid()
        {
            return false;
        }

        public virtual void cleanup()
        {
        }

        //--------------------------------------------------------------------------------------
        // receipts and prices

        /// <summary>
        /// Keeps one receipt per product: a receipt for the same product is replaced.
        /// </summary>
        protected Receipt addReceipt(Receipt receipt)
        {
            var old = receipts_.Find(o => o.productId == receipt.productId);
            if (old == receipt) {
                return receipt;
            }
            if (old != null) {
                receipts_.Remove(old);
            }
            receipts_.Add(receipt);
            return receipt;
        }

        protected Receipt addReceipt(string productId, string transactionId, string transactionReceipt, int price)
        {
            return addReceipt(new Receipt(productId, transactionId, transactionReceipt, price));
        }

        protected void removeReceipt(Receipt receipt)
        {
            receipts_.Remove(receipt);
        }

        /// <summary>
        /// The receipt for the product; with pending, only one not yet completed.
        /// </summary>
        protected Receipt findReceipt(string productId, bool pending = false)
        {
            return receipts_.Find(o => o.productId == productId && (!pending || o.status != State.kCompleted));
        }

        /// <summary>
        /// The store's price if it reported one, else the shop table's.
        /// </summary>
        protected int findPrice(string productId)
        {
            int price;
            if (prices_.TryGetValue(productId, out price)) {
                return price;
            }
            return getPrice(productId);
        }

        /// <summary>
        /// The shop table's price; throws for a product not in the table.
        /// </summary>
        protected int getPrice(string productId)
        {
            return handler.getProducts()[productId];
        }

        //--------------------------------------------------------------------------------------
        // events

        protected void notifyError(Receipt receipt, State state, string message)
        {
            trace("error: " + state + " " + message);
            if (errorOccursEvent != null) {
                errorOccursEvent(receipt, state, message);
            }
        }

        protected void notifyComplete(Receipt receipt, State state, string message)
        {
            trace("complete: " + state);
            if (successEvent != null) {
                successEvent(receipt, state, message);
            }
        }

        protected void notifyProgressing(Receipt receipt, State state, string message)
        {
            trace("progressing: " + state + " " + message);
            if (progressingEvent != null) {
                progressingEvent(receipt, state, message);
            }
        }

        protected void trace(string message)
        {
            Debug.Log("[payment] " + message);
        }
    }
}
