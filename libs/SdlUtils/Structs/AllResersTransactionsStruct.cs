using System;

namespace SdlUtils.Structs
{
    /// <summary>A line of a web reservation (one a channel made) that its paying account (the agent) is to carry.</summary>
    public class AllResersTransactionsStruct
    {
        public int ReservationID;
        public string WebResNumber = "";
        public string GuestName = "";
        public int AccountID;
        public string AccountName = "";
        public int TransactionID;
        public int TransactionAccountID = -1;
        public string Description = "";
        public decimal Amount;
        public DateTime DateEffective;
    }
}
