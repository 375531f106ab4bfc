using System;

namespace SdlUtils.Structs
{
    /// <summary>
    /// A charge that an outside point of sale sent (SdPOSInterface), by file or over its socket: when, the room or account
    /// it names, its check number, what was sold and the amount, and the reservation or account it was posted to (its transaction), if any.
    /// </summary>
    public class POSInterfaceStruct
    {
        public int POSInterfaceID;
        public DateTime DateReceived;
        public string Room = "";
        public string CheckNumber = "";
        public string Description = "";
        public decimal Amount;
        public bool IsSocket;
        public int ReservationID = -1;
        public int AccountID = -1;
        public int TransactionID = -1;
        public bool IsPosted;
    }
}
