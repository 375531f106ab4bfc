/*
 * Builds a two-section spreadsheet of accommodation income by rate name over twelve calendar
 * months, starting on the first of pStartDate's month. One query returns a sum per rate per month.
 * The lMonth lambda picks one month's total out of any set of those rows, so the same rows feed
 * the per-rate rows, the Total row and the percentage rows. Converter.ConvertFromExcel then turns
 * the grid into a Report that carries the period as its date range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Marketing
{
    /// <summary>
    /// The accommodation income of each rate table used on reservations for the twelve months from the chosen month,
    /// and the share of each month's accommodation income that each rate brought; of one booked-by account where pAccountID is above 0.
    /// </summary>
    public class OccupancyRate
    {
        public Report OccupancyRateReport(DateTime pStartDate, int pAccountID)
        {
            ClosedXML lExcelView = new ClosedXML("Occupancy by Rate");
            // Moving to the first of the month makes the window whole months. For example, 17
            // March gives the first of March through the last day of the following February,
            // because the end is AddYears(1).AddDays(-1).
            DateTime lStart = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            // Rows that carry a Cancel_TransactionID are left out, and transactions without a rate
            // name are summed under 'No Rate'. The Agent_AccountID filter is appended only when
            // pAccountID is above 0; otherwise all accounts count.
            List<DataRow> lIncome = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT ISNULL(N.Name, 'No Rate') AS Rate, YEAR(TR.DateEffective) AS Y, MONTH(TR.DateEffective) AS M, SUM(TR.Amount) AS Amount " +
                "FROM SdTransactions TR WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = TR.ProductID INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = P.ProductTypeID " +
                "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = TR.ReservationID LEFT JOIN SdlRateNames N WITH (NOLOCK) ON N.RateNameID = TR.RateNameID " +
                "WHERE TR.Cancel_TransactionID IS NULL AND T.IsAccommodation = 1 AND TR.DateEffective >= @StartDate AND TR.DateEffective <= @EndDate" + (pAccountID > 0 ? " AND R.Agent_AccountID = " + pAccountID : "") +
                " GROUP BY ISNULL(N.Name, 'No Rate'), YEAR(TR.DateEffective), MONTH(TR.DateEffective)", HelperClass.PeriodParams(lStart, lStart.AddYears(1).AddDays(-1)))).Rows.Cast<DataRow>().ToList();
            // m is an offset of 0 to 11 from lStart. Rows are matched on the year and month
            // columns from the SQL grouping, and a month with no matching rows sums to 0.
            Func<IEnumerable<DataRow>, int, decimal> lMonth = (pRows, m) => pRows.Where(R => SdlData.GetInt(R, "Y") == lStart.AddMonths(m).Year && SdlData.GetInt(R, "M") == lStart.AddMonths(m).Month).Sum(R => SdlData.GetDecimal(R, "Amount"));
            string[] lMonths = Enumerable.Range(0, 12).Select(m => lStart.AddMonths(m).ToString("MMM yyyy")).ToArray();
            // Rates are sorted by name, and this one list drives both sections, so the rate rows
            // line up in the same order.
            List<IGrouping<string, DataRow>> lRates = lIncome.GroupBy(R => SdlData.GetString(R, "Rate")).OrderBy(G => G.Key).ToList();
            lExcelView.setCellValue(1, 1, "Accommodation Income");
            lExcelView.setRowFontBold(1);
            int lRow = lExcelView.setColumnHeaders(2, new[] { "Rate" }.Concat(lMonths).ToArray());
            foreach (var lRate in lRates)
            {
                lRow = lExcelView.setRowValues(lRow, new object[] { lRate.Key }.Concat(Enumerable.Range(0, 12).Select(m => (object)lMonth(lRate, m))).ToArray());
            }
            lRow = lExcelView.setRowValues(lRow, new object[] { "Total" }.Concat(Enumerable.Range(0, 12).Select(m => (object)lMonth(lIncome, m))).ToArray());
            // setRowValues returns the row after the one it wrote, so lRow - 1 is the Total row.
            lExcelView.setRowFontBold(lRow - 1);
            // The pre-increment leaves one blank row between the two sections.
            lExcelView.setCellValue(++lRow, 1, "Contribution %");
            lExcelView.setRowFontBold(lRow);
            lRow = lExcelView.setColumnHeaders(lRow + 1, new[] { "Rate" }.Concat(lMonths).ToArray());
            foreach (var lRate in lRates)
            {
                // Each cell is the rate's income for the month × 100 / the month's total income,
                // rounded to 2 places. For example, 2500 of 10000 gives 25.00. A month with a zero
                // total shows 0 rather than dividing by zero.
                lRow = lExcelView.setRowValues(lRow, new object[] { lRate.Key }.Concat(Enumerable.Range(0, 12).Select(m => (object)(double)(lMonth(lIncome, m) == 0 ? 0 : Math.Round(lMonth(lRate, m) * 100 / lMonth(lIncome, m), 2)))).ToArray());
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Occupancy by Rate", new List<string>()
            {
                "All rate tables used on reservations and the percentage each contributed to the accommodation income of each month, for the 12 months from " + lStart.ToString("MMMM yyyy") + "."
            }, lStart, lStart.AddYears(1).AddDays(-1));
        }
    }
}
