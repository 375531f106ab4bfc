using System;

namespace SdlUtils.Structs
{
    /// <summary>A checked-in reservation that departs on the day, with its balance.</summary>
    public class ReadyForCheckOutReservations
    {
        public int ReservationID;
        public string GuestName = "";
        public string RoomName = "";
        public DateTime DateArrival;
        public DateTime DateDepart;
        public decimal Balance;
    }
}
