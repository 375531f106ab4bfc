using System;

namespace SdlUtils.Structs
{
    /// <summary>A reservation booked online as the reservations list shows it.</summary>
    public struct ReservationManagementStruct
    {
        public int ReservationID;
        public string WebResNumber;
        public int ChannelID;
        public string GuestName;
        public string ProductName;
        public string Status;
        public DateTime DateArrival;
        public DateTime DateDeparture;
        public DateTime DateCreated;
        public bool IsActive;
    }
}
