namespace SdlUtils.PmsInvoice
{
    /// <summary>An invoice that a debtor payment is allocated to, with the amount allocated to it.</summary>
    public class Invoice
    {
        public int InvoiceID = -1;
        public decimal Amount;
    }
}
