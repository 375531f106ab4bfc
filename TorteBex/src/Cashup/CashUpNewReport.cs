using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SBase;
using TorteBex.ReportConverter;

namespace TorteBex.Cashup
{
    /// <summary>
    /// The new cash-up report: a cash-up's sales, expenses and payments (the content the web host loads with
    /// SdlUtils.Cashup.LoadCashUpTransNew), their balance, and the cash control (what the user declared against what the
    /// computer holds). The helper half is CashUpNewReport.Helpers.cs.
    /// </summary>
    public partial class CashUpNewReport
    {
        #region Report

        /// <summary>
        /// The report of cash-up pCashUpID (a consolidated one where pIsConsolidated) of pCashupData; with pGroupLines (the
        /// Excel download) the lines of each part are grouped under their total, so that GetBytes shows them collapsed.
        /// </summary>
        public Report CashupReportNewView(int pUserID, int pCashUpID, bool pIsConsolidated, SdlUtils.Cashup.CashUpContentModel pCashupData, bool pGroupLines)
        {
            try
            {
                // The title goes to the converted report. The sheet itself is named "Cash-up "
                // plus the number.
                string lTitle = (pIsConsolidated ? "Consolidated Cash-up No: " : "Cash-up No: ") + pCashUpID;
                mExcel = new ClosedXML("Cash-up " + pCashUpID);
                mRow = 1;
                mCol = 1;
                // Column 1 holds labels, 2 quantity, 3 amount or user-entered value, and 4
                // computer value.
                mExcel.setColWidth(mCol, 30);
                mExcel.setColWidth(mCol + 1, 10);
                mExcel.setColWidth(mCol + 2, 16);
                mExcel.setColWidth(mCol + 3, 16);
                mExcel.setColAlignment(mCol, HorizontalAlignment.Left);

                // The User line appears only for a single cash-up. A consolidated report starts
                // with Date on row 1.
                if (!pIsConsolidated)
                {
                    mExcel.setCellValue(mRow, mCol, "User:");
                    mExcel.setCellValue(mRow++, mCol + 2, pCashupData.mUserName);
                }
                mExcel.setCellValue(mRow, mCol, "Date:");
                mExcel.setCellFormat(mRow, mCol + 2, "dd/MM/yyyy HH:mm:ss");
                mExcel.setCellValue(mRow++, mCol + 2, pCashupData.mDateCashedUp);
                // Leaves a blank row before the first part.
                mRow++;

                // Balance is the plain sum of the three part totals. For example, totals of 1000,
                // -200 and -800 give 0, so each part's sign comes from its lines.
                decimal lBalance = writeLines("Sales", pCashupData.mSales, pGroupLines);
                lBalance += writeLines("Expenses", pCashupData.mExpenses, pGroupLines);
                lBalance += writeLines("Payments", pCashupData.mPayments, pGroupLines);
                writeAmount("Balance", lBalance, true);
                mRow++;

                writeCashControl(pCashUpID, pIsConsolidated);

                // The cash-up date is passed as both the from and the to date.
                return Converter.ConvertFromExcel(mExcel, lTitle, new List<string>(), pCashupData.mDateCashedUp, pCashupData.mDateCashedUp);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not make the cash-up report", ex);
            }
        }

        #endregion

        #region Parts

        /// <summary>A part: its heading, a row a line (description, quantity, amount) and its total; returns the total.</summary>
        decimal writeLines(string pHeading, List<SdlUtils.Cashup.CashUpLine> pLines, bool pGroupLines)
        {
            mExcel.setRowFontBold(mRow);
            mExcel.setCellValue(mRow, mCol, pHeading);
            mExcel.setCellValue(mRow, mCol + 1, "Qty");
            mExcel.setCellValue(mRow, mCol + 2, "Amount");
            // The heading row is registered as a column-header row, not only made bold.
            mExcel.addRowToColumnHeadersRange(mRow++);

            int lFirstRow = mRow;
            foreach (SdlUtils.Cashup.CashUpLine lLine in pLines)
            {
                mExcel.setCellValue(mRow, mCol, lLine.mDescription);
                mExcel.setCellValue(mRow, mCol + 1, lLine.mQuantity);
                mExcel.setCellFormat(mRow, mCol + 2, mExcel.getCurrencyFormat());
                mExcel.setCellValue(mRow++, mCol + 2, lLine.mAmount);
            }
            // Only the line rows are grouped, never the heading or the total. The total stays
            // visible when the group is collapsed.
            if (pGroupLines)
            {
                mExcel.group(lFirstRow, mRow - 1);
            }
            // The total is taken from the lines themselves. An empty part totals 0.
            decimal lTotal = pLines.Sum(L => L.mAmount);
            writeAmount("Total " + pHeading, lTotal, true);
            // Each part is followed by a blank row.
            mRow++;
            return lTotal;
        }

