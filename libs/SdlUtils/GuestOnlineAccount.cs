using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The guests' online accounts (SdGuestOnlineAccounts): a guest of a reservation who may see and pay the stay online.</summary>
    public partial class GuestOnlineAccount
    {
        /// <summary>True where the guest's online account for the reservation has been activated (an activation code sent) and the reservation is still active and not checked out or cancelled.</summary>
        public static bool CheckIfGuestActive(int pReservationID, int pContactID)
        {
            return SBase.Utils.CountRows("SdGuestOnlineAccounts A INNER JOIN SdReservations R ON R.ReservationID = A.ReservationID",
                                         "WHERE A.ReservationID = " + pReservationID + " AND A.ContactID = " + pContactID + " AND A.ActivationCode IS NOT NULL AND R.IsActive = 1 AND ISNULL(R.ReservationStatusID, 0) NOT IN (" +
                                         (int)ResStatus.CheckedOut + ", " + (int)ResStatus.Cancelled + ")") > 0;
        }
    }
}
