using System;

namespace SdlUtils.Structs
{
    /// <summary>What invoices are searched by (a value that is not set does not filter): number, account, reservation, contact, name, dates made.</summary>
    public class Criteria
    {
        public int InvoiceID = -1;
        public int AccountID = -1;
        public int ReservationID = -1;
        public int ContactID = -1;
        public string Name = "";
        public DateTime DateFrom;
        public DateTime DateTo;
        public bool IncludeCancelled;
    }
}
