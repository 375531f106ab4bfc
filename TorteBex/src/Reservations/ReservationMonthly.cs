/*
 * Draws a room-by-day calendar of reservations into a ClosedXML sheet and converts it to a Report.
 * ReservationMonthlyReport widens its date to the whole month and passes it to Calendar, which
 * ReservationWeekly also calls for seven days. Calendar lists the rooms as rows and loads the
 * uncancelled reservations that overlap the window in a single query. It writes each reservation's
 * label into the cells of its nights, then adds a colour key of all reservation statuses below the
 * rooms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    public class ReservationMonthly
    {
        /// <summary>The month of pStartDate as a calendar: a row a room, a column a day, each night of a reservation showing its guest in the colour of its status.</summary>
        public Report ReservationMonthlyReport(DateTime pStartDate)
        {
            // Any day of a month gives the same report; for example, the 17th of a 31-day month
            // gives the 1st and 31 day columns.
            DateTime lFirst = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            return Calendar("Reservations Monthly", lFirst, DateTime.DaysInMonth(lFirst.Year, lFirst.Month), false, false);
        }

        /// <summary>
        /// pDays days from pStartDate as a calendar of the rooms (active products of accommodation types): each night of a reservation
        /// (not cancelled) shows its guest (with its group and pax, and its remarks, where asked for) in the colour of its status; a key of the colours below.
        /// </summary>
        internal static Report Calendar(string pTitle, DateTime pStartDate, int pDays, bool pInclRemarks, bool pGroupNameAndPax)
        {
            List<string> lDescription = new List<string>()
            {
                "This report shows all reservations that fall in the user specified period in a calendar like fashion. A list of all rooms is shown as well as the reservations created in each one.",
                "The Reservation status for each reservation is marked by using a colour key."
            };
            ClosedXML lExcelView = new ClosedXML(pTitle);
            // Column 1 holds the room names, and day D of the window goes in column D + 2. Each
            // header is the day number and the abbreviated day name.
            lExcelView.setColumnHeaders(1, new[] { "Room" }.Concat(Enumerable.Range(0, pDays).Select(D => pStartDate.AddDays(D).ToString("dd ddd"))).ToArray());
            // Rows follow this list's order, by product type and then name, so a room's sheet row
            // is its list index + 2, below the header row.
            List<SdhProduct> lRooms = SdlCache.Products.Where(P => P.IsActive && SdlCache.IsAccommodation(P.ProductID)).OrderBy(P => P.ProductTypeID).ThenBy(P => P.Name).ToList();
            for (int i = 0; i < lRooms.Count; i++)
            {
                lExcelView.setCellValue(i + 2, 1, lRooms[i].Name);
            }
            // The overlap test keeps stays that arrive before the day after the window and depart
            // after its first day. A stay that departs on the first day has no night in the
            // window, so it is not loaded.
            DataTable lReservations = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT R.ReservationID, R.ProductID, R.DateArrival, R.DateDepart, R.ReservationStatusID, R.GroupName, R.Remarks, " +
                "ISNULL(R.Adults, 0) + ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) AS Pax FROM SdReservations R WITH (NOLOCK) WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID +
                " AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled + " AND R.DateArrival < " + ReservationBy.SqlDate(pStartDate.AddDays(pDays)) + " AND R.DateDepart > " + ReservationBy.SqlDate(pStartDate), ""));
            foreach (DataRow lReservation in lReservations.Rows)
            {
                // This is -1 when the reservation's room is not in the active accommodation list;
                // the night loop's condition then skips the reservation entirely.
                int lRoom = lRooms.FindIndex(P => P.ProductID == SdlData.GetInt(lReservation, "ProductID"));
                SdlReservationStatus lStatus = SdlCache.GetReservationStatus(SdlData.GetInt(lReservation, "ReservationStatusID"));
                string lText = SdhReservation.GetGuestName(SdlData.GetInt(lReservation, "ReservationID")) +
                               (pGroupNameAndPax ? (" " + SdlData.GetString(lReservation, "GroupName")).TrimEnd() + " (" + SdlData.GetInt(lReservation, "Pax") + ")" : "") +
                               (pInclRemarks && SdlData.GetString(lReservation, "Remarks").Length > 0 ? " - " + SdlData.GetString(lReservation, "Remarks") : "");
                // There is one cell per night from the arrival date up to the day before
                // departure; the departure day itself is not filled.
                for (DateTime lNight = SdlData.GetDate(lReservation, "DateArrival").Date; lRoom >= 0 && lNight < SdlData.GetDate(lReservation, "DateDepart").Date; lNight = lNight.AddDays(1))
                {
                    // For example, with a window from the 1st, a night on the 3rd goes in column
                    // (3 - 1) + 2 = 4.
                    int lCol = (lNight - pStartDate).Days + 2;
                    // A stay can begin before the window or end after it, so its nights outside
                    // the window are walked but not written.
                    if (lCol >= 2 && lCol <= pDays + 1)
                    {
                        lExcelView.setCellValue(lRoom + 2, lCol, lText.Trim());
                        // The cell is left unfilled when the status is unknown or its fill colour
                        // has an ARGB value of 0.
                        if (lStatus != null && lStatus.FillColor.ToArgb() != 0)
                        {
                            lExcelView.setCellColor(lRoom + 2, lCol, lStatus.FillColor);
                        }
                    }
                }
            }
            // Rooms fill rows 2 to Count + 1, so the colour key starts after one blank row.
            int lRow = lRooms.Count + 3;
            foreach (SdlReservationStatus lStatus in SdlCache.ReservationStatuses)
            {
                lExcelView.setCellValue(lRow, 1, lStatus.Description);
                if (lStatus.FillColor.ToArgb() != 0)
                {
                    lExcelView.setCellColor(lRow, 1, lStatus.FillColor);
                }
                lRow++;
            }
            lExcelView.adjustToContents();
            // The last date shown is pDays - 1 days after the start, because the window includes
            // its first day.
            return Converter.ConvertFromExcel(lExcelView, pTitle, lDescription, pStartDate, pStartDate.AddDays(pDays - 1));
        }
    }
}
