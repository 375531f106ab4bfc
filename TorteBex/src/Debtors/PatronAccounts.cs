/*
 * Builds a patron account ageing report as a spreadsheet and converts it into a Report. It writes
 * a header row of ageing columns, then fetches ageing rows for the start date from SdhDebtor. It
 * keeps only rows with a non-zero balance whose account ID matches a Patron-type account in
 * SdlCache.Accounts, writes one row per kept debtor, sorts those rows and appends a totals row.
 * The fields mExcelView, col and mRow act as a cursor that every step reads and advances, so the
 * header must come before the data rows and the sort must run before the totals row is added.
 */
using DatabaseHandlers;
//using TorteBex.ReportBuilder;
using TorteBex.ReportConverter;
using SdlUtils;
using SdlUtils.Structs;
//using SHDClasses;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
//using static SdlUtils.MultiCurrency;

namespace TorteBex.Debtors
{
    public class PatronAccounts
    {
        /// <summary>
        /// Kind of debtor a row belongs to; Unspecified is the state initTag returns before a row
        /// is classified.
        /// </summary>
        private enum debtorType
        {
            Unspecified,
            Debtor,
            GuestDebtor
        }

        /// <summary>
        /// Pairs a debtor ID with its kind: mID holds an account ID for Debtor and a reservation ID
        /// for GuestDebtor.
        /// </summary>
        private struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        /// <summary>
        /// Workbook wrapper for the report being built; each call to PatronAccountsReport replaces
        /// it with a new instance.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Column and row cursors shared by every writing step; col is reset to 1 at the start of
        /// each data row and to 2 for the totals row.
        /// </summary>
        private int col;
        private int mRow;
        private decimal mTotalUnInvTax;
        private decimal mTotalUnInvAmount;

        public Report PatronAccountsReport(DateTime pStartDate)
        {
            string lReportname;
            List<string> lSelection = new List<string>();

            lReportname = "Debtor Credit Balance Report";
            lSelection.Add("Analysis of patron accounts. Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days.");

            mExcelView = new ClosedXML("DebtorCreditBalanceReport");

            // The header is row 1 and is registered as the column-header range before its cells
            // are filled.
            mRow = 1;
            col = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, HorizontalAlignment.Left);

            // Columns 2 to 6 hold the ageing buckets from oldest to current and column 7 holds the
            // total. Each gets the currency format, right alignment and width 15, so col ends at 8
            // after the header.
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
            
            // The two increments move from header row 1 to row 3 and leave row 2 empty; row 3 is
            // where data rows and the sort range begin.
            mRow++;
            mRow = mRow + 1;
            int lTotalRowStart = mRow;
            decimal lTotalCurrent = 0;
            decimal lTotal7Days = 0;
            decimal lTotal30Days = 0;
            decimal lTotal60Days = 0;
            decimal lTotal90Days = 0;
            decimal lTotal120Days = 0;
            // Sums each row's balance rather than adding up the bucket totals, so the totals row's
            // Total Due matches the per-row balances.
            decimal lTotalDays = 0;
            tagStruct lDebtID;
            bool lFoundAccountType;