        /// <summary>
        /// Writes a label in column 1 and a currency amount in column 3, then moves down one row.
        /// </summary>
        void writeAmount(string pName, decimal pAmount, bool pBold)
        {
            if (pBold)
            {
                mExcel.setRowFontBold(mRow);
            }
            mExcel.setCellValue(mRow, mCol, pName);
            mExcel.setCellFormat(mRow, mCol + 2, mExcel.getCurrencyFormat());
            mExcel.setCellValue(mRow++, mCol + 2, pAmount);
        }

        /// <summary>
        /// The cash control: the float, the cash and payouts the user declared against the computer's (of float-controlled
        /// users), short or over, the cash counted and what was closed to accounts and reservations.
        /// </summary>
        void writeCashControl(int pCashUpID, bool pIsConsolidated)
        {
            decimal lUserCash, lUserPayout, lComputerCash, lComputerPayout;
            // User and computer cash and payout come from the helper. They are all 0 when the
            // cash-up has no user-entered payments.
            getComputerUserValues(pCashUpID, pIsConsolidated, out lUserCash, out lUserPayout, out lComputerCash, out lComputerPayout);

            mExcel.setRowFontBold(mRow);
            mExcel.setCellValue(mRow, mCol, "Cash Control");
            mExcel.setCellValue(mRow, mCol + 2, "User Entered");
            mExcel.setCellValue(mRow, mCol + 3, "Computer");
            mExcel.addRowToColumnHeadersRange(mRow++);

            decimal lFloat = getClosedToAmount("Float Amount", pCashUpID, pIsConsolidated);
            // The float row appears only when non-zero. It shows the same already-negated float in
            // both columns, since there is a single source.
            if (!lFloat.IsZero())
            {
                writeUserComputer("Float Amount", lFloat, lFloat);
            }
            writeUserComputer("Cash", lUserCash, lComputerCash);
            writeUserComputer("Payout", lUserPayout, lComputerPayout);
            // Cash on hand is cash plus payout, for each side.
            writeUserComputer("Cash On Hand", lUserCash + lUserPayout, lComputerCash + lComputerPayout);

            // Compares magnitudes, not signed values. For example, user 480 + (-30) = 450 against
            // computer |-500| gives -50, labelled Short.
            decimal lShortOver = Math.Abs(lUserCash + lUserPayout) - Math.Abs(lComputerCash + lComputerPayout);
            if (!lShortOver.IsZero())
            {
                // The difference goes in the user column, with 0 in the computer column.
                writeUserComputer(lShortOver < 0 ? "Short" : "Over", lShortOver, 0);
            }
            // Cash denominations are always written, even when 0, and only in the user column.
            writeUserComputer("Cash Denominations", getCashDenominations(pCashUpID, pIsConsolidated), 0);
            foreach (string lClosedTo in new[] { "Closed to Account", "Closed to Reservation" })
            {
                decimal lAmount = getClosedToAmount(lClosedTo, pCashUpID, pIsConsolidated);
                if (!lAmount.IsZero())
                {
                    // Closed-to amounts exist only on the computer side. A zero amount gets no
                    // row.
                    writeUserComputer(lClosedTo, 0, lAmount);
                }
            }
        }

        /// <summary>
        /// Both value columns are currency-formatted, and the cursor advances one row.
        /// </summary>
        void writeUserComputer(string pName, decimal pUser, decimal pComputer)
        {
            mExcel.setCellValue(mRow, mCol, pName);
            mExcel.setCellFormat(mRow, mCol + 2, mExcel.getCurrencyFormat());
            mExcel.setCellFormat(mRow, mCol + 3, mExcel.getCurrencyFormat());
            mExcel.setCellValue(mRow, mCol + 2, pUser);
            mExcel.setCellValue(mRow++, mCol + 3, pComputer);
        }

        #endregion
    }
}
