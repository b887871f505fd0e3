using System;
using System.Collections.Generic;

namespace payment
{
    /// <summary>
    /// Server side of a payment: the product list and the ticket, purchase and completion calls.
    /// A store payment calls these around the store's own steps.
    /// </summary>
    public abstract class PaymentHandler
    {
        /// <summary>
        /// Product id to price.
        /// </summary>
        public abstract Dictionary<string, int> getProducts();

        public abstract void getReceipts(Action<List<Receipt>> onSuccess, Action onError);

        /// <summary>
        /// Sends a store-confirmed purchase for verification.
        /// </summary>
        public abstract void purchase(Receipt receipt, Action<Receipt> onSuccess, Action<Receipt, int> onError);

        /// <summary>
        /// Asks for a ticket before the store purchase starts.
        /// </summary>
        public abstract void request(Receipt receipt, Action<Receipt> onSuccess, Action<Receipt, int> onError);

        /// <summary>
        /// Completes a purchase the store has confirmed.
        /// </summary>
        public abstract void complete(Receipt receipt, Action<Receipt> onSuccess, Action<Receipt, int> onError);
    }
}
