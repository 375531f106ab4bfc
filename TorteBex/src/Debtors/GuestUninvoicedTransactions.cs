/*
 * Lists transactions with no debtor account that are not linked to an active invoice, within an
 * effective-date range and for the active venue. It builds one section each for charges, expenses
 * and payments, as selected. Each section is a bold title, a twelve-column header row, one row per
 * transaction from a hand-built SQL query, and then either a totals row or "No Values Returned".
 * The sections stack down one sheet through the shared mRow/mCol cursor. The tax and amount totals
 * gather while rows are written and are cleared when printed, so header, rows and totals must run
 * in that order for each section.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using TorteBex.ReportConverter;
using SBase;
using DatabaseHandlers;
using SdlUtils;
using SdlUtils.Structs;

namespace TorteBex.Debtors
{
    public class GuestUninvoicedTransactions
    {
        #region Fields

        /// <summary>
        /// Sheet shared by all sections; a new one is created on each report call.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        /// <summary>
        /// Running Amount total for the current section, added by UninvoicedTransactions and
        /// printed and cleared by printUninvoicedTotals. It starts at zero only on a new instance.
        /// </summary>
        private decimal mTotalUnInvAmount;
        /// <summary>
        /// Running Tax total, kept the same way as the amount total.
        /// </summary>
        private decimal mTotalUnInvTax;

        #endregion

        #region Methods [Public]

        /// <summary>
        /// Any combination of the three flags may be set. When none is set, only the empty sheet is
        /// converted.
        /// </summary>
        public Report GuestUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            var header = "Uninvoiced Transactions for Guests";
            var replace = new List<string>();
            var lMessages = new List<string>();
            header = "Uninvoiced Transactions for Guests";
            lMessages.Add("This report lists all transactions that have not been invoiced and allocated to any guests  within a selected date range.");
            lMessages.Add("The effective date must fall within the selected period.");
            lMessages.Add("Transactions recorded on a debtor account as well as reservation transactions are listed.All transactions are ordered by the effective date.");
            lMessages.Add("User is given the option to display only charges, only payments or only expenses if not all.");

            mExcelView = new ClosedXML("Uninvoiced Transactions for Guests");
            // The cursor starts at the top-left; each section then moves mRow on past its own
            // rows.
            mRow = 1;
            mCol = 1;

            printUninvoicedTrans(pStartDate, pEndDate, pCharges, pExpenses, pPayments);

            return Converter.ConvertFromExcel(mExcelView, header, lMessages, pStartDate, pEndDate);
        }

        #endregion

        #region Methods [Private]

        /// <summary>
        /// All uninvoiced transactions
        /// </summary>
        private void printUninvoicedTrans(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            // Stays empty and fills the join slot of UninvoicedTransactions, so the query reads
            // from SdTransactions alone.
            string myRelations = "";                             // String containing table joins
            string myWhereStr = "";                             // the account condition
            string mySelect = "";                               // Name of expensetype/ product/ payment
            string myJoinStr = "";
            string myOrderStr = " ORDER BY SdTransactions.DateEffective";

            // Only transactions not recorded on a debtor account
            myWhereStr = " AND SdTransactions.AccountID IS NULL ";


            if (pCharges)
            {
                // Must supply exactly one column ending in ", ", because it is spliced between the
                // Guest column and Comments and becomes column 6 of each result row.
                mySelect = "(SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                myJoinStr = " AND SdTransactions.ProductID IS NOT NULL ";
                printUninvoicedHeader("Charges");

                // The where argument joins the no-debtor-account condition with this section's
                // not-null filter, so only product transactions are listed here.
                if (UninvoicedTransactions(pStartDate, pEndDate, mySelect, myWhereStr + myJoinStr, myRelations, myOrderStr, false))
                {
                    // Totals print only when at least one row was written.
                    printUninvoicedTotals();
                }
                else
                {
                    // Empty section: one message row plus one blank row, the same two-row gap that
                    // printUninvoicedTotals leaves.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            if (pExpenses)
            {
                // Expense type name, which fills the same column 6 slot that the product fills for
                // charges.
                mySelect = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                myJoinStr = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";
                printUninvoicedHeader("Expenses");
                if (UninvoicedTransactions(pStartDate, pEndDate, mySelect, myWhereStr + myJoinStr, myRelations, myOrderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            if (pPayments)
            {
                // Payment type name; the section is limited to rows with a PaymentTypeID.
                mySelect = "(SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                myJoinStr = " AND SdTransactions.PaymentTypeID IS NOT NULL ";
                printUninvoicedHeader("Payments");
                if (UninvoicedTransactions(pStartDate, pEndDate, mySelect, myWhereStr + myJoinStr, myRelations, myOrderStr, false))
                {
                    printUninvoicedTotals();
                }
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Writes the section title in bold on the current row, then the column header row beneath
        /// it. The twelve captions follow the column order of the query in UninvoicedTransactions.
        /// pString is both the title and the caption of column 7. Column formats apply to whole
        /// columns, so every section sets them again to the same values.
        /// </summary>
        private void printUninvoicedHeader(string pString)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pString);

            // Resets all twelve columns to 8-point and left-aligned first. The Tax and Amount
            // calls below come after this loop, so their right alignment wins; swapping the order
            // would left-align them.
            for (int i = 1; i <= 12; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, HorizontalAlignment.Left);
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 8);
            // Format "0" shows the folio number as a plain integer.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 15);
            // "@" is the text format, so names and descriptions are not reinterpreted as numbers
            // or dates.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, pString);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");
            // Leaves the cursor on the first data row at column 1, the position
            // UninvoicedTransactions writes from.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Get uninvoiced transactions
        /// </summary>
        /// <param name="pStartDate">Start Date for Period</param>
        /// <param name="pEndDate">End Date for Period</param>
        /// <param name="pSelectStr">Select Product/ Expensetype/ Paymenttype</param>
        /// <param name="pWhereStr">Where condition str (empty if none)</param>
        /// <param name="pJoinStr">Tables to join (empty if none)</param>
        /// <param name="pOrderStr">Order by statement (empty if none)</param>
        /// <param name="pIsCancelledInv">Identifies whether the record is cancelled or not</param>
        private bool UninvoicedTransactions(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            // Reused for both the tax and the amount of each row.
            decimal valTax = 0;
            List<DBParam> myParameters;
            DBParam myParam;
            // Start row, kept so the method can tell whether any row was written.
            var myRows = mRow;

            // Widens the end to 23:59:59 of the end day, to pair with the inclusive <= in
            // getDateString. With the start truncated to midnight, a one-day range covers 00:00:00
            // to 23:59:59.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Result columns by index are 0 effective date, 1 capture date, 2 reservation, 3
            // arrival, 4 departure, 5 guest, 6 the section's pSelectStr column, 7 comments, 8
            // account name, 9 tax, 10 amount and 11 user. A transaction is left out when it
            // appears in SxInvoiceTransaction with IsCancelled equal to pIsCancelledInv, when it
            // is cancelled, or when it belongs to another venue. Contact and account tables are
            // named through SdlCache.GetSharedTableName.
            var myQuery = "SELECT " +
                    " SdTransactions.DateEffective, " +
                    " SdTransactions.DateCreated, " +
                    " SdTransactions.ReservationID, " +
                    " (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL),  " +
                    " (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL),  " +
                    " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," +
                    pSelectStr +
                    " SdTransactions.Comments, " +
                    " (SELECT  " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, (SdTransactions.Tax1), SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName FROM SdTransactions WITH (NOLOCK) " +
                    pJoinStr +
                    " WHERE SdTransactions.TransactionID NOT IN ( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + " ) AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID
                    +" AND SdTransactions.Cancel_TransactionID IS NULL"+ getDateString() +
                    pWhereStr+
                    pOrderStr;

            try
            {
                myParameters = new List<DBParam>();
                myParam = new DBParam();

                // These parameter names must match the placeholders in the text returned by
                // getDateString.
                myParam.Name = "@StartDate";
                myParam.DBType = DbType.DateTime;
                myParam.Value = pStartDate.Date;
                myParameters.Add(myParam);

                myParam = new DBParam();
                myParam.Name = "@EndDate";
                myParam.DBType = DbType.DateTime;
                myParam.Value = pEndDate;
                myParameters.Add(myParam);

                // Runs the query with the two date parameters and takes its result table.
                var myRsUninvoiced = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(myQuery, myParameters));

                foreach (DataRow myUninvoiced in myRsUninvoiced.Rows)
                {
                    // The row loop reads cells strictly by index, so its order must match the
                    // select list above.
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(myUninvoiced[0]).ToString(""));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(myUninvoiced[1]).ToString(""));
                    // The Folio cell is left blank when there is no positive reservation ID.
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(myUninvoiced[2]) > 0 ? SBase.Utils.SQLObjectGetId(myUninvoiced[2]).ToString() : "");
                    // When the arrival value equals SqlDateTime.MinValue the cell is left empty.
                    // The column still advances, so every later value stays under its own header.
                    if ((SBase.Utils.SQLObjectGetDateTime(myUninvoiced[3]) != SqlDateTime.MinValue))
                    {
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(myUninvoiced[3]).ToString(""));
                    }
                    else
                    {
                        mCol = mCol + 1;
                    }
                    if ((SBase.Utils.SQLObjectGetDateTime(myUninvoiced[4]) != SqlDateTime.MinValue))
                    {
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(myUninvoiced[4]).ToString(""));
                    }
                    else
                    {
                        mCol = mCol + 1;
                    }

                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(myUninvoiced[5]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(myUninvoiced[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(myUninvoiced[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(myUninvoiced[8]).Trim());
                    // Tax (column 9) is written and also added to the section's running tax total.
                    valTax = SBase.Utils.SQLObjectGetDecimal(myUninvoiced[9]);
                    mTotalUnInvTax = mTotalUnInvTax + valTax;
                    mExcelView.setCellValue(mRow, mCol++, valTax);
                    // Amount (column 10) is written and added to the running amount total.
                    valTax = SBase.Utils.SQLObjectGetDecimal(myUninvoiced[10]);
                    mTotalUnInvAmount = mTotalUnInvAmount + valTax;
                    mExcelView.setCellValue(mRow, mCol++, valTax);
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(myUninvoiced[11]).Trim());

                    mRow++;
                    // Back to column 1 for the next row, matching the cursor position the header
                    // left.
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
            // No rows written means false, and the caller then prints "No Values Returned" instead
            // of totals.
            if (myRows == mRow)
            {
                return false;
            }
            return true;
        }

        private string getDateString()
        {
            return " AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";

        }

        /// <summary>
        /// Writes the bold "Totals" row. Tax goes in column 10 and Amount in column 11, under their
        /// headers. The totals are then cleared so the next section starts from zero, and the
        /// cursor ends one blank row lower.
        /// </summary>
        private void printUninvoicedTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mCol = 10;
            // Writes tax, then moves right to the Amount column.
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            // Writing with mRow++ moves the cursor past the totals row; the later mRow++ leaves a
            // blank line before the next section.
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);


            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
            mCol = 1;
            mRow++;
        }

        #endregion
    }
}
