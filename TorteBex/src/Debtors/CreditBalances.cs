/*
 * Builds a Credit Balances report from the debtor ageing analysis. The sheet has a header row
 * (name, four ageing buckets, current and total due), then one row per debtor whose balance is
 * negative as of the given date. The debtor rows are sorted and followed by an unlabelled bold
 * totals row. The totals sum only the debtors that were written.
 */
using System;
using System.Collections.Generic;
using ClosedXML;
using System.Windows.Forms;
using System.Windows;
using SdlUtils;
using TorteBex.ReportConverter;
using Structs = SdlUtils.Structs;

namespace TorteBex.Debtors
{
    public class CreditBalances
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, 1-based; it sits at 8 after the header row and is reset to 1 for each
        /// debtor row.
        /// </summary>
        private int col;
        /// <summary>
        /// Next row to write, 1-based.
        /// </summary>
        private int mRow;
        private decimal mTotalUnInvTax = 0;
        private decimal mTotalUnInvAmount = 0;

        /// <summary>
        /// pStartDate is passed to the ageing analysis and used as both ends of the report's date
        /// range.
        /// </summary>
        public Report CreditBalancesReport(DateTime pStartDate)
        {
            string title = "";
            List<string> Header = new List<string>();

            title = "Credit Balances";
            Header.Add("Credit Balances");
            Header.Add("This report generates a list of all debtors accounts that are currently in credit and where " +
                       "refunds are due to those debtors up to the user specified date.");

            mExcelView = new ClosedXML("Credit Balances");

            mRow = 1;
            col = 1;
            // Registers row 1 in the sheet's column-headers range.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, HorizontalAlignment.Left);
            mExcelView.setColWidth(col, 25);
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

            // Leaves one blank row after the header, so data starts on row 3; pStartCnt records
            // that first data row for the sort.
            int pStartCnt = ++mRow;

            decimal Total_Current = 0;
            decimal Total_30Days = 0;
            decimal Total_60Days = 0;
            decimal Total_90Days = 0;
            decimal Total_120Days = 0;
            decimal Total_Balance = 0;

            Boolean LineCreated = false;
            List<Structs.DebtorAgeing> result = SdlUtils.SdhDebtor.GetDebtorAgeingAnalysis(true, pStartDate, false, false, true, false);
            for (int i = 0; i < result.Count; i++)
            {
                LineCreated = false;
                Structs.DebtorAgeing debtor = result[i];

                // A debtor is listed only when its balance is both non-zero by IsZero and below
                // zero. A slightly negative balance that IsZero treats as zero is skipped.
                if (SdlUtils.SdlCache.IsZero(debtor.balance) == false)
                {
                    if (debtor.balance < 0)
                        LineCreated = true;
                }

                if (LineCreated)
                {
                    tagStruct tagStruct = initTag();

                    if (debtor.accountID > 0)
                    {
                        tagStruct.mID = debtor.accountID;
                        tagStruct.mType = debtorType.Debtor;
                    }
                    else
                    {
                        tagStruct.mID = debtor.reservationID;
                        tagStruct.mType = debtorType.GuestDebtor;
                    }

                    Total_Current = Total_Current + debtor.current;
                    Total_30Days = Total_30Days + debtor.days30;
                    Total_60Days = Total_60Days + debtor.days60;
                    Total_90Days = Total_90Days + debtor.days90;
                    Total_120Days = Total_120Days + debtor.days120;
                    Total_Balance = Total_Balance + debtor.balance;

                    col = 1;

                    // A reservation-only debtor gets its reservation ID appended to the name; with
                    // reservation 57 the cell reads the name followed by "(57)".
                    if ((debtor.reservationID > 0) && (debtor.accountID <= 0))
                        mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim() + " (" + debtor.reservationID.ToString() + ")");
                    else
                        mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim());

                    mExcelView.setRowFontSize(mRow, 10);

                    // The buckets are written oldest first, matching the header order: 120, 90, 60
                    // and 30 days, then current, then the total balance.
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
                    mRow++;
                }
            }

           // Sorts only the debtor rows, from pStartCnt to the last written row across columns 1
           // to 7. The totals row is written after the sort, so it stays at the bottom.
           int i2 = mRow - 1;
            mExcelView.Sort(pStartCnt, 1, i2, (col - 1), 1, true);

            // The totals row sits directly after the last debtor row with no label; from column 2
            // on it mirrors the per-debtor layout.
            col = 2;
            mExcelView.setCellValue(mRow, col, Total_120Days);

            col++;
            mExcelView.setCellValue(mRow, col, Total_90Days);

            col++;
            mExcelView.setCellValue(mRow, col, Total_60Days);

            col++;
            mExcelView.setCellValue(mRow, col, Total_30Days);

            col++;
            mExcelView.setCellValue(mRow, col, Total_Current);

            col++;
            mExcelView.setCellValue(mRow, col, Total_Balance);

            col++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
          
            // The same date is given as both start and end.
            return Converter.ConvertFromExcel(mExcelView, title, Header, pStartDate, pStartDate);
        }
      
        private enum debtorType {  Unspecified, Debtor, GuestDebtor };

        private struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        private tagStruct initTag()
        {
            tagStruct tag;

            tag.mID = -1;
            tag.mType = debtorType.Unspecified;

            return tag;
        }
    }
}
