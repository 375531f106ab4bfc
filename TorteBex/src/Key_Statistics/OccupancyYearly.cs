/*
 * Computes a year of daily occupancy. reservationWhere builds the SQL filter deciding which stays
 * count. The report method fetches those stays for the twelve months from the first of the chosen
 * month and counts, per calendar day, the rooms (pType 0) or guests (otherwise) sleeping. The days
 * are laid out as a 31-row grid with one column per month. Capacity comes from the matching rooms,
 * and fixed rows 34 to 36 hold each month's used nights, available nights and occupancy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex.FrontDesk;
using TorteBex.ReportConverter;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// The room nights (pType 0) or bed nights (pType 1) used each day of the twelve months from the chosen month, with
    /// each month's used and available nights and its occupancy.
    /// </summary>
    public class OccupancyYearly
    {
        /// <summary>
        /// The stays that count towards occupancy (R the reservation, P its room, T the room type): no blocks, no
        /// complimentary stays unless pComplimentary, no ghost rooms unless pGhostRooms, no provisional bookings where
        /// pExclProvBookings, only the given room types where any are given.
        /// </summary>
        internal static string reservationWhere(bool pComplimentary, bool pGhostRooms, bool pExclProvBookings, List<TypeStruct> pProductTypes)
        {
            // Every clause starts with AND so the result can be appended to an existing WHERE. A
            // null status is compared as 0.
            string lWhere = " AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ReservationStatusTypes.Block;
            if (!pComplimentary)
            {
                lWhere += " AND ISNULL(R.ReservationTypeID, 0) NOT IN (SELECT ReservationTypeID FROM SdlReservationTypes WITH (NOLOCK) WHERE IsComplimentary = 1)";
            }
            if (!pGhostRooms)
            {
                lWhere += " AND T.IsGhostRoom = 0";
            }
            if (pExclProvBookings)
            {
                lWhere += " AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Provisional;
            }
            if (pProductTypes != null && pProductTypes.Count > 0)
            {
                // Type IDs are joined straight into the IN list, e.g. IDs 3 and 7 give IN (3, 7).
                // An empty or null list adds no type filter.
                lWhere += " AND P.ProductTypeID IN (" + String.Join(", ", pProductTypes.Select(S => S.TypeID)) + ")";
            }
            return lWhere;
        }

        public Report OccupancyYearlyReport(DateTime pStartDate, int pType, bool pComplimentary, bool pGhostRoom, bool pExclProvBookings, List<TypeStruct> pProductTypes)
        {
            ClosedXML lExcelView = new ClosedXML("Occupancy Yearly");
            // The period always starts on the first of the month: the 17th of a month becomes the
            // 1st, and the period ends the day before the same day a year later.
            DateTime lStart = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            List<DataRow> lStays = FrontDeskData.Staying(lStart, lStart.AddYears(1).AddDays(-1), reservationWhere(pComplimentary, pGhostRoom, pExclProvBookings, pProductTypes)).Rows.Cast<DataRow>().ToList();
            List<DataRow> lRooms = FrontDeskData.Rooms(pProductTypes).Rows.Cast<DataRow>().Where(R => pGhostRoom || !SdlData.GetBool(R, "IsGhostRoom")).ToList();
            // Capacity is the room count for room nights, or the summed maximum occupancy for bed
            // nights, after the same ghost-room filter as the stays.
            int lCapacity = pType == 0 ? lRooms.Count : lRooms.Sum(R => SdlData.GetInt(R, "MaxPax"));
            lExcelView.setColumnHeaders(1, new[] { "Day" }.Concat(Enumerable.Range(0, 12).Select(m => lStart.AddMonths(m).ToString("MMM yyyy"))).ToArray());
            decimal[] lUsed = new decimal[12];
            for (int lDay = 1; lDay <= 31; lDay++)
            {
                object[] lValues = new object[13];
                lValues[0] = lDay;
                for (int m = 0; m < 12; m++)
                {
                    DateTime lMonth = lStart.AddMonths(m);
                    // Days past a month's end, such as day 31 of a 30-day month, get an empty cell
                    // and add nothing to that month.
                    if (lDay > DateTime.DaysInMonth(lMonth.Year, lMonth.Month))
                    {
                        lValues[m + 1] = "";
                        continue;
                    }
                    DateTime lDate = lMonth.AddDays(lDay - 1);
                    // For bed nights, each sleeping stay contributes its adults plus its children.
                    int lNights = lStays.Where(R => FrontDeskData.Sleeps(R, lDate)).Sum(R => pType == 0 ? 1 : SdlData.GetInt(R, "Adults") + SdlData.GetInt(R, "Children"));
                    lUsed[m] += lNights;
                    lValues[m + 1] = lNights;
                }
                // Day d is written to sheet row d + 1, so days fill rows 2 to 32 under the header.
                lExcelView.setRowValues(lDay + 1, lValues);
            }
            // Available nights are capacity times the days in the month, e.g. 20 rooms in a 30-day
            // month give 600.
            decimal[] lAvailable = Enumerable.Range(0, 12).Select(m => (decimal)lCapacity * DateTime.DaysInMonth(lStart.AddMonths(m).Year, lStart.AddMonths(m).Month)).ToArray();
            string lNightsName = pType == 0 ? "Room Nights" : "Bed Nights";
            lExcelView.setRowValues(34, new object[] { "Used " + lNightsName }.Concat(lUsed.Select(U => (object)(int)U)).ToArray());
            lExcelView.setRowValues(35, new object[] { "Available " + lNightsName }.Concat(lAvailable.Select(A => (object)(int)A)).ToArray());
            // Occupancy is used over available as a percentage rounded to two places, e.g. 450 of
            // 600 gives 75. A zero capacity gives 0 instead of dividing by zero.
            lExcelView.setRowValues(36, new object[] { "Occupancy %" }.Concat(Enumerable.Range(0, 12).Select(m => (object)(double)(lAvailable[m] == 0 ? 0 : Math.Round(lUsed[m] * 100 / lAvailable[m], 2)))).ToArray());
            for (int r = 34; r <= 36; r++)
            {
                lExcelView.setRowFontBold(r);
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Occupancy (Yearly)", new List<string>()
            {
                "The " + lNightsName.ToLower() + " used per day for the 12 months from " + lStart.ToString("MMMM yyyy") + ", with the used and available nights and the occupancy of each month.",
                (pComplimentary ? "Complimentary types included. " : "Complimentary types excluded. ") + (pExclProvBookings ? "Provisional bookings excluded." : "Provisional bookings included.")
            }, lStart, lStart.AddYears(1).AddDays(-1));
        }
    }
}
