using System;

namespace SdlUtils.Structs
{
    /// <summary>A payment on a reservation, as the debtor's deposit list shows it.</summary>
    public class ResTrans
    {
        public int TransactionID;
        public int ReservationID;
        public string GuestName = "";
        public DateTime DateEffective;
        public DateTime DateArrival;
        public decimal Amount;
        public string Description = "";
    }
}
