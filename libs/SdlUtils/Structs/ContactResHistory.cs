using System;

namespace SdlUtils.Structs
{
    /// <summary>A stay of a guest: the reservation, room, dates, status, rate and what the folio came to.</summary>
    public class ContactResHistory
    {
        public int ReservationID;
        public string RoomName = "";
        public DateTime DateArrival;
        public DateTime DateDeparture;
        public int Nights;
        public string Status = "";
        public string RateName = "";
        public decimal Total;
    }
}
