/*
 * Builds the guest ledger closing balance report for one day-end reconciliation. It fetches
 * account and guest balances for pReconID and writes a Debtor and Balance row for each non-zero
 * balance, accounts first and guests after. It ends with a bold, right-aligned Total row. The
 * day-end number and reconciliation date go into a sub-header line.
 */
using ClosedXML;
using DatabaseHandlers;
using SBase;
using TorteBex;
using TorteBex.ReportConverter;
using SdlUtils;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using Structs = SdlUtils.Structs;

namespace TorteBex.Debtors
{
    public class InHouseClosingBalance
    {
        ClosedXML mExcelView;
        int mCol;
        int mRow;

        public Report InHouseClosingBalanceReport(int pReconID)
        {
            string title = "Guest Ledger Closing Balance";
            List<string> Header = new List<string>();

            mExcelView = new ClosedXML(title);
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
            mRow++;

            Structs.AccountingReconStruct report = SdlUtils.SdhDebtors.InHouseClosingBalance.GetReportData(pReconID);
            decimal total = 0;
            decimal val;
            // Non-zero account balances are added to the total and written one per row; zero
            // balances by IsZero are skipped.
            for (int i = 0; i < report.Accounts.Count; i++)
            {
                val = report.Accounts[i].Balance;
                if (SdlCache.IsZero(val) == false)
                {
                    total += val;

                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, report.Accounts[i].Debtor);
                    mExcelView.setCellValue(mRow, mCol++, val);
                    mRow++;
                }
            }

            // Guests follow the accounts in the same two columns and feed the same total.
            for (int i = 0; i < report.Guests.Count; i++)
            {
                val = report.Guests[i].Balance;
                if (SdlCache.IsZero(val) == false)
                {
                    total += val;

                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, report.Guests[i].Debtor);
                    mExcelView.setCellValue(mRow, mCol++, val);
                    mRow++;
                }
            }

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total:");
            mExcelView.setCellValue(mRow, mCol++, total);


            // A pReconID of -2 is shown as day-end 0; any other value is shown as given. Header
            // stays empty, and the day-end line goes in as the sub-header instead.
            List<string> sub_header = new List<string>() { string.Format("Generated for Day-end #{0} {1}", (pReconID == -2 ? 0 : pReconID), report.ReconDate.ToString("dd/MM/yyyy HH:mm:ss")) };
            return Converter.ConvertFromExcel(mExcelView, title, sub_header, Header, DateTime.Now, DateTime.Now, true);
        }
    }
}
