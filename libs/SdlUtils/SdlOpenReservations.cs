using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The reservations that users have open (SdOpenReservations), so that two users do not change one reservation (or
    /// two of one group) at once.
    /// </summary>
    public class SdlOpenReservations
    {
        /// <summary>
        /// The user who has the reservation (or, where pGroupResID is above 0, a reservation of its group) open; where nobody
        /// has, it is opened for pActiveUserID, whose ID is then answered.
        /// </summary>
        public static int GetUserID(int pReservationID, int pGroupResID, int pActiveUserID)
        {
            DataRow lOpen = SdlData.GetTable("SELECT TOP 1 UserID FROM SdOpenReservations WITH (NOLOCK) WHERE ReservationID = " + pReservationID +
                                             (pGroupResID > 0 ? " OR Group_ReservationID = " + pGroupResID + " OR ReservationID = " + pGroupResID : "") + " ORDER BY DateOpened").Rows.Cast<DataRow>().FirstOrDefault();
            if (lOpen != null)
            {
                return SdlData.GetInt(lOpen, "UserID");
            }
            PosDb.Execute("INSERT INTO SdOpenReservations (ReservationID, Group_ReservationID, UserID, DateOpened) VALUES (" + pReservationID + ", " +
                          Utils.SQLSetIdStr(pGroupResID) + ", " + pActiveUserID + ", GETDATE())");
            return pActiveUserID;
        }

        /// <summary>
        /// True where the reservation is open by pUserID; with pResetToActive it is then handed to pActiveUserID (who takes
        /// the reservation over).
        /// </summary>
        public static bool ReservationExist(SdhReservation pReservation, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            string lWhere = "WHERE ReservationID = " + pReservation.ReservationID + " AND UserID = " + pUserID;
            bool lOpen = Utils.CountRows("SdOpenReservations", lWhere) > 0;
            if (lOpen && pResetToActive)
            {
                PosDb.Execute("UPDATE SdOpenReservations SET UserID = " + pActiveUserID + ", DateOpened = GETDATE() " + lWhere);
            }
            return lOpen;
        }

        /// <summary>Closes the reservation for the user.</summary>
        public static void RemoveReservation(int pReservationID, int pUserID)
        {
            PosDb.Execute("DELETE FROM SdOpenReservations WHERE ReservationID = " + pReservationID + " AND UserID = " + pUserID);
        }
    }
}
