/*
 * Builds a report of uninvoiced transactions, in up to three sections: charges, expenses and
 * payments. For each section the caller asks for, it writes a header, queries matching
 * transactions in the date range, writes one row per transaction and then a totals row. All
 * methods share the mRow/mCol cursor on mExcelView and the two running totals. Each writer leaves
 * mRow on the next free row and mCol at 1, so sections stack down the sheet. The sections differ
 * only by one extra named column and one ID filter, and Converter turns the filled sheet into the
 * returned Report.
 */
using ClosedXML;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SdlUtils;
using TorteBex.ReportConverter;
using DatabaseHandlers;
using System.Data;
using System.Data.SqlTypes;
using Structs = SdlUtils.Structs;

namespace TorteBex.Debtors
{
    public class AllUninvoicedTransactions
    {
        /// <summary>
        /// Sheet being built; a new one is created on each report call, so each call starts from an
        /// empty sheet.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor shared by all methods, 1-based; every writer resets it to 1 when it
        /// finishes.
        /// </summary>
        private int mCol = 0;
        /// <summary>
        /// Next row to write, 1-based; each writer leaves it on the first free row below what it
        /// wrote.
        /// </summary>
        private int mRow = 0;
        /// <summary>
        /// Running tax total of the current section: UninvoicedTransactions adds to it per row, and
        /// printUninvoicedTotals writes it and then zeroes it.
        /// </summary>
        private decimal mTotalUnInvTax = 0;
        /// <summary>
        /// Running amount total, kept and reset the same way as mTotalUnInvTax.
        /// </summary>
        private decimal mTotalUnInvAmount = 0;

        /// <summary>
        /// Each Boolean flag adds one section, always in the order charges, expenses, payments.
        /// With all three false the sheet gets no rows, but it is still converted and returned.
        /// </summary>
        public Report AllUninvoicedTransactionsReport(DateTime pStartDate,
                                                      DateTime pEndDate,
                                                      Boolean pCharges,
                                                      Boolean pExpenses,
                                                      Boolean pPayments)
        {

            string title = "";
            List<string> Header = new List<string>();

            title = "All Uninvoiced Transactions";
            Header.Add("All Uninvoiced Transactions");
            Header.Add("This report generates a list of all uninvoiced transactions or any transactions "
             + "that havent been allocated to a company yet, where the effective date of the "
             + "transaction falls between a user specified time period.");
            Header.Add("User is given the option to display charges, expenses or payments, if not all. "
            + "Transactions recorded on a debtor account as well as reservation transactions"
            + " are listed."
            );
            Header.Add("All transactions are sorted in order of the transactions effective date.");

            // A fresh sheet and a cursor at row 1, column 1 are needed because the fields persist
            // across calls on the same instance.
            mExcelView = new ClosedXML("All Uninvoiced Transactions");
            mRow = 1;
            mCol = 1;
            printUninvoicedTrans(pStartDate, pEndDate, pCharges, pExpenses, pPayments);      
          
            // Both dates are passed on with the title and header lines.
            return Converter.ConvertFromExcel(mExcelView, title, Header, pStartDate, pEndDate);
        }


