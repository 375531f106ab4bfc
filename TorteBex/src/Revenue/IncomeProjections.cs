/*
 * Builds a twelve-row sheet, a row a month from the first of the start date's month, and returns
 * it through Converter.ConvertFromExcel. Four queries load every row the report needs before the
 * loop: the bookings overlapping the window, last year's stays, last year's accommodation charges
 * and all accommodation budgets. The monthly loop then filters these lists in memory. Stays are
 * clipped to each month by nights, guests are counted by pax, and booking value comes from
 * Forecast.Value, which shares one rate dictionary across the whole report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The next twelve months from a date, a line a month: the room nights, bed nights, guests arriving and value at their rates
    /// (as Forecast values them) of the provisional and of the confirmed (or checked-in) bookings, the accommodation income and
    /// room nights of the same month a year before, and the accommodation budget (SdBudgets of the accommodation revenue centre).
    /// </summary>
    public class IncomeProjections
    {
        public Report IncomeProjectionsReport(DateTime pStartDate)
        {
            // Truncating to the first of the month means a start of 17 Mar covers Mar to Feb. lEnd
            // is 1 Mar of the next year and serves as an exclusive bound.
            DateTime lFirst = new DateTime(pStartDate.Year, pStartDate.Month, 1), lEnd = lFirst.AddMonths(12);
            // A stay is kept if it arrives before lEnd and departs after lFirst, so stays that
            // begin before the window or run past it are included. Conferences are left out.
            List<DataRow> lBookings = SdlData.GetTable(Forecast.Reservations(" AND R.IsConference = 0 AND R.ReservationStatusID IN (" + (int)ResStatus.Provisional + "," + (int)ResStatus.Confirmed + "," + (int)ResStatus.CheckedIn + ")" +
                                                                             " AND R.DateArrival < " + DatabaseHandlers.DatabaseHandler.SQLDate(lEnd) + " AND R.DateDepart > " + DatabaseHandlers.DatabaseHandler.SQLDate(lFirst)))
                                                 .Rows.Cast<DataRow>().ToList();
            // Uses the same overlap test shifted back a year, but selects checked-in and
            // checked-out stays rather than bookings.
            List<DataRow> lLastYear = SdlData.GetTable(Forecast.Reservations(" AND R.IsConference = 0 AND R.ReservationStatusID IN (" + (int)ResStatus.CheckedIn + "," + (int)ResStatus.CheckedOut + ")" +
                                                                             " AND R.DateArrival < " + DatabaseHandlers.DatabaseHandler.SQLDate(lEnd.AddYears(-1)) + " AND R.DateDepart > " + DatabaseHandlers.DatabaseHandler.SQLDate(lFirst.AddYears(-1))))
                                                 .Rows.Cast<DataRow>().ToList();
            // Charges only: rows carrying a levy, expense type, payment type or
            // Cancel_TransactionID are left out. The period runs from lFirst a year back to the
            // day before the shifted lEnd.
            List<DataRow> lIncome = SdlData.GetTable("SELECT T.DateEffective, T.Amount FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID INNER JOIN SdlProductTypes PT WITH (NOLOCK) " +
                                                     "ON PT.ProductTypeID = P.ProductTypeID WHERE T.Cancel_TransactionID IS NULL AND T.LevyID IS NULL AND T.ExpenseTypeID IS NULL AND T.PaymentTypeID IS NULL AND PT.IsAccommodation = 1" +
                                                     UserSelected.Period("T.DateEffective", lFirst.AddYears(-1), lEnd.AddYears(-1).AddDays(-1))).Rows.Cast<DataRow>().ToList();
            // Loads every year of the accommodation budget; each month picks its own rows in the
            // loop.
            List<DataRow> lBudgets = SdlData.GetTable("SELECT BudgetYear, BudgetMonth, Amount FROM SdBudgets WITH (NOLOCK) WHERE POSRevenueID = " + (int)POSRevType.Accommodation).Rows.Cast<DataRow>().ToList();
            // One dictionary is handed to every Forecast.Value call, so whatever it holds is kept
            // across all months and both booking groups.
            Dictionary<string, SdhMonthRates> lRates = new Dictionary<string, SdhMonthRates>();

            ClosedXML lExcelView = new ClosedXML("Income projections");
            // The header order fixes the column numbers used below: 5 and 9 are the two values, 11
            // last year's income, 12 the budget and 13 the variance.
            lExcelView.setColumnHeaders(1, "Month", "Provisional Room Nights", "Provisional Bed Nights", "Provisional Pax", "Provisional Value", "Confirmed Room Nights", "Confirmed Bed Nights", "Confirmed Pax",
                                        "Confirmed Value", "Last Year Room Nights", "Last Year Income", "Budget", "Variance");
            lExcelView.setColFormat(1, "MMM yyyy");
            // These currency columns must move if the headers are reordered.
            foreach (int c in new[] { 5, 9, 11, 12, 13 })
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            // Row m + 2, because row 1 holds the headers.
            for (int m = 0; m < 12; m++)
            {
                DateTime lMonth = lFirst.AddMonths(m), lNext = lMonth.AddMonths(1);
                List<object> lValues = new List<object>() { lMonth };
                decimal lBooked = 0;
                // false comes first so the provisional columns precede the confirmed ones,
                // matching the headers.
                foreach (bool lConfirmed in new[] { false, true })
                {
                    // Every non-provisional booking counts as confirmed, which, given the query's
                    // status filter, means confirmed or checked-in.
                    List<DataRow> lStays = lBookings.Where(R => (SdlData.GetInt(R, "ReservationStatusID") != (int)ResStatus.Provisional) == lConfirmed).ToList();
                    decimal lValue = lStays.Sum(R => Forecast.Value(R, lMonth, lNext, lRates));
                    lBooked += lValue;
                    // Room nights are the nights inside the month and bed nights are those nights
                    // times pax. Pax counts only guests arriving in the month, so each stay's
                    // guests are counted once. Example: 2 adults staying from 30 Jan to 3 Feb give
                    // 2 nights, 4 bed nights and 2 pax in Jan, and 2 nights, 4 bed nights and 0
                    // pax in Feb.
                    lValues.AddRange(new object[] { lStays.Sum(R => nights(R, lMonth, lNext)), lStays.Sum(R => nights(R, lMonth, lNext) * pax(R)),
                                                    lStays.Where(R => SdlData.GetDate(R, "DateArrival") >= lMonth && SdlData.GetDate(R, "DateArrival") < lNext).Sum(R => pax(R)), lValue });
                }
                // A month with no budget row gets 0.
                decimal lBudget = lBudgets.Where(B => SdlData.GetInt(B, "BudgetYear") == lMonth.Year && SdlData.GetInt(B, "BudgetMonth") == lMonth.Month).Sum(B => SdlData.GetDecimal(B, "Amount"));
                // The variance is the booked value of both groups minus the budget. For example,
                // 12000 booked against a budget of 15000 gives -3000.
                lValues.AddRange(new object[] { lLastYear.Sum(R => nights(R, lMonth.AddYears(-1), lNext.AddYears(-1))),
                                                lIncome.Where(T => SdlData.GetDate(T, "DateEffective") >= lMonth.AddYears(-1) && SdlData.GetDate(T, "DateEffective") < lNext.AddYears(-1)).Sum(T => SdlData.GetDecimal(T, "Amount")),
                                                lBudget, lBooked - lBudget });
                lExcelView.setRowValues(m + 2, lValues.ToArray());
            }
            lExcelView.adjustToContents();
            // The report range ends on the last day of the twelfth month.
            return Converter.ConvertFromExcel(lExcelView, "Income projections for provisional and confirmed bookings", new List<string>() { "Provisional and confirmed bookings for the 12 months from the month selected, against the actuals of the year before and the accommodation budget." },
                                              lFirst, lEnd.AddDays(-1));
        }

        /// <summary>
        /// Counts the whole days where [arrival, departure) overlaps [pFrom, pTo), with times
        /// dropped. Example: arrival 28 Jan, departure 3 Feb, window February: 3 Feb minus 1 Feb =
        /// 2. No overlap gives a negative span, which is clamped to 0.
        /// </summary>
        static int nights(DataRow pReservation, DateTime pFrom, DateTime pTo)
        {
            DateTime lArrival = SdlData.GetDate(pReservation, "DateArrival").Date, lDeparture = SdlData.GetDate(pReservation, "DateDepart").Date;
            return Math.Max(0, ((lDeparture < pTo ? lDeparture : pTo) - (lArrival > pFrom ? lArrival : pFrom)).Days);
        }

        static int pax(DataRow pReservation)
        {
            return SdlData.GetInt(pReservation, "Adults") + SdlData.GetInt(pReservation, "Child1") + SdlData.GetInt(pReservation, "Child2") + SdlData.GetInt(pReservation, "Child3");
        }
    }
}
