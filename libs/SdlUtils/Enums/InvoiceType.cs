namespace SdlUtils.Enums
{
    /// <summary>The invoices of a folio: the guest's interim and final invoices, and the invoice an account pays (on account).</summary>
    public enum InvoiceType
    {
        Interim = 0,
        Final = 1,
        OnAccount = 2
    }
}
