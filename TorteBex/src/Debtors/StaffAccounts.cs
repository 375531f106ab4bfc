/*
 * Builds the Staff Accounts ageing report up to the given date. It writes a header row registered
 * as the column headers range, gets the ageing list from SdhDebtor.GetDebtorAgeingAnalysis, and
 * keeps only debtors with a non-zero balance whose account in SdlCache.Accounts has the Staff
 * type. It writes one row per kept debtor while adding each bucket to a running total, sorts the
 * data rows, and adds an unlabelled totals row beneath them. The sheet and the col and mRow
 * cursors are instance fields that StaffAccountsReport resets, and the finished sheet goes to
 * Converter.ConvertFromExcel with the given date as both report dates.
 */
using System;
using SClasses;
using A = SClasses.SStructures;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SdlUtils;
using TorteBex.ReportConverter;
using CCs = SdlUtils.Structs;

namespace TorteBex.Debtors
{
    public class StaffAccounts
    {
        private enum debtorType
        {
            Unspecified = 0,
            Debtor = 1,
            GuestDebtor = 2
        }

        struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        /// <summary>
        /// Sheet and 1-based cursors used throughout StaffAccountsReport; all are reset at its
        /// start.
        /// </summary>
        ClosedXML mExcelView;
        int col, mRow;
        private decimal mTotalUnInvTax = 0;
        private decimal mTotalUnInvAmount = 0;

        public Report StaffAccountsReport(DateTime pStartDate)
        {
            tagStruct lTag;
            // Running totals for the final row; each adds the matching field of every debtor that
            // passes the staff filter.
            decimal total = 0.0M, days7 = 0.0M, days30 = 0.0M, days60 = 0.0M, days90 = 0.0M, days120 = 0.0M, current = 0.0M;
            string reportName = "Staff Accounts";

            List<string> description = new List<string>();      //Description
            description.Add("Staff Accounts");
            description.Add("Analysis of staff accounts. " +
                       "Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days.");

            List<string> title = new List<string>();
            title.Add($"Staff Accounts up to {pStartDate:dd/MM/yyyy}");

            mExcelView = new ClosedXML("Staff Accounts");

            // First row containss the headers that will remain visible at all times while scrolling
            // Hence this method is used to display all details
            // Formatting...
            mRow = 1;
            col = 1;
            // Columns are 1 name, 2 to 5 the 120, 90, 60 and 30 day buckets, 6 current and 7 total
            // due; columns 2 to 7 get the currency format.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setColAlignment(col, HorizontalAlignment.Left);
            mExcelView.setColWidth(col, 15);
            col++; 
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "120 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "90 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "60 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "30 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Current");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Total Due");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mRow++;

            //Display all staff debtors with a non-zero balance
            int lStartingRow = mRow + 1;

            // Data starts at row 3, which leaves row 2 empty between the header and the first
            // debtor.
            mRow = lStartingRow;
            bool found = false;

            // Each entry gives one debtor's ageing buckets, balance, account ID, reservation ID
            // and name.
            List<CCs.DebtorAgeing> list = SdhDebtor.GetDebtorAgeingAnalysis(true, pStartDate, false, false, true, false);
            for (int i = 0; i < list.Count; i++)
            {
                // Reset for each debtor so that a match from the previous entry cannot carry over.
                found = false;
                CCs.DebtorAgeing debtor = list[i];

                if (!SdlCache.IsZero(debtor.balance))
                {
                    // If the account cache is null, no debtor can match, and the sheet holds only
                    // the header and a totals row of zeros.
                    if (SdlCache.Accounts != null)
                    {
                        for (int j = 0; j < SdlCache.Accounts.Count; j++)
                            if (SdlCache.Accounts[j].mAccountID == debtor.accountID)
                            {
                                // The scan stops at the first cached account with the debtor's ID
                                // and sets found only if that account has the Staff type, so a
                                // non-staff match ends the search with found still false.
                                if (SdlCache.Accounts[j].mAccountTypeID != (int)A.AccountT.Staff)
                                    break;
                                found = true;
                                break;
                            }
                    }
                    if (found)
                    {
                        lTag = initTag();

                        if (debtor.accountID > 0)
                        {
                            lTag.mID = debtor.accountID;
                            lTag.mType = debtorType.Debtor;
                        }
                        else
                        {
                            lTag.mID = debtor.reservationID;
                            lTag.mType = debtorType.GuestDebtor;
                        }

                        current += debtor.current;
                        days7 += debtor.days7;
                        days30 += debtor.days30;
                        days60 += debtor.days60;
                        days90 += debtor.days90;
                        days120 += debtor.days120;
                        total += debtor.balance;
                        col = 1;
                        // A debtor with a reservation but no account gets the reservation ID in
                        // brackets after the trimmed name, for example Name (1234).
                        if (debtor.reservationID > 0 && debtor.accountID <= 0)
                            mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim() + " (" + debtor.reservationID + ")");
                        else
                            mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim());
                        mExcelView.setRowFontSize(mRow, 10);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days120);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days90);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days60);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days30);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.current);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.balance);
                        col++;

                        // The currency format is set on the whole row after its seven cells are
                        // written.
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mRow++;
                    }
                }
            }

            // The range runs from lStartingRow to the last data row, mRow - 1, and from column 1
            // to col - 1, which is 7 after seven cells. The totals row is written only after the
            // sort, at mRow, so it stays below the sorted rows.
            mExcelView.Sort(lStartingRow, 1, mRow - 1, col - 1, 1, true);

            // The totals row fills columns 2 to 7 to match the data columns and leaves column 1
            // blank; for example, two staff debtors with balances 100 and 50 give 150 under Total
            // Due.
            col = 2;
            mExcelView.setCellValue(mRow, col, days120);
            col++;
            mExcelView.setCellValue(mRow, col, days90);
            col++;
            mExcelView.setCellValue(mRow, col, days60);
            col++;
            mExcelView.setCellValue(mRow, col, days30);
            col++;
            mExcelView.setCellValue(mRow, col, current);
            col++;
            mExcelView.setCellValue(mRow, col, total);
            col++;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // The title list and the given date go to the converter, and the date fills both the
            // start and end arguments.
            return Converter.ConvertFromExcel(mExcelView, reportName, title, description, pStartDate, pStartDate, true);
        }

        /// <summary>
        /// Returns a tag with ID -1 and type Unspecified; the caller then overwrites both fields
        /// for the debtor being written.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct lTag = new tagStruct();
            lTag.mID = -1;
            lTag.mType = debtorType.Unspecified;
            return lTag;
        }
    }
}
