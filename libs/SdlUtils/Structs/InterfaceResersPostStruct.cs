using System;

namespace SdlUtils.Structs
{
    /// <summary>A reservation in house that a line of the POS or telephone interface may be posted to: its room, guest and stay.</summary>
    public class InterfaceResersPostStruct
    {
        public int ReservationID;
        public string RoomName = "";
        public string GuestName = "";
        public DateTime DateArrival;
        public DateTime DateDeparture;
        /// <summary>The room is the one the line names (its extension or room).</summary>
        public bool IsRoomOfLine;
    }
}
