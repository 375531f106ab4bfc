using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>A payment (a transaction of a payment type) and the parts of it that go to each invoice.</summary>
    public class AllocatePaymentToInvoiceStruct
    {
        public class InvoiceAllocation
        {
            public int InvoiceID = -1;
            public decimal Amount;
        }

        public int PaymentTransactionID = -1;
        public List<InvoiceAllocation> Invoices = new List<InvoiceAllocation>();
    }
}
