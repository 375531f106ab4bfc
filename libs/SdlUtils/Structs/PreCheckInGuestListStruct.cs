using System;

namespace SdlUtils.Structs
{
    /// <summary>A guest of a reservation that the pre-check-in form goes to, and whether the reservation is checked in on the web.</summary>
    public struct PreCheckInGuestListStruct
    {
        public int ReservationID;
        public int ContactID;
        public string Firstname;
        public string Lastname;
        public string EmailAddress;
        public string TelNumberCell;
        public DateTime DateArrival;
        public DateTime DateDepart;
        public bool IsWebChecked;
    }
}
