/*
 * Converts between a Report and a ClosedXML workbook in both directions. FromExcelReport walks
 * every worksheet of the wrapper and turns its used grid into a section: column widths,
 * visibility, alignment and formats, then each row's height, outline level and header flag, and
 * each cell's value (with formulas evaluated), style and merge width. ConvertToExcel does the
 * reverse in a new workbook, one worksheet per section, writing the report headings above each
 * section's column headings and rows. A cell's style falls back to its row's and its number format
 * to its column's, and widths are multiplied by 7 on reading and divided by 7 on writing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using SBase;

namespace TorteBex.ReportConverter
{
    /// <summary>Turns a report's Excel sheet into a Report, and a Report into the bytes of an Excel file.</summary>
    public static partial class Converter
    {
        /// <summary>
        /// No sub-headings and no period line, though the dates are still stored on the report.
        /// </summary>
        public static Report ConvertFromExcel(ClosedXML pExcel, string pTitle, List<string> pDescription, DateTime pStartDate, DateTime pEndDate)
        {
            return new FromExcelReport(pExcel, pTitle, new List<string>(), pDescription, pStartDate, pEndDate, false).GetReportViewer();
        }

        public static Report ConvertFromExcel(ClosedXML pExcel, string pTitle, List<string> pSubHeadings, List<string> pDescription, DateTime pStartDate, DateTime pEndDate, bool pShowPeriod)
        {
            return new FromExcelReport(pExcel, pTitle, pSubHeadings, pDescription, pStartDate, pEndDate, pShowPeriod).GetReportViewer();
        }

        /// <summary>The report as an .xlsx file: one sheet a section, the headings above the section's rows.</summary>
        public static byte[] ConvertToExcel(Report pReport)
        {
            try
            {
                using (XLWorkbook lWorkbook = new XLWorkbook())
                {
                    // A report with no sections still gets one empty section, so the file has a
                    // sheet carrying the headings.
                    List<Report.Section> lSections = pReport.Sections ?? new List<Report.Section>();
                    if (lSections.Count == 0)
                    {
                        lSections = new List<Report.Section>() { new Report.Section() };
                    }
                    foreach (Report.Section lSection in lSections)
                    {
                        // A section without a name takes the report title as its sheet name.
                        string lName = ClosedXML.getSheetName(String.IsNullOrEmpty(lSection.Name) ? pReport.Title : lSection.Name);
                        string lUnique = lName;
                        // Sheet names clash regardless of case, so a taken name gets " 2", " 3"
                        // and so on until it is free: two sections named Sales become Sales and
                        // Sales 2. The base is cut to 27 characters so that the suffix stays
                        // within Excel's 31-character limit.
                        for (int i = 2; lWorkbook.Worksheets.Any(s => s.Name.Equals(lUnique, StringComparison.OrdinalIgnoreCase)); i++)
                        {
                            lUnique = ClosedXML.getSheetName(lName.Substring(0, Math.Min(lName.Length, 27)) + " " + i);
                        }
                        writeSection(lWorkbook.Worksheets.Add(lUnique), pReport, lSection);
                    }
                    using (MemoryStream lStream = new MemoryStream())
                    {
                        lWorkbook.SaveAs(lStream);
                        return lStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        #region Private

        /// <summary>
        /// Lays out one sheet top-down with a running row counter: title in row 1, one row per
        /// sub-heading and description line, the optional period, a blank row, the column headings
        /// if any, then the rows. With two sub-headings, one description line and the period, the
        /// period lands in row 5, row 6 stays blank and the headings go in row 7.
        /// </summary>
        private static void writeSection(IXLWorksheet pSheet, Report pReport, Report.Section pSection)
        {
            int lRow = 1;
            pSheet.Cell(lRow, 1).Value = pReport.Title ?? "";
            pSheet.Cell(lRow, 1).Style.Font.Bold = true;
            pSheet.Cell(lRow, 1).Style.Font.FontSize = 12;
            lRow++;
            foreach (string lLine in (pReport.SubHeadings ?? new List<string>()).Concat(pReport.Description ?? new List<string>()))
            {
                pSheet.Cell(lRow++, 1).SetValue(lLine ?? "");
            }
            if (pReport.ShowPeriod)
            {
                // Both dates are printed day/month/year without the time.
                pSheet.Cell(lRow++, 1).SetValue(String.Format("Period: {0:dd/MM/yyyy} - {1:dd/MM/yyyy}", pReport.StartDate, pReport.EndDate));
            }
            lRow++;
            pSheet.PageSetup.PageOrientation = pSection.Landscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;

            for (int c = 0; c < pSection.Columns.Count; c++)
            {
                Report.Column lColumn = pSection.Columns[c];
                IXLColumn lXLColumn = pSheet.Column(c + 1);
                if (lColumn.Width > 0)
                {
                    // Report widths are pixels divided by 7 here, so 140 becomes 20; a width of 0
                    // keeps Excel's default.
                    lXLColumn.Width = lColumn.Width / 7.0;
                }
                if (lColumn.Hidden)
                {
                    lXLColumn.Hide();
                }
            }
            // The heading row is written only when some column has a heading. Then every column
            // gets a cell, always bold whatever the column's Bold, and with no number format.
            if (pSection.Columns.Any(c => !String.IsNullOrEmpty(c.Header)))
            {
                for (int c = 0; c < pSection.Columns.Count; c++)
                {
                    Report.Column lColumn = pSection.Columns[c];
                    IXLCell lCell = pSheet.Cell(lRow, c + 1);
                    lCell.SetValue(lColumn.Header ?? "");
                    setStyle(lCell.Style, true, lColumn.Italic, lColumn.BackColor, lColumn.ForeColor, lColumn.FontSize, lColumn.Alignment, "");
                    if (lColumn.Indent > 0)
                    {
                        lCell.Style.Alignment.Indent = lColumn.Indent;
                    }
                    if (lColumn.ColSpan > 1)
                    {
                        // The span counts from this column: column index 1 with ColSpan 3 merges
                        // sheet columns 2 to 4 of the heading row.
                        pSheet.Range(lRow, c + 1, lRow, c + lColumn.ColSpan).Merge();
                    }
                }
                // The heading row repeats at the top of each printed page.
                pSheet.PageSetup.SetRowsToRepeatAtTop(lRow, lRow);
                lRow++;
            }

            foreach (Report.Row lReportRow in pSection.Rows)
            {
                IXLRow lXLRow = pSheet.Row(lRow);
                if (lReportRow.Height > 0)
                {
                    lXLRow.Height = lReportRow.Height;
                }
                for (int c = 0; c < lReportRow.Cells.Count; c++)
                {
                    Report.Cell lReportCell = lReportRow.Cells[c];
                    Report.Column lColumn = c < pSection.Columns.Count ? pSection.Columns[c] : null;
                    IXLCell lCell = pSheet.Cell(lRow, c + 1);
                    setValue(lCell, lReportCell.Value);
                    // The number format is the cell's, else its column's, else none; cells beyond
                    // the declared columns have no column to fall back on.
                    string lFormat = !String.IsNullOrEmpty(lReportCell.NumberFormat) ? lReportCell.NumberFormat : lColumn != null ? lColumn.NumberFormat : "";
                    // Bold if the row, the cell or a header row says so, and italic if the row or
                    // the cell does. Colours and font size come from the cell when set, else from
                    // the row, while alignment is the cell's alone.
                    setStyle(lCell.Style, lReportRow.Bold || lReportRow.IsHeader || lReportCell.Bold, lReportRow.Italic || lReportCell.Italic,
                        !String.IsNullOrEmpty(lReportCell.BackColor) ? lReportCell.BackColor : lReportRow.BackColor,
                        !String.IsNullOrEmpty(lReportCell.ForeColor) ? lReportCell.ForeColor : lReportRow.ForeColor,
                        lReportCell.FontSize > 0 ? lReportCell.FontSize : lReportRow.FontSize, lReportCell.Alignment, lFormat);
                    if (lReportCell.ColSpan > 1)
                    {
                        pSheet.Range(lRow, c + 1, lRow, c + lReportCell.ColSpan).Merge();
                    }
                }
                // Only levels above 0 group the row in Excel's outline.
                if (lReportRow.OutlineLevel > 0)
                {
                    lXLRow.OutlineLevel = lReportRow.OutlineLevel;
                }
                lRow++;
            }
        }

        /// <summary>
        /// Writes a value by its runtime type. The order matters because string, DateTime and bool
        /// are also IConvertible and would otherwise reach the numeric branch.
        /// </summary>
        private static void setValue(IXLCell pCell, object pValue)
        {
            // A Json.NET JValue is unwrapped to the value it holds before the type checks.
            JValue lJValue = pValue as JValue;
            if (lJValue != null)
            {
                pValue = lJValue.Value;
            }
            if (pValue == null || pValue is DBNull)
            {
                return;
            }
            if (pValue is string)
            {
                pCell.SetValue((string)pValue);
            }
            else if (pValue is DateTime)
            {
                pCell.SetValue((DateTime)pValue);
            }
            else if (pValue is bool)
            {
                pCell.SetValue((bool)pValue);
            }
            else if (pValue is TimeSpan)
            {
                pCell.SetValue((TimeSpan)pValue);
            }
            else if (pValue is IConvertible && !(pValue is char))
            {
                pCell.SetValue(Convert.ToDouble(pValue));
            }
            else
            {
                pCell.SetValue(pValue.ToString());
            }
        }

        /// <summary>
        /// Bold, italic and horizontal alignment are always set. Colours, font size and number
        /// format are set only when given, so empty values keep ClosedXML's defaults; colours are
        /// read as HTML colours such as #FF0000.
        /// </summary>
        private static void setStyle(IXLStyle pStyle, bool pBold, bool pItalic, string pBackColor, string pForeColor, int pFontSize, ReportBuilder.HorizontalAlignment pAlignment, string pFormat)
        {
            pStyle.Font.Bold = pBold;
            pStyle.Font.Italic = pItalic;
            if (!String.IsNullOrEmpty(pBackColor))
            {
                pStyle.Fill.BackgroundColor = XLColor.FromHtml(pBackColor);
            }
            if (!String.IsNullOrEmpty(pForeColor))
            {
                pStyle.Font.FontColor = XLColor.FromHtml(pForeColor);
            }
            if (pFontSize > 0)
            {
                pStyle.Font.FontSize = pFontSize;
            }
            pStyle.Alignment.Horizontal = pAlignment == ReportBuilder.HorizontalAlignment.right ? XLAlignmentHorizontalValues.Right
                : pAlignment == ReportBuilder.HorizontalAlignment.center ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.Left;
            // General is Excel's default format, so it is not set explicitly.
            if (!String.IsNullOrEmpty(pFormat) && pFormat != "General")
            {
                pStyle.NumberFormat.Format = pFormat;
            }
        }

        #endregion
    }

    /// <summary>Reads a report's Excel sheets into a Report: one section a sheet, the formulas' values worked out.</summary>
    public class FromExcelReport
    {
        /// <summary>
        /// The wrapper whose Workbook is read. The report is made in the constructor and gets its
        /// sections in GetReportViewer.
        /// </summary>
        private ClosedXML mExcel;
        private Report mReport;

        public FromExcelReport(ClosedXML pExcel, string pTitle, List<string> pSubHeadings, List<string> pDescription, DateTime pStartDate, DateTime pEndDate, bool pShowPeriod)
        {
            mExcel = pExcel;
            mReport = new Report(pTitle, pSubHeadings, pDescription, pStartDate, pEndDate, pShowPeriod);
        }

        /// <summary>The Report that the viewer shows.</summary>
        public Report GetReportViewer()
        {
            try
            {
                foreach (IXLWorksheet lSheet in mExcel.Workbook.Worksheets)
                {
                    mReport.AddSection(readSheet(lSheet));
                }
                return mReport;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        #region Private

        private Report.Section readSheet(IXLWorksheet pSheet)
        {
            Report.Section lSection = new Report.Section() { Name = pSheet.Name, Landscape = pSheet.PageSetup.PageOrientation == XLPageOrientation.Landscape };
            // A sheet with no contents gives a section with no columns and no rows.
            IXLCell lLastCell = pSheet.LastCellUsed(XLCellsUsedOptions.Contents);
            if (lLastCell == null)
            {
                return lSection;
            }
            // Rows are read up to the row of the last cell with contents. Columns are read up to
            // the last column with contents, or 1 when none is found.
            int lLastRow = lLastCell.Address.RowNumber;
            IXLColumn lLastColumn = pSheet.LastColumnUsed(XLCellsUsedOptions.Contents);
            int lLastCol = lLastColumn == null ? 1 : lLastColumn.ColumnNumber();
            // Rows in this set are marked as header rows, which makes them bold when written back.
            SortedSet<int> lHeaderRows = mExcel.GetColumnHeaderRows(pSheet);

            for (int c = 1; c <= lLastCol; c++)
            {
                IXLColumn lColumn = pSheet.Column(c);
                // Width is multiplied by 7 and rounded, the inverse of writeSection, so 20 becomes
                // 140. Headings, bold, italic and colours are not read for columns.
                lSection.Columns.Add(new Report.Column()
                {
                    Width = (int)Math.Round(lColumn.Width * 7),
                    Hidden = lColumn.IsHidden,
                    Alignment = getAlignment(lColumn.Style.Alignment.Horizontal),
                    NumberFormat = lColumn.Style.NumberFormat.Format ?? "",
                    FontSize = (int)lColumn.Style.Font.FontSize
                });
            }

            for (int r = 1; r <= lLastRow; r++)
            {
                IXLRow lXLRow = pSheet.Row(r);
                // Height is stored as 0 when it equals the sheet's default, so the writer leaves
                // it alone, and is otherwise truncated to whole points. Only Bold is read from the
                // row's own style.
                Report.Row lRow = new Report.Row()
                {
                    EntityType = Report.EntityTypeEnum.None,
                    IsHeader = lHeaderRows.Contains(r),
                    OutlineLevel = lXLRow.OutlineLevel,
                    Bold = lXLRow.Style.Font.Bold,
                    Height = lXLRow.Height == pSheet.RowHeight ? 0 : (int)lXLRow.Height
                };
                // Every row gets one cell per column up to the last used column, empty cells
                // included, so all rows have the same length.
                for (int c = 1; c <= lLastCol; c++)
                {
                    IXLCell lCell = pSheet.Cell(r, c);
                    IXLStyle lStyle = lCell.Style;
                    // Only the leftmost cell of a merged range records its width in columns, and
                    // the other cells get 0. With B3:D3 merged, column 2 gets 3 and columns 3 and
                    // 4 get 0; merges over several rows keep only their column count.
                    IXLRange lMerged = lCell.MergedRange();
                    lRow.Cells.Add(new Report.Cell()
                    {
                        Value = getValue(lCell),
                        EntityType = Report.EntityTypeEnum.None,
                        Bold = lStyle.Font.Bold,
                        Italic = lStyle.Font.Italic,
                        BackColor = getColor(lStyle.Fill.BackgroundColor),
                        ForeColor = getColor(lStyle.Font.FontColor),
                        FontSize = (int)lStyle.Font.FontSize,
                        ColSpan = lMerged != null && lMerged.FirstCell().Address.ColumnNumber == c ? lMerged.ColumnCount() : 0,
                        Alignment = getAlignment(lStyle.Alignment.Horizontal),
                        NumberFormat = lStyle.NumberFormat.Format ?? ""
                    });
                }
                lSection.Rows.Add(lRow);
            }
            return lSection;
        }

        /// <summary>The cell's value; a formula's worked-out value (its text where the formula can't be worked out).</summary>
        private static object getValue(IXLCell pCell)
        {
            // A formula whose evaluation throws is logged at debug level, and its text is returned
            // with a leading = instead.
            if (pCell.HasFormula)
            {
                try
                {
                    return pCell.Value;
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("Formula " + pCell.FormulaA1 + ": " + ex.Message, Utils.LogType.Debug);
                    return "=" + pCell.FormulaA1;
                }
            }
            // Empty cells give "" rather than the cell's own blank value.
            if (pCell.IsEmpty())
            {
                return "";
            }
            return pCell.Value;
        }

        /// <summary>
        /// Only explicit RGB colours are kept. Theme and indexed colours, fully transparent ones,
        /// black and white all give "", so setStyle sets no colour for them. Red 255, 0, 0 gives
        /// #FF0000.
        /// </summary>
        private static string getColor(XLColor pColor)
        {
            if (pColor == null || pColor.ColorType != XLColorType.Color)
            {
                return "";
            }
            Color lColor = pColor.Color;
            if (lColor.A == 0 || (lColor.R == 0 && lColor.G == 0 && lColor.B == 0) || lColor.ToArgb() == Color.White.ToArgb())
            {
                return "";
            }
            return String.Format("#{0:X2}{1:X2}{2:X2}", lColor.R, lColor.G, lColor.B);
        }

        /// <summary>
        /// CenterContinuous counts as center; every other value, such as Justify or General,
        /// becomes left.
        /// </summary>
        private static ReportBuilder.HorizontalAlignment getAlignment(XLAlignmentHorizontalValues pAlignment)
        {
            switch (pAlignment)
            {
                case XLAlignmentHorizontalValues.Right:
                    return ReportBuilder.HorizontalAlignment.right;
                case XLAlignmentHorizontalValues.Center:
                case XLAlignmentHorizontalValues.CenterContinuous:
                    return ReportBuilder.HorizontalAlignment.center;
                default:
                    return ReportBuilder.HorizontalAlignment.left;
            }
        }

        #endregion
    }
}
