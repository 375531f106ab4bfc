namespace SdlUtils.Enums
{
    /// <summary>The documents that the program writes for a reservation, an account or an order.</summary>
    public enum HTMLDocType
    {
        Confirmation = 0,
        Invoice = 1,
        Statement = 2,
        InvoiceAsStatement = 3,
        Payment = 4,
        Quote = 5,
        PurchaseOrder = 6
    }
}
