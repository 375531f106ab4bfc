using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using TorteBex;
using TorteBex.ReportConverter;

namespace Lordalia.Tests.Reports2
{
    /// <summary>The cells of a report's Excel file, as the web host makes it (Converter.ConvertToExcel).</summary>
    public static class Sheet
    {
        public static List<string[]> Rows(Report pReport)
        {
            return Rows(Converter.ConvertToExcel(pReport));
        }

        /// <summary>The rows of the first sheet of an .xlsx file, each as its cells' values (numbers invariant).</summary>
        public static List<string[]> Rows(byte[] pBytes)
        {
            using (XLWorkbook lWorkbook = new XLWorkbook(new MemoryStream(pBytes)))
            {
                IXLWorksheet lSheet = lWorkbook.Worksheet(1);
                int lLastCol = lSheet.LastColumnUsed() == null ? 0 : lSheet.LastColumnUsed().ColumnNumber();
                int lLastRow = lSheet.LastRowUsed() == null ? 0 : lSheet.LastRowUsed().RowNumber();
                List<string[]> lRows = new List<string[]>();
                for (int r = 1; r <= lLastRow; r++)
                {
                    lRows.Add(Enumerable.Range(1, lLastCol).Select(c => text(lSheet.Cell(r, c).Value)).ToArray());
                }
                return lRows;
            }
        }

        /// <summary>The first row with a cell pText, else the first with a cell that starts with it.</summary>
        public static string[] Row(List<string[]> pRows, string pText)
        {
            string[] lRow = pRows.FirstOrDefault(r => r.Any(c => c.Trim() == pText))
                ?? pRows.FirstOrDefault(r => r.Any(c => c.Trim().StartsWith(pText, StringComparison.Ordinal)));
            if (lRow == null)
            {
                throw new Exception("No row with " + pText + " in:\n" + String.Join("\n", pRows.Select(r => String.Join(" | ", r))));
            }
            return lRow;
        }

        /// <summary>The number in column pCol (from 0) of the first row with pText.</summary>
        public static decimal Number(List<string[]> pRows, string pText, int pCol)
        {
            string[] lRow = Row(pRows, pText);
            decimal lNumber;
            if (!Decimal.TryParse(lRow[pCol], NumberStyles.Any, CultureInfo.InvariantCulture, out lNumber))
            {
                throw new Exception("No number in column " + pCol + " of: " + String.Join(" | ", lRow));
            }
            return lNumber;
        }

        static string text(object pValue)
        {
            if (pValue is double)
            {
                return ((double)pValue).ToString("0.####", CultureInfo.InvariantCulture);
            }
            if (pValue is DateTime)
            {
                return ((DateTime)pValue).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(pValue, CultureInfo.InvariantCulture);
        }
    }
}
