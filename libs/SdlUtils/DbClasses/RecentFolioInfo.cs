using System;

namespace SdlUtils.DbClasses
{
    /// <summary>A folio (reservation) that a user opened lately (SdUserRecentFolios), with its guest, room and stay.</summary>
    public class RecentFolioInfo
    {
        public int ReservationID;
        public string GuestName = "";
        public string RoomName = "";
        public DateTime DateArrival;
        public DateTime DateDepart;
        public DateTime DateOpened;
    }
}
