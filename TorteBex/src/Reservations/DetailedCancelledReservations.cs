/*
 * Builds the cancelled-reservations report, with each reservation's transactions listed under it,
 * by handing one selection to ReservationBy.List. The period is on the arrival date only when
 * pByArrival is set and pByCancelled is not. In every other case it is on the cancellation date,
 * and the description line names the same choice.
 */
using System;

namespace TorteBex.Reservations
{
    public class DetailedCancelledReservations
    {
        /// <summary>The cancelled reservations arriving (pByArrival) or cancelled (otherwise) in the period, each with its transactions.</summary>
        public Report DetailedCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate, bool pByArrival, bool pByCancelled)
        {
            // InclCancelled must be true because List otherwise drops every cancelled reservation,
            // and the Where clause keeps nothing else. Without it the report would always be
            // empty.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Cancelled with Transaction Details", StartDate = pStartDate, EndDate = pEndDate, DateColumn = pByArrival && !pByCancelled ? "R.DateArrival" : "R.CancelDate",
                InclCancelled = true, Transactions = true, Where = " AND R.ReservationStatusID = " + (int)SdlUtils.Enums.ResStatus.Cancelled, Extras = CancelledReservations.Cancellation
            };
            lSelection.Description.Add("All reservations cancelled between the user specified dates including the transactions of those cancelled reservations, by " +
                                       (pByArrival && !pByCancelled ? "arrival" : "cancellation") + " date.");
            // List runs the query, writes the sheet and converts it to the returned Report.
            return ReservationBy.List(lSelection);
        }
    }
}
