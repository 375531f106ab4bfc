using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// The day's arrivals, stay overs (the rooming list), departures and free rooms for housekeeping. The rooming lists
    /// and the other housekeeping layouts write their sections through writeDay with columns of their own.
    /// </summary>
    public class DetailedHouseKeeping
    {
        /// <summary>The sections of a day, in the order they are written.</summary>
        internal enum Section
        {
            /// <summary>
            /// writeDay writes the sections in this order.
            /// </summary>
            Arrivals,
            StayOvers,
            Departures
        }

        private ClosedXML mExcelView;
        private int mRow = 1;

        public Report DetailedHouseKeepingReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            mExcelView = new ClosedXML("Housekeeping Detailed");
            // The columns of a stay row must line up one to one with the headings.
            mRow = writeDay(mExcelView, mRow, pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus, null,
                new[] { "Room", "Room Type", "Folio", "Guest", "Arrival", "Departure", "Adults", "Children", "Status" },
                R => new object[] { R["Room"], R["RoomType"], R["ReservationID"], R["Guest"], SdlData.GetDate(R, "DateArrival"), SdlData.GetDate(R, "DateDepart"), R["Adults"], R["Children"], R["Status"] });
            mExcelView.adjustToContents();
            // Start and end are both pStartDate: the report covers a single day.
            return Converter.ConvertFromExcel(mExcelView, "Housekeeping Detailed", description(pStartDate, ""), pStartDate, pStartDate);
        }

        /// <summary>
        /// pExtra is appended to the second sentence and so should begin with a space.
        /// </summary>
        internal static List<string> description(DateTime pStartDate, string pExtra)
        {
            return new List<string>()
            {
                "A combined list of the arrivals, stay overs, departures and available rooms of " + pStartDate.ToString("dd/MM/yyyy") + ".",
                "Where reservation statuses are checked, an arrival already checked in shows as a stay over and a departure already checked out is left out." + pExtra
            };
        }

        /// <summary>
        /// The stays of pDate (of the room types given, all where none) sorted into their sections: an arrival on the day
        /// that has checked in is a stay over where pCheckResStatus, and a departure that has checked out is left out.
        /// </summary>
        internal static Dictionary<Section, List<DataRow>> stays(DateTime pDate, bool pCheckResStatus, List<TypeStruct> pProductTypes)
        {
            // A null or empty list means every room type.
            string lTypes = pProductTypes == null || pProductTypes.Count == 0 ? "" : " AND P.ProductTypeID IN (" + String.Join(", ", pProductTypes.Select(T => T.TypeID)) + ")";
            // All three sections are created up front so writeDay can index any of them even when
            // it is empty.
            Dictionary<Section, List<DataRow>> lStays = new Dictionary<Section, List<DataRow>>()
            {
                { Section.Arrivals, new List<DataRow>() }, { Section.StayOvers, new List<DataRow>() }, { Section.Departures, new List<DataRow>() }
            };
            // Staying for a single day returns arrivals, departures and stays running through that
            // day.
            foreach (DataRow lRow in FrontDeskData.Staying(pDate, pDate, lTypes).Rows)
            {
                int lStatus = SdlData.GetInt(lRow, "ReservationStatusID");
                // The arrival test comes first, so a stay that arrives and departs on pDate counts
                // as an arrival, never as a departure.
                if (SdlData.GetDate(lRow, "DateArrival").Date == pDate.Date)
                {
                    lStays[pCheckResStatus && lStatus == (int)ResStatus.CheckedIn ? Section.StayOvers : Section.Arrivals].Add(lRow);
                }
                else if (SdlData.GetDate(lRow, "DateDepart").Date == pDate.Date)
                {
                    // With pCheckResStatus, a departure already checked out is left out.
                    if (!(pCheckResStatus && lStatus == (int)ResStatus.CheckedOut))
                    {
                        lStays[Section.Departures].Add(lRow);
                    }
                }
                else
                {
                    // Arrived before pDate and leaving after it.
                    lStays[Section.StayOvers].Add(lRow);
                }
            }
            return lStays;
        }

        /// <summary>The rooms (of the given types) that no stay holds the night of pDate.</summary>
        internal static List<DataRow> freeRooms(DateTime pDate, Dictionary<Section, List<DataRow>> pStays, List<TypeStruct> pProductTypes)
        {
            // A departure, and a stay arriving and leaving the same day, do not sleep on pDate, so
            // their rooms count as free.
            HashSet<int> lTaken = new HashSet<int>(pStays.Values.SelectMany(L => L).Where(R => FrontDeskData.Sleeps(R, pDate)).Select(R => SdlData.GetInt(R, "ProductID")));
            return FrontDeskData.Rooms(pProductTypes).Rows.Cast<DataRow>().Where(R => !lTaken.Contains(SdlData.GetInt(R, "ProductID"))).ToList();
        }

        /// <summary>
        /// Writes the chosen sections of pDate from pRow, each a heading, pHeadings and a row of pColumns per stay, then
        /// the free rooms (room and room type); answers the next row.
        /// </summary>
        internal static int writeDay(ClosedXML pExcel, int pRow, DateTime pDate, bool pArrivals, bool pStayOvers, bool pDepartures, bool pAvailable, bool pCheckResStatus,
            List<TypeStruct> pProductTypes, string[] pHeadings, Func<DataRow, object[]> pColumns)
        {
            Dictionary<Section, List<DataRow>> lStays = stays(pDate, pCheckResStatus, pProductTypes);
            // A fixed list keeps the order even if the enum is reordered.
            foreach (Section lSection in new[] { Section.Arrivals, Section.StayOvers, Section.Departures })
            {
                if ((lSection == Section.Arrivals && !pArrivals) || (lSection == Section.StayOvers && !pStayOvers) || (lSection == Section.Departures && !pDepartures))
                {
                    continue;
                }
                // Every other section's enum name is used as its heading.
                pExcel.setCellValue(pRow, 1, lSection == Section.StayOvers ? "Stay Overs" : lSection.ToString());
                pExcel.setRowFontBold(pRow);
                pRow = pExcel.setColumnHeaders(pRow + 1, pHeadings);
                foreach (DataRow lRow in lStays[lSection])
                {
                    pRow = pExcel.setRowValues(pRow, pColumns(lRow));
                }
                // The total is written at pRow and then skipped by the += 2, which leaves one
                // blank row between sections.
                pExcel.setRowValues(pRow, "Total", lStays[lSection].Count);
                pExcel.setRowFontBold(pRow);
                pRow += 2;
            }
            if (pAvailable)
            {
                List<DataRow> lFree = freeRooms(pDate, lStays, pProductTypes);
                pExcel.setCellValue(pRow, 1, "Available Rooms");
                pExcel.setRowFontBold(pRow);
                pRow = pExcel.setColumnHeaders(pRow + 1, "Room", "Room Type");
                foreach (DataRow lRoom in lFree)
                {
                    pRow = pExcel.setRowValues(pRow, lRoom["Room"], lRoom["RoomType"]);
                }
                pExcel.setRowValues(pRow, "Total", lFree.Count);
                pExcel.setRowFontBold(pRow);
                pRow += 2;
            }
            // The row after the blank row that follows the last section written.
            return pRow;
        }
    }
}
