/*
 * Maps every active room against every night of the period and writes a grid of 1 (free) and 0
 * (held), with an Available count per night beneath. held builds the room-by-night matrix of
 * holding stays once. changedSince tests whether a holding stay was created on or after a date,
 * and AvailabilityByProductType reuses both. Room and room type fill columns 1 and 2, so night d
 * lands in column d + 3 and room r in row r + 2, below the headers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Room by room and night by night: 1 where the room is free, 0 where a stay holds it. Highlighted, a night with no
    /// free room is red and a night held by a booking made on or after the highlight date is green.
    /// </summary>
    public class AvailabilityByProduct
    {
        /// <summary>The rooms, and for each room and night of the period the stay that holds it (none where it is free).</summary>
        internal static DataRow[,] held(DateTime pStartDate, DateTime pEndDate, out DataTable pRooms)
        {
            // Null asks for rooms of every type.
            pRooms = FrontDeskData.Rooms(null);
            // Both dates count: 01/03 to 03/03 gives 2 + 1 = 3 nights.
            int lDays = (pEndDate.Date - pStartDate.Date).Days + 1;
            // Math.Max keeps an end date before the start from giving a negative array size, which
            // would throw; such a period gets zero night columns.
            DataRow[,] lHeld = new DataRow[pRooms.Rows.Count, Math.Max(lDays, 0)];
            // Staying already narrows to stays touching the period; the list is searched once per
            // cell.
            List<DataRow> lStays = FrontDeskData.Staying(pStartDate, pEndDate, "").Rows.Cast<DataRow>().ToList();
            for (int r = 0; r < pRooms.Rows.Count; r++)
            {
                int lProductID = SdlData.GetInt(pRooms.Rows[r], "ProductID");
                for (int d = 0; d < lDays; d++)
                {
                    // Sleeps needs departure after the night, so a departure day counts as free.
                    // Where two stays overlap on one room, only the first in room, arrival and
                    // folio order is kept.
                    lHeld[r, d] = lStays.FirstOrDefault(S => SdlData.GetInt(S, "ProductID") == lProductID && FrontDeskData.Sleeps(S, pStartDate.Date.AddDays(d)));
                }
            }
            return lHeld;
        }

        internal static bool changedSince(DataRow pStay, DateTime pHighlightDate)
        {
            // A free night (null) is never changed. The date part is compared, so anything created
            // on the highlight day itself counts.
            return pStay != null && SdlData.GetDate(pStay, "DateCreated") >= pHighlightDate.Date;
        }

        public Report AvailabilityByProductReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff)
        {
            ClosedXML lExcelView = new ClosedXML("Availability by Product");
            DataTable lRooms;
            DataRow[,] lHeld = held(pStartDate, pEndDate, out lRooms);
            // Read from the array so a reversed period gives 0 here too.
            int lDays = lHeld.GetLength(1);
            lExcelView.setColumnHeaders(1, new[] { "Room", "Room Type" }.Concat(Enumerable.Range(0, lDays).Select(d => pStartDate.Date.AddDays(d).ToString("dd/MM"))).ToArray());
            for (int r = 0; r < lRooms.Rows.Count; r++)
            {
                lExcelView.setRowValues(r + 2, new object[] { lRooms.Rows[r]["Room"], lRooms.Rows[r]["RoomType"] }.Concat(Enumerable.Range(0, lDays).Select(d => (object)(lHeld[r, d] == null ? 1 : 0))).ToArray());
                for (int d = 0; d < lDays && pHighlightDiff; d++)
                {
                    if (changedSince(lHeld[r, d], pHighlightDate))
                    {
                        lExcelView.setCellColor(r + 2, d + 3, Color.LightGreen);
                    }
                }
            }
            int lTotalRow = lRooms.Rows.Count + 2;
            // Counts the free cells of each night column: 10 rooms with 3 held gives 7.
            lExcelView.setRowValues(lTotalRow, new object[] { "Available", "" }.Concat(Enumerable.Range(0, lDays).Select(d => (object)Enumerable.Range(0, lRooms.Rows.Count).Count(r => lHeld[r, d] == null))).ToArray());
            lExcelView.setRowFontBold(lTotalRow);
            for (int d = 0; d < lDays && pHighlightDiff; d++)
            {
                // All is true on an empty set, so with no rooms every night of the total row turns
                // red.
                if (Enumerable.Range(0, lRooms.Rows.Count).All(r => lHeld[r, d] != null))
                {
                    lExcelView.setCellColor(lTotalRow, d + 3, Color.Red);
                }
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Availability by Product", new List<string>()
            {
                "Available rooms by room, on and between the dates chosen (1 free, 0 taken).",
                "Highlighted: nights when all rooms are booked in red, nights booked since " + pHighlightDate.ToString("dd/MM/yyyy") + " in green."
            }, pStartDate, pEndDate);
        }
    }
}
