using System;
using TorteBex.Reservations;

namespace TorteBex.Transactions
{
    /// <summary>The turnover (charges, payments, balance) of the reservations arriving, or departing, in a period, as the reservation list gives it.</summary>
    public class SummarisedByResDate
    {
        public Report SummarisedByResDateReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
        {
            // pDeparture picks the date the period is taken on: R.DateDepart when true,
            // R.DateArrival otherwise. The rest is left to the reservation list.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Summarised by Reservation Date", StartDate = pStartDate, EndDate = pEndDate, DateColumn = pDeparture ? "R.DateDepart" : "R.DateArrival"
            };
            lSelection.Description.Add("The turnover of all guests whose " + (pDeparture ? "departure" : "arrival") + " date falls within the period selected (both dates inclusive); all other reservations and transactions are ignored.");
            return ReservationBy.List(lSelection);
        }
    }
}
