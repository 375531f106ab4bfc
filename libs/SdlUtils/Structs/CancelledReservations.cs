using System;

namespace SdlUtils.Structs
{
    /// <summary>A cancelled reservation that may be restored (not restored yet): its guest, room, stay and when and why it was cancelled.</summary>
    public class CancelledReservations
    {
        public int ReservationID;
        public string GuestName = "";
        public string RoomName = "";
        public DateTime DateArrival;
        public DateTime DateDepart;
        public DateTime CancelDate;
        public string CancelReason = "";
        public string CancelledBy = "";
        public decimal Balance;
    }
}
