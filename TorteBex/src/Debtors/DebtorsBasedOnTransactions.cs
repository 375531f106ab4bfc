/*
 * Builds a spreadsheet of debtor balances as of the end of a chosen day and converts it into a
 * Report. It writes a bold header row of seven columns, then asks SdhDebtors for the report data
 * up to that day's last second. It adds one row per item whose rounded net is not zero, and each
 * row gets a Balance formula. A bold totals row of SUM formulas closes the sheet. The fields
 * mExcelView, mCol and mRow are a cursor that every call rebuilds from row 1 and column 1, so the
 * order of the writes decides the layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TorteBex.ReportConverter;
using SdlUtils;
using SdlUtils.SdhDebtors;

namespace TorteBex.Debtors
{
    public class DebtorsBasedOnTransactions
    {
        #region Fields

        /// <summary>
        /// Sheet being built; a new instance is created on each report call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current column; each setColWidth(mCol++) and setCellValue(mRow, mCol++) moves one column
        /// to the right.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Current row; row 1 is the header, and data starts at row 2.
        /// </summary>
        private int mRow;

        #endregion

        #region Methods [Public]

        /// <summary>
        /// Printing of Debtors based on transactions
        /// Options: 
        ///             Only ReportDate
        /// </summary>
        /// <param name="pStartDate">Date up to which the debtors situation is calculated</param>
        /// <returns></returns>
        public Report DebtorsBasedOnTransactionsReport(DateTime pStartDate)
        {
            var header = "Debtors Based on Transactions – Including Guest Debtors";
            var replace = new List<string>();

            var lMessages = new List<string>();
            header = "Debtors Based on Transactions – Including Guest Debtors";

            lMessages.Add("Debtors Based on Transactions – Including Guest Debtors");
            lMessages.Add("The outstanding accounts report will show all your company and guest account where there is still an outstanding balance.");
            lMessages.Add("The report looks at transactions and will include transactions not invoiced.");
            lMessages.Add("This report displays outstanding debtor accounts from a selected date");
            lMessages.Add("It is based on transactions recorded on an account that form part of a reservation or recorded directly onto the account.");
            lMessages.Add("The date determines the debtors situation as of the date selected.");
            lMessages.Add("Accounts with outstanding balances are displayed.");
            lMessages.Add("One line per account or folio/account combination.");

            mExcelView = new ClosedXML("Debtors Based on Transactions – Including Guest Debtors");
            mCol = 1;
            mRow = 1;
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mExcelView.setCellValue(mRow, mCol, "Account or Guest Name");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol++, 30);

            mExcelView.setCellValue(mRow, mCol, "Folio");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setCellValue(mRow, mCol, "Charges");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setCellValue(mRow, mCol, "Expenses");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setCellValue(mRow, mCol, "Refunds");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setCellValue(mRow, mCol, "Payments");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setCellValue(mRow, mCol, "Balance");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol++, 20);
            // After seven header cells mCol is 8, one past the Balance column, and that value
            // becomes the end bound of the totals loop.
            mExcelView.setPageOrientation(true);

            var myEndCol = mCol;

            mRow++;

            // Moves to midnight of the following day, whatever time pStartDate carries.
            // Subtracting one second below then gives 23:59:59 of the selected day, so the whole
            // day is included.
            var myDate = pStartDate.Date.AddDays(1);

            var lReport = SdlUtils.SdhDebtors.DebtorsBasedOnTransactions.GetReportData(myDate.AddSeconds(-1)); //Calculated up to last second of date

            var myStartRow = mRow;
            foreach (var lItem in lReport)
            {
                // Skips items whose four amounts net to zero after rounding to cents. For example,
                // amounts that add to 0.004 round to 0.00 and produce no row.
                if (!SdlCache.IsZero(Math.Round(lItem.Charges + lItem.Expenses + lItem.Refunds + lItem.Payments, 2)))
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, lItem.Name);
                    // The Folio cell stays blank when there is no positive ReservationID.
                    mExcelView.setCellValue(mRow, mCol++, lItem.ReservationID > 0 ? lItem.ReservationID.ToString() : "");
                    mExcelView.setCellValue(mRow, mCol++, lItem.Charges);
                    mExcelView.setCellValue(mRow, mCol++, lItem.Expenses);
                    mExcelView.setCellValue(mRow, mCol++, lItem.Refunds);
                    mExcelView.setCellValue(mRow, mCol++, lItem.Payments);
                    // After six increments mCol is 7. The Balance cell gets a live formula summing
                    // column 3 through column 6 (Charges to Payments) of the same row, and mCol is
                    // not advanced.
                    mExcelView.setCellFormula1(mRow, mCol, "=Sum(" + mExcelView.getCellName(mRow, 3) + ":" + mExcelView.getCellName(mRow, mCol - 1) + ")");
                    mRow++;
                }
            }

            // Starts at column 2 so that "Total:" sits under Folio and the sums begin at Charges
            // (column 3).
            mCol = 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Total:");
            // Covers columns 3 to 7, Charges through Balance. Each total is a SUM over the data
            // rows, myStartRow to the last written row, so edits in the sheet still recalculate.
            while (mCol < myEndCol)
            {
                mExcelView.setCellSumFormula(mRow, mCol, myStartRow, mCol, mRow - 1, mCol);
                mCol++;
            }

            // Both date arguments are the generation time, because this report has no period, only
            // a cut-off date.
            return Converter.ConvertFromExcel(mExcelView, header, lMessages, DateTime.Now, DateTime.Now);
        }


        #endregion
    }
}
