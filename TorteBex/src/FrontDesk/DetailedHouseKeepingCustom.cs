/*
 * Writes one day's housekeeping sections through DetailedHouseKeeping.writeDay in a layout of
 * room, guest, pax, stay dates and remarks, for rooms of all types.
 */
using System;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The housekeeping list of a day in the custom layout: room, guest, pax, stay and the reservation's remarks.</summary>
    public class DetailedHouseKeepingCustom
    {
        public Report DetailedHouseKeepingCustomReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            ClosedXML lExcelView = new ClosedXML("Housekeeping Custom");
            // pColumns must give its values in the same order as the headings above it; the
            // answered row is not needed since nothing follows.
            DetailedHouseKeeping.writeDay(lExcelView, 1, pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus, null,
                new[] { "Room", "Guest", "Adults", "Children", "Arrival", "Departure", "Remarks" },
                R => new object[] { R["Room"], R["Guest"], R["Adults"], R["Children"], SdlData.GetDate(R, "DateArrival"), SdlData.GetDate(R, "DateDepart"), R["Remarks"] });
            lExcelView.adjustToContents();
            // Start and end are both pStartDate, as the report covers one day.
            return Converter.ConvertFromExcel(lExcelView, "Housekeeping Detailed (Custom Layout)", DetailedHouseKeeping.description(pStartDate, " Remarks on the reservations are included."), pStartDate, pStartDate);
        }
    }
}
