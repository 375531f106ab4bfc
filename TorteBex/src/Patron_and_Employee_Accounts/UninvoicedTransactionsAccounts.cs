/*
 * Builds a spreadsheet of patron and employee account transactions that have no matching invoice
 * link, then converts it into a Report. UninvoicedTransactionsAccountsReport stores the period and
 * the three section flags in fields. printUninvoicedTrans then writes up to three sections in
 * order: Charges, Expenses, Payments. For each section, printUninvoicedHeader writes the headings,
 * UninvoicedTransactions runs one query and writes its rows while summing tax and amount, and
 * printUninvoicedTotals prints and resets those sums. mRow and mCol are shared cursors that every
 * step advances, leaving them at column 1 of the next free row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Windows.Forms;
using DatabaseHandlers;
using TorteBex.ReportConverter;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class UninvoicedTransactionsAccounts
    {
        /// <summary>
        /// Recreated on every report call, so each call starts a new workbook.
        /// </summary>
        ClosedXML mExcelView;

        int mCol, mRow;

        DateTime mStartDate, mEndDate;

        bool mCharges, mExpenses, mPayments;

        /// <summary>
        /// Running totals for the current section. They grow with each written row and go back to
        /// zero only when printUninvoicedTotals prints them.
        /// </summary>
        decimal mTotalUnInvAmount, mTotalUnInvTax;

        /// <summary>
        /// Dates and flags are kept in fields because printUninvoicedTrans reads them instead of
        /// taking parameters. With all three flags false, no section is written and the sheet goes
        /// to the converter empty.
        /// </summary>
        public Report UninvoicedTransactionsAccountsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mCharges = pCharges;
            mExpenses = pExpenses;
            mPayments = pPayments;

            string mSubTitle;
            List<string> mPrefaceRows = new List<string>();

            mSubTitle = "Uninvoiced Transactions";
            mPrefaceRows.Add("This report generates a list of all uninvoiced Transactions that are linked to either patron or employee accounts");

            mExcelView = new ClosedXML("Uninvoiced Transactions");
            mCol = 1;
            mRow = 1;

            printUninvoicedTrans();
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mSubTitle, mPrefaceRows, pStartDate, pEndDate);
        }

        /// <summary>
        /// The three sections share the account filter, the join and the ordering. They differ only
        /// in the extra select column and in the not-null condition that picks transactions of that
        /// kind; for example, a row with ExpenseTypeID set appears under Expenses. The extra select
        /// must supply exactly one column and end with a comma, because it sits between Guest and
        /// Comments and the row reader relies on fixed column positions.
        /// </summary>
        void printUninvoicedTrans()
        {

            string select = "", where = "", join = "", order = "";

            string where1;

            where = " AND SdTransactions.AccountID IS NOT NULL  AND ( " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + (int)SdlUtils.EnumHandler.SdlAccountTypes.PATRON_ACCOUNT + " OR " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID =" + (int)SdlUtils.EnumHandler.SdlAccountTypes.EMPLOYEE_ACCOUNT + " ) ";
            // The account-type condition in where names the SdAccounts table brought in by this
            // join, so the two strings must be used together. Although this is a left join, the
            // account-type test keeps only rows whose account is a patron or employee account.
            join = " LEFT OUTER JOIN " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + " (NOLOCK) ON " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID  = SdTransactions.AccountID  LEFT OUTER JOIN SdlAccountTypes (NOLOCK) ON " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            order = " ORDER BY " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".Name";

            if (mCharges)
            {
                select = "(SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                where1 = " AND SdTransactions.ProductID IS NOT NULL ";

                printUninvoicedHeader("Charges");

                if (UninvoicedTransactions(mStartDate, mEndDate, select, where + where1, join, order, false))
                {
                    printUninvoicedTotals();
                }
                else
                {
                    // With no rows, the message takes the first data row, and the two increments
                    // leave one blank row before the next section. No totals row is written.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            if (mExpenses)
            {
                select = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                where1 = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";

                printUninvoicedHeader("Expenses");
                
                if (UninvoicedTransactions(mStartDate, mEndDate, select, where + where1, join, order, false))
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

            if (mPayments)
            {
                select = "(SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                where1 = " AND SdTransactions.PaymentTypeID IS NOT NULL ";

                printUninvoicedHeader("Payments");
                
                if (UninvoicedTransactions(mStartDate, mEndDate, select, where + where1, join, order, false))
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
        /// Writes the bold section title on the current row, then a bold header row that is
        /// registered as the column-header range. Columns 1 to 12 first get font size 8 and left
        /// alignment, and then each column gets its own width and format. Tax and Amount switch to
        /// right alignment and the currency format. The seventh heading repeats the section name,
        /// labelling the column filled by the section's extra select. On return, mRow is on the
        /// first data row and mCol is 1.
        /// </summary>
        void printUninvoicedHeader(string pString)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow++, mCol, pString);

            for (int i = 1; i <= 12; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, HorizontalAlignment.Left);
            }

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 8);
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

            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Returns true when at least one row was written, judged by whether mRow moved from where
        /// it started. Only rows whose transaction ID is absent from SxInvoiceTransaction entries
        /// with the given IsCancelled value are kept; this report always passes false. The query
        /// also limits rows to the active venue, to transactions without a Cancel_TransactionID,
        /// and to the date range.
        /// </summary>
        bool UninvoicedTransactions(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            decimal mDecValue = 0;
            int mStartingRow = mRow;
            string mSelectStr;
            string mDateString = getDateString();

            // Stretches the end to the last second of its day so the whole final day is included:
            // an end at 14:00 on any day becomes 23:59:59 on that day. The start is cut to
            // midnight when it is bound below.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            mSelectStr = "SELECT " +
                        " SdTransactions.DateEffective, " +
                        " SdTransactions.DateCreated, " +
                        " SdTransactions.ReservationID, " +
                        " (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " +
                        " (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " +
                        " (SELECT (" + SdlUtils.SdlCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + SdlUtils.SdlCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + SdlUtils.SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlUtils.SdlCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," +
                        pSelectStr +
                        " SdTransactions.Comments, " +
                        " (SELECT  " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                        " (SdTransactions.Tax1), " +
                        " SdTransactions.Amount, " +
                        " (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName " +
                        "FROM SdTransactions WITH (NOLOCK) " +
                        pJoinStr +
                        " WHERE " +
                        "SdTransactions.TransactionID NOT IN ( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + " ) " +
                        "AND SdTransactions.VenueID = " + SdlUtils.SdlCache.ActiveVenue.VenueID +
                        " AND SdTransactions.Cancel_TransactionID IS NULL" +
                        mDateString +
                        pWhereStr +
                        pOrderStr;

            try
            {
                List<SdlUtils.Structs.DBParam> mDBParams = new List<SdlUtils.Structs.DBParam>(24);
                mDBParams.Add(new SdlUtils.Structs.DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
                mDBParams.Add(new SdlUtils.Structs.DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

                // Reads the columns by position: 0 effective, 1 created, 2 reservation, 3 arrival,
                // 4 departure, 5 guest, 6 section column, 7 comments, 8 account name, 9 tax, 10
                // amount, 11 user. These match the twelve header columns.
                foreach (DataRow Row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(mSelectStr, mDBParams)).Rows)
                {
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(Row[0]).ToString(""));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(Row[1]).ToString(""));
                    // A reservation ID of zero or less leaves the Folio cell empty.
                    mExcelView.setCellValue(mRow, mCol++, ((SBase.Utils.SQLObjectGetId(Row[2]) > 0) ? SBase.Utils.SQLObjectGetId(Row[2]).ToString() : ""));

                    // The code treats SqlDateTime.MinValue as no date: the cell is skipped, but
                    // mCol still advances so later values stay in their columns. The comparison
                    // yields a SqlBoolean, which IsTrue turns into a bool.
                    if ((SBase.Utils.SQLObjectGetDateTime(Row[3]) != SqlDateTime.MinValue).IsTrue)
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(Row[3]).ToString(""));
                    else
                        mCol++;

                    if ((SBase.Utils.SQLObjectGetDateTime(Row[4]) != SqlDateTime.MinValue).IsTrue)
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(Row[4]).ToString(""));
                    else
                        mCol++;

                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[5]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[8]).Trim());

                    // Tax lands in column 10 and Amount in column 11, the same columns that
                    // printUninvoicedTotals writes to.
                    mDecValue = SBase.Utils.SQLObjectGetDecimal(Row[9]);
                    mTotalUnInvTax = mTotalUnInvTax + mDecValue;
                    mExcelView.setCellValue(mRow, mCol++, mDecValue);

                    mDecValue = SBase.Utils.SQLObjectGetDecimal(Row[10]);
                    mTotalUnInvAmount = mTotalUnInvAmount + mDecValue;
                    mExcelView.setCellValue(mRow, mCol++, mDecValue);

                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[11]).Trim());

                    mRow++;
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                // The error is wrapped and rethrown with its message, so it leaves the report
                // call; cells already written are not removed.
                throw new Exception(ex.Message, ex);
            }
            if (mStartingRow == mRow)
                return false;

            return true;
        }

        /// <summary>
        /// The parameter names here must match those added to mDBParams. Both bounds on
        /// DateEffective are inclusive.
        /// </summary>
        string getDateString()
        {
            return " AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";
        }

        /// <summary>
        /// Writes Totals in column 1 and the two sums in columns 10 and 11 on one bold row, then
        /// clears the sums and skips a blank row. For example, rows with amounts 100 and 50 print
        /// 150, and the next section starts again from 0.
        /// </summary>
        void printUninvoicedTotals()
        {
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");

            mCol = 10;
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);

            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;

            mCol = 1;
            mRow++;
        }
    }
}
