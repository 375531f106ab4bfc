/*
 * Counts the reservations that are not conferences at the active venue and arrive in the period.
 * One query splits them into cancelled and other reservations using conditional sums, and a single
 * row shows both counts and the cancelled percentage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    public class CancelledPercentageReservations
    {
        /// <summary>Of the reservations arriving in the period: how many are active and how many cancelled, and the cancelled as a percentage of the active.</summary>
        public Report CancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            string lTitle = "Cancelled Percentage";
            List<string> lDescription = new List<string>()
            {
                "This report shows the amount of cancelled reservations expressed as a percentage.",
                "Percentage is worked out by dividing the amount of cancelled reservations by the amount of active reservation where the arrival date falls within the user specified time period."
            };
            // A reservation with any status other than Cancelled, including no status (NULL),
            // falls through to the ELSE branch and counts as active.
            DataRow lCounts = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SUM(CASE WHEN R.ReservationStatusID = " + (int)ResStatus.Cancelled + " THEN 1 ELSE 0 END) AS Cancelled, " +
                "SUM(CASE WHEN R.ReservationStatusID = " + (int)ResStatus.Cancelled + " THEN 0 ELSE 1 END) AS Active FROM SdReservations R WITH (NOLOCK) WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID +
                " AND R.IsConference = 0" + ReservationBy.Period("R.DateArrival", pStartDate, pEndDate), "")).Rows[0];
            int lActive = SdlData.GetInt(lCounts, "Active"), lCancelled = SdlData.GetInt(lCounts, "Cancelled");
            ClosedXML lExcelView = new ClosedXML(lTitle);
            lExcelView.setColumnHeaders(1, "Active Reservations", "Cancelled Reservations", "Cancelled %");
            // The percentage is taken against the active reservations, not all of them: 4
            // cancelled and 16 active give 25.00. When there are no active reservations, the value
            // is 0 rather than a division by zero.
            lExcelView.setRowValues(2, lActive, lCancelled, lActive > 0 ? Math.Round(lCancelled * 100m / lActive, 2) : 0);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
