using System;
using System.Collections.Generic;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The self check-out app: the reservations in house that may be checked out.</summary>
    public class SdhReservationCheckOut
    {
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
