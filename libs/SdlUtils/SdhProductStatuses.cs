using System;
using System.Data;
using System.Linq;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The statuses of the rooms and products (SdlProducts.ProductStatusID).</summary>
    public class SdhProductStatuses
    {
        /// <summary>
        /// Done daily after the night audit: each product whose status was changed automatically (SdlProducts.Original_ProductStatusID
        /// holds the status it had) gets that status back.
        /// </summary>
        public static void DailyReset()
        {
            int lReset = PosDb.Execute("UPDATE SdlProducts SET ProductStatusID = Original_ProductStatusID, Original_ProductStatusID = NULL WHERE Original_ProductStatusID IS NOT NULL");
            if (lReset > 0)
            {
                SdlActivityLog.AddActivity("Daily reset: " + lReset + " product statuses set back", ActivityCategory.Housekeeping, -1, -1);
            }
        }

        /// <summary>A room's status and the guest checked in to it now; mProductID -1 for an unknown product.</summary>
        public static RoomStatusStruct LoadRoomStatus(int pProductID)
        {
            DataRow lRow = SdlData.GetTable("SELECT P.ProductID, P.Name, P.ProductStatusID, S.Description AS Status, (SELECT TOP 1 R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = 1 AND R.ProductID = P.ProductID " +
                                            "AND R.ReservationStatusID = " + (int)ResStatus.CheckedIn + " ORDER BY R.DateArrival DESC) AS ReservationID FROM SdlProducts P WITH (NOLOCK) LEFT JOIN SdlProductStatuses S WITH (NOLOCK) " +
                                            "ON S.ProductStatusID = P.ProductStatusID WHERE P.ProductID = " + pProductID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow == null)
            {
                return new RoomStatusStruct() { mProductID = -1, mName = "", mProductStatusID = -1, mStatus = "", mReservationID = -1, mGuestName = "" };
            }
            int lReservationID = SdlData.Column(lRow, "ReservationID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "ReservationID");
            return new RoomStatusStruct()
            {
                mProductID = pProductID,
                mName = SdlData.GetString(lRow, "Name"),
                mProductStatusID = SdlData.Column(lRow, "ProductStatusID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "ProductStatusID"),
                mStatus = SdlData.GetString(lRow, "Status"),
                mReservationID = lReservationID,
                mGuestName = lReservationID > 0 ? SdhReservation.GetGuestName(lReservationID) : ""
            };
        }
    }
}
