/*
 * Builds a departmental summary of a period with one query and six sections. Each fetched row is
 * classified and added to a list as up to three entries, each tagged with a section index, a date
 * and a name: its kind (product, levy, expense or payment), plus Deposits Received and Deposits
 * Applied for payments made before arrival. Each section is then grouped by name, and also by day
 * when asked. Every group is written with its quantity, amount excluding tax, tax and amount
 * including tax, followed by a section total. The per-day and by-category reports call
 * Departmental with their own flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The departmental values of a period summarised by product, with the levies, expenses, payments and the deposits
    /// received and applied; also the way the per-day and per-category reports give them.
    /// </summary>
    public class SummarisedByProduct
    {
        public Report GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Products are grouped by product name rather than by category, with no per-day split,
            // and inactive products are included.
            return Departmental("Summarised by Product", pStartDate, pEndDate, false, false, false, true);
        }

        /// <summary>
        /// The transactions effective in the period, summed by product (by category where pByCategory: the product's main category
        /// where pMainCategory, else the one it was sold under), each day apart where pPerDay (inactive products only where
        /// pIncInactive); then levies, expenses and payments by their type; the deposits received (payments made before the
        /// guest's arrival) and applied (those of the reservations arriving in the period) by payment type.
        /// </summary>
        internal static Report Departmental(string pTitle, DateTime pStartDate, DateTime pEndDate, bool pByCategory, bool pMainCategory, bool pPerDay, bool pIncInactive)
        {
            // lTo is the exclusive end, the day after the end date. This matches the "<" bound
            // that Period builds.
            DateTime lFrom = pStartDate.Date, lTo = pEndDate.Date.AddDays(1);
            // Besides the lines effective in the period, the query also fetches payments made
            // before the arrival of reservations arriving in the period, even when those payments
            // are effective earlier. Deposits Applied needs them. Amount includes tax, and a
            // missing Tax1 counts as 0.
            string lSQL = "SELECT T.DateEffective, T.ProductID, T.CategoryID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, T.Quantity, T.Amount, ISNULL(T.Tax1, 0) AS Tax, P.ProductTypeID, P.IsActive, R.DateArrival " +
                          "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                          "WHERE T.Cancel_TransactionID IS NULL AND ((1 = 1" + UserSelected.Period("T.DateEffective", lFrom, pEndDate) + ") OR (T.PaymentTypeID IS NOT NULL AND T.DateEffective < R.DateArrival" +
                          UserSelected.Period("R.DateArrival", lFrom, pEndDate) + "))";
            // Indexes 0 to 3 follow UserSelected.Kind, index 4 is received deposits and index 5 is
            // applied deposits. The loop below uses the same indexes.
            string[] lSections = { pByCategory ? "Categories" : "Products", "Levies", "Expenses", "Payments", "Deposits Received", "Deposits Applied" };
            List<Tuple<int, DateTime, string, DataRow>> lLines = new List<Tuple<int, DateTime, string, DataRow>>();
            foreach (DataRow lLine in SdlData.GetTable(lSQL).Rows)
            {
                DateTime lEffective = SdlData.GetDate(lLine, "DateEffective"), lArrival = SdlData.GetDate(lLine, "DateArrival");
                int lKind = UserSelected.Kind(lLine);
                // An earlier deposit brought in only for its arrival fails this test. It then
                // appears only under Deposits Applied.
                bool lInPeriod = lEffective >= lFrom && lEffective < lTo;
                string lName = SdlData.ItemName(lLine);
                if (lKind == 0 && pByCategory)
                {
                    // The product's own type is used when the main category is asked for or when
                    // the transaction has no CategoryID above 0. Otherwise the category it was
                    // sold under is used.
                    int lCategoryID = pMainCategory || SdlData.GetInt(lLine, "CategoryID") <= 0 ? SdlData.GetInt(lLine, "ProductTypeID") : SdlData.GetInt(lLine, "CategoryID");
                    lName = SdlCache.GetProductTypeNameFromProductTypeID(lCategoryID);
                }
                // The active check applies only to products; levies, expenses and payments are
                // always kept.
                if (lInPeriod && (lKind > 0 || pIncInactive || SdlData.GetBool(lLine, "IsActive")))
                {
                    lLines.Add(Tuple.Create(lKind, lEffective.Date, lName, lLine));
                }
                // Deposits are judged on the effective date. A deposit effective in the period is
                // counted both under Payments and under Deposits Received.
                if (lKind == 3 && lEffective < lArrival)
                {
                    if (lInPeriod)
                    {
                        lLines.Add(Tuple.Create(4, lEffective.Date, lName, lLine));
                    }
                    if (lArrival >= lFrom && lArrival < lTo)
                    {
                        // An applied deposit is dated on its reservation's arrival day.
                        lLines.Add(Tuple.Create(5, lArrival.Date, lName, lLine));
                    }
                }
            }

            ClosedXML lExcelView = new ClosedXML(pTitle);
            // In per-day mode column 1 holds the date, and the name moves to column 2.
            int lRow = 1, lCol = pPerDay ? 2 : 1;
            if (pPerDay)
            {
                lExcelView.setColFormat(1, "dd/MM/yyyy");
            }
            // The three amount columns get the currency format; Qty at lCol+1 does not.
            for (int c = lCol + 2; c <= lCol + 4; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            for (int s = 0; s < lSections.Length; s++)
            {
                List<string> lHeaders = new List<string>() { lSections[s], "Qty", "Amount Excl", "Tax", "Amount Incl" };
                if (pPerDay)
                {
                    lHeaders.Insert(0, "Date");
                }
                lExcelView.setColumnHeaders(lRow++, lHeaders.ToArray());
                decimal[] lTotal = new decimal[4];
                // When the report is not per day, every Day is DateTime.MinValue, so all days fall
                // into one group per name. Groups are ordered by day, then by name using ordinal
                // comparison.
                foreach (var lGroup in lLines.Where(L => L.Item1 == s).GroupBy(L => new { Day = pPerDay ? L.Item2 : DateTime.MinValue, Name = L.Item3 }).OrderBy(G => G.Key.Day).ThenBy(G => G.Key.Name, StringComparer.Ordinal))
                {
                    // The four sums are in the order of the headings after the name. Excl is the
                    // Amount less the Tax.
                    decimal[] lSums = { lGroup.Sum(L => SdlData.GetDecimal(L.Item4, "Quantity")), lGroup.Sum(L => SdlData.GetDecimal(L.Item4, "Amount") - SdlData.GetDecimal(L.Item4, "Tax")),
                                        lGroup.Sum(L => SdlData.GetDecimal(L.Item4, "Tax")), lGroup.Sum(L => SdlData.GetDecimal(L.Item4, "Amount")) };
                    if (pPerDay)
                    {
                        lExcelView.setCellValue(lRow, 1, lGroup.Key.Day);
                    }
                    lExcelView.setCellValue(lRow, lCol, lGroup.Key.Name);
                    for (int i = 0; i < 4; i++)
                    {
                        lExcelView.setCellValue(lRow, lCol + 1 + i, lSums[i]);
                        lTotal[i] += lSums[i];
                    }
                    lRow++;
                }
                // The total's text goes in column 1, which is the Date column in per-day mode. The
                // added 1 leaves a blank row before the next section.
                lRow = UserSelected.Total(lExcelView, lRow, lCol + 1, "Total " + lSections[s], lTotal) + 1;
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, new List<string>() { "Departmental values of the transactions effective within the period selected (both dates inclusive)" +
                                              (pPerDay ? ", per day" : "") + ", with levies, expenses, payments, and the deposits received and applied." }, pStartDate, pEndDate);
        }
    }
}
