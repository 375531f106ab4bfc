using System;

namespace SdlUtils.Structs
{
    /// <summary>A room (product) blocked on the calendar from DateArrival to DateDeparture: a reservation of the status Block (ReservationID once saved).</summary>
    public struct BlockedReservation
    {
        public int ReservationID;
        public int ProductID;
        public DateTime DateArrival;
        public DateTime DateDeparture;
        public string Remarks;
    }
}
