using System;

namespace SdlUtils.Structs
{
    /// <summary>Where a reservation moves to: another room (product) and/or other dates.</summary>
    public struct MoveReservationStruct
    {
        public int ReservationID;
        public int NewProductID;
        public DateTime NewDateArrival;
        public DateTime NewDateDeparture;
    }
}
