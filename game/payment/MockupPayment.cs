/*
 * Two Payment subclasses: MockupPayment adds nothing to the base class, while InvalidMockupPayment
 * makes requestReceipts, purchase and requestPurchase report an error at once and getReceipts
 * return an empty array.
 */
using UnityEngine;

namespace payment
{
    internal class MockupPayment : Payment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockupPayment"/> class.
        /// </summary>
        /// <param name="handler">Handler.</param>
        internal MockupPayment(PaymentHandler handler) : base(handler)
        {
            //-- nop
        }
    }

    internal class InvalidMockupPayment : Payment
    {
        internal InvalidMockupPayment(PaymentHandler handler) : base(handler)
        {
            //--nop
        }

        public override void requestReceipts()
        {
            // The error is raised directly, and no PaymentHandler call is made.
            notifyError(null, State.kRequestReceipt, "always error");
        }

        public override Receipt[] getReceipts()
        {
            return new Receipt[0];
        }

        public override void purchase(Receipt receipt)
        {
            notifyError(receipt, State.kPurchase, "always error");
        }

        public override void requestPurchase(string productId)
        {
            notifyError(null, State.kRequestPurchase, "always error");
        }
    }
}
