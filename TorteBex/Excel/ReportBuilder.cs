/*
 * Factory methods that fill a Report's sections, columns, rows and cells from their arguments,
 * turning null strings into "" so that the Excel writer's empty checks treat them as unset.
 */
namespace TorteBex
{
    /// <summary>Makes the parts of a Report: sections, columns, rows and cells.</summary>
    public class ReportBuilder
    {
        /// <summary>
        /// Lower-case names; the Excel writer maps right and center to Excel's own values, and
        /// anything else to left.
        /// </summary>
        public enum HorizontalAlignment
        {
            left,
            center,
            right
        }

        public Report.Section NewSection()
        {
            return new Report.Section();
        }

        /// <summary>
        /// NumberFormat and Hidden stay at "" and false. The width is in pixels, and a ColSpan
        /// above 1 merges the heading across that many columns.
        /// </summary>
        public Report.Column NewColumn(string pHeader, bool pBold, bool pItalic, string pBackColor, string pForeColor, int pFontSize, int pIndent, int pWidth, int pColSpan, HorizontalAlignment pAlignment)
        {
            return new Report.Column()
            {
                Header = pHeader ?? "",
                Bold = pBold,
                Italic = pItalic,
                BackColor = pBackColor ?? "",
                ForeColor = pForeColor ?? "",
                FontSize = pFontSize,
                Indent = pIndent,
                Width = pWidth,
                ColSpan = pColSpan,
                Alignment = pAlignment
            };
        }

        /// <summary>
        /// IsHeader and OutlineLevel stay at false and 0, and Cells starts empty; a Height of 0
        /// keeps the sheet's default row height.
        /// </summary>
        public Report.Row NewRow(int pEntityID, Report.EntityTypeEnum pEntityType, bool pBold, bool pItalic, string pBackColor, string pForeColor, int pFontSize, int pHeight)
        {
            return new Report.Row()
            {
                EntityID = pEntityID,
                EntityType = pEntityType,
                Bold = pBold,
                Italic = pItalic,
                BackColor = pBackColor ?? "",
                ForeColor = pForeColor ?? "",
                FontSize = pFontSize,
                Height = pHeight
            };
        }

        /// <summary>
        /// Value is kept as given, null included; a FontSize of 0 and empty colours let the row's
        /// settings apply when written.
        /// </summary>
        public Report.Cell NewCell(object pValue, int pEntityID, Report.EntityTypeEnum pEntityType, bool pBold, bool pItalic, string pBackColor, string pForeColor, int pFontSize, int pColSpan, HorizontalAlignment pAlignment, string pNumberFormat)
        {
            return new Report.Cell()
            {
                Value = pValue,
                EntityID = pEntityID,
                EntityType = pEntityType,
                Bold = pBold,
                Italic = pItalic,
                BackColor = pBackColor ?? "",
                ForeColor = pForeColor ?? "",
                FontSize = pFontSize,
                ColSpan = pColSpan,
                Alignment = pAlignment,
                NumberFormat = pNumberFormat ?? ""
            };
        }
    }
}
