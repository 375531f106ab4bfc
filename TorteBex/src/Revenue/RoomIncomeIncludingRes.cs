/*
 * Writes accommodation income per room. One query loads the period's accommodation charges
 * together with their reservation's dates and pax. The rows are grouped by room name, and within a
 * room by reservation. The detailed layout writes a bold room heading, a line per reservation and
 * a room total. The summarised layout writes a line per room. Both add each room's income to a
 * grand total written last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Revenue
{
    /// <summary>The accommodation income effective in a period per room, each reservation's under its room (arrival, departure, pax, income).</summary>
    public class RoomIncomeIncludingRes
    {
        public Report RoomIncomeIncludingResReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            return Rooms("Room Income - Detailed", pStartDate, pEndDate, pProductTypes, false);
        }

        /// <summary>
        /// The charges of accommodation products (the rooms charged) effective in the period, of the room types chosen (all where
        /// none is), per room by name: each reservation's by arrival with the room's total, or where pSummarised a line a room
        /// (reservations, pax, income); and the total of all.
        /// </summary>
        internal static Report Rooms(string pTitle, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes, bool pSummarised)
        {
            // The left join keeps charges that have no reservation, and ISNULL turns missing guest
            // counts into zeros. The room-type filter is added only when the list has entries, so
            // a null or empty list keeps all types.
            string lSQL = "SELECT T.ProductID, T.ReservationID, T.Amount, R.DateArrival, R.DateDepart, ISNULL(R.Adults, 0) + ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) AS Pax " +
                          "FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                          "LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID WHERE T.Cancel_TransactionID IS NULL AND T.LevyID IS NULL AND T.ExpenseTypeID IS NULL " +
                          "AND T.PaymentTypeID IS NULL AND PT.IsAccommodation = 1" + UserSelected.Period("T.DateEffective", pStartDate, pEndDate) +
                          (pProductTypes != null && pProductTypes.Count > 0 ? " AND P.ProductTypeID IN (" + String.Join(",", pProductTypes.Select(T => T.TypeID.ToString()).ToArray()) + ")" : "");
            List<DataRow> lRows = SdlData.GetTable(lSQL).Rows.Cast<DataRow>().ToList();

            ClosedXML lExcelView = new ClosedXML(pTitle);
            int lRow = 1;
            // Writes the headers on row 1 and leaves lRow at 2.
            lExcelView.setColumnHeaders(lRow++, pSummarised ? new[] { "Room", "Reservations", "Pax", "Income" } : new[] { "Room", "Folio", "Guest", "Arrival", "Departure", "Pax", "Income" });
            int lIncomeCol = pSummarised ? 4 : 7;
            lExcelView.setColFormat(lIncomeCol, lExcelView.getCurrencyFormat());
            // Column 4 is income in the summarised layout and arrival date in the detailed one.
            lExcelView.setColFormat(4, pSummarised ? lExcelView.getCurrencyFormat() : "dd/MM/yyyy");
            lExcelView.setColFormat(5, "dd/MM/yyyy");
            decimal lTotal = 0;
            // Rooms are grouped by product name, so products sharing a name share a block. The
            // names are sorted ordinally.
            foreach (var lRoom in lRows.GroupBy(R => SdhProducts.GetProductName(SdlData.GetInt(R, "ProductID"))).OrderBy(G => G.Key, StringComparer.Ordinal))
            {
                // Reservations are ordered by arrival, then by ID. A key that is not positive is
                // treated below as charges with no reservation.
                var lStays = lRoom.GroupBy(R => SdlData.GetInt(R, "ReservationID")).OrderBy(G => SdlData.GetDate(G.First(), "DateArrival")).ThenBy(G => G.Key).ToList();
                decimal lIncome = lRoom.Sum(R => SdlData.GetDecimal(R, "Amount"));
                lTotal += lIncome;
                if (pSummarised)
                {
                    // Reservation and pax counts skip keys that are not positive, but income
                    // includes them. Pax is read from a reservation's first row, since each of its
                    // rows carries the same reservation's pax.
                    lExcelView.setRowValues(lRow++, lRoom.Key, lStays.Count(S => S.Key > 0), lStays.Where(S => S.Key > 0).Sum(S => SdlData.GetInt(S.First(), "Pax")), lIncome);
                    continue;
                }
                lExcelView.setRowFontBold(lRow);
                lExcelView.setCellValue(lRow++, 1, lRoom.Key);
                foreach (var lStay in lStays)
                {
                    DataRow lFirst = lStay.First();
                    // Folio, guest and dates are left blank for charges with no reservation.
                    lExcelView.setRowValues(lRow++, null, lStay.Key > 0 ? (object)lStay.Key : null, lStay.Key > 0 ? SdhReservation.GetGuestName(lStay.Key) : "", lStay.Key > 0 ? (object)SdlData.GetDate(lFirst, "DateArrival") : null,
                                            lStay.Key > 0 ? (object)SdlData.GetDate(lFirst, "DateDepart") : null, SdlData.GetInt(lFirst, "Pax"), lStay.Sum(R => SdlData.GetDecimal(R, "Amount")));
                }
                // The + 1 leaves a blank row after the room's total before the next room.
                lRow = UserSelected.Total(lExcelView, lRow, lIncomeCol, "Total " + lRoom.Key, lIncome) + 1;
            }
            // Every room's income, summed as each block was written.
            UserSelected.Total(lExcelView, lRow, lIncomeCol, "Grand Total", lTotal);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, new List<string>() { "Accommodation income only, effective within the period selected (both dates inclusive), per room" +
                                              (pSummarised ? "." : ", each reservation by arrival.") }, pStartDate, pEndDate);
        }
    }
}
