using System;

namespace SdlUtils.Structs
{
    /// <summary>An invoice as the invoice search lists it: whom it is for (the account, else the guest) and its amount.</summary>
    public struct SearchInvoicesStruct
    {
        public int InvoiceID;
        public DateTime DateCreated;
        public string Name;
        public decimal Amount;
        public bool IsCancelled;
        public string Comments;
    }
}
