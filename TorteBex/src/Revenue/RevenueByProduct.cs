using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Revenue
{
    /// <summary>The revenue of a day by product, levy, expense and payment type, beside the same day last month and last year.</summary>
    public class RevenueByProduct
    {
        public Report RevenueByProductReport(DateTime pStartDate)
        {
            return Compare("Revenue by Products", pStartDate, false);
        }

        /// <summary>
        /// The transactions effective on the day, a month before and a year before, added together per product (per category,
        /// the one it was sold under, where pByCategory), levy, expense type and payment type, a column a day.
        /// </summary>
        internal static Report Compare(string pTitle, DateTime pDate, bool pByCategory)
        {
            // The day, a month before and a year before; AddMonths and AddYears clamp to the
            // month's last day, so the 31st of March compares with the last day of February.
            DateTime[] lDays = { pDate.Date, pDate.Date.AddMonths(-1), pDate.Date.AddYears(-1) };
            // The LEFT JOIN keeps rows without a product, such as levies and payments, and a
            // missing CategoryID falls back to the product's type. Each day is its own bracket,
            // with 1 = 1 for the appended period to follow.
            string lSQL = "SELECT T.DateEffective, T.ProductID, ISNULL(T.CategoryID, P.ProductTypeID) AS CategoryID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, T.Amount FROM SdTransactions T WITH (NOLOCK) " +
                          "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID WHERE T.Cancel_TransactionID IS NULL AND (" +
                          String.Join(" OR ", lDays.Select(D => "(1 = 1" + UserSelected.Period("T.DateEffective", D, D) + ")")) + ")";
            List<DataRow> lRows = SdlData.GetTable(lSQL).Rows.Cast<DataRow>().ToList();
            ClosedXML lExcelView = new ClosedXML(pTitle);
            for (int c = 2; c <= 4; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            string[] lColumns = { "Today", "Last Month", "Last Year" };
            int lRow = 1;
            for (int lKind = 0; lKind < 4; lKind++)
            {
                // Ordinal order keeps the lines independent of culture; a line with nothing on one
                // of the days shows 0 there.
                var lLines = lRows.Where(R => UserSelected.Kind(R) == lKind)
                                  .GroupBy(R => lKind == 0 && pByCategory ? SdlCache.GetProductTypeNameFromProductTypeID(SdlData.GetInt(R, "CategoryID")) : SdlData.ItemName(R))
                                  .OrderBy(G => G.Key, StringComparer.Ordinal)
                                  .Select(G => new KeyValuePair<string, decimal[]>(G.Key, lDays.Select(D => G.Where(R => SdlData.GetDate(R, "DateEffective").Date == D).Sum(R => SdlData.GetDecimal(R, "Amount"))).ToArray()));
                // Lines returns the next free row, so the kinds follow one another.
                lRow = UserSelected.Lines(lExcelView, lRow, lKind == 0 && pByCategory ? "Categories" : UserSelected.kKinds[lKind], lLines, lColumns);
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, new List<string>() { "Revenue of " + lDays[0].ToString("dd MMM yyyy") + " compared with last month today (" + lDays[1].ToString("dd MMM yyyy") + ") and last year today (" + lDays[2].ToString("dd MMM yyyy") + ")." },
                                              pDate, pDate);
        }
    }
}
