/*
 * Builds a day-end reconciliation report as a spreadsheet and converts it into a Report. doDayEnd
 * first runs CheckReversals, which updates SdTransactions, then reads the day-end date and creates
 * an SdlPastelExport that supplies the SQL WHERE fragments and the recon ID every query uses. It
 * then calls the section routines in a fixed order: charges, levies, returns, expenses, payments,
 * supplier payments, and finally the cash and payout totals. All routines share the mRow/mCol
 * cursor into mExcelView and add into the grand-total fields, so each one starts where the
 * previous one left the cursor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Day_End
{
    /// <summary>
    /// All per-run state (cursor, totals, export, workbook) lives in instance fields. Two doDayEnd
    /// calls running at once on one instance would therefore share the cursor and totals; doDayEnd
    /// resets them at the start of each run.
    /// </summary>
    public class DayEnd
    {
        private int mPeriod = 1;
        private SdlVenueInfo mActiveVenue = SdlCache.ActiveVenue;
        private ReportBuilder mBuilder;
        private DateTime mReconDate;
        private Decimal mTotalQty;
        /// <summary>
        /// Grand totals for the Day-end Total row. Each section routine adds its own section totals
        /// here after writing them, and doDayEnd zeroes them before a run. The summarised payments
        /// pass adds nothing, so in summarised mode payments reach these totals only through the
        /// detailed payments pass that doDayEnd runs after each summary.
        /// </summary>
        private Decimal mTotalExcl;
        private Decimal mTotalTax;
        private Decimal mTotal;
        /// <summary>
        /// Built once per run from the recon ID and date. Every query takes its WHERE fragments for
        /// charges, levies, expenses, payments and reversals from it, and its RecondID decides
        /// which rows count as reversed in this day-end and get their sign flipped.
        /// </summary>
        private SdlPastelExport mExport;
        /// <summary>
        /// Workbook being filled. It is created per run, written cell by cell through the shared
        /// cursor, and handed to the report converter at the end of doDayEnd.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared cursor into the sheet, starting at row 1 and column 1. Routines pre-increment
        /// mRow before each new line and usually set mCol back to 1 at the start of it. The blank
        /// rows between sections come from the extra increments the callers make.
        /// </summary>
        private int mCol;
        private int mRow;	
		/// <summary>
		/// Running totals that the detailed getPayments pass adds to at each user-group break and
		/// after its loop: cash rows in the normal pass, payout rows in the supplier pass.
		/// printCashAndPayoutTotal prints them, and doDayEnd zeroes them first so a reused instance
		/// does not carry over the previous run's figures.
		/// </summary>
		private Decimal mPayoutsTotal = 0;
        private Decimal mCashTotal = 0;        

        /// <summary>
        /// Produces the whole day-end report for pReconID; pSummarised picks the grouped layout
        /// over the per-transaction one. A failure in any step is rethrown as an exception with the
        /// message Could not run Day-end, and the original exception is kept as the inner
        /// exception.
        /// </summary>
        public Report doDayEnd(int pReconID, bool pSummarised)
        {
            mPayoutsTotal = 0;
            mCashTotal = 0;

            try
            {
                // Runs before any query so that every section reads the rows it has already
                // updated. Its UPDATE has no day-end filter, so it changes stored data across the
                // whole transaction table, not only this recon's rows.
                CheckReversals();

                // Read before the export is built because SdlPastelExport takes the date in its
                // constructor. If no SdSalesRecon row matches the ID, the date falls back to the
                // current time.
                mReconDate = getDayEndDate(pReconID);
                bool summarised = pSummarised;
                // The cursor starts at row 1, column 1, and the grand totals are zeroed here so
                // that a second run on the same instance starts from nothing.
                mRow = 1;
                mCol = 1;
                mTotalQty = 0;
                mTotalExcl = mTotalTax = this.mTotal = 0;

                mExport = new SdlPastelExport(pReconID, mReconDate, true);

                // A recon ID of -2 is shown as 0 in the title. The return statement applies the
                // same mapping to the report name, so the two always agree.
                mExcelView = new ClosedXML("Day-end No: " + (pReconID == -2 ? 0 : pReconID));
                
                if (mReconDate.Month <= mActiveVenue.YearEnd)
                    mPeriod = (mReconDate.Month + 12) - mActiveVenue.YearEnd;
                else
                    mPeriod = mReconDate.Month - mActiveVenue.YearEnd;

                // Fixed to true. With this value each section folds this day-end's reversals into
                // its own rows, with their signs flipped, instead of listing them in separate
                // reversal blocks.
                bool pInclReversals = true;

                // Summarised layout. Row 1 gets the five headers Code, Qty, Amount Excl, Tax and
                // Amount Incl. Columns 2 to 5 are right-aligned and columns 3 to 5 get the
                // currency format, so every grouped section below writes its lines into columns 1
                // to 5.
                if (summarised)
                {
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Code");
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setColWidth(mCol, 19);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Amount Excl");
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax");
                    mExcelView.setColWidth(mCol, 19);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Amount Incl");
                    mCol = 1;

                    // Each section routine increments mRow before writing its title. This extra
                    // increment therefore leaves one blank row between the header, or the previous
                    // section's total, and the next title.
                    mRow++;
                    getCharges(true, pInclReversals);

                    if (!pInclReversals)
                        getReversals(true, ReversalTypes.ProductsCharges);

                    mRow++;
                    getLevies(true, pInclReversals);

                    if (!pInclReversals)
                        getReversals(true, ReversalTypes.Levies);

                    mRow++;
                    getReturns(true, pInclReversals);

                    if (!pInclReversals)
                        getReversals(true, ReversalTypes.ProductsCharges);

                    mRow++;
                    getExpenses(true, pInclReversals);

                    if (!pInclReversals)
                        getReversals(true, ReversalTypes.Expenses);

                    // Payments header. After two increments, this row gets Qty, Amount, Adjustment
                    // and Total in columns 2 to 5. The last write uses mRow--, so the cursor steps
                    // back one row. getPayments increments it before writing its title, which puts
                    // the title into column 1 of this same header row. Example: header on row 40,
                    // cursor moves to 39, and the title lands on row 40.
                    mRow++;
                    mRow++;
                    mCol = 2;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setCellValue(mRow, mCol++, "Adjustment");
                    mExcelView.setCellValue(mRow--, mCol++, "Total");
                    // The grouped summary comes first. After the column is reset, the detailed
                    // payments pass follows with reversals included, and only that pass adds to
                    // the grand totals and to mCashTotal.
                    getPayments(true, false);
                    mRow++;
                    mCol = 1;
                    getPayments(false, false, true);
                    mRow++;
                    mRow++;
                    mCol = 2;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol++, "Qty");
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setCellValue(mRow, mCol++, "Adjustment");
                    mExcelView.setCellValue(mRow--, mCol++, "Total");
                    // Same two-step pattern for supplier payments. printCashAndPayoutTotal has to
                    // come after both detailed passes because those passes fill mCashTotal and
                    // mPayoutsTotal.
                    getPayments(true, true);
                    mRow++;
                    mCol = 1;
                    getPayments(false, true, true);
                    printCashAndPayoutTotal();
                }
                else
                {
                    // Detailed layout. The widths for columns 1 to 19 are set in order, with
                    // mCol++ inside each call walking across the columns. Column 2 gets a
                    // date-time format and column 3 a date format before their widths are set; the
                    // detailed rows put the created and effective dates there.
                    mExcelView.setColWidth(mCol++, 13);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy hh:mm");
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 8);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 10);
                    mExcelView.setColWidth(mCol++, 15);
                    mExcelView.setColWidth(mCol++, 15);
                    mExcelView.setColWidth(mCol++, 18);
                    mExcelView.setColWidth(mCol++, 14);
                    mExcelView.setColWidth(mCol++, 14);
                    mExcelView.setColWidth(mCol++, 14);
                    mExcelView.setColWidth(mCol++, 20);
                    mExcelView.setColWidth(mCol++, 20);

                    // Detailed sections in the same order as the summary. Each mRow++ between the
                    // calls leaves a blank row, and all six section calls add into the grand
                    // totals.
                    getCharges(false, pInclReversals);
                    mRow++;
                    getLevies(false, pInclReversals);
                    mRow++;
                    getReturns(false, pInclReversals);
                    mRow++;
                    getExpenses(false, pInclReversals);
                    mRow++;
                    // Payments Detailed
                    getPayments(false, false, pInclReversals);
                    mRow++;
                    // Supplier Payments Detailed
                    getPayments(false, true, pInclReversals);
                    // Called after both detailed payment passes so that the cash and payout
                    // accumulators are complete when they are printed.
                    printCashAndPayoutTotal();

                    if (!pInclReversals)
                    {
                        mRow++;
                        getReversals(false);
                    }
                }
                // Three increments leave two blank rows before the Day-end Total row. In both
                // layouts that row uses column 9 for the label and columns 10 to 12 for Excl, Tax
                // and Amount, the same columns the detailed section totals use.
                mRow++;
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 9, "Day-end Total");
                mExcelView.setCellValue(mRow, 10, mTotalExcl);
                mExcelView.setCellValue(mRow, 11, mTotalTax);
                mExcelView.setCellValue(mRow, 12, mTotal);
                mExcelView.setPageOrientation(true);

                // The workbook is converted with an empty list, and the recon date is passed as
                // both the start and end date. The report name uses the same -2 to 0 mapping as
                // the title.
                return ReportConverter.Converter.ConvertFromExcel(mExcelView, ("Day-end No: " + (pReconID == -2 ? 0 : pReconID)), new List<string>(), mReconDate, mReconDate);
            }
            catch (Exception e)
            {
                // This catch wraps every failure, including those the section routines have
                // already wrapped, so callers see Could not run Day-end with the full chain under
                // InnerException.
                throw new Exception("Could not run Day-end", e);                
            }
        }		

        //**********************
        //* Create CashTotal   *
        //**********************
        private void printCashAndPayoutTotal() 
        {
            // Writes three bold rows, with the label in column 10 and the value in column 12. Cash
            // Total comes from mCashTotal, Payout Total from mPayoutsTotal, and Cash Balance is a
            // SUM formula over the two value cells above it. The two cells sit on consecutive
            // rows, so the range holds exactly those two. Example: 1500 and -300 give a balance of
            // 1200 once the sheet is calculated.
            int cashTotalRow = 0;
            int payoutTotalRow = 0;
            int col = 10;
            int col2 = 12;

            // Two increments leave one blank row after the section that was written before this
            // one.
            mRow++;
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, col, "Cash Total");
            mExcelView.setCellValue(mRow, col2, mCashTotal);		
			
			// The row numbers are kept so the formula can name the two cells through getCellName
			// rather than use fixed addresses that would break when sections grow or shrink.
			cashTotalRow = mRow;

            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, col, "Payout Total");
            mExcelView.setCellValue(mRow, col2, mPayoutsTotal);

			payoutTotalRow = mRow;

            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, col, "Cash Balance");
            // The formula text passed to setCellSumFormula1 already includes its leading equals
            // sign and the range built from the two stored rows in column 12.
            mExcelView.setCellSumFormula1(mRow, col2, "=Sum(" + mExcelView.getCellName(cashTotalRow, col2) + ":" + mExcelView.getCellName(payoutTotalRow, col2) + ")");

            // Leaves mRow on the row after Cash Balance, so the caller's later increments count
            // from there.
            mRow++;
        }


        /// <summary>
        /// Static and independent of any report run, so it can be called on its own. It issues one
        /// UPDATE over the whole SdTransactions table. Any failure is rethrown with the message
        /// Could not verify Month-end reversals, with the original exception inside.
        /// </summary>
        public static void CheckReversals()
        {
            try
            {
                // Very first Cancel/Edit
                // Set amount to 0 for original transaction because there is 2 transactions with the same amount In Door this is referred to as an Edit
                // This would otherwise result in the sum of the day-end transactions to be doubled
                // This will update the Original Transaction
                string updateSQL = "UPDATE SdTransactions " +
                                    "SET Amount=0,Tax=0,Tax1=0,Tax2=0,Tax3=0,Tax4=0,Tax5=0," +
                                        "ExcludeMonthEnds=" + DatabaseHandler.SQLBoolean(true) + " " +
                                    "WHERE Cancel_TransactionID IN (" +
                                        "SELECT x.Cancel_TransactionID " +
                                        "FROM SdTransactions x " +
                                        "WHERE x.Cancel_TransactionID IS NOT NULL " +
                                        "GROUP BY x.Cancel_TransactionID " +
                                        "HAVING (count(*)>1)" +
                                    ") " +
                                    "AND TransactionID <> (" +
                                        "SELECT t.Cancel_TransactionID " +
                                        "FROM SdTransactions t " +
                                        "WHERE t.TransactionID = SdTransactions.Cancel_TransactionID" +
                                    ")";

                // The statement zeroes Amount and all six tax columns (Tax and Tax1 to Tax5) and
                // sets ExcludeMonthEnds. It does this for each row whose Cancel_TransactionID is
                // shared by more than one row, except the row that the cancelled row links back
                // to. Example: rows 11 and 12 both link to 10, and row 10 links to 11, so row 11
                // is kept and row 12 is zeroed. If row 10's link is NULL, the <> test is unknown
                // and neither row changes. Running it again zeroes the same rows, so repeated runs
                // give the same result.
                SetDataSet1(updateSQL, "");
            }
            catch (Exception ex)
            {
                throw new Exception("Could not verify Month-end reversals", ex);
            }
        }

        private DateTime getDayEndDate(int pReconID)
        {
            // Starts from DateTime.Now, which is returned unchanged when no SdSalesRecon row
            // matches. If several rows matched, the loop keeps the last one read.
            DateTime dateTime = DateTime.Now;
            try
            {
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID=" + pReconID.ToString(), "")).Rows)
                    dateTime = Utils.SQLObjectGetDateTime(row[0]);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Day-end Date", ex);
            }
            return dateTime;

        }

        /// <summary>
        /// Executes a non-query statement and returns the count the handler reports. A null or
        /// empty pSharedDBName leaves the name as an empty string for GetDatabaseHandler. The using
        /// block disposes the handler whether or not the command fails.
        /// </summary>
        public static int SetDataSet1(string pSQLstr, string pSharedDBName)
        {
            try
            {
                int num;
                string dBName = "";
                if (!string.IsNullOrEmpty(pSharedDBName))
                {
                    dBName = pSharedDBName;
                }
                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(dBName))
                {
                    iDb.CreateCommand(pSQLstr, null);
                    // Passes 0 as the command timeout. For ADO.NET commands, a CommandTimeout of 0
                    // means the command waits without a time limit.
                    iDb.SetCommandTimeout(0);
                    num = iDb.ExecuteNonQuery();
                }
                return num;
            }
            catch (Exception exception)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // one. Callers such as CheckReversals then add their own context around it.
                throw new Exception(exception.Message, exception);
            }
        }

        /// <summary>
        /// Writes the Sales (Charges) section. Both branches keep only rows whose ReturnedDate is
        /// at or before 1753-01-01, the smallest value SQL Server's DATETIME accepts. A charge with
        /// any later return date is listed by getReturns instead, and a NULL ReturnedDate matches
        /// neither test. The section totals are written after the rows and added into the grand
        /// totals.
        /// </summary>
        private void getCharges(bool pSummarised, bool pInclReversals)
        {
            // totalQty stays 0 in the detailed branch, so only the summarised branch adds
            // quantities to the grand quantity total.
            int totalQty = 0;
            Decimal totalExcl = 0;
            Decimal totalTax = 0;
            Decimal totalAmount = 0;

            try
            {
                if (pSummarised)
                {
                    // Grouped query. The product label comes from a correlated subquery on
                    // ProductID, and the quantity is summed with ISNULL so that a group holding
                    // only NULL quantities reads 0 rather than NULL.
                    string sQL = "SELECT  (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    // With reversals included, rows reversed in this day-end
                    // (Reversed_SalesReconID equal to the export's RecondID) are summed negated by
                    // CASE. Example: one product row of Amount 115 and Tax1 15, plus another
                    // reversed here with the same figures, gives Excl 100 - 100 = 0, Tax 0 and
                    // Incl 0. The quantity is summed without this sign flip.
                    if (pInclReversals)
                    {
                        // The WHERE becomes ((charges fragment) OR (product rows matching the
                        // reversals fragment)) AND the return-date test. Replace strips every
                        // occurrence of WHERE from each fragment, so a fragment can carry the
                        // keyword only as its own leading word.
                        sQL = string.Concat(new string[] { 
                        sQL, 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.RecondID), 
                        " FROM SdTransactions", 
                        " WHERE ((", 
                        this.mExport.GetChargesSQLWhere().Replace("WHERE", ""), 
                        ") OR ", 
                        "(SdTransactions.ProductID IS NOT NULL AND ", 
                        this.mExport.GetReversalsSQLWhere().Replace("WHERE", ""), 
                        ")) AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)"
                        });
                    }
                    else
                    {
                        // Without reversals, plain sums are used and the charges fragment is
                        // appended as it stands, keeping its own WHERE keyword, before the
                        // return-date test is added with AND.
                        sQL = sQL + ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions";
                        sQL = sQL + this.mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    }
                    // Grouping and ordering by ProductID gives one line per product. The label
                    // subquery depends only on that ID, so its value is constant within each
                    // group.
                    sQL = sQL + " GROUP BY SdTransactions.ProductID ORDER BY SdTransactions.ProductID";
                    DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, ""));
                    // A bold title row comes first, then one row per product starting at column 1.
                    // mCol is reset for each row because writing a row walks it across to column
                    // 6.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Sales (Charges)");
                    foreach (DataRow aRow in dataSetTable.Rows)
                    {
                        // Result positions: 0 label, 1 quantity, 2 excluding tax, 3 tax, 4
                        // including tax. Tax here is Tax1 alone, and excluding tax is Amount minus
                        // Tax1.
                        string productName = Utils.SQLObjectGetString(aRow[0]).Trim();
                        int qty = Utils.SQLObjectGetId(aRow[1]);
                        Decimal excl = Utils.SQLObjectGetDecimal(aRow[2]);
                        Decimal tax = Utils.SQLObjectGetDecimal(aRow[3]);
                        Decimal tot = Utils.SQLObjectGetDecimal(aRow[4]);
                        this.mRow++;
                        this.mCol = 1;
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, productName);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, qty);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, excl);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, tax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, tot);
                        totalQty += qty;
                        totalExcl += excl;
                        totalTax += tax;
                        totalAmount += tot;
                    }
                    // The total row uses columns 1 to 5 to match the product rows, and the same
                    // four sums are then added into the grand totals.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Total Sales (Charges)");
                    this.mExcelView.setCellValue(this.mRow, 2, totalQty);
                    this.mExcelView.setCellValue(this.mRow, 3, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 4, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 5, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
                else
                {
                    // Per-transaction query. Positions: 0 TransactionID, 1 DateCreated, 2
                    // DateEffective, 3 product, 4 Comments, 5 ReservationID, 6 guest, 7 group, 8
                    // account, 9 Tax1, 10 Amount, 11 creating user, 12 editing user, 13
                    // ChangeReason, 14 Cancel_TransactionID, 15 Amount minus Tax1, 16 SalesReconID
                    // of the cancelled transaction, 17 DateChanged, 18 Reversed_SalesReconID. The
                    // loop reads by position, so the select list must keep this order. Contact and
                    // account tables are named through SdlCache.GetSharedTableName.
                    string sQL = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " INNER JOIN SdReservations ON " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (SdTransactions.Tax1),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1),(SELECT R.SalesReconID FROM SdTransactions R WHERE R.TransactionID = SdTransactions.Cancel_TransactionID),DateChanged,SdTransactions.Reversed_SalesReconID FROM SdTransactions";
                    // Same WHERE structure as the grouped query: the charges fragment OR product
                    // reversals, both limited by the return-date test.
                    if (pInclReversals)
                        sQL = (((sQL + " WHERE ((" + this.mExport.GetChargesSQLWhere().Replace("WHERE", "")) + ") OR ") + "(SdTransactions.ProductID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND ") + "SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    else
                        sQL = sQL + this.mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)";
                    // Detailed charges are listed in creation order, not grouped by product.
                    sQL = sQL + " ORDER BY SdTransactions.DateCreated";
                    DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, ""));
                    // The title goes on one row. The post-increment then moves to the next row,
                    // where createHeader writes the column headers, and the first transaction
                    // lands on the row after that.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow++, 1, "Sales (Charges)");
                    createHeader(false, pInclReversals);
                    foreach (DataRow row in dataSetTable.Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        // Amounts are read by position and negated here in code for rows reversed
                        // in this day-end, because this query has no CASE. This gives the same
                        // sign rule as the grouped query.
                        Decimal rowExcl = Utils.SQLObjectGetDecimal(row[15]);
                        Decimal rowTax = Utils.SQLObjectGetDecimal(row[9]);
                        Decimal rowAmount = Utils.SQLObjectGetDecimal(row[10]);
                        int cancelTransactionID = Utils.SQLObjectGetId(row[14]);
                        int reversedReconID = Utils.SQLObjectGetId(row[18]);
                        if (reversedReconID == mExport.RecondID)
                        {
                            rowExcl *= -1;
                            rowTax *= -1;
                            rowAmount *= -1;
                        }

                        // Columns 1 to 17 follow createHeader's order: ID, created, effective,
                        // code, comment, folio, guest, group, account, the three amounts in
                        // columns 10 to 12, created by, edit/cancel by, reason, cancel link and
                        // day-end number.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[0]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[2]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[4]).Trim());
                        // An ID read as -1 is written as an empty cell. The same rule applies
                        // below to the cancel link and to the day-end number of the cancelled
                        // transaction.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[5]) != -1) ? Utils.SQLObjectGetId(row[5]).ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowExcl);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((cancelTransactionID != -1) ? cancelTransactionID.ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[16]) != -1) ? Utils.SQLObjectGetId(row[16]).ToString() : ""));

                        // Date Changed goes into column 18 only for rows reversed in this day-end;
                        // other rows leave the cell empty. A DateChanged equal to
                        // SqlDateTime.MinValue is written as an empty string.
                        if (pInclReversals && (reversedReconID == mExport.RecondID))
                        {
                            this.mExcelView.setCellFormat(this.mRow, this.mCol, "dd/MM/yyyy hh:mm");
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetDateTime(row[17]) == System.Data.SqlTypes.SqlDateTime.MinValue) ? "" : Utils.SQLObjectGetDateTime(row[17]).ToString()));
                        }
                        // Rows with a positive cancel link are drawn in red. The colour applies to
                        // the whole row, not only to the link cell.
                        if (cancelTransactionID > 0)
                            this.mExcelView.setRowFontColor(this.mRow, Color.Red);
                        totalExcl += rowExcl;
                        totalTax += rowTax;
                        totalAmount += rowAmount;
                    }
                    // The detailed total row uses columns 9 to 12, so the three sums sit under the
                    // Amount Excl, Tax and Amount headers.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 9, "Total Sales (Charges)");
                    this.mExcelView.setCellValue(this.mRow, 10, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 11, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 12, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get transactions", exception);
            }
        }

        /// <summary>
        /// Same structure as getCharges, applied to levy rows. It is grouped by LevyID and uses the
        /// levies fragment with no return-date test, so every matching levy row lands here whatever
        /// its ReturnedDate.
        /// </summary>
        private void getLevies(bool pSummarised, bool pInclReversals)
        {
            int totalQty = 0;
            Decimal totalExcl = 0;
            Decimal totalTax = 0;
            Decimal totalAmount = 0;
            try
            {
                if (pSummarised)
                {
                    string sQL = "SELECT  (SELECT SdlLevies.Name FROM SdlLevies WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    if (pInclReversals)
                    {
                        // Reversed levy rows are picked by LevyID IS NOT NULL plus the reversals
                        // fragment. They are summed negated when reversed in this day-end, as for
                        // charges.
                        sQL = string.Concat(new string[] { 
                        sQL, 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.RecondID), 
                        " FROM SdTransactions", 
                        " WHERE ((", 
                        this.mExport.GetLeviesSQLWhere().Replace("WHERE", ""), 
                        ") OR ", 
                        "(SdTransactions.LevyID IS NOT NULL AND ", 
                        this.mExport.GetReversalsSQLWhere().Replace("WHERE", ""), 
                        "))"
                        });
                    }
                    else
                    {
                        sQL = sQL + ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions";
                        sQL = sQL + this.mExport.GetLeviesSQLWhere();
                    }
                    // Grouping and ordering by LevyID gives one line per levy, labelled by the
                    // Levy subquery.
                    sQL = sQL + " GROUP BY SdTransactions.LevyID ORDER BY SdTransactions.LevyID";
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Levies");
                    // The query runs once, in the foreach header. Each row's values are converted
                    // again for the running totals.
                    foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, "")).Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[0]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[2]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[3]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[4]));
                        totalQty += Utils.SQLObjectGetId(row[1]);
                        totalExcl += Utils.SQLObjectGetDecimal(row[2]);
                        totalTax += Utils.SQLObjectGetDecimal(row[3]);
                        totalAmount += Utils.SQLObjectGetDecimal(row[4]);
                    }
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Total Levies");
                    this.mExcelView.setCellValue(this.mRow, 2, totalQty);
                    this.mExcelView.setCellValue(this.mRow, 3, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 4, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 5, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
                else
                {
                    // Same 19-position select list as the detailed charges query, with the levy
                    // name at position 3 instead of the product.
                    string sQL = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT SdlLevies.Name FROM SdlLevies WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " INNER JOIN SdReservations ON " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (SdTransactions.Tax1),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1),(SELECT R.SalesReconID FROM SdTransactions R WHERE R.TransactionID = SdTransactions.Cancel_TransactionID),DateChanged,SdTransactions.Reversed_SalesReconID FROM SdTransactions";
                    if (pInclReversals)
                        sQL = (((sQL + " WHERE ((" + this.mExport.GetLeviesSQLWhere().Replace("WHERE", "")) + ") OR ") + "(SdTransactions.LevyID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))");
                    else
                        sQL = sQL + this.mExport.GetLeviesSQLWhere();
                    // Detailed levies are ordered by LevyID rather than by creation date, which
                    // keeps each levy's rows together.
                    sQL = sQL + " ORDER BY SdTransactions.LevyID";
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow++, 1, "Levies");
                    createHeader(false, pInclReversals);
                    foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, "")).Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        // The sign rule, column layout, red cancel rows and Date Changed handling
                        // match the detailed charges loop.
                        Decimal rowExcl = Utils.SQLObjectGetDecimal(row[15]);
                        Decimal rowTax = Utils.SQLObjectGetDecimal(row[9]);
                        Decimal rowAmount = Utils.SQLObjectGetDecimal(row[10]);
                        int cancelTransactionID = Utils.SQLObjectGetId(row[14]);
                        int reversedReconID = Utils.SQLObjectGetId(row[18]);
                        if (reversedReconID == mExport.RecondID)
                        {
                            rowExcl *= -1;
                            rowTax *= -1;
                            rowAmount *= -1;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[0]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[2]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, "");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[5]) != -1) ? Utils.SQLObjectGetId(row[5]).ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowExcl);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((cancelTransactionID != -1) ? cancelTransactionID.ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[16]) != -1) ? Utils.SQLObjectGetId(row[16]).ToString() : ""));

                        if (pInclReversals && (reversedReconID == mExport.RecondID))
                        {
                            this.mExcelView.setCellFormat(this.mRow, this.mCol, "dd/MM/yyyy hh:mm");
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetDateTime(row[17]) == System.Data.SqlTypes.SqlDateTime.MinValue) ? "" : Utils.SQLObjectGetDateTime(row[17]).ToString()));
                        }
                        if (cancelTransactionID > 0)
                            this.mExcelView.setRowFontColor(this.mRow, Color.Red);
                        totalExcl += rowExcl;
                        totalTax += rowTax;
                        totalAmount += rowAmount;
                    }
                    // The levy total row uses columns 9 to 12 and feeds the grand totals; totalQty
                    // stays 0 in this branch.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 9, "Total Levies");
                    this.mExcelView.setCellValue(this.mRow, 10, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 11, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 12, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get transactions", exception);
            }
        }

        /// <summary>
        /// Returns section. It runs the same queries as getCharges, including the charges WHERE
        /// fragment, but keeps only rows with ReturnedDate after 1753-01-01. Together the two
        /// methods split charge rows on that one test, so a charge is listed in exactly one of the
        /// two sections unless its ReturnedDate is NULL.
        /// </summary>
        private void getReturns(bool pSummarised, bool pInclReversals)
        {
            int totalQty = 0;
            Decimal totalExcl = 0;
            Decimal totalTax = 0;
            Decimal totalAmount = 0;
            try
            {
                if (pSummarised)
                {
                    string sQL = "SELECT  (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    if (pInclReversals)
                    {
                        // The reversal handling is the same as for charges: product rows matching
                        // the reversals fragment are included and negated when reversed in this
                        // day-end, then limited by the return-date test.
                        sQL = string.Concat(new string[] { 
                        sQL, 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.RecondID), 
                        " FROM SdTransactions", 
                        " WHERE ((", 
                        this.mExport.GetChargesSQLWhere().Replace("WHERE", ""), 
                        ") OR ", 
                        "(SdTransactions.ProductID IS NOT NULL AND ", 
                        this.mExport.GetReversalsSQLWhere().Replace("WHERE", ""), 
                        ")) AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)"
                        });
                    }
                    else
                    {
                        sQL = sQL + ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions";
                        sQL = sQL + this.mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    }
                    // One line per product, grouped and ordered by ProductID, under the Returns
                    // (Charges) title.
                    sQL = sQL + " GROUP BY SdTransactions.ProductID ORDER BY SdTransactions.ProductID";
                    DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, ""));
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Returns (Charges)");
                    foreach (DataRow aRow in dataSetTable.Rows)
                    {
                        string productName = Utils.SQLObjectGetString(aRow[0]).Trim();
                        int qty = Utils.SQLObjectGetId(aRow[1]);
                        Decimal excl = Utils.SQLObjectGetDecimal(aRow[2]);
                        Decimal tax = Utils.SQLObjectGetDecimal(aRow[3]);
                        Decimal tot = Utils.SQLObjectGetDecimal(aRow[4]);
                        this.mRow++;
                        this.mCol = 1;
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, productName);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, qty);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, excl);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, tax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, tot);
                        totalQty += qty;
                        totalExcl += excl;
                        totalTax += tax;
                        totalAmount += tot;
                    }
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Total Returns (Charges)");
                    this.mExcelView.setCellValue(this.mRow, 2, totalQty);
                    this.mExcelView.setCellValue(this.mRow, 3, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 4, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 5, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
                else
                {
                    // Same 19-position select list as the detailed charges query, so the loop
                    // below reads the same positions.
                    string sQL = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " INNER JOIN SdReservations ON " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (SdTransactions.Tax1),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1),(SELECT R.SalesReconID FROM SdTransactions R WHERE R.TransactionID = SdTransactions.Cancel_TransactionID),DateChanged,SdTransactions.Reversed_SalesReconID FROM SdTransactions";
                    if (pInclReversals)
                        sQL = (((sQL + " WHERE ((" + this.mExport.GetChargesSQLWhere().Replace("WHERE", "")) + ") OR ") + "(SdTransactions.ProductID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")) AND ") + "SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    else
                        sQL = sQL + this.mExport.GetChargesSQLWhere() + " AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)";
                    sQL = sQL + " ORDER BY SdTransactions.DateCreated";
                    DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, ""));
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow++, 1, "Returns (Charges)");
                    createHeader(false, pInclReversals);
                    foreach (DataRow row in dataSetTable.Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        // Same sign rule and column layout as the detailed charges loop.
                        Decimal rowExcl = Utils.SQLObjectGetDecimal(row[15]);
                        Decimal rowTax = Utils.SQLObjectGetDecimal(row[9]);
                        Decimal rowAmount = Utils.SQLObjectGetDecimal(row[10]);
                        int cancelTransactionID = Utils.SQLObjectGetId(row[14]);
                        int reversedReconID = Utils.SQLObjectGetId(row[18]);
                        if (reversedReconID == mExport.RecondID)
                        {
                            rowExcl *= -1;
                            rowTax *= -1;
                            rowAmount *= -1;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[0]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[2]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[5]) != -1) ? Utils.SQLObjectGetId(row[5]).ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowExcl);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((cancelTransactionID != -1) ? cancelTransactionID.ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[16]) != -1) ? Utils.SQLObjectGetId(row[16]).ToString() : ""));
                        if (pInclReversals && (reversedReconID == mExport.RecondID))
                        {
                            this.mExcelView.setCellFormat(this.mRow, this.mCol, "dd/MM/yyyy hh:mm");
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (Utils.SQLObjectGetDateTime(row[17]) == System.Data.SqlTypes.SqlDateTime.MinValue) ? "" : Utils.SQLObjectGetDateTime(row[17]).ToString());
                        }
                        if (cancelTransactionID > 0)
                            this.mExcelView.setRowFontColor(this.mRow, Color.Red);
                        totalExcl += rowExcl;
                        totalTax += rowTax;
                        totalAmount += rowAmount;
                    }
                    // The returns total row uses columns 9 to 12 and is added into the grand
                    // totals.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 9, "Total Returns (Charges)");
                    this.mExcelView.setCellValue(this.mRow, 10, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 11, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 12, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get transactions", exception);
            }
        }

        /// <summary>
        /// Cost of Sales section. On top of the expenses fragment, both branches keep only expense
        /// type 13, the Levy_Refund enum value, or types whose ShowRefund is false. getPayments
        /// selects the complementary set (not 13, not Levy_Refund, ShowRefund true), so each
        /// expense type with a non-NULL ShowRefund is listed in exactly one of the two places.
        /// </summary>
        private void getExpenses(bool pSummarised, bool pInclReversals)
        {
            int totalQty = 0;
            Decimal totalExcl = 0;
            Decimal totalTax = 0;
            Decimal totalAmount = 0;
            try
            {
                if (pSummarised)
                {
                    string sQL = "SELECT  (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, ISNULL(SUM(SdTransactions.Quantity), 0)";
                    if (pInclReversals)
                    {
                        // Reversed expense rows are picked by ExpenseTypeID IS NOT NULL plus the
                        // reversals fragment, and negated by CASE when reversed in this day-end.
                        sQL = string.Concat(new string[] { 
                        sQL, 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN ((SdTransactions.Amount - SdTransactions.Tax1) * -1) ELSE (SdTransactions.Amount - SdTransactions.Tax1) END) AS Excl", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Tax1 * -1) ELSE SdTransactions.Tax1 END) AS Tax", mExport.RecondID), 
                        string.Format(", SUM(CASE WHEN SdTransactions.Reversed_SalesReconID={0} THEN (SdTransactions.Amount * -1) ELSE SdTransactions.Amount END) AS Incl", mExport.RecondID), 
                        " FROM SdTransactions", 
                        " WHERE ((", 
                        this.mExport.GetExpensesSQLWhere().Replace("WHERE", ""), 
                        ") OR ", 
                        "(SdTransactions.ExpenseTypeID IS NOT NULL AND ", 
                        this.mExport.GetReversalsSQLWhere().Replace("WHERE", ""), 
                        "))"
                        });
                    }
                    else
                    {
                        sQL = sQL + ", SUM(SdTransactions.Amount - SdTransactions.Tax1), SUM(SdTransactions.Tax1), SUM(SdTransactions.Amount) FROM SdTransactions";
                        sQL = sQL + this.mExport.GetExpensesSQLWhere();
                    }
                    // The type filter is appended with AND after the WHERE built above. In the
                    // reversal branch the whole OR is bracketed first, so reversed rows are
                    // filtered too. WITH (NOLOCK) reads SdlExpenseTypes without taking shared
                    // locks.
                    sQL = ((sQL + " AND ((SdTransactions.ExpenseTypeID = " + 13.ToString()) + ") OR (SdTransactions.ExpenseTypeID = " + ((int)ExpenseTypeTypes.Levy_Refund).ToString()) + ") OR (SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + ")))";
                    // One line per expense type, labelled by the Expense subquery.
                    sQL = sQL + " GROUP BY SdTransactions.ExpenseTypeID ORDER BY SdTransactions.ExpenseTypeID";
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Cost of Sales (Expenses)");
                    foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, "")).Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[0]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[2]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[3]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[4]));
                        totalQty += Utils.SQLObjectGetId(row[1]);
                        totalExcl += Utils.SQLObjectGetDecimal(row[2]);
                        totalTax += Utils.SQLObjectGetDecimal(row[3]);
                        totalAmount += Utils.SQLObjectGetDecimal(row[4]);
                    }
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Total Cost of Sales (Expenses)");
                    this.mExcelView.setCellValue(this.mRow, 2, totalQty);
                    this.mExcelView.setCellValue(this.mRow, 3, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 4, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 5, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
                else
                {
                    // Same 19-position layout as the detailed charges query, with the expense-type
                    // name at position 3.
                    string sQL = "SELECT  SdTransactions.TransactionID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " INNER JOIN SdReservations ON " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (SdTransactions.Tax1),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, (SdTransactions.Amount - SdTransactions.Tax1),(SELECT R.SalesReconID FROM SdTransactions R WHERE R.TransactionID = SdTransactions.Cancel_TransactionID),DateChanged,SdTransactions.Reversed_SalesReconID FROM SdTransactions";
                    if (pInclReversals)
                        sQL = (((sQL + " WHERE ((" + this.mExport.GetExpensesSQLWhere().Replace("WHERE", "")) + ") OR ") + "(SdTransactions.ExpenseTypeID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))");
                    else
                        sQL = sQL + this.mExport.GetExpensesSQLWhere();
                    // Same expense-type filter as the grouped query, so the detailed rows and the
                    // summary cover the same set.
                    sQL = ((sQL + " AND ((SdTransactions.ExpenseTypeID = " + 13.ToString()) + ") OR (SdTransactions.ExpenseTypeID = " + ((int)ExpenseTypeTypes.Levy_Refund).ToString()) + ") OR (SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + ")))";

                    // Detailed expenses are ordered by ExpenseTypeID, keeping each type's rows
                    // together.
                    sQL = sQL + " ORDER BY SdTransactions.ExpenseTypeID";
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow++, 1, "Cost of Sales (Expenses)");
                    createHeader(false, pInclReversals);
                    foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, "")).Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        Decimal rowExcl = Utils.SQLObjectGetDecimal(row[15]);
                        Decimal rowTax = Utils.SQLObjectGetDecimal(row[9]);
                        Decimal rowAmount = Utils.SQLObjectGetDecimal(row[10]);
                        int cancelTransactionID = Utils.SQLObjectGetId(row[14]);
                        int reversedReconID = Utils.SQLObjectGetId(row[18]);
                        if (reversedReconID == mExport.RecondID)
                        {
                            rowExcl *= -1;
                            rowTax *= -1;
                            rowAmount *= -1;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[0]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[2]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[5]) != -1) ? Utils.SQLObjectGetId(row[5]).ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowExcl);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((cancelTransactionID != -1) ? cancelTransactionID.ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[16]) != -1) ? Utils.SQLObjectGetId(row[16]).ToString() : ""));
                        if (pInclReversals && (reversedReconID == mExport.RecondID))
                        {
                            this.mExcelView.setCellFormat(this.mRow, this.mCol, "dd/MM/yyyy hh:mm");
                            // Here Date Changed is written as dd/MM/yyyy text, while the charges,
                            // levies and returns loops use the default DateTime.ToString.
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (Utils.SQLObjectGetDateTime(row[17]) == System.Data.SqlTypes.SqlDateTime.MinValue) ? "" : Utils.SQLObjectGetDateTime(row[17]).ToString("dd/MM/yyyy"));
                        }
                        if (cancelTransactionID > 0)
                            this.mExcelView.setRowFontColor(this.mRow, Color.Red);
                        totalExcl += rowExcl;
                        totalTax += rowTax;
                        totalAmount += rowAmount;
                    }
                    // The expenses total row uses columns 9 to 12 and is added into the grand
                    // totals.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 9, "Total Cost of Sales (Expenses)");
                    this.mExcelView.setCellValue(this.mRow, 10, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 11, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 12, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get transactions", exception);
            }
        }

        /// <summary>
        /// Two-argument form used for the summarised calls. It passes false for pInclReversals,
        /// which the summarised branch does not read.
        /// </summary>
        private void getPayments(bool pSummarised, bool pIsSupplierPayment)
        {
            getPayments(pSummarised, pIsSupplierPayment, false);
        }
        /// <summary>
        /// Writes a Receipts &amp; Payments section. pIsSupplierPayment switches between two
        /// disjoint row sets. The normal pass takes payments not of type kPayoutID, or of that type
        /// with an invoice link in SxInvoiceTransaction, plus refund-shown expense types. The
        /// supplier pass takes only kPayoutID payments with no invoice link. Only the detailed
        /// branch feeds mCashTotal or mPayoutsTotal and the grand totals.
        /// </summary>
        private void getPayments(bool pSummarised, bool pIsSupplierPayment, bool pInclReversals)
        {
            string currency = "";
            // Counts quantities only in the summarised branch; the detailed branch leaves it at 0
            // when it adds into mTotalQty.
            int total = 0;
            Decimal receiptsTotal = 0;
            string sQL;
            string query;
            Decimal payoutTotal = 0;
            Decimal cashTotal = 0;
            // Keeps the Cash Balance line in the grouped summary to at most one.
            bool foundPettyCash = false;

            try
            {
                if (pSummarised)
                {
                    // Grouped query. Positions: 0 payment-type name, or expense-type name when
                    // PaymentTypeID is NULL; 1 quantity; 2 amount; 3 adjustment, the negated sum
                    // of reversal rows with the same PaymentTypeID; 4 PaymentTypeID; 5
                    // ExpenseTypeID. SdTransactions is renamed T in the reversal fragment so the
                    // subquery's rows stay apart from the outer row it correlates with. The
                    // ordering puts the kCashID and kPayoutID groups first.
                    sQL = "SELECT  (SELECT CASE WHEN (SdTransactions.PaymentTypeID IS NOT NULL) THEN (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) ELSE (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) END) AS Payment,ISNULL(SUM(SdTransactions.Quantity), 0),SUM(SdTransactions.Amount),(SELECT (SUM(T.Amount) * -1) FROM SdTransactions T" + mExport.GetReversalsSQLWhere().Replace("SdTransactions", "T") + " AND T.PaymentTypeID IS NOT NULL AND T.PaymentTypeID=SdTransactions.PaymentTypeID),SdTransactions.PaymentTypeID ,SdTransactions.ExpenseTypeID " +
                                " FROM SdTransactions WHERE (" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", string.Empty) + 
                                (!pIsSupplierPayment ?
                                " AND  ((SdTransactions.PaymentTypeID <> " + SdlUtils.Cashup.kPayoutID.ToString() + ") OR " + "((SdTransactions.PaymentTypeID = " + SdlUtils.Cashup.kPayoutID.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))"
                                : " AND  ((SdTransactions.PaymentTypeID = " + SdlUtils.Cashup.kPayoutID.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))") + 
                                ")" + (!pIsSupplierPayment ? " OR (" +
                                "(" + this.mExport.GetExpensesSQLWhere().Replace("WHERE", string.Empty) + ") AND " +
                                "(SdTransactions.ExpenseTypeID <> " + 13.ToString() + ") AND " + "(SdTransactions.ExpenseTypeID <> " + ((int)ExpenseTypeTypes.Levy_Refund).ToString() + ") AND " + "(SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))" : "") + " " +
                                "GROUP BY SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID " +
                                " ORDER BY " +
                                " CASE WHEN (SdTransactions.PaymentTypeID=" + SdlUtils.Cashup.kCashID.ToString() + " OR SdTransactions.PaymentTypeID=" + SdlUtils.Cashup.kPayoutID.ToString() + ") THEN 0 ELSE 1 END,SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";
                    // The title goes on the row after the cursor. doDayEnd steps the cursor back
                    // beforehand, so the title lands on that header row.
                    this.mRow++;

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, pIsSupplierPayment ? "Receipts & Supplier Payments" : "Receipts & Payments");

                    foreach (DataRow aRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, "")).Rows)
                    {
                        // Row total = amount + adjustment. Example: a group with Amount 1000 and
                        // reversal rows of 200 in this day-end gets an adjustment of -200 and a
                        // total of 800.
                        Decimal currentRowTotal = 0;
                        currentRowTotal = Utils.SQLObjectGetDecimal(aRow[2]) + Utils.SQLObjectGetDecimal(aRow[3]);
                        int paymentType = Utils.SQLObjectGetId(aRow[4]);

                        int expenseType = Utils.SQLObjectGetId(aRow[5]);

                        // Cash and payout groups are sorted first, so their sums are complete when
                        // the first other group arrives. At that point, if payoutTotal is above 0,
                        // one Cash Balance line with payout plus cash goes into columns 3 and 5.
                        // Example: cash 2000 and payout 500, then another group, gives a Cash
                        // Balance of 2500 above that group's line.
                        if (paymentType == SdlUtils.Cashup.kPayoutID)
                        {
                            payoutTotal += currentRowTotal;
                        }
                        else if(paymentType == SdlUtils.Cashup.kCashID)
                        {
                            cashTotal += currentRowTotal;
                        }
                        else if(!foundPettyCash && payoutTotal > 0)
                        {
                            foundPettyCash = true;
                            
                            mRow++;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 3, "Cash Balance");
                            mExcelView.setCellValue(mRow, 5, payoutTotal + cashTotal);
                        }

                        // Each group goes on its own row in columns 1 to 5: name, quantity,
                        // amount, adjustment and the combined total.
                        this.mRow++;
                        this.mCol = 1;

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[0]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(aRow[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(aRow[2]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(aRow[3]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, currentRowTotal);

                        // Quantity and combined totals are summed for the Total Receipts line
                        // only. They stay out of the grand totals and out of the cash and payout
                        // accumulators.
                        total += Utils.SQLObjectGetId(aRow[1]);
                        receiptsTotal += currentRowTotal;
                    }

                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Total Receipts");
                    this.mExcelView.setCellValue(this.mRow, 2, total);
                    this.mExcelView.setCellValue(this.mRow, 5, receiptsTotal);
                }
                else
                {
                    sQL = " SELECT ";
                    // Positions: 0 TransactionID, 1 DateCreated, 2 BankDate, 3 payment or expense
                    // name, 4 PayoutReason for kPayoutID rows, else Comments, 5 ReservationID, 6
                    // guest, 7 group, 8 account, 9 Tax1, 10 Amount, 11 ForexAmount, 12
                    // ForexSymbol, 13 creating user, 14 editing user, 15 ChangeReason, 16
                    // Cancel_TransactionID, 17 PaymentTypeID, 18 Reversed_SalesReconID, 19 Amount
                    // minus Tax1, 20 ExpenseTypeID.
                    sQL = sQL + " SdTransactions.TransactionID,SdTransactions.DateCreated,SdTransactions.BankDate," +
                                    "(SELECT CASE WHEN (SdTransactions.PaymentTypeID IS NOT NULL) THEN (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) ELSE (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) END) AS Payment,CASE WHEN (SdTransactions.PaymentTypeID=" + SdlUtils.Cashup.kPayoutID.ToString() + ") THEN SdTransactions.PayoutReason ELSE SdTransactions.Comments END," +
                                    "SdTransactions.ReservationID,(SELECT (C.Lastname + ' ' + C.Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " C INNER JOIN SdReservations ON C.ContactID = SdReservations.ContactID " +
                                    "WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Guest,(SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp," +
                                    "(SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WHERE A.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account,SdTransactions.Tax1,SdTransactions.Amount,SdTransactions.ForexAmount,SdTransactions.ForexSymbol,(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName,(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser,SdTransactions.ChangeReason,SdTransactions.Cancel_TransactionID,SdTransactions.PaymentTypeID," +
                                    "SdTransactions.Reversed_SalesReconID,(SdTransactions.Amount - SdTransactions.Tax1),SdTransactions.ExpenseTypeID";
                    sQL = sQL + " FROM SdTransactions";
                    // Both WHERE forms leave one parenthesis open, and the pass filter appended to
                    // query closes it. The normal pass becomes (payments or reversal payments AND
                    // the payout/invoice test) OR refund-shown expenses. The supplier pass becomes
                    // (payments or reversal payments AND kPayoutID with no invoice link). Reversal
                    // rows are therefore split between the passes the same way as ordinary rows.
                    if (pInclReversals)
                    {
                        sQL = sQL + " WHERE (((" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + ") OR " +
                                            "(SdTransactions.PaymentTypeID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + "))";
                    }
                    else
                    {
                        sQL = sQL + " WHERE (" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", "");
                    }

                    query = sQL;
                    if (!pIsSupplierPayment)
                    {
                        query = query + " AND  ((SdTransactions.PaymentTypeID <> " + SdlUtils.Cashup.kPayoutID.ToString() + ") OR " + "((SdTransactions.PaymentTypeID = " + SdlUtils.Cashup.kPayoutID.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))) OR ((" + 
                            this.mExport.GetExpensesSQLWhere().Replace("WHERE", string.Empty) + ") AND " + 
                            "(SdTransactions.ExpenseTypeID <> " + 13.ToString() + ") AND " + "(SdTransactions.ExpenseTypeID <> " + ((int)ExpenseTypeTypes.Levy_Refund).ToString() + ") AND " + "(SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else 
                    {
                        query = query + " AND  ((SdTransactions.PaymentTypeID = " + SdlUtils.Cashup.kPayoutID.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL)))";
                    }

                    // Ordering by UserID first keeps each creating user's rows together, which the
                    // user break in the loop depends on. Within a user, rows follow expense type
                    // and then payment type, so category breaks come in sequence.
                    query = query + " ORDER BY SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID, SdTransactions.ReservationID";

                    // Per-type totals printed after the detailed groups: name and SUM(Amount) per
                    // PaymentTypeID and ExpenseTypeID, with the same pass filter. It uses only the
                    // payments fragment, with no reversal clause and no sign flip, and puts the
                    // cash and payout types first as the summary does.
                    string QueryTotal = 
                        "SELECT " +
                                "(SELECT CASE WHEN (SdTransactions.PaymentTypeID IS NOT NULL) THEN (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) " +
                                "ELSE (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) END) AS Payment,SUM(SdTransactions.Amount) " +
                                " FROM SdTransactions WHERE (" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", "") +
                                (!pIsSupplierPayment ? 
                                " AND  ((SdTransactions.PaymentTypeID <> " + SdlUtils.Cashup.kPayoutID.ToString() + ") OR " + "((SdTransactions.PaymentTypeID = " + SdlUtils.Cashup.kPayoutID.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))) OR ((" +
                                this.mExport.GetExpensesSQLWhere().Replace("WHERE", string.Empty) + ") AND " +
                                "(SdTransactions.ExpenseTypeID <> " + 13.ToString() + ") AND " + "(SdTransactions.ExpenseTypeID <> " + ((int)ExpenseTypeTypes.Levy_Refund).ToString() + ") AND " + "(SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))"
                                : " AND  ((SdTransactions.PaymentTypeID = " + SdlUtils.Cashup.kPayoutID.ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL)))") +
                           " GROUP BY SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID " +
                           " ORDER BY " +
                           " CASE WHEN (SdTransactions.PaymentTypeID=" + SdlUtils.Cashup.kCashID.ToString() + " OR SdTransactions.PaymentTypeID=" + SdlUtils.Cashup.kPayoutID.ToString() + ") THEN 0 ELSE 1 END, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";


                    // The title goes on one row, the post-increment moves to the next, and
                    // createHeader writes the payments header there with the Forex Amount column.
                    this.mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow++, 1, pIsSupplierPayment ? "Receipts & Supplier Payments" : "Receipts & Payments");
                    createHeader(true, false);
                    Decimal incl = 0;
                    Decimal totalAmount = 0;
                    Decimal totalExcl = 0;
                    Decimal totalTax = 0;
                    // Three levels of sums: currentRowAmount* and incl for the current payment
                    // category, group* for the current user, and total* for the whole pass.
                    Decimal groupExcl = 0;
                    Decimal groupTax = 0;
                    Decimal groupAmount = 0;

                    string type = "";
                    string previousType = "";

                    // firstRow marks where the current user's rows begin, for the outline group
                    // written at each user break.
                    bool first = true;
                    int firstRow = 0;

                    int previousPaymentType = 0;
                    int previousExpenseType = 0;

                    int currentPaymentType = 0;
                    int currentExpenseType = 0;

                    Decimal currentRowAmountExcl = 0;
                    Decimal currentRowAmountTax = 0;
                    
                    // Columns 10 to 12 hold the three money columns and are set to width 12 for
                    // this pass.
                    mExcelView.setColWidth(10, 12);
                    mExcelView.setColWidth(11, 12);
                    mExcelView.setColWidth(12, 12);

                    // Both queries run before any row is written. table keeps the per-type totals
                    // that are printed after the loop.
                    DataTable table2 = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(query, ""));
                    DataTable table = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(QueryTotal, ""));
                    foreach (DataRow aRow in table2.Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        // type holds the creating user's name from position 13. The user-break
                        // check below compares it with the previous row's name.
                        type = Utils.SQLObjectGetString(aRow[13]).Trim();
                        currentPaymentType = Utils.SQLObjectGetId(aRow[17]);
                        currentExpenseType = Utils.SQLObjectGetId(aRow[20]);

                        // User change detected
                        if (first)
                        {
                            // The first row only seeds the previous values, so no subtotal is
                            // written before any data has been read.
                            firstRow = mRow;
                            previousPaymentType = currentPaymentType;
                            previousExpenseType = currentExpenseType;
                            previousType = type;
                            first = false;
                        }
                        else if (previousType != type)
                        {
                            // On a user break, the row number already incremented for this data
                            // row is reused for the closing lines. Example, normal pass with mRow
                            // at 20: the category subtotal goes on 20 and Total Payments, with the
                            // user name in column 14, on 22. Rows up to 22 are grouped, 23 stays
                            // blank, and the data row goes on 24, which is also the next firstRow.
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 9, "Total " + (previousPaymentType > 0 ? SdlCache.GetPaymentTypeName(previousPaymentType) : SdlCache.GetExpenseTypeName(previousExpenseType)));
                            mExcelView.setCellValue(mRow, 10, currentRowAmountExcl);
                            mExcelView.setCellValue(mRow, 11, currentRowAmountTax);
                            mExcelView.setCellValue(mRow++, 12, incl);
                            mRow++;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 9, "Total Payments");
                            mExcelView.setCellValue(mRow, 10, groupExcl);
                            mExcelView.setCellValue(mRow, 11, groupTax);
                            mExcelView.setCellValue(mRow, 12, groupAmount);
                            mExcelView.setCellValue(mRow, 14, previousType);
                            
                            // The normal pass hands its cash sum to mCashTotal. The supplier pass
                            // writes a Payout Total line two rows down and hands its payout sum to
                            // mPayoutsTotal.
                            if (!pIsSupplierPayment)
                            {
                                mRow++;
                                mCashTotal += cashTotal;                            
                            }
                            else
                            {
                                mRow++;
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 10, "Payout Total");
                                mExcelView.setCellValue(mRow++, 12, payoutTotal);

                                mPayoutsTotal += payoutTotal;
                            }

                            // Outlines the user's rows, including their subtotal lines, as one
                            // collapsible group from firstRow to the row before the cursor.
                            mExcelView.group(firstRow, mRow - 1);                            
                            firstRow = mRow + 1;
                            mRow++;

                            // The user and category sums reset so the next user starts from zero.
                            // previousPaymentType moves to this row's type, while
                            // previousExpenseType keeps its old value until the category check
                            // below.
                            groupExcl = 0;
                            groupTax = 0;
                            groupAmount = 0;
                            cashTotal = 0;
                            payoutTotal = 0;
                            previousType = type;
                            previousPaymentType = currentPaymentType;

                            currentRowAmountExcl = 0;
                            currentRowAmountTax = 0;
                            incl = 0;
                        }

                        // Payment Category change detected
                        if (previousPaymentType != currentPaymentType || previousExpenseType != currentExpenseType)
                        {
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 9, "Total " + (previousPaymentType > 0 ? SdlCache.GetPaymentTypeName(previousPaymentType) : SdlCache.GetExpenseTypeName(previousExpenseType)));
                            mExcelView.setCellValue(mRow, 10, currentRowAmountExcl);
                            mExcelView.setCellValue(mRow, 11, currentRowAmountTax);
                            mExcelView.setCellValue(mRow++, 12, incl);
                            mRow++;

                            currentRowAmountExcl = 0;
                            currentRowAmountTax = 0;
                            incl = 0;
                            previousPaymentType = currentPaymentType;
                            previousExpenseType = currentExpenseType;
                        }

                        Decimal rowTax = Utils.SQLObjectGetDecimal(aRow[9]);
                        Decimal rowAmount = Utils.SQLObjectGetDecimal(aRow[10]);
                        Decimal rowExcl = Utils.SQLObjectGetDecimal(aRow[19]);
                        
                        // Rows reversed in this day-end are negated before being summed and
                        // written, as in the other sections.
                        if (Utils.SQLObjectGetId(aRow[18]) == mExport.RecondID)
                        {
                            rowTax *= -1;
                            rowAmount *= -1;
                            rowExcl *= -1;
                        }

                        // Each amount goes into all three levels: category, user and whole pass.
                        groupAmount += rowAmount;
                        groupTax += rowTax;
                        groupExcl += rowExcl;
                        currentRowAmountExcl += rowExcl;
                        currentRowAmountTax += rowTax;
                        incl += rowAmount;

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(aRow[0]));
                        // Created gets a date-time cell format and the bank date a date-only
                        // format before their text values are written.
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy hh:mm");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(aRow[1]).ToString());
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(aRow[2]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(aRow[5]) != -1) ? Utils.SQLObjectGetId(aRow[5]).ToString() : ""));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowExcl);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, rowAmount);

                        currency = Utils.SQLObjectGetString(aRow[12]);
                        // The symbol becomes literal text inside a custom numeric format. For
                        // symbol USD and amount 12.5, the cell reads USD 12.50.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(aRow[11]).ToString(currency + " 0.00"));
                        // The user name goes into column 14, under Created By, followed by the
                        // editing user, the change reason and the cancel link.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, type);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[14]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(aRow[15]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (Utils.SQLObjectGetId(aRow[16]) != -1) ? Utils.SQLObjectGetId(aRow[16]).ToString(): "");

                        // Rows with a positive cancel link are drawn in red, as in the other
                        // detailed sections.
                        if (Utils.SQLObjectGetId(aRow[16]) > 0)
                            this.mExcelView.setRowFontColor(this.mRow, Color.Red);

                        // Rows with payment-type ID 20 add to payoutTotal and those with ID 1 add
                        // to cashTotal for the current user. These sums reach the class-level
                        // totals only at user breaks and after the loop.
                        if (Utils.SQLObjectGetId(aRow[17]) == 20)
                        {
                            payoutTotal += rowAmount;
                        }

                        if (Utils.SQLObjectGetId(aRow[17]) == 1)
                        {
                            cashTotal += rowAmount;
                        }

                        totalExcl += rowExcl;
                        totalTax += rowTax;
                        totalAmount += rowAmount;
                    }

                    // After the loop, the last category and the last user are closed the same way
                    // as at a break, except that the category label looks up only the payment-type
                    // name. With no rows, previousPaymentType is 0, the sums are zero and firstRow
                    // is still 0 when passed to group.
                    this.mRow++;
                    mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 9, "Total " + SdlCache.GetPaymentTypeName(previousPaymentType));
                    this.mExcelView.setCellValue(this.mRow, 10, currentRowAmountExcl);
                    this.mExcelView.setCellValue(this.mRow, 11, currentRowAmountTax);
                    this.mExcelView.setCellValue(this.mRow++, 12, incl);

                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 9, "Total Payments");
                    mExcelView.setCellValue(mRow, 10, groupExcl);
                    mExcelView.setCellValue(mRow, 11, groupTax);
                    mExcelView.setCellValue(mRow, 12, groupAmount);
                    mExcelView.setCellValue(mRow, 14, previousType);

                    if (!pIsSupplierPayment)
                    {
                        mRow++;
                        mCashTotal += cashTotal;
                    }
                    else
                    {
                        mRow++;
                        mRow++;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, 10, "Payout Total");
                        mExcelView.setCellValue(mRow++, 12, payoutTotal);

                        mPayoutsTotal += payoutTotal;
                    }

                    mExcelView.group(firstRow, mRow - 1);

                    // One bold row per QueryTotal result follows, with "Total" and the name in
                    // column 9 and the summed amount in column 12.
                    foreach (DataRow aRow in table.Rows)
                    {
                        this.mRow++;
                        this.mExcelView.setRowFontBold(this.mRow);
                        this.mExcelView.setCellValue(this.mRow, 9, "Total " + Utils.SQLObjectGetString(aRow[0]).Trim());
                        this.mExcelView.setCellValue(this.mRow, 12, Utils.SQLObjectGetDecimal(aRow[1]));
                    }

                    // Column 9 is widened to 15 for the labels. The pass's Total Receipts figures
                    // then go into columns 10 to 12 and are added into the grand totals.
                    this.mRow++;
                    mExcelView.setRowFontBold(this.mRow);
                    mExcelView.setColWidth(9, 15);
                    this.mExcelView.setCellValue(this.mRow, 9, "Total Receipts");
                    this.mExcelView.setCellValue(this.mRow, 10, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 11, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 12, totalAmount);

                    this.mTotalQty += total;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get transactions", exception);
            }
        }

        /// <summary>
        /// Lists reversals of every kind, with no product, levy or expense filter.
        /// </summary>
        private void getReversals(bool pSummarised)
        {
            getReversals(pSummarised, ReversalTypes.None);
        }

        /// <summary>
        /// Lists the rows matched by the export's reversals fragment as negative amounts.
        /// pReversalTypes narrows them to product, levy or expense rows, and None keeps all of
        /// them. The section totals are added into the grand totals like every other section's.
        /// </summary>
        private void getReversals(bool pSummarised, ReversalTypes pReversalTypes)
        {
            int totalQty = 0;
            Decimal totalExcl = 0;
            Decimal totalTax = 0;
            Decimal totalAmount = 0;
            try
            {
                if (pSummarised)
                {
                    // Two increments leave a blank row. The title goes on the row reached, and
                    // with None no title text is written there, only bold formatting.
                    mRow++;
                    mRow++;
                    // Positions: 0 product, 1 levy, 2 expense names, 3 quantity, then excl, tax
                    // and amount, each summed and negated. Grouping by all three IDs gives one
                    // line per code.
                    string sQL = "SELECT  (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product,(SELECT SdlLevies.Name FROM SdlLevies WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy,(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense,ISNULL(SUM(SdTransactions.Quantity), 0),(SUM(SdTransactions.Amount - SdTransactions.Tax1) * -1),(SUM(SdTransactions.Tax1) * -1),(SUM(SdTransactions.Amount) * -1) FROM SdTransactions" + this.mExport.GetReversalsSQLWhere();
                    if (pReversalTypes == ReversalTypes.ProductsCharges)
                    {
                        sQL = sQL + " AND SdTransactions.ProductID IS NOT NULL";
                        this.mExcelView.setCellValue(this.mRow, 1, "Reversals - Sales (Charges)");
                    }
                    else if (pReversalTypes == ReversalTypes.Levies)
                    {
                        sQL = sQL + " AND SdTransactions.LevyID IS NOT NULL";
                        this.mExcelView.setCellValue(this.mRow, 1, "Reversals - Levies");
                    }
                    else if (pReversalTypes == ReversalTypes.Expenses)
                    {
                        sQL = sQL + " AND SdTransactions.ExpenseTypeID IS NOT NULL";
                        this.mExcelView.setCellValue(this.mRow, 1, "Reversals - Cost of Sales (Expenses)");
                    }
                    sQL = sQL + " GROUP BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID";
                    this.mExcelView.setRowFontBold(this.mRow);
                    foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sQL, "")).Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        // The name column is chosen to match the type filter. With None no name is
                        // written, mCol stays at 1, and the quantity lands in column 1.
                        if (pReversalTypes == ReversalTypes.ProductsCharges)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[0]).Trim());
                        else if (pReversalTypes == ReversalTypes.Levies)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[1]).Trim());
                        else if (pReversalTypes == ReversalTypes.Expenses)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[2]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[3]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[4]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[5]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[6]));
                        totalQty += Utils.SQLObjectGetId(row[3]);
                        totalExcl += Utils.SQLObjectGetDecimal(row[4]);
                        totalTax += Utils.SQLObjectGetDecimal(row[5]);
                        totalAmount += Utils.SQLObjectGetDecimal(row[6]);
                    }
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 1, "Total Corrections/Reversals");
                    this.mExcelView.setCellValue(this.mRow, 2, totalQty);
                    this.mExcelView.setCellValue(this.mRow, 3, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 4, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 5, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
                else
                {
                    // Positions: 0 TransactionID, 1 DateCreated, 2 DateEffective, 3 product, 4
                    // levy, 5 payment, 6 expense names, 7 Comments, 8 ReservationID, 9 guest, 10
                    // group, 11 account, 12 negated Tax1, 13 negated Amount, 14 creating user, 15
                    // editing user, 16 ChangeReason, 17 Cancel_TransactionID, 18 SalesReconID of
                    // the cancelled transaction, 19 DateChanged, 20 negated Amount minus Tax1.
                    // Every amount is negated in SQL, so the loop writes them as read.
                    string sQLWhere = "SELECT  SdTransactions.TransactionID,SdTransactions.DateCreated,SdTransactions.DateEffective,(SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product,(SELECT SdlLevies.Name FROM SdlLevies WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy,(SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment,(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense,SdTransactions.Comments,SdTransactions.ReservationID,(SELECT (C.Lastname + ' ' + C.Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " C INNER JOIN SdReservations ON C.ContactID = SdReservations.ContactID WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Guest,(SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp,(SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WHERE A.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account,(SdTransactions.Tax1 * -1),(SdTransactions.Amount * -1),(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName,(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser,SdTransactions.ChangeReason,SdTransactions.Cancel_TransactionID,(SELECT R.SalesReconID FROM SdTransactions R WHERE R.TransactionID = SdTransactions.Cancel_TransactionID),DateChanged,((SdTransactions.Amount - SdTransactions.Tax1) * -1) FROM SdTransactions" + this.mExport.GetReversalsSQLWhere();
                    if (pReversalTypes == ReversalTypes.ProductsCharges)
                        sQLWhere = sQLWhere + " AND SdTransactions.ProductID IS NOT NULL";
                    else if (pReversalTypes == ReversalTypes.Levies)
                        sQLWhere = sQLWhere + " AND SdTransactions.LevyID IS NOT NULL";
                    else if (pReversalTypes == ReversalTypes.Expenses)
                        sQLWhere = sQLWhere + " AND SdTransactions.ExpenseTypeID IS NOT NULL";
                    // Rows are ordered by product, levy, payment type and then expense type, so
                    // each kind of reversal appears together.
                    sQLWhere = sQLWhere + " ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";
                    // Supplies @DateChanged with the day-end date. The query text built here never
                    // names it, so the parameter matters only if the reversals fragment uses it.
                    List<DBParam> pDBParameters = new List<DBParam>();
                    DBParam parameter;
                    parameter = new DBParam {
                        Name = "@DateChanged",
                        DBType = DbType.DateTime,
                        Value = this.mReconDate
                    };
                    pDBParameters.Add(parameter);
                    DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sQLWhere, pDBParameters));
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    // With None, the title says these corrections will be exported. A narrowed
                    // call just uses Reversals. Either way the header follows on the next row.
                    if (pReversalTypes == ReversalTypes.None)
                        this.mExcelView.setCellValue(this.mRow++, 1, "Corrections/Reversals for transactions recorded on previous day-end - (will be exported to accounting system)");
                    else
                        this.mExcelView.setCellValue(this.mRow++, 1, "Reversals");
                    createHeader(false, true);
                    foreach (DataRow row in dataSetTable.Rows)
                    {
                        this.mRow++;
                        this.mCol = 1;
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetId(row[0]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[1]).ToString());
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, "dd/MM/yyyy");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[2]).ToString("dd/MM/yyyy"));
                        // Each of these cells is written, and mCol advanced, only when
                        // SQLObjectGetString returns a non-null value. A null therefore shifts the
                        // following cells one column to the left.
                        if (Utils.SQLObjectGetString(row[3]) != null)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[3]).Trim());
                        if (Utils.SQLObjectGetString(row[7]) != null)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[7]).Trim());
                        if (Utils.SQLObjectGetString(row[8]) != null)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[8]).Trim());
                        if (Utils.SQLObjectGetString(row[9]) != null)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[9]).Trim());
                        if (Utils.SQLObjectGetString(row[10]) != null)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[10]).Trim());
                        if (Utils.SQLObjectGetString(row[11]) != null)
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[11]).Trim());
                        // The amounts go in the order Excl (position 20), Tax (12) and Amount
                        // (13). The remaining cells follow the reversal header: created by,
                        // edit/cancel by, reason, cancel link, day-end number and date changed.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[20]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[12]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDecimal(row[13]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[14]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[15]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[16]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[17]) != -1) ? Utils.SQLObjectGetId(row[17]).ToString() : ""));
                        // Rows with a positive cancel link are drawn in red.
                        if (Utils.SQLObjectGetId(row[17]) > 0)
                            this.mExcelView.setRowFontColor(this.mRow, Color.Red);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, ((Utils.SQLObjectGetId(row[18]) != -1) ? Utils.SQLObjectGetId(row[18]).ToString() : ""));
                        // A DateChanged equal to SqlDateTime.MinValue is written as an empty
                        // string; any other value is written with the default DateTime.ToString.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (Utils.SQLObjectGetDateTime(row[19]) == System.Data.SqlTypes.SqlDateTime.MinValue) ? "" : Utils.SQLObjectGetDateTime(row[19]).ToString());
                        totalExcl += Utils.SQLObjectGetDecimal(row[20]);
                        totalTax += Utils.SQLObjectGetDecimal(row[12]);
                        totalAmount += Utils.SQLObjectGetDecimal(row[13]);
                    }
                    // The reversal total row uses columns 9 to 12. totalQty stays 0 in this
                    // branch, so only the summarised form adds quantities to the grand quantity
                    // total.
                    this.mRow++;
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setCellValue(this.mRow, 9, "Total Corrections/Reversals");
                    this.mExcelView.setCellValue(this.mRow, 10, totalExcl);
                    this.mExcelView.setCellValue(this.mRow, 11, totalTax);
                    this.mExcelView.setCellValue(this.mRow, 12, totalAmount);
                    this.mTotalQty += totalQty;
                    this.mTotalExcl += totalExcl;
                    this.mTotalTax += totalTax;
                    this.mTotal += totalAmount;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get transactions", exception);
            }
        }

        /// <summary>
        /// Writes the header row at the current mRow without moving it. It writes 12 fixed columns,
        /// Forex Amount at 13 for payments, then Created By, plus five edit/cancel columns when
        /// pIsReversals. It also sets the currency format on whole columns 10 to 12 and returns
        /// with mCol reset to 1.
        /// </summary>
        private void createHeader(bool pIsPayments, bool pIsReversals)
        {
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "TransactionID");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Created");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pIsPayments ? "Bank Date" : "Effective");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Code");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Comment");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Folio");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Guest");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Group");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Account");
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount Excl");
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax");
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount");
            if (pIsPayments)
            {
                // The Forex Amount column is right-aligned, 13 wide, and formatted with the
                // getCurrencyFormat overload that takes an empty-string argument, unlike the other
                // money columns.
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
                mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat(""));
                mExcelView.setColWidth(this.mCol, 13);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Forex Amount");
            }
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Created By");
            if (pIsReversals)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Edit/Cancel By");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Edit/Cancel Reason");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Cancel LinkID");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Day-end No");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Date Changed");
            }
            this.mCol = 1;
        }
    }
}
