using System;

namespace TorteBex.Reservations
{
    public class ReservationWeekly
    {
        /// <summary>The week from pStartDate as a calendar of the rooms (see ReservationMonthly), with the remarks and the group and pax where asked for.</summary>
        public Report ReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks, bool pGroupNameAndPax)
        {
            // Date drops the time, so the night columns line up with whole days.
            return ReservationMonthly.Calendar("Reservations Report - Weekly", pStartDate.Date, 7, pInclRemarks, pGroupNameAndPax);
        }
    }
}
