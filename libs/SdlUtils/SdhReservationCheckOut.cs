using System;
using System.Collections.Generic;
using System.Data;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// A reservation checked out by a user: its folio settled, the stay ends (on the day given, else today, where that is
    /// before the booked departure); and the reservations in house that the self check-out app may check out.
    /// </summary>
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

        /// <summary>
        /// The checked-in reservations whose number or room is pSearchString and whose guest's surname is pLastName (the
        /// guest proves the stay is theirs).
        /// </summary>
        public static List<SdhReservation> Search(string pSearchString, string pLastName)
        {
            string lSearch = (pSearchString ?? "").Trim();
            int lNumber;
            return SdhReservation.loadWhere(checkedIn() + " AND LOWER(C.Lastname) = " + Utils.SQLString((pLastName ?? "").Trim().ToLowerInvariant(), false) + " AND (" +
                                            (Int32.TryParse(lSearch, out lNumber) ? "R.ReservationID = " + lNumber + " OR " : "") + "P.Name = " + Utils.SQLString(lSearch, false) + ")");
        }

        /// <summary>The checked-in reservations that depart on the date.</summary>
        public static List<SdhReservation> GetDepartures(DateTime pDate)
        {
            return SdhReservation.loadWhere(checkedIn() + " AND R.DateDepart >= '" + pDate.ToString("yyyy-MM-dd") + "' AND R.DateDepart < '" + pDate.AddDays(1).ToString("yyyy-MM-dd") + "'");
        }

        static string checkedIn()
        {
            return "R.IsActive = 1 AND R.ReservationStatusID = " + (int)ResStatus.CheckedIn;
        }
    }
}
