using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorteBex;

namespace Lordalia.Tests.StockAndRevenueReports
{
    /// <summary>The cells of a report's Excel file (read by FinanceReports.Xl), its rows found by text or by the start of it.</summary>
    public static class Sheet
    {
        public static List<string[]> Rows(Report pReport)
        {
            return FinanceReports.Xl.Rows(pReport);
        }

        public static List<string[]> Rows(byte[] pBytes)
        {
            return FinanceReports.Xl.Rows(pBytes);
        }

        /// <summary>The first row with a cell pText, else the first with a cell that starts with it.</summary>
        public static string[] Row(List<string[]> pRows, string pText)
        {
            // An exact cell match wins, and only then a prefix. Cells are trimmed and compared
            // case-sensitively, so "Void" finds the "Void" row before "Void a sale".
            string[] lRow = FinanceReports.Xl.Row(pRows, pText)
                ?? pRows.FirstOrDefault(r => r.Any(c => c.Trim().StartsWith(pText, StringComparison.Ordinal)));
            if (lRow == null)
            {
                // The message lists the whole sheet, so a failing test shows what the report
                // wrote.
                throw new Exception("No row with " + pText + " in:\n" + String.Join("\n", pRows.Select(r => String.Join(" | ", r))));
            }
            return lRow;
        }

        /// <summary>The number in column pCol (from 0) of the first row with pText.</summary>
        public static decimal Number(List<string[]> pRows, string pText, int pCol)
        {
            string[] lRow = Row(pRows, pText);
            decimal lNumber;
            // NumberStyles.Any with the invariant culture takes "1,300.00" as 1300.
            if (!Decimal.TryParse(lRow[pCol], NumberStyles.Any, CultureInfo.InvariantCulture, out lNumber))
            {
                throw new Exception("No number in column " + pCol + " of: " + String.Join(" | ", lRow));
            }
            return lNumber;
        }
    }
}
