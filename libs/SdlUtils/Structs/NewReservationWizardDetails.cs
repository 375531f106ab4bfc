using System;
using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>
    /// What the new-reservation wizard gathered: the guest (a stored contact, or the name of a new one), who pays,
    /// the room and stay, the rate and its levies, the group the booking joins (GroupReservationID, for a group member), and the user.
    /// </summary>
    public class NewReservationWizardDetails
    {
        public int ContactID = -1;
        public string Firstname = "";
        public string Lastname = "";
        public string EmailAddress = "";
        public string TelNumberCell = "";
        public int AccountID = -1;
        public int AgentAccountID = -1;
        public int ProductID = -1;
        public DateTime DateArrival;
        public DateTime DateDeparture;
        public short Adults = 1;
        public short Child1;
        public short Child2;
        public short Child3;
        public int RateNameID = -1;
        public int ReservationStatusID = -1;
        public string Remarks = "";
        public int GroupReservationID = -1;
        public string GroupName = "";
        /// <summary>The levies charged with the rate (those its price holds marked IsInclusive).</summary>
        public List<RateLevyInfo> Levies = new List<RateLevyInfo>();
        public int ActiveUserID = -1;
    }
}
