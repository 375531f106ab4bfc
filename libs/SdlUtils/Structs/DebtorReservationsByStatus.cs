using System;

namespace SdlUtils.Structs
{
    /// <summary>A web reservation that an account (the channel's agent) pays: its status, stay, accommodation value and what stands on the account.</summary>
    public class DebtorReservationsByStatus
    {
        public int ReservationID;
        public string WebResNumber = "";
        public string GuestName = "";
        public int AccountID;
        public string AccountName = "";
        public string ReservationStatus = "";
        public DateTime DateArrival;
        public DateTime DateDepart;
        public decimal AccommodationValue;
        public decimal OnAccount;
    }
}