        /// <summary>
        /// Runs up to three sections on the shared cursor. Each section reuses the same base filter
        /// and order and swaps two pieces. subQuery supplies the seventh output column: the
        /// product, expense type or payment type name. specificTransQuery keeps only transactions
        /// that carry that kind of ID.
        /// </summary>
        private void printUninvoicedTrans(DateTime pStartDate, DateTime pEndDate,
            Boolean pCharges, Boolean pExpenses,
            Boolean pPayments)
        {
            string subQuery = "";
            string whereQuery = "";
            string joinQuery = "";
            string orderQuery = "";
            string specificTransQuery = "";

            // Keeps transactions tied to a debtor account or to a reservation; transactions linked
            // to neither are left out of every section.
            whereQuery = " AND (SdTransactions.AccountID IS NOT NULL OR SdTransactions.ReservationID IS NOT NULL) ";
            orderQuery = " ORDER BY SdTransactions.DateEffective";

            if (pCharges)
            {
                // The trailing comma matters. This text is spliced into the select list between
                // Guest and Comments, so it must be exactly one column ending in a comma, or the
                // fixed row[] indexes in UninvoicedTransactions shift.
                subQuery = "(SELECT " +
                        "(SdlProducts.Name + ' - ' + SdlProducts.Description) " +
                        "FROM SdlProducts WITH (NOLOCK) " +
                        "WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS Product, ";

                specificTransQuery = " AND SdTransactions.ProductID IS NOT NULL ";

                printUninvoicedHeader("Charges");
                // With false, only links to non-cancelled invoices exclude a transaction, so one
                // whose invoice was cancelled is listed again as uninvoiced.
                if (UninvoicedTransactions(pStartDate, pEndDate, subQuery, 
                    whereQuery + specificTransQuery, joinQuery, orderQuery, false) == false)
                {
                    // For an empty section it writes a placeholder line plus one blank row and no
                    // totals row. The totals are still zero here, because no row was added to
                    // them.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
                else
                    printUninvoicedTotals();
            }

            // Same flow as the charges section, with the expense type name as the seventh column
            // and a filter on ExpenseTypeID.
            if (pExpenses)
            {
                subQuery = "(SELECT " +
                       "SdlExpenseTypes.Name " +
                       "FROM SdlExpenseTypes WITH (NOLOCK) " +
                       "WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";

                specificTransQuery = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";

                printUninvoicedHeader("Expenses");
                if (UninvoicedTransactions(pStartDate, pEndDate, subQuery,
                    whereQuery + specificTransQuery, joinQuery, orderQuery, false) == false)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
                else
                    printUninvoicedTotals();
            }

            // Same flow again, with the payment type name as the seventh column and a filter on
            // PaymentTypeID.
            if (pPayments)
            {
                subQuery = "(SELECT " +
                      "SdlPaymentTypes.Name " +
                      "FROM SdlPaymentTypes WITH (NOLOCK) " +
                      "WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";

                specificTransQuery = " AND SdTransactions.PaymentTypeID IS NOT NULL ";

                printUninvoicedHeader("Payments");
                if (UninvoicedTransactions(pStartDate, pEndDate, subQuery,
                    whereQuery + specificTransQuery, joinQuery, orderQuery, false) == false)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
                else
                    printUninvoicedTotals();
            }

        }

        /// <summary>
        /// Writes a section's title row and its column-header row, then leaves mRow on the first
        /// data row and mCol at 1. Column formats apply to whole sheet columns, so every later
        /// section reapplies the same settings. Only the seventh header changes, taking the section
        /// name passed in.
        /// </summary>
        private void printUninvoicedHeader(string pString)
        {
            mCol = 1;

            mExcelView.setPageOrientation(true);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pString);

            // Sets a baseline of small, left-aligned text for all 12 report columns; Tax and
            // Amount are switched to right alignment further down.
            for (int i = 1; i <= 12; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, System.Windows.Forms.HorizontalAlignment.Left);
            }
            mExcelView.setRowFontBold(mRow);
            // Registers this row in the sheet's column-headers range; every section adds its own
            // header row.
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColWidth(mCol, 15);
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

