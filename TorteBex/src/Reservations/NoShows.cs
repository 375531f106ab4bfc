/*
 * Lists the no-show reservations whose arrival date lies in the period.
 */
using System;

namespace TorteBex.Reservations
{
    public class NoShows
    {
        /// <summary>The reservations arriving in the period that did not show.</summary>
        public Report NoShowsReport(DateTime pStartDate, DateTime pEndDate)
        {
            // InclCancelled keeps no-shows that also carry the cancelled status, which List would
            // otherwise drop.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "No Shows", StartDate = pStartDate, EndDate = pEndDate, DateColumn = "R.DateArrival", Where = " AND R.NoShow = 1", InclCancelled = true
            };
            lSelection.Description.Add("A list of no show reservations arriving between the user specified dates, along with the reservation details.");
            return ReservationBy.List(lSelection);
        }
    }
}