            // Ageing rows as of pStartDate; the boolean flags are passed to SdhDebtor as fixed
            // values.
            List<DebtorAgeing> data = SdhDebtor.GetDebtorAgeingAnalysis(true, pStartDate, false, false, true, false);
            for (int i = 0; i < data.Count; i++)
            {
                lFoundAccountType = false;
                DebtorAgeing clientData = data[i];
                // Rows whose balance SdlCache.IsZero treats as zero are dropped before any account
                // lookup.
                if (!SdlCache.IsZero(clientData.balance))
                {
                    if (SdlCache.Accounts != null)
                    {
                        // Linear search for the cached account with this row's account ID; the
                        // first match decides. A non-Patron match ends the search with the flag
                        // still false, and a null cache or no match leaves the row out.
                        for (int indexAccount = 0; indexAccount < SdlCache.Accounts.Count; indexAccount++)
                        {
                            if (SdlCache.Accounts[indexAccount].mAccountID == clientData.accountID)
                            {
                                if (SdlCache.Accounts[indexAccount].mAccountTypeID != (int)StructUtils.eAccountType.Patron)
                                {
                                    break;
                                }
                                lFoundAccountType = true;
                                break;
                            }
                        }
                    }

                    if (lFoundAccountType)
                    {
                        // Resets the tag to ID -1 and Unspecified, then classifies it: a positive
                        // account ID makes it a Debtor keyed by account, otherwise a GuestDebtor
                        // keyed by reservation ID.
                        lDebtID = initTag();

                        if (clientData.accountID > 0)
                        {
                            lDebtID.mID = clientData.accountID;
                            lDebtID.mType = debtorType.Debtor;
                        }
                        else
                        {
                            lDebtID.mID = clientData.reservationID;
                            lDebtID.mType = debtorType.GuestDebtor;
                        }

                        // Totals are accumulated here, before the sort, so they do not depend on
                        // the final row order.
                        lTotalCurrent = lTotalCurrent + clientData.current;
                        lTotal7Days = lTotal7Days + clientData.days7;
                        lTotal30Days = lTotal30Days + clientData.days30;
                        lTotal60Days = lTotal60Days + clientData.days60;
                        lTotal90Days = lTotal90Days + clientData.days90;
                        lTotal120Days = lTotal120Days + clientData.days120;
                        lTotalDays = lTotalDays + clientData.balance;

                        col = 1;

                        // A row with a reservation but no account gets the reservation ID in
                        // brackets; for example, reservation 512 turns the trimmed name into that
                        // name followed by " (512)".
                        if (clientData.reservationID > 0 && clientData.accountID <= 0)
                        {
                            mExcelView.setCellValue(mRow, col, clientData.debtorName.Trim() + " (" + clientData.reservationID.ToString() + ")");
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, col, clientData.debtorName.Trim());
                        }

                        mExcelView.setRowFontSize(mRow, 10);

                        // Values follow header order in columns 2 to 7, and col ends at 8, which
                        // the sort range below relies on.
                        col = col + 1;
                        mExcelView.setCellValue(mRow, col, clientData.days120); // 120DaysEntry

                        col = col + 1;
                        mExcelView.setCellValue(mRow, col, clientData.days90); // 90DaysEntry

                        col = col + 1;
                        mExcelView.setCellValue(mRow, col, clientData.days60); // 60DaysEntry

                        col = col + 1;
                        mExcelView.setCellValue(mRow, col, clientData.days30);

                        col = col + 1;
                        mExcelView.setCellValue(mRow, col, clientData.current);

                        col = col + 1;
                        mExcelView.setCellValue(mRow, col, clientData.balance);

                        col = col + 1;

                        // The currency format is applied to the whole row once it is filled; mRow
                        // then moves to the next free row.
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mRow++;
                    }
                }
            }

            // Sorts the data block from row 3 through the last written row over columns 1 to col -
            // 1, which is 7 here. When no row qualifies, the end row is 2, one above the start
            // row.
            mExcelView.Sort(lTotalRowStart, 1, mRow - 1, (col - 1), 1, true);

            // The totals row is the first row after the data, with no blank row between. It starts
            // at column 2 because column 1 gets no label.
            col = 2;

            mExcelView.setCellValue(mRow, col, lTotal120Days);
            col++;
            mExcelView.setCellValue(mRow, col, lTotal90Days);
            col++;
            mExcelView.setCellValue(mRow, col, lTotal60Days);
            col++;
            mExcelView.setCellValue(mRow, col, lTotal30Days);
            col++;
            mExcelView.setCellValue(mRow, col, lTotalCurrent);
            col++;
            mExcelView.setCellValue(mRow, col, lTotalDays);
            col++;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // pStartDate is passed as both the start and the end of the report period.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, lReportname, lSelection, pStartDate, pStartDate);
        }

        /// <summary>
        /// Returns a tag in its unclassified state, ID -1 and Unspecified, for the caller to
        /// overwrite.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct tag;

            tag.mID = -1;
            tag.mType = debtorType.Unspecified;

            return tag;
        }
    }
}
