/*
 * Counts, for each group with stays touching the period and each night of it, the rooms held and
 * the adults and children sleeping there, and skips nights when the group has nobody in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The pax of each group staying over, night by night in the period.</summary>
    public class GroupPaxList
    {
        public Report GroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("Pax List Group");
            // Only reservations with a non-empty group name.
            List<DataRow> lStays = FrontDeskData.Staying(pStartDate, pEndDate, " AND ISNULL(R.GroupName, '') <> ''").Rows.Cast<DataRow>().ToList();
            int lRow = lExcelView.setColumnHeaders(1, "Group", "Date", "Rooms", "Adults", "Children");
            // Groups come out in name order.
            foreach (var lGroup in lStays.GroupBy(R => SdlData.GetString(R, "GroupName")).OrderBy(G => G.Key))
            {
                for (DateTime lDate = pStartDate.Date; lDate <= pEndDate.Date; lDate = lDate.AddDays(1))
                {
                    // Sleeps leaves out the departure day: a stay from 01/03 to 03/03 counts on
                    // 01/03 and 02/03 only.
                    List<DataRow> lNight = lGroup.Where(R => FrontDeskData.Sleeps(R, lDate)).ToList();
                    if (lNight.Count > 0)
                    {
                        // Each sleeping reservation counts as one room.
                        lRow = lExcelView.setRowValues(lRow, lGroup.Key, lDate, lNight.Count, lNight.Sum(R => SdlData.GetInt(R, "Adults")), lNight.Sum(R => SdlData.GetInt(R, "Children")));
                    }
                }
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Pax List Group (StayOvers)", new List<string>() { "The pax of the group reservations staying over on each night of the period." }, pStartDate, pEndDate);
        }
    }
}
