/// <summary>
/// Value type that bundles one purchase's transaction ID, receipt and receipt signature with its
/// source and reason strings; every constructor argument defaults to an empty string.
/// </summary>
public struct IAPTransactionData
{
    public string transactionSource;
    public string transactionReason;

    public string transactionID;

    public string receipt;

    public string receiptSignature;

    public IAPTransactionData(string transactionSource = "", string transactionReason = "", string transactionID = "", string receipt = "", string receiptSignature = "")
    {
        this.transactionSource = transactionSource;
        this.transactionReason = transactionReason;
        this.receiptSignature = receiptSignature;
        this.receipt = receipt;
        this.transactionID = transactionID;
    }
}
