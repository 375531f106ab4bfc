using System.Collections.Generic;

namespace SdlUtils
{
    /// <summary>
    /// A rule that cancels reservations of a status (a provisional booking) once they have stood unconfirmed for some hours
    /// after they were made (SdAutoCancelReservations, one rule a status).
    /// </summary>
    public class AutoCancelReservations
    {
        public int ReservationStatusID = -1;
        public int HoursAfterCreated;
        public string CancelReason = "";
        public bool IsActive;

        /// <summary>Saves the rule of its status; false where it names no status.</summary>
        public bool Save()
        {
            if (ReservationStatusID <= 0)
            {
                return false;
            }
            return PosDb.SaveRow("SdAutoCancelReservations", "ReservationStatusID", ReservationStatusID, false, new Dictionary<string, object>()
            {
                { "HoursAfterCreated", HoursAfterCreated }, { "CancelReason", CancelReason ?? "" }, { "IsActive", IsActive }
            }) > 0;
        }
    }
}
