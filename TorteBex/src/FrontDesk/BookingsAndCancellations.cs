/*
 * Lists in two sections the reservations created in the period and those cancelled in it, each
 * with pax, nights and a total row. Both sections go through print, which writes into mExcelView
 * from the mRow cursor, so Cancellations starts below New Bookings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The reservations created, and those cancelled, in the period (both dates inclusive).</summary>
    public class BookingsAndCancellations
    {
        private ClosedXML mExcelView;
        private int mRow = 1;

        /// <summary>pFilter leaves conference bookings out.</summary>
        public Report BookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate, bool pFilter)
        {
            mExcelView = new ClosedXML("Bookings And Cancellations");
            // The leading " AND" lets the same text be appended to both WHERE clauses.
            string lFilter = pFilter ? " AND R.IsConference = 0" : "";
            // No status test here, so a reservation made and cancelled in the period appears in
            // both sections.
            print("New Bookings", "Created", "DateCreated", FrontDeskData.Reservations("R.DateCreated >= @StartDate AND R.DateCreated <= @EndDate" + lFilter, HelperClass.PeriodParams(pStartDate, pEndDate)));
            // Only cancelled status with a cancel date in the range; both dates are inclusive.
            print("Cancellations", "Cancelled", "CancelDate", FrontDeskData.Reservations("R.ReservationStatusID = " + (int)ResStatus.Cancelled + " AND R.CancelDate >= @StartDate AND R.CancelDate <= @EndDate" + lFilter,
                HelperClass.PeriodParams(pStartDate, pEndDate)));
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, "Bookings And Cancellations", new List<string>()
            {
                "All newly created and cancelled reservations where the reservation's created or cancelled date falls in the period. Start and end dates are inclusive."
            }, pStartDate, pEndDate);
        }

        private void print(string pHeading, string pDateHeading, string pDateColumn, DataTable pReservations)
        {
            mExcelView.setCellValue(mRow, 1, pHeading);
            mExcelView.setRowFontBold(mRow);
            // pDateHeading titles column 9, which holds the date read from pDateColumn.
            mRow = mExcelView.setColumnHeaders(mRow + 1, "Folio", "Guest", "Room", "Arrival", "Departure", "Nights", "Adults", "Children", pDateHeading, "Booked By");
            foreach (DataRow lRow in pReservations.Rows)
            {
                mRow = mExcelView.setRowValues(mRow, lRow["ReservationID"], lRow["Guest"], lRow["Room"], SdlData.GetDate(lRow, "DateArrival"), SdlData.GetDate(lRow, "DateDepart"),
                    FrontDeskData.Nights(lRow), lRow["Adults"], lRow["Children"], SdlData.GetDate(lRow, pDateColumn), lRow["BookedBy"]);
            }
            List<DataRow> lRows = pReservations.Rows.Cast<DataRow>().ToList();
            // The blanks keep sums aligned: count under Guest, then nights, adults and children
            // under columns 6 to 8.
            mExcelView.setRowValues(mRow, "Total", lRows.Count, "", "", "", lRows.Sum(R => FrontDeskData.Nights(R)), lRows.Sum(R => SdlData.GetInt(R, "Adults")), lRows.Sum(R => SdlData.GetInt(R, "Children")));
            mExcelView.setRowFontBold(mRow);
            mRow += 2;
        }
    }
}
