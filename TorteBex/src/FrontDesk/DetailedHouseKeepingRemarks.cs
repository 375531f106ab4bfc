/*
 * Writes one day's housekeeping sections through DetailedHouseKeeping.writeDay in the detailed
 * layout with each reservation's remarks as a last column, for rooms of all types.
 */
using System;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The detailed housekeeping list of a day with each reservation's remarks.</summary>
    public class DetailedHouseKeepingRemarks
    {
        public Report DetailedHouseKeepingRemarksReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            ClosedXML lExcelView = new ClosedXML("Housekeeping Remarks");
            // The headings and the values of pColumns must stay in step, ten each.
            DetailedHouseKeeping.writeDay(lExcelView, 1, pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus, null,
                new[] { "Room", "Room Type", "Folio", "Guest", "Arrival", "Departure", "Adults", "Children", "Status", "Remarks" },
                R => new object[] { R["Room"], R["RoomType"], R["ReservationID"], R["Guest"], SdlData.GetDate(R, "DateArrival"), SdlData.GetDate(R, "DateDepart"), R["Adults"], R["Children"], R["Status"], R["Remarks"] });
            lExcelView.adjustToContents();
            // Start and end are both pStartDate, as the report covers one day.
            return Converter.ConvertFromExcel(lExcelView, "Housekeeping Detailed (incl. Remarks)", DetailedHouseKeeping.description(pStartDate, " Remarks on the reservations are included."), pStartDate, pStartDate);
        }
    }
}