            // Tax lands in column 10 and Amount in column 11, the two positions
            // printUninvoicedTotals writes into, so this header order must stay in step with that
            // method.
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
        /// Runs one section query and writes each returned row across 12 columns, starting at mCol
        /// 1, in the header's order. Tax and Amount are added to the running totals as it goes.
        /// Returns true when at least one row was written, which it detects by comparing mRow with
        /// its value on entry.
        /// </summary>
        private Boolean UninvoicedTransactions(DateTime pStartDate,
                                               DateTime pEndDate,
                                               string pSelectStr,
                                               string pWhereStr,
                                               string pJoinStr,
                                               string pOrderStr,
                                               Boolean pIsCancelledInv)
        {
            decimal val = 0;
            int startCnt = mRow;

            // The select order defines row[0] to row[11]: effective date, capture date,
            // reservation ID, arrival, departure, guest, the caller's column, comments, account
            // name, tax, amount and user. Excluded are transactions in SxInvoiceTransaction with
            // the given IsCancelled value, other venues, and rows with a Cancel_TransactionID.
            string query = "SELECT " +
                 " SdTransactions.DateEffective, " +
                 " SdTransactions.DateCreated, " +
                 " SdTransactions.ReservationID, " +
                 " (SELECT DateArrival " +
                 "  FROM SdReservations WITH (NOLOCK) " +
                 "  WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                 "  AND SdTransactions.ReservationID IS NOT NULL),  " +
                 " (SELECT DateDepart " +
                 "  FROM SdReservations WITH (NOLOCK) " +
                 "  WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                 "  AND SdTransactions.ReservationID IS NOT NULL),  " +
                 " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + 
                                SdlCache.GetSharedTableName("SdContacts") + ".Lastname) " +
                 "  FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                 "  WHERE " + SdlCache.GetSharedTableName("SdContacts") +  ".ContactID = (SELECT " +
                                "SdReservations.ContactID " +
                                "FROM SdReservations " +
                                "WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," +
                 pSelectStr +
                 " SdTransactions.Comments, " +
                 " (SELECT  " + SdlCache.GetSharedTableName("SdAccounts") + ".Name " +
                 "  FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " +
                 "  WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                 " (SdTransactions.Tax1), " +
                 " SdTransactions.Amount, " +
                 " (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) " +
                 "  FROM SdUsers " +
                 "  WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName " +
                 "FROM SdTransactions WITH (NOLOCK) " + pJoinStr +
                 "WHERE SdTransactions.TransactionID NOT IN " +
                 "    ( SELECT TransactionID " +
                 "      FROM SxInvoiceTransaction WITH (NOLOCK) " +
                 "      WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + " " +
                 "    ) " +
                 "AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " " +
                 "AND SdTransactions.Cancel_TransactionID IS NULL" +
                 getDateString() + pWhereStr + pOrderStr;

            try
            {
                List<Structs.DBParam> parameters = new List<Structs.DBParam>();
                parameters.Add(new Structs.DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
                // The range covers whole days. The start is the start date at midnight, and the
                // end becomes 23:59:59 on the end date; an end date given at 14:30 becomes
                // 23:59:59 on that same day.
                parameters.Add(new Structs.DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) });

                using (DataTable table = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, parameters)))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[0]).ToString(""));
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[1]).ToString(""));

                        // Folio shows the reservation ID only when it is positive, so account-only
                        // transactions leave it blank.
                        mExcelView.setCellValue(mRow, mCol++, ((SBase.Utils.SQLObjectGetId(row[2]) > 0) ? SBase.Utils.SQLObjectGetId(row[2]).ToString() : ""));

                        // A missing arrival date comes back as SqlDateTime.MinValue. The cell is
                        // then skipped, but mCol still advances so later values stay under their
                        // headers; the departure date below works the same way.
                        if (SBase.Utils.SQLObjectGetDateTime(row[3]) != SqlDateTime.MinValue)
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[3]).ToString(""));
                        else
                            mCol++;

                        if (SBase.Utils.SQLObjectGetDateTime(row[4]) != SqlDateTime.MinValue)
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[4]).ToString(""));
                        else
                            mCol++;

                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[5]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[6]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[7]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[8]).Trim());

                        // Each row's tax and amount feed the section totals before being written.
                        val = SBase.Utils.SQLObjectGetDecimal(row[9]);
                        mTotalUnInvTax = mTotalUnInvTax + val;
                        mExcelView.setCellValue(mRow, mCol++, val);

                        val = SBase.Utils.SQLObjectGetDecimal(row[10]);
                        mTotalUnInvAmount = mTotalUnInvAmount + val;
                        mExcelView.setCellValue(mRow, mCol++, val);

                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[11]).Trim());

                        mRow++;
                        mCol = 1;
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrows with the same message, keeping the original exception as
                // InnerException.
                throw new Exception(e.Message, e);
            }

            // If no rows were written, mRow never moved from startCnt.
            if (startCnt == mRow)
                return false;
            else
                return true;
        }

        private string getDateString()
        {
            return " AND SdTransactions.DateEffective " +
              " >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";
        }

        /// <summary>
        /// Writes a bold Totals row with the tax in column 10 and the amount in column 11, under
        /// their headers. It then zeroes both totals so the next section starts fresh, and leaves
        /// one blank row before that section.
        /// </summary>
        private void printUninvoicedTotals()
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
