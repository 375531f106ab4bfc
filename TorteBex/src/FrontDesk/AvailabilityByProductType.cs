/*
 * Groups the room-by-night matrix from AvailabilityByProduct.held by room type. For each type and
 * night it writes how many rooms are free or, with pAvailable false, held, then a Total row over
 * all rooms. Highlighting marks a type's night red when every room of the type is held, otherwise
 * green when any holding stay was created on or after the highlight date.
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
    /// Night by night per room type: the rooms free (pAvailable) or booked. Highlighted, a type with no free room is red
    /// that night and a type with a booking made on or after the highlight date green.
    /// </summary>
    public class AvailabilityByProductType
    {
        public Report AvailabilityByProductTypeReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff, bool pAvailable)
        {
            ClosedXML lExcelView = new ClosedXML("Availability by Product Type");
            DataTable lRooms;
            DataRow[,] lHeld = AvailabilityByProduct.held(pStartDate, pEndDate, out lRooms);
            int lDays = lHeld.GetLength(1);
            // lRow starts at the row setColumnHeaders answers and moves down one per type.
            int lRow = lExcelView.setColumnHeaders(1, new[] { "Room Type", "Rooms" }.Concat(Enumerable.Range(0, lDays).Select(d => pStartDate.Date.AddDays(d).ToString("dd/MM"))).ToArray());
            // GroupBy keeps first-appearance order and Rooms sorts by type name, so types come out
            // by name. Types sharing a name merge into one row.
            foreach (var lType in Enumerable.Range(0, lRooms.Rows.Count).GroupBy(r => SdlData.GetString(lRooms.Rows[r], "RoomType")))
            {
                List<int> lTypeRooms = lType.ToList();
                // (held == null) == pAvailable counts free rooms when true and held ones when
                // false: 3 rooms with 1 held gives 2, or 1.
                lExcelView.setRowValues(lRow, new object[] { lType.Key, lTypeRooms.Count }.Concat(Enumerable.Range(0, lDays)
                    .Select(d => (object)lTypeRooms.Count(r => (lHeld[r, d] == null) == pAvailable))).ToArray());
                for (int d = 0; d < lDays && pHighlightDiff; d++)
                {
                    // Red is checked first, so a fully booked night stays red even if it also has
                    // new bookings.
                    if (lTypeRooms.All(r => lHeld[r, d] != null))
                    {
                        lExcelView.setCellColor(lRow, d + 3, Color.Red);
                    }
                    else if (lTypeRooms.Any(r => AvailabilityByProduct.changedSince(lHeld[r, d], pHighlightDate)))
                    {
                        lExcelView.setCellColor(lRow, d + 3, Color.LightGreen);
                    }
                }
                lRow++;
            }
            // The same count over every room, in the bold closing row.
            lExcelView.setRowValues(lRow, new object[] { "Total", lRooms.Rows.Count }.Concat(Enumerable.Range(0, lDays)
                .Select(d => (object)Enumerable.Range(0, lRooms.Rows.Count).Count(r => (lHeld[r, d] == null) == pAvailable))).ToArray());
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Availability by Product Type", new List<string>()
            {
                (pAvailable ? "Available" : "Booked") + " rooms by room type, on and between the dates chosen.",
                "Highlighted: nights when all rooms of a type are booked in red, nights booked since " + pHighlightDate.ToString("dd/MM/yyyy") + " in green."
            }, pStartDate, pEndDate);
        }
    }
}
