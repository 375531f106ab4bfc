using System;

namespace SdlUtils.Structs
{
    /// <summary>A reservation that arrives on the day and may be checked in: its room is free and its guests' ID or passport numbers are held.</summary>
    public class ReadyForCheckInReservations
    {
        public int ReservationID;
        public string GuestName = "";
        public string RoomName = "";
        public DateTime DateArrival;
        public DateTime DateDepart;
        public int Guests;
        public decimal Balance;
    }
}
