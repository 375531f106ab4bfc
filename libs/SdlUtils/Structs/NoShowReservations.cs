using System;

namespace SdlUtils.Structs
{
    /// <summary>A reservation whose guest has not arrived: due on or before the day and not checked in, with its balance.</summary>
    public class NoShowReservations
    {
        public int ReservationID;
        public string GuestName = "";
        public string RoomName = "";
        public DateTime DateArrival;
        public DateTime DateDepart;
        public string ReservationStatus = "";
        public decimal Balance;
    }
}
