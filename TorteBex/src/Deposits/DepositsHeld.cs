/*
 * Builds a "Deposits Held" report by writing deposit transactions for the active venue into a
 * spreadsheet and converting it into a Report object. DepositsHeldReport sets the date window and
 * a new sheet, then calls getAllDepositsHeld, which writes the column headers, the detail rows and
 * a totals row in that order. All of these steps share the sheet and a row/column cursor held in
 * fields, so each step starts writing where the previous one stopped. The detail rows come from
 * one SQL query whose results are ordered by payment type name and then effective date.
 */
using System;
using System.Windows.Forms;
using SdlUtils;
using SdlUtils.Structs;
using System.Data;
using System.Collections.Generic;
using DatabaseHandlers;

namespace TorteBex.Deposits
{
    public class DepositsHeld
    {
        /// <summary>
        /// Sheet that every print method writes into; DepositsHeldReport replaces it on each run,
        /// so the fields below are only meaningful during one run.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by all methods, 1-based, pointing at the next cell to fill; each
        /// method leaves mRow on the first row it has not yet used.
        /// </summary>
        private int mCol, mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Total returned by printDepositTotals for the last run; it is stored but not read
        /// elsewhere in this class.
        /// </summary>
        private decimal mTotalApplied;
        /// <summary>
        /// Running sum of the Amount values written by getDetails; it is reset at the start of
        /// getDetails and again after the totals row is written.
        /// </summary>
        private decimal mTotalDepAmount;
        /// <summary>
        /// Column of the totals cell, matching the tenth header, "Amount", so the total sits under
        /// the amounts it sums.
        /// </summary>
        private int mTotalDepAmountCol = 10;
		
        public Report DepositsHeldReport(DateTime pStartDate)
        {
            mStartDate = pStartDate;
            // A start at midnight on the 15th gives an end of 23:59:59 on the 14th of the next
            // month; any time of day on pStartDate carries into mEndDate.
            mEndDate = mStartDate.AddMonths(1).AddSeconds(-1);

            String lTitle;
            List<String> lDesc = new List<string>();
            lTitle = "Deposits Held";
            lDesc.Add("This report generates a list of all  deposits held.");
            lDesc.Add(" This is where the deposits have already been received for current or future bookings/reservations, from and including the user specified starting date.");
            lDesc.Add("The report includes who paid the deposit, the amount of the deposit as well as the payment type.");
            lDesc.Add("Deposits are arranged in order of payment types & the effective dates.");

            // Creates a new sheet and resets the cursor to the top-left cell before anything is
            // written, so repeated calls do not append to an earlier report.
            mExcelView = new ClosedXML("Deposits Held");
            mCol = 1;
            mRow = 1;

            getAllDepositsHeld();            

            // Formats mStartDate.Date, so the printed time always reads 00:00:00, matching the
            // @StartDate value the query receives.
            List<String> lParams = new List<string> { String.Format("Deposits Held starting and including {0:dd/MM/yyyy HH:mm:ss}", mStartDate.Date) };

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, lTitle, lParams, lDesc, pStartDate, pStartDate, true);

        }
        //------------------------------
        private void getAllDepositsHeld()
        {
            String whereStr = "";

            // The header row must be written first, because it sets the width, format and
            // alignment of every column and advances mRow to the first data row.
            printDepositDetailsHeader();
            // Appended after the fixed WHERE in getDetails: keeps deposits effective on or after
            // the start day and created before mEndDate. The ORDER BY groups rows by payment type
            // name and then by effective date.
            whereStr = " AND SdTransactions.DateEffective >= @StartDate " +
                    "AND SdTransactions.DateCreated < @EndDate " +
                    "ORDER BY SdlPaymentTypes.Name, SdTransactions.DateEffective";

            getDepositDetails(mStartDate, mStartDate, "", whereStr);

            // Writes the totals row directly under the last detail row.
            mTotalApplied = printDepositTotals();

            // printDepositTotals has already moved past the totals row, so this leaves one blank
            // row after it and returns the column to 1.
            mRow++;
            mCol = 1;
        }

