/*
 * Builds one list of conference venue and room reservations whose arrival or departure falls in
 * the period, grouped under "Conference" or "Accommodation", with group name and remarks columns.
 */
using System;

namespace TorteBex.Reservations
{
    public class Hospitality
    {
        /// <summary>The conference venue and room reservations arriving or departing in the period, with their group and remarks.</summary>
        public Report HospitalityReport(DateTime pStartDate, DateTime pEndDate)
        {
            // DateColumn is null so List adds no period of its own. Each Period result starts with
            // " AND", so "1 = 1" gives it a left operand and lets the two periods be ORed.
            // InclConference stops List from removing conference rows; cancelled reservations are
            // still left out.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Hospitality Report", StartDate = pStartDate, EndDate = pEndDate, DateColumn = null, InclConference = true,
                Where = " AND ((1 = 1" + ReservationBy.Period("R.DateArrival", pStartDate, pEndDate) + ") OR (1 = 1" + ReservationBy.Period("R.DateDepart", pStartDate, pEndDate) + "))",
                GroupBy = "CASE WHEN R.IsConference = 1 THEN 'Conference' ELSE 'Accommodation' END", Extras = new[] { "Group", "R.GroupName", "Remarks", "R.Remarks" }
            };
            lSelection.Description.Add("This report selects all conference venue and room reservations where the arrival or departure date falls between the user selected period. Both dates are inclusive.");
            return ReservationBy.List(lSelection);
        }
    }
}
