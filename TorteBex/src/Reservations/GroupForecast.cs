using System;

namespace TorteBex.Reservations
{
    public class GroupForecast
    {
        /// <summary>The rooms of group bookings that arrive and depart within the dates, grouped per group booking (its master's group name).</summary>
        public Report GroupForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            // DateColumn puts the arrival in the period, and the Where adds the same period on
            // departure, so both ends of the stay must fall within the dates. GroupBy takes the
            // group name from the reservation that Group_ReservationID points to.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Group Forecasting Report", StartDate = pStartDate, EndDate = pEndDate, DateColumn = "R.DateArrival",
                Where = " AND R.Group_ReservationID IS NOT NULL" + ReservationBy.Period("R.DateDepart", pStartDate, pEndDate),
                GroupBy = "(SELECT G.GroupName FROM SdReservations G WITH (NOLOCK) WHERE G.ReservationID = R.Group_ReservationID)"
            };
            lSelection.Description.Add("This report displays all group reservations where the arrival and departure date of the reservation fall on or within the dates selected and is grouped per group reservation.");
            return ReservationBy.List(lSelection);
        }
    }
}
