using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using TorteBex;
using TorteBex.ReportConverter;

namespace Lordalia.Tests.FinanceReports
{
    /// <summary>Reads the Excel files that reports give, and makes the workbooks that imports read.</summary>
    public static class Xl
    {
        /// <summary>The rows of the first sheet (or the named one) of an .xlsx file, each as its cells' values (numbers and dates invariant).</summary>
        public static List<string[]> Rows(byte[] pBytes, string pSheet = null)
        {
            using (XLWorkbook lWorkbook = new XLWorkbook(new MemoryStream(pBytes)))
            {
                IXLWorksheet lSheet = pSheet == null ? lWorkbook.Worksheet(1) : lWorkbook.Worksheet(pSheet);
                // An empty sheet has no used cell, so it gives no rows at all.
                IXLCell lLast = lSheet.LastCellUsed();
                int lLastCol = lSheet.LastColumnUsed() == null ? 0 : lSheet.LastColumnUsed().ColumnNumber();
                int lLastRow = lLast == null ? 0 : lSheet.LastRowUsed().RowNumber();
                List<string[]> lRows = new List<string[]>();
                for (int r = 1; r <= lLastRow; r++)
                {
                    // Every row gets the full width of the sheet, so blank cells come back as
                    // empty strings and column indexes stay the same across rows.
                    lRows.Add(Enumerable.Range(1, lLastCol).Select(c => text(lSheet.Cell(r, c))).ToArray());
                }
                return lRows;
            }
        }

        /// <summary>The rows of the Excel file that the web host makes of a Report.</summary>
        public static List<string[]> Rows(Report pReport, string pSheet = null)
        {
            // This uses the same conversion the web host applies, so tests see the same cells a
            // user downloads.
            return Rows(Converter.ConvertToExcel(pReport), pSheet);
        }

        /// <summary>The first row holding a cell of text pText.</summary>
        public static string[] Row(List<string[]> pRows, string pText)
        {
            // The whole trimmed cell must equal pText. A cell that merely contains the text does
            // not match.
            return pRows.FirstOrDefault(r => r.Any(c => c.Trim() == pText));
        }

        /// <summary>The number in column pCol (from 0) of the first row holding pText.</summary>
        public static decimal Number(List<string[]> pRows, string pText, int pCol)
        {
            // When no row holds pText, Row gives null and this throws instead of returning 0.
            return Decimal.Parse(Row(pRows, pText)[pCol], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A workbook of one sheet holding the rows, as the bytes of an .xlsx file.</summary>
        public static byte[] Workbook(params object[][] pRows)
        {
            using (XLWorkbook lWorkbook = new XLWorkbook())
            {
                IXLWorksheet lSheet = lWorkbook.Worksheets.Add("Sheet1");
                for (int r = 0; r < pRows.Length; r++)
                {
                    for (int c = 0; c < pRows[r].Length; c++)
                    {
                        // ClosedXML cells count from 1, while the arrays count from 0.
                        lSheet.Cell(r + 1, c + 1).Value = pRows[r][c];
                    }
                }
                using (MemoryStream lStream = new MemoryStream())
                {
                    lWorkbook.SaveAs(lStream);
                    // ToArray copies the whole stream whatever its position after SaveAs.
                    return lStream.ToArray();
                }
            }
        }

        private static string text(IXLCell pCell)
        {
            object lValue = pCell.Value;
            if (lValue is double)
            {
                // Trailing zeros are dropped and at most four decimals are kept: 400.0 becomes
                // "400", -200 becomes "-200" and 55.5 becomes "55.5".
                return ((double)lValue).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (lValue is DateTime)
            {
                // Dates are cut to the minute, so seconds never show.
                return ((DateTime)lValue).ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            }
            return Convert.ToString(lValue, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
