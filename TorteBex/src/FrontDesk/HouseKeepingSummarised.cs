/*
 * Builds a one-day summary sheet with one row per housekeeping section and, if asked, a row of
 * free rooms. The stays of the day come from DetailedHouseKeeping.stays, grouped by section. Only
 * the sections whose flag is set get a row, each with its room count, the room names joined by
 * commas and the summed adults and children. The free rooms are worked out from the same grouped
 * stays. The sheet then becomes a Report covering the single day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The housekeeping list of a day summarised: per section the rooms, their numbers, adults and children.</summary>
    public class HouseKeepingSummarised
    {
        public Report HouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            ClosedXML lExcelView = new ClosedXML("Housekeeping Summarised");
            int lRow = lExcelView.setColumnHeaders(1, "Section", "Rooms", "Room Numbers", "Adults", "Children");
            // The stays of the day keyed by section; rows are written in the dictionary's key
            // order, not the order of the flags.
            Dictionary<DetailedHouseKeeping.Section, List<DataRow>> lStays = DetailedHouseKeeping.stays(pStartDate, pCheckResStatus, null);
            foreach (DetailedHouseKeeping.Section lSection in lStays.Keys)
            {
                // A section gets a row only when its own flag is set; a section with no flag here
                // never gets a row.
                if ((lSection == DetailedHouseKeeping.Section.Arrivals && pArrivals) || (lSection == DetailedHouseKeeping.Section.StayOvers && pRoomingList)
                    || (lSection == DetailedHouseKeeping.Section.Departures && pDepartures))
                {
                    List<DataRow> lRows = lStays[lSection];
                    // StayOvers gets a spaced label and the other sections use their enum name.
                    // For example, three rows with rooms 4, 7 and 9 give Rooms 3 and "4, 7, 9".
                    lRow = lExcelView.setRowValues(lRow, lSection == DetailedHouseKeeping.Section.StayOvers ? "Stay Overs" : lSection.ToString(), lRows.Count,
                        String.Join(", ", lRows.Select(R => SdlData.GetString(R, "Room"))), lRows.Sum(R => SdlData.GetInt(R, "Adults")), lRows.Sum(R => SdlData.GetInt(R, "Children")));
                }
            }
            if (pAvailableProducts)
            {
                // Receives the stays already read, not a second query for them, and writes no
                // adult or child totals.
                List<DataRow> lFree = DetailedHouseKeeping.freeRooms(pStartDate, lStays, null);
                lExcelView.setRowValues(lRow, "Available Rooms", lFree.Count, String.Join(", ", lFree.Select(R => SdlData.GetString(R, "Room"))));
            }
            lExcelView.adjustToContents();
            // The start date is passed as both ends of the period because the report covers one
            // day.
            return Converter.ConvertFromExcel(lExcelView, "Housekeeping Summarised", DetailedHouseKeeping.description(pStartDate, ""), pStartDate, pStartDate);
        }
    }
}
