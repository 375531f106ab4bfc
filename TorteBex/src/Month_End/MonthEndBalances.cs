/*
 * Builds a month-end balance spreadsheet over a range of month-ends and converts it into a Report.
 * GetMonthEndBalanceReport maps the from and to dates to month-end IDs. generateReport then fills
 * the shared ClosedXML sheet through the mRow cursor: an opening balance, then three queries that
 * sum transactions by category (casual sales, each reservation without an account, and each
 * account), then a totals row. Last, it writes the closing balance and debtors position back into
 * rows it reserved earlier. The category filters come from SdlPastelExport's SQL builders, so the
 * figures follow the export's selection rules.
 */
using System;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TorteBex.Month_End
{
    public class MonthEndBalances
    {
        /// <summary>
        /// Sheet written by generateReport and handed to the converter. A new one is created on
        /// each GetMonthEndBalanceReport call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Row cursor shared by every write in generateReport. Only its initializer sets it to 1,
        /// and the fixed layout of rows 1 to 6 depends on that starting value.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Used only for the title and the converter's date range. The queries themselves work on
        /// month-end IDs.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        public Report GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Month-end Balance");

            // -1 stands for "no month-end found". getMonthEndID returns it unchanged when no row
            // matches.
            int lMonthEndID = -1;
            int lMonthEndToID = -1;
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            List<string> lHints = new List<string>() { 
                "This report produces an outstanding balance per company account between the “from” and “to” months selected (both months inclusive).",
                "This is done by adding all transactions (i.e. sales, expenses, levies and payments) for all reservations and any other transactions for each company together.",
                "For guest accounts each one is displayed separately.Only transactions that have accrued on a month-end will be taken into account.",
                "The opening balance displayed in this report is the “From” month opening balance as displayed on your month-end screen.",
                "The Closing Balance is the Opening balance less that total of all transactions for the period selected.The debtors position is the difference between your opening and closing balance for the period selected."
            };

            List<string> lTitles = new List<string>() { 
                string.Format("Month-end Balance for Months ({0:MMMM yyyy} to {1:MMMM yyyy})", mStartDate, mEndDate)
            };

            // Both ends resolve to the month-end whose date is the last second of that month, so
            // any day inside a month selects that month.
            lMonthEndID = getMonthEndID(pStartDate);
            lMonthEndToID = getMonthEndID(pEndDate);

            // A reversed range skips generateReport and gives a report with an empty sheet. If
            // neither month is found, both IDs are -1 and the report runs over MonthEndID -1 to
            // -1. If only the start is missing, the range starts at -1 and the opening balance
            // comes out as 0.
            if (lMonthEndToID >= lMonthEndID)
            {
                generateReport(lMonthEndID, lMonthEndToID);
            }

            // The sheet is converted even when generateReport was skipped.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Month-end Balance", lTitles, lHints, mStartDate, mEndDate, true);
        }

        private int getMonthEndID(DateTime pMonthEndDate)
        {
            int lMonthEndID = -1;

            try
            {
                // Worked example: any day in March becomes 1 March, then 1 April, then 31 March
                // 23:59:59. MonthEndDate must equal that value exactly, so a month-end stored with
                // any other time of day is not found.
                DateTime lMonthEndDateCompare = new DateTime(pMonthEndDate.Year, pMonthEndDate.Month, 1);

                lMonthEndDateCompare = lMonthEndDateCompare.AddMonths(1);
                lMonthEndDateCompare = lMonthEndDateCompare.AddSeconds(-1);

                string lSql = @"SELECT MonthEndID FROM SdlMonthEnds WHERE MonthEndDate=@testDate";
                List<DBParam> lParams = new List<DBParam>();
                DBParam lParam = new DBParam();
                //dates
                lParam.Name = "@testDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = lMonthEndDateCompare;
                lParams.Add(lParam);

                // If several month-ends share that date, the loop keeps the ID from the last row
                // returned.
                DataTable lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lParams));
                foreach (DataRow lRow in lData.Rows)
                {
                    lMonthEndID = Utils.SQLObjectGetId(lRow[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end ID", ex);
            }

            return lMonthEndID;
        }

        private decimal getOpeningBalance(int pMonthEndID)
        {
            decimal lBalance = 0;

            try
            {
                // IDs of 0 or below, including the -1 "not found" value, give a zero opening
                // balance without running a query.
                if (pMonthEndID <= 0) return lBalance;

                DataTable lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT OpenBalance FROM SdlMonthEnds (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), ""));
                if (lData.Rows.Count > 0)
                {
                    // Only the first row is read. The value is the OpenBalance stored on the from
                    // month-end, not a figure recomputed from transactions.
                    lBalance = Utils.SQLObjectGetDecimal(lData.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get opening balance", ex);
            }

            return lBalance;
        }

        /// <summary>
        /// Writes the whole sheet for month-ends pMonthEndID through pMonthEndToID inclusive. Any
        /// failure after the opening balance lookup is rethrown as "Could not load the data", with
        /// the original as the inner exception.
        /// </summary>
        private void generateReport(int pMonthEndID, int pMonthEndToID)
        {
            decimal lOpeningBalance = 0;

            int lRowBalance = 0;
            int lRowClosing = 0;

            lOpeningBalance = getOpeningBalance(pMonthEndID);

            // Row 1 holds only an apostrophe. With mRow starting at 1, the opening balance then
            // lands on row 2.
            mExcelView.setCellValue(mRow, 1, "'");
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Opening Balance");
            mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 2, lOpeningBalance);
            mRow++;

            // Rows 3 and 4 are reserved for Closing Balance and Debtors Position, which need the
            // grand total and are filled only after all three queries. Row 5 stays blank and the
            // header goes on row 6, so the first data row is row 7.
            lRowBalance = mRow++;
            lRowClosing = mRow++;
            mRow++;

            //set column widths
            mExcelView.setColWidth(1, 22);
            mExcelView.setColWidth(2, 12);
            mExcelView.setColWidth(3, 20);
            mExcelView.setColWidth(4, 12);

            mExcelView.setColWidth(5, 12);
            mExcelView.setColWidth(6, 15);

            mExcelView.setColWidth(7, 15);
            mExcelView.setColWidth(8, 15);
            mExcelView.setColWidth(9, 15);
            mExcelView.setColWidth(10, 15);
            mExcelView.setColWidth(11, 15);
            mExcelView.setColWidth(12, 15);

            //make it easier to see
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 24);
            mExcelView.setRowWrapText(mRow);

            // Columns 1 to 6 hold names, IDs, text dates and group, and are left-aligned. Columns
            // 7 to 12 hold amounts and are right-aligned.
            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Left);

            mExcelView.setColAlignment(3, HorizontalAlignment.Left);
            mExcelView.setColAlignment(4, HorizontalAlignment.Left);

            mExcelView.setColAlignment(5, HorizontalAlignment.Left);
            mExcelView.setColAlignment(6, HorizontalAlignment.Left);

            mExcelView.setColAlignment(7, HorizontalAlignment.Right);
            mExcelView.setColAlignment(8, HorizontalAlignment.Right);
            mExcelView.setColAlignment(9, HorizontalAlignment.Right);
            mExcelView.setColAlignment(10, HorizontalAlignment.Right);
            mExcelView.setColAlignment(11, HorizontalAlignment.Right);
            mExcelView.setColAlignment(12, HorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, 1, "Company");
            mExcelView.setCellValue(mRow, 2, "Folio");

            mExcelView.setCellValue(mRow, 3, "Guest");
            mExcelView.setCellValue(mRow, 4, "Arrival Date");

            mExcelView.setCellValue(mRow, 5, "Departure Date");
            mExcelView.setCellValue(mRow, 6, "Group");

            mExcelView.setCellValue(mRow, 7, "Charges (Sales)");
            mExcelView.setCellValue(mRow, 8, "Levies");

            mExcelView.setCellValue(mRow, 9, "Expenses (COS)");
            mExcelView.setCellValue(mRow, 10, "Payments (Receipts)");

            mExcelView.setCellValue(mRow, 11, "Reversals");
            mExcelView.setCellValue(mRow, 12, "Balance");

            //dates
            mExcelView.setColFormat(4, "dd/MM/yyyy");
            mExcelView.setColFormat(5, "dd/MM/yyyy");

            //decimals
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(9, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(10, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(11, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(12, mExcelView.getCurrencyFormat());

            // These per-row values are shared by all three loops. Each loop overwrites every one
            // it uses before writing, so no value carries over from an earlier row.
            int lReservationID;
            string lGuestName;
            DateTime lArrivalDate;
            DateTime lDepartureDate;
            string lGroupName;

            decimal lSaleAmount;
            decimal lLevyAmount;
            decimal lExpnseAmount;
            decimal lPaymentAmount;
            decimal lReversalAmount;

            // lSaleTotal is the grand total of all five categories across every row and feeds both
            // the Total row and the closing balance. The other *Total variables are per-column
            // totals for the Total row.
            decimal lSaleTotal = 0;
            decimal lSaleAmountTotal = 0;
            decimal lLevyAmountTotal = 0;
            decimal lExpenseAmountTotal = 0;
            decimal lPaymentAmountTotal = 0;
            decimal lReversalAmountTotal = 0;

            try
            {
                // First query: casual sales, meaning transactions with neither AccountID nor
                // ReservationID. Each column is a scalar subquery built from SdlPastelExport's
                // WHERE text for that category, with the table name swapped for the alias so the
                // appended AND conditions match it. That text sits right after the alias and is
                // followed by AND. For reversals, only "SdTransactions." prefixes are swapped.
                // Grouping by two NULL columns folds all matching rows into one group, so at most
                // one row comes back.
                DataTable lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(@" SELECT 
                (SELECT TOP 1 SUM(tc.Amount) FROM SdTransactions tc (NOLOCK) " + SdlPastelExport.GetChargesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "tc") + @" AND tc.AccountID IS NULL AND tc.ReservationID IS NULL),
                (SELECT TOP 1 SUM(l.Amount) FROM SdTransactions l (NOLOCK) " + SdlPastelExport.GetLeviesSQL(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "l") + @" AND l.AccountID IS NULL AND l.ReservationID IS NULL),
                (SELECT TOP 1 SUM(e.Amount) FROM SdTransactions e (NOLOCK) " + SdlPastelExport.GetExpensesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "e") + @" AND e.AccountID IS NULL AND e.ReservationID IS NULL),
                (SELECT TOP 1 SUM(p.Amount) FROM SdTransactions p (NOLOCK) " + SdlPastelExport.GetPaymentsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "p") + @" AND p.AccountID IS NULL AND p.ReservationID IS NULL),
                (SELECT TOP 1 (SUM(r.Amount) * -1) FROM SdTransactions r (NOLOCK) " + SdlPastelExport.GetReversalsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions.", "r.") + @" AND r.AccountID IS NULL AND r.ReservationID IS NULL),
                SUM(t.Amount) FROM SdTransactions t (NOLOCK) 
                WHERE  
                       t.AccountID IS NULL AND t.ReservationID IS NULL
                        AND t.MonthEndID>=" + pMonthEndID.ToString() + " AND t.MonthEndID<=" + pMonthEndToID.ToString() + @"
                GROUP BY t.AccountID,t.ReservationID", ""));

                // With no casual transactions in the month-end range there is no row, and no
                // Casual Sales line is written.
                foreach (DataRow lRow in lData.Rows)
                {
                    //rezz null, account null
                    lSaleAmount = Utils.SQLObjectGetDecimal(lRow[0]);
                    lLevyAmount = Utils.SQLObjectGetDecimal(lRow[1]);
                    lExpnseAmount = Utils.SQLObjectGetDecimal(lRow[2]);
                    lPaymentAmount = Utils.SQLObjectGetDecimal(lRow[3]);
                    // The reversal sum is negated in SQL, so column 11 shows reversals with the
                    // opposite sign to their stored Amount.
                    lReversalAmount = Utils.SQLObjectGetDecimal(lRow[4]);

                    // A row's balance is the sum of its five category columns. Only transactions
                    // matched by one of the category filters count. Example: 500 + 20 + 0 + (-400)
                    // + 30 gives 150 in column 12.
                    lSaleTotal += (lSaleAmount + lLevyAmount + lExpnseAmount + lPaymentAmount + lReversalAmount);

                    //display
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "<Guest>");
                    mExcelView.setCellValue(mRow, 3, "Casual Sales");

                    mExcelView.setCellValue(mRow, 7, lSaleAmount);
                    mExcelView.setCellValue(mRow, 8, lLevyAmount);
                    mExcelView.setCellValue(mRow, 9, lExpnseAmount);
                    mExcelView.setCellValue(mRow, 10, lPaymentAmount);
                    mExcelView.setCellValue(mRow, 11, lReversalAmount);
                    mExcelView.setCellValue(mRow, 12, (lSaleAmount + lLevyAmount + lExpnseAmount + lPaymentAmount + lReversalAmount));

                    //totals
                    lSaleAmountTotal += lSaleAmount;
                    lLevyAmountTotal += lLevyAmount;
                    lExpenseAmountTotal += lExpnseAmount;
                    lPaymentAmountTotal += lPaymentAmount;
                    lReversalAmountTotal += lReversalAmount;
                }

                // Second query: one row per reservation that has transactions without an account,
                // ordered by reservation ID. Guest name, group and dates come from correlated
                // lookups into SdReservations and into the contacts table named by SdlCache. The
                // category subqueries match both AccountID IS NULL and the outer reservation, so
                // anything billed to an account is left for the third query.
                lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(@" SELECT t.ReservationID,(SELECT TOP 1 (g.Firstname + ' ' + g.Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") + @" g (NOLOCK) WHERE g.Contactid=(SELECT TOP 1 Contactid FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID)), 
                (SELECT TOP 1 Groupname FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID),
                (SELECT TOP 1 DateArrival FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID),
                (SELECT TOP 1 DateDepart FROM SdReservations r (NOLOCK) WHERE r.ReservationID=t.ReservationID),
                (SELECT TOP 1 SUM(tc.Amount) FROM SdTransactions tc (NOLOCK) " + SdlPastelExport.GetChargesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "tc") + @" AND tc.AccountID IS NULL AND tc.ReservationID=t.ReservationID),
                (SELECT TOP 1 SUM(l.Amount) FROM SdTransactions l (NOLOCK) " + SdlPastelExport.GetLeviesSQL(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "l") + @" AND l.AccountID IS NULL AND l.ReservationID=t.ReservationID),
                (SELECT TOP 1 SUM(e.Amount) FROM SdTransactions e (NOLOCK) " + SdlPastelExport.GetExpensesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "e") + @" AND e.AccountID IS NULL AND e.ReservationID=t.ReservationID),
                (SELECT TOP 1 SUM(p.Amount) FROM SdTransactions p (NOLOCK) " + SdlPastelExport.GetPaymentsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "p") + @" AND p.AccountID IS NULL AND p.ReservationID=t.ReservationID),
                (SELECT TOP 1 (SUM(r.Amount) * -1) FROM SdTransactions r (NOLOCK) " + SdlPastelExport.GetReversalsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions.", "r.") + @" AND r.AccountID IS NULL AND r.ReservationID=t.ReservationID),
                SUM(t.Amount) FROM SdTransactions t (NOLOCK) 
                WHERE  
                       t.AccountID IS NULL AND t.ReservationID IS NOT NULL
                        AND t.MonthEndID>=" + pMonthEndID.ToString() + " AND t.MonthEndID<=" + pMonthEndToID.ToString() + @"
                GROUP BY t.ReservationID
                ORDER BY t.ReservationID", ""));

                foreach (DataRow lRow in lData.Rows)
                {
                    //rezz not null, account null
                    lReservationID = Utils.SQLObjectGetId(lRow[0]);
                    lGuestName = Utils.SQLObjectGetString(lRow[1]);
                    lGroupName = Utils.SQLObjectGetString(lRow[2]);
                    lArrivalDate = Utils.SQLObjectGetDateTime(lRow[3]);
                    lDepartureDate = Utils.SQLObjectGetDateTime(lRow[4]);

                    lSaleAmount = Utils.SQLObjectGetDecimal(lRow[5]);
                    lLevyAmount = Utils.SQLObjectGetDecimal(lRow[6]);
                    lExpnseAmount = Utils.SQLObjectGetDecimal(lRow[7]);
                    lPaymentAmount = Utils.SQLObjectGetDecimal(lRow[8]);
                    lReversalAmount = Utils.SQLObjectGetDecimal(lRow[9]);

                    lSaleTotal += (lSaleAmount + lLevyAmount + lExpnseAmount + lPaymentAmount + lReversalAmount);

                    //display
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "<Guest>");
                    // The Folio column shows the reservation ID as text.
                    mExcelView.setCellValue(mRow, 2, lReservationID.ToString());

                    mExcelView.setCellValue(mRow, 3, lGuestName);
                    // Arrival and departure are written as ToString() strings rather than DateTime
                    // values.
                    mExcelView.setCellValue(mRow, 4, lArrivalDate.ToString());

                    mExcelView.setCellValue(mRow, 5, lDepartureDate.ToString());
                    mExcelView.setCellValue(mRow, 6, lGroupName);

                    mExcelView.setCellValue(mRow, 7, lSaleAmount);
                    mExcelView.setCellValue(mRow, 8, lLevyAmount);
                    mExcelView.setCellValue(mRow, 9, lExpnseAmount);
                    mExcelView.setCellValue(mRow, 10, lPaymentAmount);
                    mExcelView.setCellValue(mRow, 11, lReversalAmount);
                    mExcelView.setCellValue(mRow, 12, (lSaleAmount + lLevyAmount + lExpnseAmount + lPaymentAmount + lReversalAmount));

                    //totals
                    lSaleAmountTotal += lSaleAmount;
                    lLevyAmountTotal += lLevyAmount;
                    lExpenseAmountTotal += lExpnseAmount;
                    lPaymentAmountTotal += lPaymentAmount;
                    lReversalAmountTotal += lReversalAmount;
                }

                // Third query: one row per account, ordered by account ID. Its subqueries match
                // only on AccountID, so an account's totals include its transactions whether or
                // not they also carry a reservation. Across the three outer queries, each
                // transaction in the range falls into exactly one group, decided by whether its
                // AccountID and ReservationID are null. The account name comes from the accounts
                // table named by SdlCache.
                lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(@" SELECT t.AccountID,(SELECT TOP 1 a.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + @" a (NOLOCK) WHERE a.AccountID=t.AccountID), 
                (SELECT TOP 1 SUM(tc.Amount) FROM SdTransactions tc (NOLOCK) " + SdlPastelExport.GetChargesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "tc") + @" AND tc.AccountID=t.AccountID),
                (SELECT TOP 1 SUM(l.Amount) FROM SdTransactions l (NOLOCK) " + SdlPastelExport.GetLeviesSQL(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "l") + @" AND l.AccountID=t.AccountID),
                (SELECT TOP 1 SUM(e.Amount) FROM SdTransactions e (NOLOCK) " + SdlPastelExport.GetExpensesSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "e") + @" AND e.AccountID=t.AccountID),
                (SELECT TOP 1 SUM(p.Amount) FROM SdTransactions p (NOLOCK) " + SdlPastelExport.GetPaymentsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions", "p") + @" AND p.AccountID=t.AccountID),
                (SELECT TOP 1 (SUM(r.Amount) * -1) FROM SdTransactions r (NOLOCK) " + SdlPastelExport.GetReversalsSQLWhere(pMonthEndID, pMonthEndToID).Replace("SdTransactions.", "r.") + @" AND r.AccountID=t.AccountID),
                SUM(t.Amount) FROM SdTransactions t (NOLOCK) 
                WHERE  
                       t.AccountID IS NOT NULL
                       AND t.MonthEndID>=" + pMonthEndID.ToString() + " AND t.MonthEndID<=" + pMonthEndToID.ToString() + @"
                GROUP BY t.AccountID
                ORDER BY t.AccountID", ""));

                foreach (DataRow lRow in lData.Rows)
                {
                    //rezz null, account not null
                    int lAccountID = Utils.SQLObjectGetId(lRow[0]);
                    string lAccountName = Utils.SQLObjectGetString(lRow[1]);
                    lSaleAmount = Utils.SQLObjectGetDecimal(lRow[2]);
                    lLevyAmount = Utils.SQLObjectGetDecimal(lRow[3]);
                    lExpnseAmount = Utils.SQLObjectGetDecimal(lRow[4]);
                    lPaymentAmount = Utils.SQLObjectGetDecimal(lRow[5]);
                    lReversalAmount = Utils.SQLObjectGetDecimal(lRow[6]);

                    lSaleTotal += (lSaleAmount + lLevyAmount + lExpnseAmount + lPaymentAmount + lReversalAmount);

                    //display
                    mRow++;
                    // Account rows fill only the name and amount columns. Folio, guest, dates and
                    // group stay empty.
                    mExcelView.setCellValue(mRow, 1, lAccountName);

                    mExcelView.setCellValue(mRow, 7, lSaleAmount);
                    mExcelView.setCellValue(mRow, 8, lLevyAmount);
                    mExcelView.setCellValue(mRow, 9, lExpnseAmount);
                    mExcelView.setCellValue(mRow, 10, lPaymentAmount);
                    mExcelView.setCellValue(mRow, 11, lReversalAmount);
                    mExcelView.setCellValue(mRow, 12, (lSaleAmount + lLevyAmount + lExpnseAmount + lPaymentAmount + lReversalAmount));

                    //totals
                    lSaleAmountTotal += lSaleAmount;
                    lLevyAmountTotal += lLevyAmount;
                    lExpenseAmountTotal += lExpnseAmount;
                    lPaymentAmountTotal += lPaymentAmount;
                    lReversalAmountTotal += lReversalAmount;
                }

                // The Total row sits directly under the last data row. With no data rows at all,
                // it lands on row 7 showing zeros.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 6, "Total");

                mExcelView.setCellValue(mRow, 7, lSaleAmountTotal);
                mExcelView.setCellValue(mRow, 8, lLevyAmountTotal);
                mExcelView.setCellValue(mRow, 9, lExpenseAmountTotal);
                mExcelView.setCellValue(mRow, 10, lPaymentAmountTotal);
                mExcelView.setCellValue(mRow, 11, lReversalAmountTotal);
                mExcelView.setCellValue(mRow, 12, lSaleTotal);


                // Closing balance adds the period total to the opening balance, and Debtors
                // Position is their difference, which equals the period total. Example: opening
                // 1000 with a total of -250 gives a closing balance of 750 and a debtors position
                // of -250.
                decimal lClosingBalance = lOpeningBalance + lSaleTotal;

                // These writes go back to rows 3 and 4, reserved before the header, and leave mRow
                // unchanged.
                mExcelView.setRowFontBold(lRowBalance);
                mExcelView.setCellValue(lRowBalance, 1, "Closing Balance");
                mExcelView.setCellFormat(lRowBalance, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(lRowBalance, 2, lClosingBalance);

                mExcelView.setRowFontBold(lRowClosing);
                mExcelView.setCellValue(lRowClosing, 1, "Debtors Position");
                mExcelView.setCellFormat(lRowClosing, 2, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(lRowClosing, 2, lClosingBalance - lOpeningBalance);
               
                mExcelView.setPageOrientation(true);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the data", ex);
            }
        }
    }
}
