/*
 * Builds a posting-details spreadsheet for one sales export and returns it as bytes. The
 * constructor does all the work. It writes a bold title block at the top left, then
 * printReportHeaders sets up twelve columns and their header row, then loadData writes one bold
 * row per export row, with plain rows for its sub rows beneath it. mRow and mCol are a write
 * cursor shared by all three steps, and each step leaves mRow on the next free row, so the steps
 * must run in this order. GetBytes only serialises what the constructor wrote.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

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
    public class ExportDetail
    {


        /// <summary>
        /// Spreadsheet wrapper that receives every cell write. It is created once per instance in
        /// the constructor and read again only by GetBytes.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// These two fields are the 1-based write cursor shared by the constructor,
        /// printReportHeaders and loadData. mCol moves across a row and is reset to 1 at the start
        /// of each data row, while mRow only ever grows.
        /// </summary>
        private int mCol = 1;//counter for columns
        private int mRow = 1;//counter for rows


        /// <summary>
        /// pExportID appears only in the title; the report type, close date and all rows come from
        /// pGuestLedgerPrintingData.itemData. Traced from mRow = 1: the venue name goes on row 1,
        /// row 2 is blank, the title is on 3, the close date on 4 and the build time on 5. Row 6 is
        /// blank and the column headers are on 7, so the first data row is row 8.
        /// </summary>
        public ExportDetail(int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {

            mExcelView = new ClosedXML("Posting details report");
            mCol = 1;
            mRow = 1;


            // An exception from the wrapper, or from a null member along
            // itemData.ReportData.Balances, is rethrown to the caller, so a failed build returns
            // no instance.
            try
            {

                //Report header
                mExcelView.setRowFontBold(mRow);
                // The venue name comes from SdlCache.ActiveVenue at build time rather than from
                // pGuestLedgerPrintingData.
                mExcelView.setCellValue(mRow++, mCol, SdlCache.ActiveVenue.Name);

                //movement space
                mRow++;

                // The title has the form "Sales - <type> #<id>", so DayEnd with export 42 gives
                // "Sales - Day-end #42". The switch has no default, so any other
                // ReportAccountingType value yields "Sales -  #42", with two spaces before the
                // hash.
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

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, Headertxt);



                mExcelView.setRowFontBold(mRow);
                // The first line records the close date the export covers. The next line stamps
                // the local clock time of this build to the second, so two builds of the same
                // export differ only on row 5.
                mExcelView.setCellValue(mRow++, mCol, "Generated for " + pGuestLedgerPrintingData.itemData.ReportData.Balances.CloseDate.ToString("dd/MM/yyyy"));
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow++, mCol, "Generated on " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));

                //movement space
                mRow++;

                // This must run after the title block, because it writes on the current mRow and
                // leaves mRow on the first data row.
                printReportHeaders();

                loadData(pGuestLedgerPrintingData);
            }

            catch (Exception xc)
            {
                throw xc;
            }
        }

        /// <summary>
        /// Writes the header row at mRow and configures twelve columns from left to right: a width,
        /// an alignment and, for the four money columns only, a "0.00" format set per column. Tax %
        /// is right-aligned but gets no format. mCol ends at 13 and is not reset here, because
        /// loadData resets it for each row. The column order here is the contract that loadData's
        /// write order must follow.
        /// </summary>
        private void printReportHeaders()
        {
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Debtor");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Code");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Description");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Excl. Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Incl. Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax %");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setCellValue(mRow, mCol++, "Total Credit");

            // Moves past the header row so the first data row lands directly below it.
            mRow++;
        }

        /// <summary>
        /// Writes itemData.Rows in list order, starting at mRow. Each row becomes one bold line
        /// across the twelve columns, followed by each of its SubRows on its own line beneath it,
        /// so a row with two sub rows takes three spreadsheet rows. A null field leaves its cell
        /// untouched, but mCol still advances so later values stay in their columns. An empty Rows
        /// list writes nothing past the headers.
        /// </summary>
        private void loadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {
            List<AccountingSummaryExportRow> rows = pGuestLedgerPrintingData.itemData.Rows;

            try
            {
                foreach (var row in rows)
                {
                    //row
                    mCol = 1;
                    // Every top-level row is bolded; sub rows never call setRowFontBold, which
                    // sets them apart from their parent.
                    mExcelView.setRowFontBold(mRow);

                    //debtor
                    if (row.Debtor != null)
                    {
                        var value = row.Debtor;

                        // Only the first character is dropped, and the rest is then trimmed: "-
                        // ABC" becomes "ABC" and "+ABC" becomes "ABC", but "--X" becomes "-X". An
                        // empty string skips this branch and is written unchanged.
                        if (!String.IsNullOrEmpty(value) && (value.StartsWith("-") || value.StartsWith("+")))
                        {
                            //remove the sign like credits in foliodata
                            mExcelView.setCellValue(mRow, mCol, value.Substring(1).Trim());
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol, value);
                        }
                    }
                    // mCol advances even when Debtor is null, so GL Code still lands in column 2;
                    // every field below follows the same pattern.
                    mCol++;

                    //GL Code
                    if (row.GLCode != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.GLCode);
                    }
                    mCol++;

                    //GL Description
                    if (row.GLDescription != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.GLDescription);
                    }
                    mCol++;

                    //Folio
                    if (row.Folio != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.Folio);
                    }
                    mCol++;


                    //EffectiveDate
                    if (row.EffectiveDate != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.EffectiveDate);
                    }
                    mCol++;

                    //BankDate
                    if (row.BankDate != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.BankDate);
                    }
                    mCol++;

                    //CaptureDate
                    if (row.CaptureDate != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.CaptureDate);
                    }
                    mCol++;


                    //ExclTax
                    if (row.ExclTax != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.ExclTax);
                    }
                    mCol++;

                    //Tax
                    if (row.Tax != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.Tax);
                    }
                    mCol++;

                    //InclTax
                    if (row.InclTax != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.InclTax);
                    }
                    mCol++;

                    //TaxPercentage
                    if (row.TaxPercentage != null)
                    {
                        mExcelView.setCellValue(mRow, mCol, row.TaxPercentage);
                    }
                    mCol++;

                    //TotalCredit
                    if (row.TotalCredit != null)
                    {
                        // TotalCredit is the twelfth column. mCol is not advanced after it because
                        // the next row resets it to 1.
                        mExcelView.setCellValue(mRow, mCol, row.TotalCredit);
                    }

                    // mRow moves down before the sub rows are written so that they sit beneath
                    // their parent.
                    mRow++;

                    //VAT rows
                    if (row.SubRows != null && row.SubRows.Count > 0)
                    {
                        // Sub rows use the same twelve-column order as their parent, but their
                        // Debtor is written without the sign stripping applied to top-level rows.
                        foreach (var subrow in row.SubRows)
                        {
                            //row
                            mCol = 1;

                            //debtor
                            if (subrow.Debtor != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.Debtor);
                            }
                            mCol++;

                            //GL Code
                            if (subrow.GLCode != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.GLCode);
                            }
                            mCol++;

                            //GL Description
                            if (subrow.GLDescription != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.GLDescription);
                            }
                            mCol++;

                            //Folio
                            if (subrow.Folio != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.Folio);
                            }
                            mCol++;


                            //EffectiveDate
                            if (subrow.EffectiveDate != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.EffectiveDate);
                            }
                            mCol++;

                            //BankDate
                            if (subrow.BankDate != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.BankDate);
                            }
                            mCol++;

                            //CaptureDate
                            if (subrow.CaptureDate != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.CaptureDate);
                            }
                            mCol++;


                            //ExclTax
                            if (subrow.ExclTax != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.ExclTax);
                            }
                            mCol++;

                            //Tax
                            if (subrow.Tax != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.Tax);
                            }
                            mCol++;

                            //InclTax
                            if (subrow.InclTax != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.InclTax);
                            }
                            mCol++;

                            //TaxPercentage
                            if (subrow.TaxPercentage != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.TaxPercentage);
                            }
                            mCol++;

                            //TotalCredit
                            if (subrow.TotalCredit != null)
                            {
                                mExcelView.setCellValue(mRow, mCol, subrow.TotalCredit);
                            }

                            // Each sub row takes its own line, so after this loop mRow points at
                            // the line for the next top-level row.
                            mRow++;
                        }
                    }


                }
            }

            catch (Exception xc)
            {
                throw xc;
            }



        }

        /// <summary>
        /// Nothing is written here, so repeated calls serialise the same content built by the
        /// constructor.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }


    }
}
