/*
 * Summarises stays in the period per room type: reservation count, room nights within the period,
 * adults and children. The room types are sorted by name and a bold total row follows. The stays
 * come from FrontDeskData.Staying, with provisional bookings optionally excluded. Stays departing
 * on or before the start day are dropped. Nights are counted day by day with FrontDeskData.Sleeps.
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
    /// <summary>The stays of the period per room type: reservations, room nights in the period, adults and children.</summary>
    public class ReservationByProductType
    {
        /// <summary>pExclude leaves provisional bookings out.</summary>
        public Report ReservationByProductTypeReport(DateTime pStartDate, DateTime pEndDate, bool pExclude)
        {
            ClosedXML lExcelView = new ClosedXML("Reservations by Product Type");
            // The status condition is passed as extra SQL starting with " AND". An empty string
            // adds nothing.
            List<DataRow> lStays = FrontDeskData.Staying(pStartDate, pEndDate, pExclude ? " AND R.ReservationStatusID <> " + (int)ResStatus.Provisional : "").Rows.Cast<DataRow>()
                .Where(R => SdlData.GetDate(R, "DateDepart").Date > pStartDate.Date).ToList();
            // Counts the days of the period, start and end day included, on which Sleeps holds for
            // the stay. For example, a 1st to 3rd period checks 3 days.
            Func<DataRow, int> lNights = R => Enumerable.Range(0, (pEndDate.Date - pStartDate.Date).Days + 1).Count(d => FrontDeskData.Sleeps(R, pStartDate.Date.AddDays(d)));
            int lRow = lExcelView.setColumnHeaders(1, "Room Type", "Reservations", "Room Nights", "Adults", "Children");
            foreach (var lType in lStays.GroupBy(R => SdlData.GetString(R, "RoomType")).OrderBy(G => G.Key))
            {
                lRow = lExcelView.setRowValues(lRow, lType.Key, lType.Count(), lType.Sum(lNights), lType.Sum(R => SdlData.GetInt(R, "Adults")), lType.Sum(R => SdlData.GetInt(R, "Children")));
            }
            // The total row sums the same filtered stays, so it equals the sum of the type rows
            // above it.
            lExcelView.setRowValues(lRow, "Total", lStays.Count, lStays.Sum(lNights), lStays.Sum(R => SdlData.GetInt(R, "Adults")), lStays.Sum(R => SdlData.GetInt(R, "Children")));
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Reservations by Product Type", new List<string>() { "Summary of the reservations in rooms between the dates chosen, grouped by room type." }, pStartDate, pEndDate);
        }
    }
}
