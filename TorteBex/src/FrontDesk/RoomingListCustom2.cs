using System;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The rooming list of a day (custom layout 2) over all room types, with the nights and remarks of each stay.</summary>
    public class RoomingListCustom2
    {
        public Report RoomingListCustom2Report(DateTime pStartDate)
        {
            ClosedXML lExcelView = new ClosedXML("Rooming List");
            // Values follow the headings one for one. Unlike layout 1, the fifth flag is false and
            // no room types are passed.
            DetailedHouseKeeping.writeDay(lExcelView, 1, pStartDate, true, true, true, true, false, null,
                new[] { "Room", "Room Type", "Guest", "Adults", "Children", "Arrival", "Departure", "Nights", "Remarks" },
                R => new object[] { R["Room"], R["RoomType"], R["Guest"], R["Adults"], R["Children"], SdlData.GetDate(R, "DateArrival"), SdlData.GetDate(R, "DateDepart"), FrontDeskData.Nights(R), R["Remarks"] });
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Rooming List (Custom Layout 2)", DetailedHouseKeeping.description(pStartDate, ""), pStartDate, pStartDate);
        }
    }
}
