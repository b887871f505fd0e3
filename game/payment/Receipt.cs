namespace payment
{
    /// <summary>
    /// One store purchase as the game and its server track it: a server ticket (id) for a product,
    /// and the store's transaction once the store has one.
    /// </summary>
    public class Receipt
    {
        public Receipt(string productId, string transactionId, string transactionReceipt, int price)
        {
            this.productId = productId;
            this.transactionId = transactionId;
            this.transactionReceipt = transactionReceipt;
            this.price = price;
        }

        public string productId { get; private set; }

        /// <summary>
        /// Server ticket id; 0 until the server has issued one.
        /// </summary>
        public long id { get; set; }

        public string transactionId { get; set; }

        public string transactionReceipt { get; set; }

        public string transactionSignature { get; set; }

        public int price { get; set; }

        public Payment.State status { get; set; }

        public string parameter { get; set; }
    }
}
