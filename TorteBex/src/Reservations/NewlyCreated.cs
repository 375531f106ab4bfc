/*
 * Lists reservations whose creation date falls in the period, cancelled ones included, with the
 * creation date as an extra column.
 */
using System;

namespace TorteBex.Reservations
{
    public class NewlyCreated
    {
        /// <summary>The reservations made in the period (cancelled ones too).</summary>
        public Report NewlyCreatedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Extras pairs a heading with its SQL; List reads "R.DateCreated" into a "Created"
            // column.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Newly Created", StartDate = pStartDate, EndDate = pEndDate, DateColumn = "R.DateCreated", InclCancelled = true, Extras = new[] { "Created", "R.DateCreated" }
            };
            lSelection.Description.Add("This report generates a list of reservations where the date the reservation was created on falls between the user specified time period.");
            return ReservationBy.List(lSelection);
        }
    }
}
