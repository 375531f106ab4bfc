/*
 * Builds a two-column Debtor/Balance sheet for one day-end and converts it into a Report. The rows
 * are the non-zero account balances, then the non-zero guest balances, then a single "Casual
 * Sales" row taken from the report's ClosingBalance, all fetched from SdhDebtors for pReconID. The
 * total is summed in code from the printed amounts rather than written as a formula. A message
 * line records the day-end number and its date, and mExcelView, mCol and mRow are reset on every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DatabaseHandlers;
using TorteBex.ReportConverter;
using SdlUtils;
using SdlUtils.Structs;
using SdlUtils.SdhDebtors;

namespace TorteBex.Debtors
{
    public class DebtorsClosingBalance
    {
        #region Fields

        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;

        #endregion

        public Report DebtorsClosingBalanceReport(int pReconID)
        {
            var header = "Debtors Ledger Closing Balance";
            var replace = new List<string>();
            var lMessages = new List<string>();
            header = "Debtors Ledger Closing Balance";
            mExcelView = new ClosedXML("Debtors Ledger Closing Balance");
            mCol = 1;
            mRow = 1;
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mExcelView.setCellValue(mRow, mCol, "Debtor");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol++, 30);

            mExcelView.setCellValue(mRow, mCol, "Balance");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            mExcelView.setPageOrientation(true);

            var myEndCol = mCol;

            mRow++;

            var lReport = SdlUtils.SdhDebtors.DebtorsClosingBalance.GetReportData(pReconID);

            var myStartRow = mRow;

            // Running sum of only the balances actually written. An amount that SdlCache.IsZero
            // treats as zero is neither printed nor added, so the Total always matches the visible
            // lines.
            decimal total = 0;
            decimal balance = 0;
            for (var i = 0; i < lReport.Accounts.Count; i++)
            {
                balance = lReport.Accounts[i].Balance;
                if(!SdlCache.IsZero(balance))
                {
                    total += balance;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, lReport.Accounts[i].Debtor);
                    mExcelView.setCellValue(mRow, mCol++, balance);
                    mRow++;
                }
            }
            // Guest rows follow straight after the account rows, on the same row cursor and with
            // the same zero filter.
            for (var i = 0; i < lReport.Guests.Count; i++)
            {
                balance = lReport.Guests[i].Balance;
                if (!SdlCache.IsZero(balance))
                {
                    total += balance;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, lReport.Guests[i].Debtor);
                    mExcelView.setCellValue(mRow, mCol++, balance);
                    mRow++;
                }
            }

            // The closing balance is listed as one "Casual Sales" line and counts toward the total
            // like any debtor.
            balance = lReport.ClosingBalance;
            if (!SdlCache.IsZero(balance))
            {
                total += balance;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, "Casual Sales");
                mExcelView.setCellValue(mRow, mCol++, balance);
                mRow++;
            }

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            // The label is right-aligned in the Debtor column so that it sits beside the amount in
            // column 2.
            mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total:");
            mExcelView.setCellValue(mRow, mCol++, total);

            // A pReconID of -2 is printed as 0 and any other value as given. For example, ID 57
            // yields "Generated for Day-end #57" followed by the day-end date and time.
            lMessages.Add(string.Format("Generated for Day-end #{0} {1}", pReconID == -2 ? 0 : pReconID, lReport.ReconDate.ToString("dd/MM/yyyy HH:mm:ss")));

            return Converter.ConvertFromExcel(mExcelView, header, lMessages, replace, DateTime.Now, DateTime.Now, true);
        }
    }
}
