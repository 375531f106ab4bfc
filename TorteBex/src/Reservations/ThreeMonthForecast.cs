/*
 * Builds a three-month table of occupancy and revenue for the active venue. Two queries run first:
 * the uncancelled, non-conference reservations that overlap the three months, and the revenue
 * excluding Tax1, grouped by the month of the effective date. Each month's row is then computed in
 * memory from those two tables. Room nights come from the overlap of each stay with the month,
 * counting active accommodation rooms only, and the sheet goes to the report converter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    public class ThreeMonthForecast
    {
        /// <summary>
        /// The month pMonthID of pYear and the two after it: rooms available, room nights sold (reservations not cancelled, not conferences,
        /// in rooms), occupancy, pax nights, and the revenue excl. tax of the rooms' charges (with pPackage all charges on the
        /// reservations) effective in the month, with the net room rate (that revenue a room night).
        /// </summary>
        public Report ThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
        {
            string lTitle = "Three month Forecast";
            // lEnd is the first day after the third month and is exclusive in both queries. For
            // example, pMonthID 11 gives November, December and the next January, with lEnd on the
            // first of February.
            DateTime lStart = new DateTime(pYear, pMonthID, 1), lEnd = lStart.AddMonths(3);
            List<string> lDescription = new List<string>()
            {
                "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.",
                "Includes Net Room Rate" + (pPackage ? " (all charges on the reservations, packages included)." : " (accommodation charges only).")
            };
            // This one list limits the room nights counted and also sets the rooms available, so
            // inactive rooms drop out of both.
            List<int> lRooms = SdlCache.Products.Where(P => P.IsActive && SdlCache.IsAccommodation(P.ProductID)).Select(P => P.ProductID).ToList();
            DataTable lReservations = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT R.ProductID, R.DateArrival, R.DateDepart, ISNULL(R.Adults, 0) + ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) AS Pax " +
                "FROM SdReservations R WITH (NOLOCK) WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND R.IsConference = 0 AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled +
                " AND R.DateArrival < " + ReservationBy.SqlDate(lEnd) + " AND R.DateDepart > " + ReservationBy.SqlDate(lStart), ""));
            // Revenue is grouped by month number alone. The three months always have distinct
            // numbers, even across a year end, so each row matches one month of the table.
            DataTable lRevenue = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MONTH(T.DateEffective) AS Month, SUM(T.Amount - ISNULL(T.Tax1, 0)) AS Revenue FROM SdTransactions T WITH (NOLOCK) " +
                "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                "INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND R.IsConference = 0 AND T.Cancel_TransactionID IS NULL" +
                (pPackage ? "" : " AND PT.IsAccommodation = 1") + " AND T.DateEffective >= " + ReservationBy.SqlDate(lStart) + " AND T.DateEffective < " + ReservationBy.SqlDate(lEnd) + " GROUP BY MONTH(T.DateEffective)", ""));

            ClosedXML lExcelView = new ClosedXML(lTitle);
            lExcelView.setColumnHeaders(1, "Month", "Rooms Available", "Room Nights Sold", "Occupancy %", "Pax Nights", "Revenue (Excl.)", "Net Room Rate");
            lExcelView.setColFormat(1, "MMMM yyyy");
            lExcelView.setColFormat(6, lExcelView.getCurrencyFormat());
            lExcelView.setColFormat(7, lExcelView.getCurrencyFormat());
            for (int m = 0; m < 3; m++)
            {
                DateTime lMonth = lStart.AddMonths(m), lNext = lMonth.AddMonths(1);
                int lNights = 0, lPaxNights = 0;
                foreach (DataRow lReservation in lReservations.Rows.Cast<DataRow>().Where(R => lRooms.Contains(SdlData.GetInt(R, "ProductID"))))
                {
                    DateTime lFrom = SdlData.GetDate(lReservation, "DateArrival").Date, lTo = SdlData.GetDate(lReservation, "DateDepart").Date;
                    // The stay's nights inside the month run from the later of arrival and the
                    // month start to the earlier of departure and the next month's start, floored
                    // at 0. For example, arriving on the 28th of January and departing on the 3rd
                    // of February gives January 4 nights and February 2.
                    int lStay = Math.Max(0, ((lTo < lNext ? lTo : lNext) - (lFrom > lMonth ? lFrom : lMonth)).Days);
                    lNights += lStay;
                    lPaxNights += lStay * SdlData.GetInt(lReservation, "Pax");
                }
                // Every room counts for every day of the month; for example, 20 rooms in a 30-day
                // month give 600.
                int lAvailable = lRooms.Count * DateTime.DaysInMonth(lMonth.Year, lMonth.Month);
                decimal lMonthRevenue = lRevenue.Rows.Cast<DataRow>().Where(R => SdlData.GetInt(R, "Month") == lMonth.Month).Sum(R => SdlData.GetDecimal(R, "Revenue"));
                // Occupancy and the net room rate fall back to 0 when their divisor is 0. For
                // example, 450 nights sold of 600 available give 75.00 %, and revenue of 90000
                // over those 450 nights gives a rate of 200.
                lExcelView.setRowValues(m + 2, lMonth, lAvailable, lNights, lAvailable > 0 ? Math.Round(lNights * 100m / lAvailable, 2) : 0, lPaxNights,
                    lMonthRevenue, lNights > 0 ? Math.Round(lMonthRevenue / lNights, 2) : 0);
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, lTitle, lDescription, lStart, lEnd.AddDays(-1));
        }
    }
}
