using System;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A group booking: the group's reservation and its members (SdReservations.Group_ReservationID).</summary>
    public partial class SdhGroupReservation
    {
        /// <summary>
        /// Marks the reservation tentative (held, not yet firm) or not; where the group's status changed (pStatusChanged) the
        /// group's reservation and all its active members take the same mark. True where a reservation was changed.
        /// </summary>
        public static bool ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            try
            {
                string lWhere = "ReservationID=" + pResID;
                if (pStatusChanged && pGroupResID > 0)
                {
                    lWhere += " OR ReservationID=" + pGroupResID + " OR (Group_ReservationID=" + pGroupResID + " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                }
                bool lChanged = PosDb.Execute("UPDATE SdReservations SET IsTentative=" + DatabaseHandler.SQLBoolean(pIsTentative) + " WHERE " + lWhere) > 0;
                if (lChanged)
                {
                    SdlActivityLog.AddActivity("Reservation " + pResID + (pStatusChanged && pGroupResID > 0 ? " and its group " + pGroupResID : "") +
                                               (pIsTentative ? " marked tentative" : " no longer tentative"), ActivityCategory.Reservations, pResID, -1);
                }
                return lChanged;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not change the group's tentative status", ex);
            }
        }

        /// <summary>True where a member of the group (not the master) has checked out.</summary>
        public static bool GroupMemberHasCheckedOut(int pGroupResID)
        {
            return Utils.CountRows("SdReservations", "WHERE Group_ReservationID = " + pGroupResID + " AND ReservationID <> " + pGroupResID +
                                                     " AND ReservationStatusID = " + (int)ResStatus.CheckedOut) > 0;
        }
    }
}
