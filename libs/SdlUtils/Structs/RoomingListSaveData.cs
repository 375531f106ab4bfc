using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>A group's rooming list: for each member reservation its room and its guest (a contact, or a new guest's names).</summary>
    public class RoomingListSaveData
    {
        public class RoomingListItem
        {
            public int ReservationID = -1;
            public int ProductID = -1;
            public int ContactID = -1;
            public string Firstname = "";
            public string Lastname = "";
        }

        public int GroupReservationID = -1;
        public int ActiveUserID = -1;
        public List<RoomingListItem> Items = new List<RoomingListItem>();
    }
}
