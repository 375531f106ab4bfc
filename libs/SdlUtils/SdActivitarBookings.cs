using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The activities (spa, tours) booked for guests on Activitar (SdActivitarBookings), each linked to the transaction it was charged with.</summary>
    public class SdActivitarBookings
    {
        /// <summary>Unlinks the transaction from its Activitar bookings (they are no longer charged); false where none was linked to it.</summary>
        public static bool UnlinkTransaction(int pTransactionID, int pActiveUserID)
        {
            List<int> lBookings = SdlData.GetTable("SELECT ActivitarBookingID FROM SdActivitarBookings WITH (NOLOCK) WHERE TransactionID = " + pTransactionID)
                                         .Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ActivitarBookingID")).ToList();
            if (lBookings.Count == 0)
            {
                return false;
            }
            PosDb.Execute("UPDATE SdActivitarBookings SET TransactionID = NULL WHERE TransactionID = " + pTransactionID);
            SdlActivityLog.AddActivity("Activitar booking " + string.Join(", ", lBookings) + " unlinked from transaction " + pTransactionID, ActivityCategory.Transactions, pTransactionID, pActiveUserID);
            return true;
        }
    }
}
