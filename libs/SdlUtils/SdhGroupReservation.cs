using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A group: a master reservation and its members (SdReservations.Group_ReservationID, the master's ID).</summary>
    public class SdhGroupReservation
    {
        /// <summary>True where a member of the group (not the master) has checked out.</summary>
        public static bool GroupMemberHasCheckedOut(int pGroupResID)
        {
            return SBase.Utils.CountRows("SdReservations", "WHERE Group_ReservationID = " + pGroupResID + " AND ReservationID <> " + pGroupResID +
                                                           " AND ReservationStatusID = " + (int)ResStatus.CheckedOut) > 0;
        }
    }
}
