/*
 * Builds a printable Report for one sales export, with a single section of twelve columns and one
 * row per entry in itemData.Rows. doExportSummaryPrint builds the title in the same way as the
 * detail spreadsheet, defines the columns, then calls LoadData for the rows and attaches the
 * section. Cells in each row must be added in the same order as the columns are defined, because
 * the n-th cell is shown under the n-th column. A single ReportBuilder held in mBuilder creates
 * every section, column, row and cell.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;

using SdlUtils;
//using SdlUtils.Categories;
//using SdlUtils.DynamicGridView;
//using SdlUtils.DynamicGridView.FormsUtils;
using SdlUtils.Enums;
//using SdlUtils.GenericUtils;
using SdlUtils.Structs;

using DatabaseHandlers;

using static SdlUtils.DayEndAnalysisClass;

namespace TorteBex.Accounting_Close_and_Post
{
    public class ExportSummary
    {

        /// <summary>
        /// Factory for the report's sections, columns, rows and cells; it is created once per
        /// instance.
        /// </summary>
        private ReportBuilder mBuilder;

        public ExportSummary()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// The title has the form "Sales - &lt;type&gt; #&lt;id&gt;", so MonthEnd with export 7
        /// gives "Sales - Month-end #7", and an unlisted ReportAccountingType leaves "Sales -  #7".
        /// CloseDate is passed as both date arguments of Report, and both header lists are passed
        /// empty. Any exception is rethrown to the caller.
        /// </summary>
        public Report doExportSummaryPrint(int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {

            try
            {
                DateTime startDate = pGuestLedgerPrintingData.itemData.ReportData.Balances.CloseDate;
                List<string> leftHeader= new List<string>();
                var headers = new List<string>();

                string Headertxt = "Sales - ";

                switch (pGuestLedgerPrintingData.itemData.ReportData.Balances.ReportAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        Headertxt += "Month-end";
                        break;
                    case ReportAccountingType.DayEnd:
                        Headertxt += "Day-end";
                        break;
                    case ReportAccountingType.ClosePost:
                        Headertxt += "Close-and-post";
                        break;
                }

                Headertxt += " #" + pExportID.ToString();

                Report report = new Report(Headertxt, leftHeader, headers, startDate, startDate, false);

                var section = mBuilder.NewSection();

                // This column order is the contract for LoadData's cell order. Debtor gets a width
                // of 150 and every other column 90, and the three date columns are right-aligned
                // here.
                section.Columns.Add(mBuilder.NewColumn("Debtor", true, false, "", "", 0, 0, 150, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Code", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Description", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Bank Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));

                section.Columns.Add(mBuilder.NewColumn("Excl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Incl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax %", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Total Credit", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));

                // Rows are built after the columns are defined, and the section is added to the
                // report only once it is complete.
                section.Rows.AddRange(LoadData(pGuestLedgerPrintingData, false));

                report.AddSection(section);

                return report;
            }
            catch (Exception ec)
            {
                throw ec;
            }
        }


        /// <summary>
        /// Maps each entry of itemData.Rows, in order, to one Report.Row. Bold is taken from each
        /// entry's FontBold rather than applied to every row. Debtor keeps any leading sign, unlike
        /// in the detail spreadsheet. SubRows are not read, so each entry yields exactly one row,
        /// and an empty Rows list yields an empty list.
        /// </summary>
        private List<Report.Row> LoadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData, bool subrow = false)
        {
            var rows = new List<Report.Row>();

            foreach (var row in pGuestLedgerPrintingData.itemData.Rows)
            {
                var rowReport = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, row.FontBold, false, "", "", 0, 30);

                rowReport.Cells.Add(mBuilder.NewCell(row.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                rowReport.Cells.Add(mBuilder.NewCell(row.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                rowReport.Cells.Add(mBuilder.NewCell(row.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                rowReport.Cells.Add(mBuilder.NewCell(row.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));

                rowReport.Cells.Add(mBuilder.NewCell(row.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                rowReport.Cells.Add(mBuilder.NewCell(row.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                rowReport.Cells.Add(mBuilder.NewCell(row.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));

                // The four money cells use the "0.00" format to show two decimals, while Tax %
                // uses "General" like the text and date cells.
                rowReport.Cells.Add(mBuilder.NewCell(row.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right, "0.00"));
                rowReport.Cells.Add(mBuilder.NewCell(row.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right, "0.00"));
                rowReport.Cells.Add(mBuilder.NewCell(row.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right, "0.00"));
                rowReport.Cells.Add(mBuilder.NewCell(row.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right, "General"));
                rowReport.Cells.Add(mBuilder.NewCell(row.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right, "0.00"));

                rows.Add(rowReport);
            }


            return rows;
        }



    }
}