        //------------------------------
        private void printDepositDetailsHeader()
        {
            mExcelView.setPageOrientation(true);

            // Font size 8 is set only on columns 1 to 10, although the header writes fourteen
            // columns.
            for (int i = 1; i <= 10; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.addRowToColumnHeadersRange(mRow);

            // Each header block sets the width, format and alignment for its column and then
            // writes the title with mCol++, so the order of these blocks fixes the column numbers
            // the detail rows rely on. "@" is the Excel text format.
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 16);
            // Amount and the two fee columns use the sheet's currency format and right alignment.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reservation Status");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Cancellation Fee");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            // The last header also moves mRow down, leaving the cursor on the first data row.
            mExcelView.setCellValue(mRow++, mCol++, "Refund Amount");
        }

        //------------------------------
        private void getDepositDetails(DateTime pStartDate, DateTime pEndDate, String pJoinStr, String pWhereStr)
        {
            // Passes today as a third date but with the flag false, so no @ThirdDate parameter is
            // added.
            getDetails(pStartDate, pEndDate, DateTime.Today, pJoinStr, pWhereStr, false);
        }

        //------------------------------
        private void getDetails(DateTime pStartDate, DateTime pEndDate, DateTime pThirdDate, String pJoinStr, String pWhereStr, bool pHasThirdDate)
        {
            // Clears the running total so the amount summed here covers only the rows this call
            // writes.
            mTotalDepAmount = 0;
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            try
            {
                // The query returns 16 columns by position, which the loop reads by index: 0
                // ReservationID, 1 DateCreated, 2 BankDate, 3 DateEffective, 4 account name, 5
                // Comments, 6 Amount, 7 user name, 8 arrival, 9 departure, 10 ContactID, 11
                // IsActive, 12 Cancel_UserID, 13 and 14 two ratios, 15 ReservationStatusID. Each
                // ratio divides a reservation's sum of matching transactions by its sum of
                // negative payments whose effective day is later than their created day; the
                // DATEADD/DATEDIFF pair truncates both dates to midnight. Adding or reordering
                // columns shifts every index used below.
                String strSql =
                    "SELECT  SdTransactions.ReservationID, SdTransactions.DateCreated, SdTransactions.BankDate, SdTransactions.DateEffective" +
                    ", (SELECT " + SdlCache.GetSharedTableName("SdAccounts") +
                    ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") +
                    " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") +
                    ".AccountID = SdTransactions.AccountID) AS AccountName" +
                    ", SdTransactions.Comments, SdTransactions.Amount" +
                    ", (SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName" +
                    ", (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                    ", (SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                    ", (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                    ", (SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID)" +
                    ", (SELECT Cancel_UserID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID AND Cancel_UserID IS NOT NULL)" +
                    ", ((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK)" +
                    " WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ProductID = " + 3.ToString() + ")" +
                    "/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK)" +
                    " WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0" +
                    " AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0)))" +
                    ", ((SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK)" +
                    " WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.ExpenseTypeID IN" +
                    " (SELECT ExpenseTypeID FROM SdlExpenseTypes WHERE ShowRefund= " +
                    DatabaseHandler.SQLBoolean(true) +
                    "))/(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK)" +
                    " WHERE t.ReservationID=SdTransactions.ReservationID AND Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0" +
                    " AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0)))" +
                    ", (SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) " +
                    "FROM SdTransactions WITH (NOLOCK) " +
                    "INNER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdTransactions.PaymentTypeID = SdlPaymentTypes.PaymentTypeID " + pJoinStr
                    + " WHERE " + SdlCache.GetIsDepositString("SdTransactions") +
                    " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                    " AND SdTransactions.ReservationID IS NOT NULL  " + pWhereStr;

                // @StartDate is the start date without its time, while @EndDate comes from the
                // mEndDate field.
                List<DBParam> parameters = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                parameters.Add(param);
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate;
                parameters.Add(param);
                if (pHasThirdDate)
                {
                    param.Name = "@ThirdDate";
                    param.DBType = DbType.DateTime;
                    param.Value = pThirdDate;
                    parameters.Add(param);
                }

                // Runs the query with the collected parameters and takes the table of result rows.
                DataTable lDT = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSql, parameters));
                {
                    mCol = 1;
                    decimal lRentAmount = 0, lCANRate = 0, lCancellationFee = 0;
                    foreach (DataRow lDR in lDT.Rows)
                    {
                        // A positive reservation id is written under Folio; otherwise the cell
                        // stays empty, but mCol still advances so the later values stay under
                        // their headers.
                        if (SBase.Utils.SQLObjectGetId(lDR[0]) > 0)
                        {
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(lDR[0]));
                        }
                        else
                        {
                            mCol++;
                        }

                        // Index 14 is the ratio for expense types with ShowRefund set, and index
                        // 13 is the ratio for product 3. Each is later multiplied by this row's
                        // Amount: with a product 3 sum of 50 and qualifying payments of -200, the
                        // ratio is -0.25, and a row Amount of -100 gives 25 under Cancellation
                        // Fee.
                        lCANRate = SBase.Utils.SQLObjectGetDecimal(lDR[14]);
                        lCancellationFee = SBase.Utils.SQLObjectGetDecimal(lDR[13]);
                        lRentAmount = SBase.Utils.SQLObjectGetDecimal(lDR[6]);
                        // The three dates are written as text produced by DateTime.ToString, so
                        // the value placed in the cell follows the current culture's date format.
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lDR[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lDR[2]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lDR[3]).ToString());
                        // A row without an account name gets "Guest" in the Company column.
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lDR[4]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(lDR[4]).Trim());

                        // Without a reservation id, the Guest, Arrival and Departure columns are
                        // skipped so that columns 9 onward stay aligned.
                        if (SBase.Utils.SQLObjectGetId(lDR[0]) <= 0)
                        {
                            mCol++;
                            mCol++;
                            mCol++;
                        }
                        else
                        {
                            SdhReservation lRes = new SdhReservation(SBase.Utils.SQLObjectGetId(lDR[0]));
                            // The guest name is looked up from the reservation's ContactID (index
                            // 10); arrival and departure come from indexes 8 and 9.
                            mExcelView.setCellValue(mRow, mCol++, SdlContact.GetTitleSurname(SBase.Utils.SQLObjectGetId(lDR[10])));
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lDR[8]).Date.ToString());
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lDR[9]).Date.ToString());
                        }
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lDR[5]).Trim());

                        // The same Amount is both added to the running total and written to column
                        // 10, which keeps the totals row equal to the sum of the shown amounts.
                        mTotalDepAmount += SBase.Utils.SQLObjectGetDecimal(lDR[6]);
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDecimal(lDR[6]));
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lDR[7]).Trim());
                        
                        // A reservation whose IsActive is false is shown as "Cancelled" with its
                        // fee and refund amounts in columns 13 and 14. Otherwise the status
                        // description fills column 12, and the two fee columns are left empty.
                        if (!SBase.Utils.SQLGetObjectBoolean(lDR[11]))
                        {
                            mExcelView.setCellValue(mRow, mCol++, "Cancelled");
                            mExcelView.setCellValue(mRow, mCol++, (lRentAmount * lCancellationFee).ToString());
                            // Each branch advances mRow in its last write, so every result row
                            // moves the cursor down exactly once.
                            mExcelView.setCellValue(mRow++, mCol++, (lRentAmount * lCANRate).ToString());
                        }
                        else
                        {
                            // Index 15 holds ReservationStatusID, which is turned into its
                            // description through the cache.
                            mExcelView.setCellValue(mRow++, mCol++, SdlCache.GetReservationStatus(SBase.Utils.SQLObjectGetId(lDR[15])).Description);
                        }
                        // Returns to the first column for the next result row.
                        mCol = 1;
                    }
                }
            }
            catch (Exception lE)
            {
                // Rethrows with the same message and keeps the caught exception as the inner
                // exception, so its stack trace is not lost.
                throw new Exception(lE.Message, lE);
            }
        }

        //------------------------------
        private decimal printDepositTotals()
        {
            // Must run right after getDetails, while mTotalDepAmount still holds that call's sum.
            // It writes "Total" in column 1 and the sum in column 10 on a bold row, then moves
            // down a row.
            decimal lTotalApplied;

            lTotalApplied = mTotalDepAmount;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow++, mTotalDepAmountCol, mTotalDepAmount);

            // Clears the running total after printing, so a second call would write zero unless
            // getDetails runs again first.
            mTotalDepAmount = 0;

            return lTotalApplied;
        }
    }
}
