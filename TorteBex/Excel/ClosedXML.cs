using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using SdlUtils;

namespace TorteBex
{
    /// <summary>
    /// The reports' Excel sheet: a workbook of the ClosedXML package, written cell by cell (rows and columns from 1),
    /// with the rows marked as column headers and the named row ranges that the reports keep.
    /// </summary>
    public partial class ClosedXML
    {
        #region Enums

        public enum BorderSide
        {
            Top,
            Bottom,
            Left,
            Right,
            All
        }

        #endregion

        #region Fields

        private XLWorkbook mWorkbook;
        private IXLWorksheet mSheet;
        /// <summary>
        /// Rows marked as column headers, per sheet name. Renaming, inserting and deleting rows
        /// through this class keeps each set in step.
        /// </summary>
        private Dictionary<string, SortedSet<int>> mColumnHeaderRows = new Dictionary<string, SortedSet<int>>();

        #endregion

        #region Constructor

        /// <summary>A workbook of one sheet named pSheetName.</summary>
        public ClosedXML(string pSheetName)
        {
            mWorkbook = new XLWorkbook();
            // The name goes through getSheetName, so characters Excel refuses are dropped, a long
            // name is cut to 31 and an empty one becomes "Sheet1".
            mSheet = mWorkbook.Worksheets.Add(getSheetName(pSheetName));
        }

        #endregion

        #region Workbook

        /// <summary>The package's workbook, for the converter.</summary>
        public XLWorkbook Workbook
        {
            get { return mWorkbook; }
        }

        /// <summary>The rows of the sheet marked as column headers (addRowToColumnHeadersRange).</summary>
        public SortedSet<int> GetColumnHeaderRows(IXLWorksheet pSheet)
        {
            SortedSet<int> lRows;
            // The set is stored on first ask, so the one returned is the live set and adding to it
            // marks a row.
            if (!mColumnHeaderRows.TryGetValue(pSheet.Name, out lRows))
            {
                lRows = new SortedSet<int>();
                mColumnHeaderRows[pSheet.Name] = lRows;
            }
            return lRows;
        }

        public void addSheet(string pSheetName)
        {
            mWorkbook.Worksheets.Add(getSheetName(pSheetName));
        }

        /// <summary>Makes the sheet at pIndex (from 1) the one written to.</summary>
        public void setActiveSheet(int pIndex)
        {
            mSheet = mWorkbook.Worksheet(pIndex);
            // Also makes this the tab shown when the file is opened.
            mSheet.SetTabActive();
        }

        public void setActiveSheetName(string pSheetName)
        {
            // The sets are keyed by sheet name, so the set is taken out under the old name and put
            // back under the new one; otherwise the marked rows would stay under the old name.
            SortedSet<int> lRows = GetColumnHeaderRows(mSheet);
            mColumnHeaderRows.Remove(mSheet.Name);
            mSheet.Name = getSheetName(pSheetName);
            mColumnHeaderRows[mSheet.Name] = lRows;
        }

        /// <summary>The sheet written to.</summary>
        protected IXLWorksheet ActiveSheet
        {
            get { return mSheet; }
        }

