using System;

namespace SdlUtils.Structs
{
    /// <summary>A line of a debtor's transaction history, with the account's balance after it.</summary>
    public class HistoryTransaction
    {
        public int TransactionID;
        public DateTime DateEffective;
        public string Description = "";
        public int ReservationID;
        public int InvoiceID;
        public decimal Debit;
        public decimal Credit;
        public decimal Balance;
    }
}
