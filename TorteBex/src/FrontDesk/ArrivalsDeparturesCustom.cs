/*
 * Builds one sheet with an Arrivals section and a Departures section, each filled from
 * FrontDeskData.Reservations over an inclusive date range, and converts it to a Report. The report
 * method creates mExcelView before any print call. The mRow cursor carries the next free row from
 * one print call to the next, so Departures starts below Arrivals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// The reservations arriving and departing on or between the dates. Checking statuses leaves out arrivals already
    /// in house and departures already checked out.
    /// </summary>
    public class ArrivalsDeparturesCustom
    {
        /// <summary>
        /// Created by the report method; print writes into it, so print must not run before it is
        /// set.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Next row to write, 1-based; each print call leaves it two rows below its section's
        /// total.
        /// </summary>
        private int mRow = 1;

        public Report ArrivalsDeparturesCustomReport(DateTime pStartDate, DateTime pEndDate, bool pResStatus, bool pArrivals, bool pDepartures)
        {
            mExcelView = new ClosedXML("Arrivals and Departures");
            // ISNULL turns a missing status into 0, so reservations without a status still pass
            // the <> test instead of dropping out as NULL.
            string lActive = "R.IsActive = 1 AND R.NoShow = 0 AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled;
            if (pArrivals)
            {
                // With pResStatus, arrivals already checked in are left out; both dates are
                // inclusive.
                print("Arrivals", "DateArrival", FrontDeskData.Reservations(lActive + " AND R.DateArrival >= @StartDate AND R.DateArrival <= @EndDate" +
                    (pResStatus ? " AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.CheckedIn : ""), HelperClass.PeriodParams(pStartDate, pEndDate)));
            }
            if (pDepartures)
            {
                // With pResStatus, departures already checked out are left out.
                print("Departures", "DateDepart", FrontDeskData.Reservations(lActive + " AND R.DateDepart >= @StartDate AND R.DateDepart <= @EndDate" +
                    (pResStatus ? " AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.CheckedOut : ""), HelperClass.PeriodParams(pStartDate, pEndDate)));
            }
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, "Arrivals and Departures (Custom)", new List<string>() { "All reservations where the arrival or departure date falls on or between the dates chosen." }, pStartDate, pEndDate);
        }

        private void print(string pHeading, string pDateColumn, DataTable pReservations)
        {
            mExcelView.setCellValue(mRow, 1, pHeading);
            mExcelView.setRowFontBold(mRow);
            // mRow takes the row answered by setColumnHeaders, where the first reservation goes.
            mRow = mExcelView.setColumnHeaders(mRow + 1, "Date", "Folio", "Room", "Guest", "Adults", "Children", "Nights", "Status", "Booked By", "Remarks");
            foreach (DataRow lRow in pReservations.Rows)
            {
                mRow = mExcelView.setRowValues(mRow, SdlData.GetDate(lRow, pDateColumn), lRow["ReservationID"], lRow["Room"], lRow["Guest"], lRow["Adults"], lRow["Children"],
                    FrontDeskData.Nights(lRow), lRow["Status"], lRow["BookedBy"], lRow["Remarks"]);
            }
            // The count sits in column 2 under Folio; mRow stays on this row so the += 2 below
            // leaves one blank row.
            mExcelView.setRowValues(mRow, "Total", pReservations.Rows.Count);
            mExcelView.setRowFontBold(mRow);
            mRow += 2;
        }
    }
}
