/*
 * Shows the postings of a month-end or day-end as the export produces them. It runs the export for
 * the chosen period, splits its ExportText into comma-separated lines and lays out the fields as a
 * table with a total of the amounts. The constructor fixes which kind of period mID refers to, and
 * doExportMonthEnd reads that period's date and does the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The posting export of a closed month-end or day-end as the accounting package gets it (SdlPastelExport): each GL
    /// line and the debtor lines it is charged to, with the items that have no GL code named above them.
    /// </summary>
    public class ExportSelected
    {
        /// <summary>
        /// Holds a SalesReconID when mIsDayEnd is true, otherwise a MonthEndID.
        /// </summary>
        private int mID;
        private bool mIsDayEnd;

        public ExportSelected(int pID, ReportAccountingType pType)
        {
            mID = pID;
            mIsDayEnd = pType == ReportAccountingType.DayEnd;
        }

        public Report doExportMonthEnd()
        {
            DataTable lDate = SdlData.GetTable(mIsDayEnd ? "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + mID : "SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID = " + mID);
            // When the id is not found, today's date is used so the export still runs.
            DateTime lExportDate = lDate.Rows.Count == 0 ? DateTime.Today : Convert.ToDateTime(lDate.Rows[0][0]);
            SdlPastelExport lExport = new SdlPastelExport(mID, lExportDate, mIsDayEnd);
            string lError = "";
            lExport.Export(false, true, ref lError, true);
            ClosedXML lExcelView = new ClosedXML("Posting Export");
            int lRow = 1;
            // Any message the export returned through lError is shown in bold above the table,
            // followed by a blank row.
            if (lError != "")
            {
                lExcelView.setCellValue(lRow, 1, lError);
                lExcelView.setRowFontBold(lRow);
                lRow += 2;
            }
            lRow = lExcelView.setColumnHeaders(lRow, "Period", "Date", "Type", "Account", "Reference", "Description", "Amount", "Tax");
            decimal lTotal = 0;
            // Lines are split on CRLF, and empty lines are dropped.
            foreach (string lLine in lExport.ExportText.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each field is either a quoted run, with the quotes removed and any commas inside
                // kept, or an unquoted run up to the next comma. For example, "A, B",12 gives the
                // fields A, B and 12.
                List<string> lFields = Regex.Matches(lLine, "\"([^\"]*)\"|([^,]+)").Cast<Match>().Select(M => M.Groups[1].Success ? M.Groups[1].Value : M.Groups[2].Value).ToList();
                // Field 6 is the amount and field 8 is the tax. Both are parsed with the invariant
                // culture, so a point decimal separator is read the same on any locale.
                decimal lAmount = Decimal.Parse(lFields[6], CultureInfo.InvariantCulture);
                lTotal += lAmount;
                // A type field of "G" is shown as GL, and every other value is shown as Debtor.
                lRow = lExcelView.setRowValues(lRow, lFields[0], lFields[1], lFields[2] == "G" ? "GL" : "Debtor", lFields[3], lFields[4], lFields[5], lAmount, Decimal.Parse(lFields[8], CultureInfo.InvariantCulture));
            }
            lExcelView.setRowValues(lRow, "Total", "", "", "", "", "", lTotal);
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Posting Export", new List<string>() { (mIsDayEnd ? "Day-end " : "Month-end ") + mID + " of " + lExportDate.ToString("dd/MM/yyyy") },
                new List<string>() { "The postings of the selected " + (mIsDayEnd ? "day-end" : "month-end") + " as they are exported to the accounting package." });
        }
    }
}
