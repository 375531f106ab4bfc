/*
 * Summarises a month-end's postings by GL code. One UNION ALL query returns the transactions
 * posted on the month-end, with their kind from InvoiceData.kKind, and the transactions reversed
 * on it as 'Corrections' with negated amounts. lSums turns any set of those rows into a sum per
 * kind plus an overall sum, reused for item rows, code rows and the grand total. pSummarised
 * chooses between one row per code and items listed under a bold code total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.Invoices;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The transactions posted on a month-end (sales, expenses, payments) and the corrections (reversals) made on it,
    /// by GL code: one row a code (full summary), or each code with its items beneath (account summary).
    /// </summary>
    public class MonthEndSummarisedByGlCodes
    {
        public Report GetMonthEndSummarisedByGlCodesReport(int pMonthEndID, bool pSummarised)
        {
            ClosedXML lExcelView = new ClosedXML("Posting by GL Code");
            // {0} is the Kind expression and {1} is an optional minus sign that negates reversed
            // amounts.
            string lSelect = "SELECT " + InvoiceData.kGLAccount + " AS GLAccount, " + InvoiceData.kItem + " AS Item, {0} AS Kind, {1} T.Amount AS Amount " +
                             "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID WHERE T.ExcludeMonthEnds = 0 AND ";
            List<DataRow> lLines = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(String.Format(lSelect, InvoiceData.kKind, "") + "T.MonthEndID = " + pMonthEndID +
                " UNION ALL " + String.Format(lSelect, "'Corrections'", "-") + "T.Reversed_MonthEndID = " + pMonthEndID, "")).Rows.Cast<DataRow>().ToList();
            // This order matches the column headers, with "Charges" shown under Sales. Rows of any
            // other kind count only in the Total column.
            string[] lKinds = { "Charges", "Expenses", "Payments", "Corrections" };
            // For example, charges of 100 and corrections of -20 give 100, 0, 0, -20 and 80.
            Func<IEnumerable<DataRow>, object[]> lSums = pRows => lKinds.Select(K => (object)pRows.Where(L => SdlData.GetString(L, "Kind") == K).Sum(L => SdlData.GetDecimal(L, "Amount")))
                .Concat(new object[] { pRows.Sum(L => SdlData.GetDecimal(L, "Amount")) }).ToArray();
            int lRow = lExcelView.setColumnHeaders(1, "GL Code", "Item", "Sales", "Expenses", "Payments", "Corrections", "Total");
            foreach (var lCode in lLines.GroupBy(L => SdlData.GetString(L, "GLAccount")).OrderBy(G => G.Key))
            {
                // Codes are sorted by key, so the empty code, labelled "(no GL code)", comes
                // first.
                string lName = lCode.Key == "" ? "(no GL code)" : lCode.Key;
                if (!pSummarised)
                {
                    foreach (var lItem in lCode.GroupBy(L => SdlData.GetString(L, "Item")).OrderBy(G => G.Key))
                    {
                        lRow = lExcelView.setRowValues(lRow, new object[] { lName, lItem.Key }.Concat(lSums(lItem)).ToArray());
                    }
                }
                // In the full summary this is the only row per code, and the Item column is left
                // blank.
                lRow = lExcelView.setRowValues(lRow, new object[] { lName, pSummarised ? "" : "Total" }.Concat(lSums(lCode)).ToArray());
                if (!pSummarised)
                {
                    lExcelView.setRowFontBold(lRow - 1);
                }
            }
            lExcelView.setRowValues(lRow, new object[] { "Total", "" }.Concat(lSums(lLines)).ToArray());
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Posting Report - Summarised by GL Code - " + (pSummarised ? "Full Summary" : "Account Summary"), new List<string>() { "Month-end " + pMonthEndID },
                new List<string>() { "All transactions (sales, expenses, payments, corrections) on the selected month-end grouped by GL code." });
        }
    }
}
