using System;

namespace SdlUtils.Structs
{
    /// <summary>
    /// A call that the telephone system (PABX) recorded (SdTELInterface): when, from which extension, the number dialled,
    /// how long (seconds) and its cost, and the reservation or account it was posted to (its transaction), if any.
    /// </summary>
    public class TELInterfaceStruct
    {
        public int TELInterfaceID;
        public DateTime CallDate;
        public string Extension = "";
        public string NumberDialled = "";
        public int Duration;
        public decimal Cost;
        public int ReservationID = -1;
        public int AccountID = -1;
        public int TransactionID = -1;
        public bool IsPosted;
    }
}
