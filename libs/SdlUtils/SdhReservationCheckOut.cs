using System;
using System.Data;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A reservation checked out by a user: its folio settled, the stay ends (on the day given, else today, where that is before the booked departure).</summary>
    public partial class SdhReservationCheckOut
    {
        public int ReservationID = -1;
        public int UserID = -1;
        public DateTime CheckOutDate;

        /// <summary>
        /// Checks the reservation out: it is closed (no longer active) and an early departure frees its room from that day.
        /// False where it is not checked in or its folio is not settled (its lines not cancelled do not add up to 0).
        /// </summary>
        public bool Save()
        {
            SdhReservation lRes = new SdhReservation(ReservationID);
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID != (int)ResStatus.CheckedIn)
            {
                return false;
            }
            DataTable lBalance = SdlData.GetTable("SELECT SUM(Amount) AS Balance FROM SdTransactions WITH (NOLOCK) WHERE ReservationID = " + ReservationID + " AND Cancel_TransactionID IS NULL");
            if (!SdlCache.IsZero(SdlData.GetDecimal(lBalance.Rows[0], "Balance")))
            {
                return false;
            }
            DateTime lDay = (CheckOutDate > DateTime.MinValue ? CheckOutDate : DateTime.Today).Date;
            PosDb.Execute("UPDATE SdReservations SET ReservationStatusID = " + (int)ResStatus.CheckedOut + ", IsActive = 0" +
                          (lDay < lRes.DateDeparture.Date ? ", DateDepart = '" + lDay.ToString("yyyy-MM-dd") + "'" : "") + " WHERE ReservationID = " + ReservationID);
            SdlActivityLog.AddActivity("User checked out reservation # " + ReservationID, ActivityCategory.Reservation, ReservationID, UserID);
            return true;
        }
    }
}
