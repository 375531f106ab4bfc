/*
 * Counts the guests per day of the period, in two blocks: accommodation first, then conference.
 * Each block has a bold title, headers, one row per day and a bold total row. The stays are read
 * once and split by the IsConference flag. Each day the adults and children are summed for
 * arrivals, stay overs and departures, and these six figures also add up into the totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>Adults and children arriving, staying over and departing each day of the period, for accommodation and for conferences.</summary>
    public class PaxList
    {
        public Report GetPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("Pax List");
            // The empty string adds no extra condition to the stays query.
            List<DataRow> lStays = FrontDeskData.Staying(pStartDate, pEndDate, "").Rows.Cast<DataRow>().ToList();
            int lRow = 1;
            foreach (bool lConference in new[] { false, true })
            {
                lExcelView.setCellValue(lRow, 1, lConference ? "Conference" : "Accommodation");
                lExcelView.setRowFontBold(lRow);
                lRow = lExcelView.setColumnHeaders(lRow + 1, "Date", "Arrival Adults", "Arrival Children", "Stay Over Adults", "Stay Over Children", "Departure Adults", "Departure Children");
                // The stays of this block only, split by whether IsConference matches the block.
                List<DataRow> lKind = lStays.Where(R => SdlData.GetBool(R, "IsConference") == lConference).ToList();
                int[] lTotals = new int[6];
                // Runs one row per calendar day, with the start and end day both included.
                for (DateTime lDate = pStartDate.Date; lDate <= pEndDate.Date; lDate = lDate.AddDays(1))
                {
                    DateTime lDay = lDate;
                    // A stay arriving on the 1st and departing on the 3rd counts as an arrival on
                    // the 1st, a stay over on the 2nd and a departure on the 3rd. It is never
                    // counted twice on the same day.
                    List<DataRow>[] lParts = new[]
                    {
                        lKind.Where(R => SdlData.GetDate(R, "DateArrival").Date == lDay).ToList(),
                        lKind.Where(R => SdlData.GetDate(R, "DateArrival").Date < lDay && SdlData.GetDate(R, "DateDepart").Date > lDay).ToList(),
                        lKind.Where(R => SdlData.GetDate(R, "DateDepart").Date == lDay).ToList()
                    };
                    // Flattens the parts into six figures in header order: arrival adults and
                    // children, stay-over adults and children, departure adults and children.
                    int[] lPax = lParts.SelectMany(P => new[] { P.Sum(R => SdlData.GetInt(R, "Adults")), P.Sum(R => SdlData.GetInt(R, "Children")) }).ToArray();
                    for (int i = 0; i < 6; i++)
                    {
                        lTotals[i] += lPax[i];
                    }
                    lRow = lExcelView.setRowValues(lRow, new object[] { lDay }.Concat(lPax.Cast<object>()).ToArray());
                }
                // The totals row isn't followed by a row increment, so it is bolded in place.
                lExcelView.setRowValues(lRow, new object[] { "Total" }.Concat(lTotals.Cast<object>()).ToArray());
                lExcelView.setRowFontBold(lRow);
                // Steps past the totals row and leaves one blank row before the next block's
                // title.
                lRow += 2;
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Pax List", new List<string>() { "The adults and children by arrival, stay over and departure date, for accommodation and conference bookings." }, pStartDate, pEndDate);
        }
    }
}
