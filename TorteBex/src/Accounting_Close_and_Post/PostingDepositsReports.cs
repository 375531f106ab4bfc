/*
 * Builds a deposits spreadsheet from a list of deposit rows and returns it as bytes. The
 * constructor picks the sheet title from the report type and writes a bold header row on row 1
 * through printReportHeaders. It then calls loadData, which writes each deposit on the rows below.
 * mRow and mCol are the cursor handed from the first step to the second, and GetBytes only
 * serialises the finished sheet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SdlUtils;
using static SdlUtils.DayEndAnalysisClass;

namespace TorteBex.Accounting_Close_and_Post
{
    public class PostingDepositsReports
    {


        private ClosedXML mExcelView;
        private int mCol = 1;//counter for columns
        private int mRow = 1;//counter for rows


        /// <summary>
        /// DepositsOnHand and DepositsOnHandSummary get the same title, and any other report type
        /// leaves the title as the empty string. pReportdata is written as given, with no sorting
        /// or totalling done here.
        /// </summary>
        public PostingDepositsReports(AccountingSummaryDepositsReportType pReportType, List<AccountingSummaryDepositsModel> pReportdata)
        {
            string title = "";

            if (pReportType == AccountingSummaryDepositsReportType.DepositsApplied)
            {
                title = "Deposits Applied";
            }
            else if (pReportType == AccountingSummaryDepositsReportType.DepositsOnHand)
            {
                title = "Deposits On Hand";
            }
            else if (pReportType == AccountingSummaryDepositsReportType.DepositsOnHandSummary)
            {
                title = "Deposits On Hand";
            }

            mExcelView = new ClosedXML(title);
            mCol = 1;
            mRow = 1;


            try
            {
                printReportHeaders();

                loadData(pReportdata);
            }

            catch (Exception xc)
            {
                throw xc;
            }
        }

        /// <summary>
        /// Sets up seven columns and writes their captions on row 1. mRow is left on the header row
        /// because loadData increments it before each write.
        /// </summary>
        private void printReportHeaders()
        {
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);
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

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Payment Description");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest/Company Name");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");
        }

        /// <summary>
        /// Rows are written from row 2 downward in list order, and an empty list leaves only the
        /// header. A row whose trimmed Folio is exactly "Total" is bolded, which is how totals
        /// lines supplied in pReportdata stand out.
        /// </summary>
        private void loadData(List<AccountingSummaryDepositsModel> pReportdata)
        {
            try
            {
                string currencyFormat = mExcelView.getCurrencyFormat();

                foreach (var row in pReportdata)
                {
                    //row
                    mCol = 1;
                    mRow++;

                    //totals row - bold
                    if (row.Folio.Trim() == "Total")
                    {
                        mExcelView.setRowFontBold(mRow);
                    }

                    mExcelView.setCellValue(mRow, mCol++, row.Folio);
                    mExcelView.setCellValue(mRow, mCol++, row.EffectiveDate);
                    mExcelView.setCellValue(mRow, mCol++, row.BankDate);
                    mExcelView.setCellValue(mRow, mCol++, row.CaptureDate);
                    mExcelView.setCellValue(mRow, mCol++, row.PaymentDescription);
                    // Guest and company names share one cell, joined by a space, so when one of
                    // them is empty the cell has a leading or trailing space.
                    mExcelView.setCellValue(mRow, mCol++, row.GuestName + " " + row.CompanyName);

                    //amount
                    mExcelView.setCellFormat(mRow, mCol, currencyFormat);
                    // Thousands separators are stripped before writing, so "1,250.00" becomes
                    // "1250.00", and the cell gets the wrapper's currency format.
                    mExcelView.setCellValue(mRow, mCol++, row.Amount.Replace(",", ""));
                }
            }

            catch (Exception xc)
            {
                throw xc;
            }
        }

        /// <summary>
        /// Returns the sheet exactly as the constructor built it.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }


    }
}
