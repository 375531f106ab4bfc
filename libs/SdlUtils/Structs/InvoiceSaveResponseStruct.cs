namespace SdlUtils.Structs
{
    /// <summary>An invoice as saved (its InvoiceID -1 where it was not), and why it was not.</summary>
    public class InvoiceSaveResponseStruct
    {
        public SdhInvoice Invoice;
        public string ErrorMessage = "";
    }
}
