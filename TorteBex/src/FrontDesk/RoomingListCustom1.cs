/*
 * Builds a one-day rooming list restricted to the chosen room types. DetailedHouseKeeping.writeDay
 * writes the list from row 1, and the column headings and the row selector supplied here set the
 * eight columns. The sheet then becomes a Report for that single day.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The rooming list of a day (custom layout 1): stay overs, arrivals, departures and free rooms of the chosen room types.</summary>
    public class RoomingListCustom1
    {
        public Report RoomingListCustom1Report(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            ClosedXML lExcelView = new ClosedXML("Rooming List");
            // The selector must return one value per heading, in the same order. Here that is
            // eight values, with guest, group and booker taken straight from the row.
            DetailedHouseKeeping.writeDay(lExcelView, 1, pStartDate, true, true, true, true, true, pProductTypes,
                new[] { "Room", "Guest", "Adults", "Children", "Arrival", "Departure", "Group", "Booked By" },
                R => new object[] { R["Room"], R["Guest"], R["Adults"], R["Children"], SdlData.GetDate(R, "DateArrival"), SdlData.GetDate(R, "DateDepart"), R["GroupName"], R["BookedBy"] });
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Rooming List (Custom Layout 1)", DetailedHouseKeeping.description(pStartDate, ""), pStartDate, pStartDate);
        }
    }
}
