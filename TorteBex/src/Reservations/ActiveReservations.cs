/*
 * Lists the reservations that are not cancelled between the dates by giving ReservationBy.List a
 * selection with the title, period and one description line.
 */
using System;

namespace TorteBex.Reservations
{
    public class ActiveReservations
    {
        /// <summary>The reservations (not cancelled) staying between the dates.</summary>
        public Report ActiveReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            ReservationBy.Selection lSelection = new ReservationBy.Selection() { Title = "Active Reservations", StartDate = pStartDate, EndDate = pEndDate };
            lSelection.Description.Add("All active reservations between selected dates (not cancelled reservations).");
            return ReservationBy.List(lSelection);
        }
    }
}
