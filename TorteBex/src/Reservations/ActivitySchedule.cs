/*
 * Builds one worksheet per day from the start date to the end date inclusive, each listing the
 * reservations staying that night. The product-type filter is built once and reused for every
 * day's query in Staying. Staying restricts the rows to the active venue and drops conferences and
 * cancelled reservations. The workbook is created on the first day, and later days add sheets. If
 * the end date is before the start date, no day runs and an empty workbook named after the title
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    public class ActivitySchedule
    {
        /// <summary>A sheet for each day of the period: the reservations (not conferences, not cancelled) in products of the types chosen (all where none) staying that night.</summary>
        public Report ActivityScheduleReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            string lTitle = "Activity Schedule";
            List<string> lDescription = new List<string>()
            {
                "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.",
                "There will be a separate spread sheet for each day the report is generated for. Reservations will not display on their date of departure."
            };
            // The type IDs are joined with commas; for example, types 3 and 7 give "IN (3,7)". A
            // null or empty list adds no filter.
            string lWhere = pProductTypes != null && pProductTypes.Count > 0
                ? " AND R.ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + String.Join(",", pProductTypes.Select(T => T.TypeID.ToString()).ToArray()) + "))" : "";
            ClosedXML lExcelView = null;
            for (DateTime lDay = pStartDate.Date; lDay <= pEndDate.Date; lDay = lDay.AddDays(1))
            {
                if (lExcelView == null)
                {
                    // The first day creates the workbook, with its first sheet named by that day's
                    // date.
                    lExcelView = new ClosedXML(lDay.ToString("dd-MM-yyyy"));
                }
                else
                {
                    lExcelView.addSheet(lDay.ToString("dd-MM-yyyy"));
                    // The sheet index is the day's offset from the start plus one, so the third
                    // day selects sheet 3, which follows the order the sheets are added.
                    lExcelView.setActiveSheet((lDay - pStartDate.Date).Days + 1);
                }
                // Each day's sheet starts again at row 1 with its own headers and formats.
                int lRow = 1;
                lExcelView.setColumnHeaders(lRow++, "Folio", "Guest", "Product", "Arrival", "Departure", "Pax", "Remarks");
                lExcelView.setColFormat(4, "dd/MM/yyyy");
                lExcelView.setColFormat(5, "dd/MM/yyyy");
                foreach (DataRow lReservation in Staying(lDay, lWhere).Rows)
                {
                    lExcelView.setRowValues(lRow++, SdlData.GetInt(lReservation, "ReservationID"), SdhReservation.GetGuestName(SdlData.GetInt(lReservation, "ReservationID")),
                        SdhProducts.GetProductName(SdlData.GetInt(lReservation, "ProductID")), SdlData.GetDate(lReservation, "DateArrival"), SdlData.GetDate(lReservation, "DateDepart"),
                        SdlData.GetInt(lReservation, "Pax"), SdlData.GetString(lReservation, "Remarks"));
                }
                lExcelView.adjustToContents();
            }
            // When the loop never ran, a blank workbook named after the title is converted
            // instead.
            return Converter.ConvertFromExcel(lExcelView ?? new ClosedXML(lTitle), lTitle, lDescription, pStartDate, pEndDate);
        }

        /// <summary>The reservations (not conferences, not cancelled) staying the night of the day (arrived by then, departing after it), by product.</summary>
        internal static DataTable Staying(DateTime pDay, string pWhere)
        {
            // A reservation counts for a day when it arrives before the next midnight and departs
            // on or after it. One arriving on day 1 and departing on day 3 appears on the sheets
            // for days 1 and 2 but not day 3. Pax adds adults and the three child counts, with
            // nulls counted as 0.
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT R.ReservationID, R.ProductID, R.DateArrival, R.DateDepart, R.Adults, " +
                "ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) AS Children, ISNULL(R.Adults, 0) + ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) AS Pax, R.Remarks, " +
                "(SELECT M.Name FROM SdlMarketCategories M WITH (NOLOCK) WHERE M.MarketCategoryID = R.MarketCategoryID) AS MarketCategory FROM SdReservations R WITH (NOLOCK) " +
                "WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND R.IsConference = 0 AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled +
                " AND R.DateArrival < " + ReservationBy.SqlDate(pDay.Date.AddDays(1)) + " AND R.DateDepart >= " + ReservationBy.SqlDate(pDay.Date.AddDays(1)) + pWhere +
                " ORDER BY R.ProductID, R.ReservationID", ""));
        }
    }
}
