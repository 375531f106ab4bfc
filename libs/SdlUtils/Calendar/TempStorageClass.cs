using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Temporary storage: reservations taken off the calendar (SdReservations.TempStorage) until a room is found for them.</summary>
    public class TempStorageClass
    {
        /// <summary>Moves the active reservations to temporary storage; the answer names those that are not active reservations (and so were not moved).</summary>
        public static ResponseStruct MoveToTempStorage(List<int> pReservationIDs, int pActiveUserID)
        {
            List<int> lIDs = (pReservationIDs ?? new List<int>()).Distinct().ToList();
            List<int> lMoved = lIDs.Count == 0 ? new List<int>() : SdlData.GetTable("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND ReservationID IN (" + string.Join(",", lIDs) + ")")
                                                                         .Rows.Cast<System.Data.DataRow>().Select(R => SdlData.GetInt(R, "ReservationID")).ToList();
            if (lMoved.Count > 0)
            {
                PosDb.Execute("UPDATE SdReservations SET TempStorage = 1 WHERE ReservationID IN (" + string.Join(",", lMoved) + ")");
            }
            foreach (int lReservationID in lMoved)
            {
                SdlActivityLog.AddActivity("Reservation moved to temporary storage", ActivityCategory.Reservations, lReservationID, pActiveUserID);
            }
            List<int> lNotMoved = lIDs.Except(lMoved).ToList();
            return new ResponseStruct()
            {
                ID = lMoved.Count,
                Result = lMoved.Count > 0 && lNotMoved.Count == 0,
                MessageText = lNotMoved.Count == 0 ? lMoved.Count + " reservation(s) moved to temporary storage." : "Not an active reservation: " + string.Join(", ", lNotMoved)
            };
        }
    }
}