        /// <summary>The workbook as the bytes of an .xlsx file.</summary>
        public virtual byte[] GetAsStreamBytes()
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                foreach (IXLWorksheet lSheet in mWorkbook.Worksheets)
                {
                    // Done at save time, so the marks reflect every insert and delete made through
                    // this class.
                    SortedSet<int> lRows = GetColumnHeaderRows(lSheet);
                    if (lRows.Count > 0)
                    {
                        // Excel repeats one block of rows, so the whole span from the first to the
                        // last marked row repeats: marks on rows 3 and 7 repeat rows 3 to 7, rows
                        // 4 to 6 included.
                        lSheet.PageSetup.SetRowsToRepeatAtTop(lRows.Min, lRows.Max);
                    }
                }
                mWorkbook.SaveAs(lStream);
                return lStream.ToArray();
            }
        }

        public void setPageOrientation(bool pLandscape)
        {
            mSheet.PageSetup.PageOrientation = pLandscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }

        public void SetMargins(double pTop, double pBottom, double pLeft, double pRight)
        {
            mSheet.PageSetup.Margins.Top = pTop;
            mSheet.PageSetup.Margins.Bottom = pBottom;
            mSheet.PageSetup.Margins.Left = pLeft;
            mSheet.PageSetup.Margins.Right = pRight;
        }

        /// <summary>Writes the report's title in the first row and answers the row to go on at.</summary>
        public int setHeader(string pHeader)
        {
            setCellValue(1, 1, pHeader);
            setRowFontBold(1);
            setRowFontSize(1, 12);
            // Row 2 is left blank between the title and what follows.
            return 3;
        }

        #endregion

        #region Values and formulas

        /// <summary>A text that the package would read as a date, time or true/false stays the text written; one of a number is a number.</summary>
        public void setCellValue(int pRow, int pCol, object pValue)
        {
            // A JSON value is written as its plain value; any other JSON token, such as an object
            // or array, is written as its JSON text.
            JValue lJValue = pValue as JValue;
            if (lJValue != null)
            {
                pValue = lJValue.Value;
            }
            else if (pValue is JToken)
            {
                pValue = pValue.ToString();
            }
            IXLCell lCell = mSheet.Cell(pRow, pCol);
            // A null is written as an empty text, so it overwrites what the cell held.
            lCell.Value = pValue ?? "";
            // The package sets the data type from the value. A text it took as a date, time or
            // boolean is set again with SetValue, so the cell keeps the characters written.
            if (pValue is string && lCell.DataType != XLDataType.Number && lCell.DataType != XLDataType.Text)
            {
                lCell.SetValue((string)pValue);
            }
        }

        /// <summary>The cell's shown text ("" for an empty cell).</summary>
        public string getCellText(int pRow, int pCol)
        {
            return mSheet.Cell(pRow, pCol).GetFormattedString();
        }

        /// <summary>The A1 address of a cell, for formulas.</summary>
        public string getCellName(int pRow, int pCol)
        {
            // Relative address: row 5, column 2 gives "B5".
            return mSheet.Cell(pRow, pCol).Address.ToString();
        }

        /// <summary>SUM over a range; where the range holds no rows (it ends above its start) the cell gets pEmptyValue.</summary>
        public void setCellSumFormula(int pRow, int pCol, int pFromRow, int pFromCol, int pToRow, int pToCol, int pEmptyValue = 0)
        {
            // An end above the start means there is nothing to sum, as in a section with no rows.
            // A SUM over the reversed range would still add the rows between.
            if (pToRow < pFromRow || pToCol < pFromCol)
            {
                mSheet.Cell(pRow, pCol).Value = pEmptyValue;
                return;
            }
            // From (2, 3) to (10, 3) this gives SUM(C2:C10).
            mSheet.Cell(pRow, pCol).FormulaA1 = "SUM(" + getCellName(pFromRow, pFromCol) + ":" + getCellName(pToRow, pToCol) + ")";
        }

        public void setCellSumFormula1(int pRow, int pCol, string pFormula)
        {
            setCellFormula1(pRow, pCol, pFormula);
        }

        public void setCellFormula1(int pRow, int pCol, string pFormula)
        {
            // Leading '=' signs are dropped, so "=A1+B1" and "A1+B1" give the same formula.
            mSheet.Cell(pRow, pCol).FormulaA1 = pFormula.TrimStart('=');
        }

        /// <summary>A formula given in A1 addresses (the callers build it with getCellName).</summary>
        public void setCellFormulaR1C1(int pRow, int pCol, string pFormula)
        {
            setCellFormula1(pRow, pCol, pFormula);
        }

        /// <summary>A formula of cells and operators: (row, col), operator, (row, col), operator, … e.g. 5, 2, "+", 7, 2.</summary>
        public void setCellFormula(int pRow, int pCol, params object[] pParts)
        {
            string lFormula = "";
            int i = 0;
            // Texts are copied as they are. Any other part is a row and must be followed by its
            // column; both are read with Convert.ToInt32, so any number type will do.
            while (i < pParts.Length)
            {
                if (pParts[i] is string)
                {
                    lFormula += (string)pParts[i];
                    i++;
                }
                else
                {
                    // 5, 2, "+", 7, 2 gives "B5+B7".
                    lFormula += getCellName(Convert.ToInt32(pParts[i]), Convert.ToInt32(pParts[i + 1]));
                    i += 2;
                }
            }
            setCellFormula1(pRow, pCol, lFormula);
        }

        #endregion

        #region Formats

        /// <summary>The number format of amounts, with the venue's currency symbol.</summary>
        public string getCurrencyFormat()
        {
            return getCurrencyFormat(SdlCache.ActiveVenue.CurrencySymbol);
        }

        /// <summary>The number format of amounts with pSymbol in front ("" for none).</summary>
        public string getCurrencyFormat(string pSymbol)
        {
            // Quotes are taken out of the symbol so it cannot close the quoted text early. "R"
            // gives "R" #,##0.00;"R" -#,##0.00, which shows 1234.5 as R 1,234.50 and -1234.5 as R
            // -1,234.50.
            string lSymbol = String.IsNullOrEmpty(pSymbol) ? "" : "\"" + pSymbol.Replace("\"", "") + "\" ";
            return lSymbol + "#,##0.00;" + lSymbol + "-#,##0.00";
        }

        public void setColFormat(int pCol, string pFormat)
        {
            mSheet.Column(pCol).Style.NumberFormat.Format = pFormat;
        }

        public void setColFormatText(int pCol)
        {
            // "@" is the text format, so what is typed into the column later stays text.
            setColFormat(pCol, "@");
        }

        public void setRowFormat(int pRow, string pFormat)
        {
            mSheet.Row(pRow).Style.NumberFormat.Format = pFormat;
        }

        public void setRowFormatText(int pRow)
        {
            setRowFormat(pRow, "@");
        }

        public void setCellFormat(int pRow, int pCol, string pFormat)
        {
            mSheet.Cell(pRow, pCol).Style.NumberFormat.Format = pFormat;
        }

        public void setCellFormatText(int pRow, int pCol)
        {
            setCellFormat(pRow, pCol, "@");
        }

        #endregion

        #region Fonts and colours

        public void setRowFontBold(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Bold = true;
        }

        public void setRowFontRegular(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Bold = false;
            // Italic is cleared too, so the row goes back to plain.
            mSheet.Row(pRow).Style.Font.Italic = false;
        }

        public void setCellFontBold(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.Font.Bold = true;
        }

        public void setRowFontSize(int pRow, int pSize)
        {
            mSheet.Row(pRow).Style.Font.FontSize = pSize;
        }

        public void setColFontSize(int pCol, int pSize)
        {
            mSheet.Column(pCol).Style.Font.FontSize = pSize;
        }

        public void setRowFontColor(int pRow, Color pColor)
        {
            mSheet.Row(pRow).Style.Font.FontColor = XLColor.FromColor(pColor);
        }

        public void setCellFontColor(int pRow, int pCol, Color pColor)
        {
            mSheet.Cell(pRow, pCol).Style.Font.FontColor = XLColor.FromColor(pColor);
        }

        public void setCellColor(int pRow, int pCol, Color pColor)
        {
            mSheet.Cell(pRow, pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        public void setRowColor(int pRow, Color pColor)
        {
            mSheet.Row(pRow).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        /// <summary>Thin borders of pColor on the given side(s) of every cell of the range.</summary>
        public void setBordersThin(int pFromRow, int pFromCol, int pToRow, int pToCol, Color pColor, BorderSide pSide)
        {
            IXLBorder lBorder = mSheet.Range(pFromRow, pFromCol, pToRow, pToCol).Style.Border;
            XLColor lColor = XLColor.FromColor(pColor);
            if (pSide == BorderSide.Top || pSide == BorderSide.All)
            {
                lBorder.TopBorder = XLBorderStyleValues.Thin;
                lBorder.TopBorderColor = lColor;
            }
            if (pSide == BorderSide.Bottom || pSide == BorderSide.All)
            {
                lBorder.BottomBorder = XLBorderStyleValues.Thin;
                lBorder.BottomBorderColor = lColor;
            }
            if (pSide == BorderSide.Left || pSide == BorderSide.All)
            {
                lBorder.LeftBorder = XLBorderStyleValues.Thin;
                lBorder.LeftBorderColor = lColor;
            }
            if (pSide == BorderSide.Right || pSide == BorderSide.All)
            {
                lBorder.RightBorder = XLBorderStyleValues.Thin;
                lBorder.RightBorderColor = lColor;
            }
        }

        #endregion

        #region Alignment, widths and wrapping

        public void setColWidth(int pCol, double pWidth)
        {
            mSheet.Column(pCol).Width = pWidth;
        }

        public void setColWidthHidden(int pCol)
        {
            mSheet.Column(pCol).Hide();
        }

        public void setRowHeight(int pRow, double pHeight)
        {
            mSheet.Row(pRow).Height = pHeight;
        }

        public void adjustToContents()
        {
            // Widths follow the contents as they are now; cells written later are not measured.
            mSheet.Columns().AdjustToContents();
        }

        public void setColAlignment(int pCol, HorizontalAlignment pAlignment)
        {
            mSheet.Column(pCol).Style.Alignment.Horizontal = getAlignment(pAlignment);
        }

        public void setCellAlignment(int pRow, int pCol, HorizontalAlignment pAlignment)
        {
            mSheet.Cell(pRow, pCol).Style.Alignment.Horizontal = getAlignment(pAlignment);
        }

        public void setRowContentAlignment(int pRow, ContentAlignment pAlignment)
        {
            IXLAlignment lAlignment = mSheet.Row(pRow).Style.Alignment;
            string lName = pAlignment.ToString();
            // Alignment is read from the enum's name, so TopLeft gives top and left. A name not
            // starting with Top or Bottom is centered vertically, and one not ending in Left or
            // Right is centered across.
            lAlignment.Vertical = lName.StartsWith("Top") ? XLAlignmentVerticalValues.Top : lName.StartsWith("Bottom") ? XLAlignmentVerticalValues.Bottom : XLAlignmentVerticalValues.Center;
            lAlignment.Horizontal = lName.EndsWith("Left") ? XLAlignmentHorizontalValues.Left : lName.EndsWith("Right") ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.Center;
        }

        public void mergeAndAlign(int pFromRow, int pFromCol, int pToRow, int pToCol, HorizontalAlignment pHorizontal, System.Windows.Forms.VisualStyles.VerticalAlignment pVertical)
        {
            IXLRange lRange = mSheet.Range(pFromRow, pFromCol, pToRow, pToCol);
            lRange.Merge();
            lRange.Style.Alignment.Horizontal = getAlignment(pHorizontal);
            // Any vertical alignment other than Top or Bottom is centered.
            lRange.Style.Alignment.Vertical = pVertical == System.Windows.Forms.VisualStyles.VerticalAlignment.Top ? XLAlignmentVerticalValues.Top
                : pVertical == System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom ? XLAlignmentVerticalValues.Bottom : XLAlignmentVerticalValues.Center;
        }

        public void setCellWrapText(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.Alignment.WrapText = true;
        }

        public void setRowWrapText(int pRow)
        {
            mSheet.Row(pRow).Style.Alignment.WrapText = true;
        }

        #endregion

        #region Rows and columns

        /// <summary>Writes the column headings in a row from column 1, bold, marks the row as a column-header row and answers the next row.</summary>
        public int setColumnHeaders(int pRow, params string[] pHeaders)
        {
            setRowValues(pRow, pHeaders);
            setRowFontBold(pRow);
            // The marked row repeats at the top of printed pages once the file is saved.
            addRowToColumnHeadersRange(pRow);
            return pRow + 1;
        }

        /// <summary>
        /// Writes the values in a row from column 1 and answers the next row: a null leaves its cell empty, a DBNull empties
        /// it, texts stay texts, and amounts and dates in a cell of no number format of its own (or its column's) take the
        /// currency and date formats.
        /// </summary>
        public int setRowValues(int pRow, params object[] pValues)
        {
            for (int i = 0; i < pValues.Length; i++)
            {
                // Value i goes in column i + 1.
                IXLCell lCell = mSheet.Cell(pRow, i + 1);
                // Texts are written directly, so the package never turns them into numbers or
                // dates.
                if (pValues[i] is string)
                {
                    lCell.SetValue((string)pValues[i]);
                }
                else if (pValues[i] != null)
                {
                    // This branch handles only values that are neither null nor text; a DBNull
                    // writes an empty text.
                    setCellValue(pRow, i + 1, pValues[i] is DBNull ? "" : pValues[i]);
                }
                // Checked after writing, on the cell's style. A format set beforehand on the cell
                // or its column is kept; otherwise decimals get the venue's currency format and
                // dates get dd/MM/yyyy.
                if ((pValues[i] is decimal || pValues[i] is DateTime) && lCell.Style.NumberFormat.NumberFormatId <= 0 && String.IsNullOrEmpty(lCell.Style.NumberFormat.Format))
                {
                    lCell.Style.NumberFormat.Format = pValues[i] is decimal ? getCurrencyFormat() : "dd/MM/yyyy";
                }
            }
            return pRow + 1;
        }

        /// <summary>Marks a row as a column-header row (repeated at the top of printed pages; shown as a header by the report).</summary>
        public void addRowToColumnHeadersRange(int pRow)
        {
            GetColumnHeaderRows(mSheet).Add(pRow);
        }

        /// <summary>Adds a row of the sheet to a named range of the workbook.</summary>
        public void addRowToNamedRange(int pRow, string pRangeName, XLScope pScope = XLScope.Workbook)
        {
            // Only column 1 of the row is named; the name holds the row by that cell.
            IXLRange lRow = mSheet.Range(pRow, 1, pRow, 1);
            // With sheet scope, the name belongs to the sheet written to.
            IXLNamedRange lNamed = pScope == XLScope.Workbook ? mWorkbook.NamedRange(pRangeName) : mSheet.NamedRange(pRangeName);
            // The first row creates the name and later rows are added to it, so one name can hold
            // many rows.
            if (lNamed == null)
            {
                if (pScope == XLScope.Workbook)
                {
                    mWorkbook.NamedRanges.Add(pRangeName, lRow);
                }
                else
                {
                    mSheet.NamedRanges.Add(pRangeName, lRow);
                }
            }
            else
            {
                lNamed.Add(lRow);
            }
        }

        /// <summary>Deletes the rows of a named range (bottom row first) and the name.</summary>
        public void RemoveNamedRangeContent(string pRangeName, XLScope pScope)
        {
            IXLNamedRange lNamed = pScope == XLScope.Workbook ? mWorkbook.NamedRange(pRangeName) : mSheet.NamedRange(pRangeName);
            if (lNamed == null)
            {
                return;
            }
            // each row once (a row may be named more than once), the bottom row first, so that the rows still to go keep their numbers
            var lRows = lNamed.Ranges.SelectMany(r => Enumerable.Range(r.RangeAddress.FirstAddress.RowNumber, r.RangeAddress.LastAddress.RowNumber - r.RangeAddress.FirstAddress.RowNumber + 1)
                                                             .Select(lRow => new { Sheet = r.Worksheet, Row = lRow }))
                                     .GroupBy(r => new { r.Sheet.Name, r.Row }).Select(g => g.First()).OrderByDescending(r => r.Row).ToList();
            // The rows were collected first, since the name's ranges go with the name.
            if (pScope == XLScope.Workbook)
            {
                mWorkbook.NamedRanges.Delete(pRangeName);
            }
            else
            {
                mSheet.NamedRanges.Delete(pRangeName);
            }
            foreach (var lRow in lRows)
            {
                deleteRow(lRow.Sheet, lRow.Row);
            }
        }

        /// <summary>Deletes a row; the rows below move up.</summary>
        public void DeleteRow(int pRow)
        {
            deleteRow(mSheet, pRow);
        }

        public void DeleteCol(int pCol)
        {
            mSheet.Column(pCol).Delete();
        }

        public void InsertRowsAbove(int pRow, int pCount)
        {
            mSheet.Row(pRow).InsertRowsAbove(pCount);
            // Marked rows at or below pRow move down with the inserted rows: inserting 2 above row
            // 5 turns a mark on row 5 into one on row 7.
            shiftHeaderRows(mSheet, pRow, pCount);
        }

        public void InsertRowsBelow(int pRow, int pCount)
        {
            mSheet.Row(pRow).InsertRowsBelow(pCount);
            // The new rows start at pRow + 1, so pRow keeps its mark. Inserting 2 below row 5
            // turns a mark on row 6 into one on row 8.
            shiftHeaderRows(mSheet, pRow + 1, pCount);
        }

        /// <summary>Groups rows into an outline level (a start before the first row starts at the first row).</summary>
        public void group(int pFromRow, int pToRow)
        {
            // group(0, 5) groups rows 1 to 5; an end above the start groups nothing.
            pFromRow = Math.Max(pFromRow, 1);
            if (pToRow >= pFromRow)
            {
                mSheet.Rows(pFromRow, pToRow).Group();
            }
        }

        public void collapseRows()
        {
            mSheet.CollapseRows();
        }

        /// <summary>Sorts the rows of a range by one of its columns (pSortCol counted from the range's first column).</summary>
        public void Sort(int pFromRow, int pFromCol, int pToRow, int pToCol, int pSortCol, bool pAscending)
        {
            // A range of one row, or one whose end is above its start, is left as it is.
            if (pToRow > pFromRow)
            {
                mSheet.Range(pFromRow, pFromCol, pToRow, pToCol).Sort(pSortCol, pAscending ? XLSortOrder.Ascending : XLSortOrder.Descending);
            }
        }

        #endregion

        #region Private

        private void deleteRow(IXLWorksheet pSheet, int pRow)
        {
            pSheet.Row(pRow).Delete();
            SortedSet<int> lRows = GetColumnHeaderRows(pSheet);
            // The deleted row loses its mark and the marks below move up one: with marks {3, 7},
            // deleting row 5 leaves {3, 6}.
            List<int> lMoved = lRows.Where(r => r != pRow).Select(r => r > pRow ? r - 1 : r).ToList();
            // The set is refilled rather than replaced, so the dictionary and anyone holding the
            // set see the new rows.
            lRows.Clear();
            lRows.UnionWith(lMoved);
        }

        private void shiftHeaderRows(IXLWorksheet pSheet, int pFromRow, int pCount)
        {
            SortedSet<int> lRows = GetColumnHeaderRows(pSheet);
            List<int> lMoved = lRows.Select(r => r >= pFromRow ? r + pCount : r).ToList();
            lRows.Clear();
            lRows.UnionWith(lMoved);
        }

        private static XLAlignmentHorizontalValues getAlignment(HorizontalAlignment pAlignment)
        {
            switch (pAlignment)
            {
                case HorizontalAlignment.Right:
                    return XLAlignmentHorizontalValues.Right;
                case HorizontalAlignment.Center:
                    return XLAlignmentHorizontalValues.Center;
                // Left and any other value give Left.
                default:
                    return XLAlignmentHorizontalValues.Left;
            }
        }

        /// <summary>A sheet name Excel takes: at most 31 characters, none of : \ / ? * [ ].</summary>
        internal static string getSheetName(string pName)
        {
            // Characters Excel refuses in sheet names are dropped and then the ends are trimmed:
            // "Sales: Q1/Q2" gives "Sales Q1Q2".
            string lName = new string((pName ?? "").Where(c => ":\\/?*[]".IndexOf(c) < 0).ToArray()).Trim();
            if (lName.Length > 31)
            {
                lName = lName.Substring(0, 31);
            }
            // A null name, an empty one or one made only of refused characters becomes "Sheet1".
            return lName.Length == 0 ? "Sheet1" : lName;
        }

        #endregion
    }
}
