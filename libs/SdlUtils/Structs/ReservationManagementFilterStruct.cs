using System;

namespace SdlUtils.Structs
{
    /// <summary>What the online reservations list shows: a period of arrivals (or of bookings, ByDateCreated), a channel (all where not set), a search text.</summary>
    public struct ReservationManagementFilterStruct
    {
        public DateTime FromDate;
        public DateTime ToDate;
        public bool ByDateCreated;
        public int ChannelID;
        public bool IncludeCancelled;
        public string SearchText;
    }
}
