using System;

namespace SdlUtils.Structs
{
    /// <summary>The day an invoice is to be issued on.</summary>
    public struct UpdateInvoiceDateStruct
    {
        public int InvoiceID;
        public DateTime NewIssueDate;
    }
}
