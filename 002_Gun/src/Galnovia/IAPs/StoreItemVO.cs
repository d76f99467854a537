/*
 * Plain data holders for the store. StoreItemVO carries the price text and currency details for an
 * item ID. ProductVO names a product to buy, together with its consumable flag and the transaction
 * source and reason.
 */
namespace Galnovia.IAPs
{
    public class StoreItemVO
    {
        public string price = string.Empty;
        public string currencySymbol = string.Empty;
        public string formattedPrice = string.Empty;
        public string currencyCode = string.Empty;
        public string itemID = string.Empty;
    }

    public class ProductVO
    {
        public string transactionReason = string.Empty;
        public string transactionSource = string.Empty;

        /// <summary>
        /// Defaults to true, both here and in the constructor.
        /// </summary>
        public bool consumable = true;

        public string itemID = string.Empty;

        public ProductVO(string id, bool consumable = true , string transactionSource = "", string transactionReason = "")
        {
            this.itemID = id;
            this.consumable = consumable;
            this.transactionSource = transactionSource;
            this.transactionReason = transactionReason;
        }
    }
}
