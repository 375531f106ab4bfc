/*
 * Builds a month-end posting report as a spreadsheet and returns it as a report viewer.
 * ViewSelectedReport loads the month-end date, resets the row and column cursors and the running
 * total, and writes one of two headers: a summarised one (by GL code, optionally split per
 * account) or a detailed one with one line per transaction. It then calls the section methods in a
 * fixed order. Each section builds SQL from the filter clauses of the export object, writes its
 * rows at the shared row cursor mRow and adds its own total into mTotal. The flags mSummarised and
 * mGroupAccounts are set before any section runs and choose the query shape and column layout for
 * every section. The grand total can be saved as a closing balance before the sheet goes to the
 * converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using SdlUtils;
using SdlUtils.Structs;
using System.Text;

namespace TorteBex.Month_End
{
    /// <summary>
    /// One instance keeps its cursors, flags and running total in fields that every section method
    /// reads and writes, so calls on one instance must run one after another. ViewSelectedReport
    /// resets the cursors and the total at its start, which is what lets an instance be reused for
    /// a second report.
    /// </summary>
    public class ViewSelected
    {
        /// <summary>
        /// Grand total across the sections. A section adds its own total only after all of its rows
        /// are written. ViewSelectedReport then writes this total at the foot and, with
        /// pSaveClosingBalance, passes it to GenerateBalances.
        /// </summary>
        decimal mTotal = 0;
        /// <summary>
        /// Financial period number of the month-end month, counted from the venue's year-end month.
        /// It is written in the Posting Month column of every summarised row, so all rows of one
        /// report carry the same value.
        /// </summary>
        int mPeriod = 1;
        /// <summary>
        /// Export object created anew for each report call. Its RecondID decides which rows are
        /// flagged as reversals. Its Get...SQLWhere methods supply the filter clause that every
        /// section query is built around, so it must exist before any section runs.
        /// </summary>
        SdlPastelExport mExport;
        DateTime mMonthEndDate;

        /// <summary>
        /// Spreadsheet under construction. Column widths, formats and alignments are set on it by
        /// the header code before any section writes data into those columns.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, starting at 1. Every cell write is followed by mCol++, so the order of
        /// setCellValue calls alone decides which header a value falls under. Each data row resets
        /// it to 1.
        /// </summary>
        int mCol = 0;
        /// <summary>
        /// Row cursor, starting at 1, shared by every section. Each section advances it for its
        /// title, for every data row and for its total row, so the next section starts below the
        /// previous one instead of overwriting it.
        /// </summary>
        int mRow = 0;
        /// <summary>
        /// When this flag or mGroupAccounts is true, every section runs its GROUP BY query and
        /// writes the summary layout. When both are false, the sections write one line per
        /// transaction in the detailed layout.
        /// </summary>
        bool mSummarised = false;
        /// <summary>
        /// Adds the account name to the summary SELECT and AccountID to the GROUP BY, so each GL
        /// code splits into one row per account. It also inserts an Account column, which moves
        /// Quantity through Tax % one place to the right.
        /// </summary>
        bool mGroupAccounts = false;
        string mDescription= "";

        /// <summary>A transaction's tax: its five tax amounts summed (SQL).</summary>
        const string TaxTotal = "ISNULL(SdTransactions.Tax1, 0) + ISNULL(SdTransactions.Tax2, 0) + ISNULL(SdTransactions.Tax3, 0) + ISNULL(SdTransactions.Tax4, 0) + ISNULL(SdTransactions.Tax5, 0)";

        /// <summary>
        /// Builds the full report for pMonthEndID and returns the converter's viewer. A
        /// pMonthEndFilter of 0 runs every category section, and a ReportingFilter value runs only
        /// its own section. pSaveClosingBalance forces the full run and stores the grand total. Any
        /// exception inside the try block comes back as "Could not run posting report" with the
        /// cause as its inner exception.
        /// </summary>
        public Report ViewSelectedReport(int pMonthEndID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pSaveClosingBalance = false)
        {
            // Heading lines handed to the report converter as parameters rather than written into
            // sheet cells. Only the summarised branch fills this list, so the detailed report
            // passes it empty.
            var lParameters = new List<string>();

            // The date is read before the try block. A failure here therefore surfaces as "Could
            // not get Month-end Date" itself, without the outer "Could not run posting report"
            // wrapper.
            this.mMonthEndDate = this.getMonthEndDate(pMonthEndID);
            // The flags are stored in fields before any section runs, because the section methods
            // read them from the fields rather than taking them as arguments.
            this.mSummarised = pSummarise;
            this.mGroupAccounts = pGroupAccounts;

            // The title joins the month-end ID with the month name and four-digit year from the
            // "MMMM yyyy" pattern. The month name follows the current culture.
            string lTitle = "Month-end " + pMonthEndID.ToString() + " - " + this.mMonthEndDate.ToString("MMMM yyyy");
            try
            {
                // Cursors and total are reset on every call, so a reused instance starts at the
                // top of a new sheet with a zero total.
                this.mRow = 1;
                this.mCol = 1;
                this.mTotal = 0;
                // Every section method reads mExport, both for its filter clauses and for RecondID
                // in the IsReversal expression, so it is created here before any section is
                // called.
                this.mExport = new SdlPastelExport(pMonthEndID, this.mMonthEndDate, false);

                this.mExcelView = new ClosedXML("Month-end " + pMonthEndID.ToString() + " - " + this.mMonthEndDate.ToString("MMMM yyyy"));

                // Counts months from the month after the venue's year-end month. With YearEnd 2, a
                // March month-end takes the else branch: 3 - 2 = 1. January takes this branch: 1 +
                // 12 - 2 = 11, and February gives 2 + 12 - 2 = 12. With YearEnd 12 every month
                // takes this branch, so March gives 3 + 12 - 12 = 3.
                if (this.mMonthEndDate.Month <= SdlCache.ActiveVenue.YearEnd)
                {
                    this.mPeriod = this.mMonthEndDate.Month + 12 - SdlCache.ActiveVenue.YearEnd;
                }
                else
                {
                    this.mPeriod = this.mMonthEndDate.Month - SdlCache.ActiveVenue.YearEnd;
                }


                // Summary header branch, used when either grouping flag is set. Row 1 stays empty
                // and row 2 is styled. The column headers go on row 3 unless a description row is
                // inserted first.
                if (this.mSummarised || this.mGroupAccounts)
                {
                    //***************************************************************************************************************************
                    //Summarized report header
                    //***************************************************************************************************************************

                    this.mRow++;
                    // Row 2 gets bold, size-8 styling. The heading text is not written into it; it
                    // is collected in lParameters for the converter instead.
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.setRowFontSize(this.mRow, 8);

                    //Heading - report name (summarised)
                    if (mGroupAccounts)
                    {
                        // When both flags are true, the account grouping wins the heading,
                        // matching the data layout, which also follows mGroupAccounts first.
                        lParameters.Add("Accounting system posting report - Summarised by GL code – Account Summary");
                    }
                    else {
                        lParameters.Add("Accounting system posting report - Summarised by GL code – Full Summary");
                    
                    }

                    //Report period
                    lParameters.Add("Using Month-end " + pMonthEndID.ToString() + " - " + this.mMonthEndDate.ToString("MMMM yyyy"));

                    if (!string.IsNullOrEmpty(this.mDescription))
                    {
                        this.mRow++;

                        this.mExcelView.setCellValue(this.mRow, this.mCol, this.mDescription);
                    }

                    // Column header row. Each label is followed by mCol++, so the order of these
                    // labels must match the order in which the section methods write their cells.
                    this.mRow++;

                    this.mExcelView.setRowFontBold(this.mRow);

                    //Table headers (summarised)
                    this.mExcelView.setColWidth(this.mCol, 20);
                    // Width, format and alignment are applied per column index once here. The data
                    // written later into the same column picks them up.
                    this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Posting Month");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "GL Code");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "GL Description");

                    // The Account column exists only when grouping by account. Without it,
                    // Quantity is column 4, Amount less Tax 5, Tax 6, Amount including Tax 7 and
                    // Tax % 8; with it, each moves one place right. The section totals and the
                    // grand total put their label under Tax and their figure under Amount
                    // including Tax, so they depend on these positions.
                    if (pGroupAccounts)
                    {
                        // ************************************************************************
                        // Only added if account code is shown
                        // ************************************************************************
                        this.mExcelView.setColWidth(this.mCol, 20);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, "Account");
                    }

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Quantity");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    // The three amount columns take the currency format supplied by the sheet
                    // wrapper. The Tax % column below uses one decimal place instead.
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount less Tax");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount including Tax");

                    this.mExcelView.setColFormat(this.mCol, "0.0");
                    this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax %");

                    // Resetting the column cursor after the header lets the first section title
                    // land in column 1. The sections also reset it at the start of every data row.
                    mCol = 1;
                }
                else
                {
                    //***************************************************************************************************************************
                    //Detailed report header
                    //***************************************************************************************************************************

                    if (!string.IsNullOrEmpty(this.mDescription))
                    {
                        this.mRow++;

                        this.mExcelView.setCellValue(this.mRow, this.mCol, this.mDescription);
                    }

                    // Detailed header on row 2, leaving row 1 empty. This layout writes no heading
                    // lines, so lParameters is passed to the converter empty.
                    this.mRow++;

                    this.mExcelView.setRowFontBold(this.mRow);

                    //Table headers (detailed)
                    this.mExcelView.setColWidth(this.mCol, 8);
                    // The detailed layout has 27 columns: Folio 1, Invoice # 2, Created 3,
                    // Effective Date 4, Bank Date 5, GL Code 6, Product Code 7, Description 8,
                    // Guest 9, Group 10, Account 11, Tax 12, Amount 13, Created By 14, Edit/Cancel
                    // By 15, Edit/Cancel Reason 16, Cancel LinkID 17, then five Tax % / Tax Amount
                    // pairs in columns 18 to 27.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Folio");

                    this.mExcelView.setColWidth(this.mCol, 13);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Invoice #");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Created");

                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Effective Date");

                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                    // Only getPayments fills Bank Date. The other sections step over column 5 with
                    // a bare mCol++ so that GL Code still lands in column 6.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Bank Date");

                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "GL Code");

                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Product Code");

                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Description");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Guest");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Group");

                    this.mExcelView.setColWidth(this.mCol, 20);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Account");

                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    // Tax and Amount sit in columns 12 and 13. Detailed section totals put their
                    // label in column 11 and their figure in column 13, so every total lines up
                    // under Amount.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax");

                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount");

                    this.mExcelView.setColWidth(this.mCol, 15);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Created By");

                    this.mExcelView.setColWidth(this.mCol, 15);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Edit/Cancel By");

                    this.mExcelView.setColWidth(this.mCol, 18);
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Edit/Cancel Reason");

                    this.mExcelView.setColWidth(this.mCol, 13);
                    // Cancel LinkID shows the transaction's Cancel_TransactionID. The sections
                    // colour any row with a positive value here red.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Cancel LinkID");

                    //Tax %1
                    this.mExcelView.setColWidth(this.mCol, 10);
                    // The Tax % columns show one decimal place, so a rate read as 15 displays as
                    // 15.0.
                    this.mExcelView.setColFormat(this.mCol, "0.0");
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax % 1");

                    //Tax Amount %1
                    this.mExcelView.setColWidth(this.mCol, 11);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    // Charges and returns fill only the first pair, from Tax1Perc and Tax1.
                    // Levies, expenses and payments fill all five pairs. Reversed rows in any
                    // section leave every pair empty.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax Amount 1");

                    //Tax %2
                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(this.mCol, "0.0");
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax % 2");

                    //Tax Amount %2
                    this.mExcelView.setColWidth(this.mCol, 11);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax Amount 2");

                    //Tax %3
                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(this.mCol, "0.0");
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax % 3");

                    //Tax Amount %3
                    this.mExcelView.setColWidth(this.mCol, 11);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax Amount 3");

                    //Tax %4
                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(this.mCol, "0.0");
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax % 4");

                    //Tax Amount %4
                    this.mExcelView.setColWidth(this.mCol, 11);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax Amount 4");

                    //Tax %5
                    this.mExcelView.setColWidth(this.mCol, 10);
                    this.mExcelView.setColFormat(this.mCol, "0.0");
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax % 5");

                    //Tax Amount %5
                    this.mExcelView.setColWidth(this.mCol, 11);
                    this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax Amount 5");

                    mCol = 1;
                }

                // With this flag true, each category section ORs its own filter with the export's
                // reversal filter. Reversed transactions then appear inside their own category, in
                // red and with the sign flipped, instead of in a separate section.
                bool lInclReversals = true;

                // Full run: the category sections in a fixed order. Each call is preceded by one
                // extra row so that a blank line separates sections. pSaveClosingBalance forces
                // this branch even when a narrower filter is passed, so the total saved below
                // covers every section.
                if (pMonthEndFilter == 0 || pSaveClosingBalance)
                {
                    this.mRow++;
                    this.getCharges(lInclReversals);

                    this.mRow++;
                    this.getLevies(lInclReversals);

                    this.mRow++;
                    // Returns use the charges filter but keep only rows with a set ReturnedDate.
                    // No single filter value below selects them, so they appear only in the full
                    // run.
                    this.getReturns(lInclReversals);

                    this.mRow++;
                    this.getExpenses(lInclReversals);

                    this.mRow++;
                    // getPayments runs twice. With false it writes receipts: non-supplier
                    // payments, invoiced supplier payments and refund-type expenses. With true it
                    // writes supplier payments that have no invoice link. Each run writes its own
                    // titled section and total.
                    this.getPayments(false, lInclReversals);

                    this.mRow++;
                    this.getPayments(true, lInclReversals);

                    this.mRow++;
                    if (!lInclReversals)
                    {
                        this.getReversals();
                    }
                }
                else if (pMonthEndFilter == (int)SdlUtils.Enums.ReportingFilter.SalesCharges)
                {
                    this.mRow++;
                    this.getCharges(lInclReversals);
                }
                else if (pMonthEndFilter == (int)SdlUtils.Enums.ReportingFilter.Levies)
                {
                    this.mRow++;
                    this.getLevies(lInclReversals);
                }
                else if (pMonthEndFilter == (int)SdlUtils.Enums.ReportingFilter.Expenses)
                {
                    this.mRow++;
                    this.getExpenses(lInclReversals);
                }
                else if (pMonthEndFilter == (int)SdlUtils.Enums.ReportingFilter.Payments)
                {
                    this.mRow++;
                    this.getPayments(false, lInclReversals);

                    this.mRow++;
                    this.getPayments(true, lInclReversals);
                }
                else if (pMonthEndFilter == (int)SdlUtils.Enums.ReportingFilter.Corrections)
                {
                    // The Corrections filter lists reversed transactions of every category as one
                    // section, with tax and amount negated in the SQL rather than in the loop.
                    this.mRow++;
                    this.getReversals();
                }
                
                // The grand total row is skipped for the four venue IDs listed. mTotal is still
                // accumulated for them and, with pSaveClosingBalance, still saved. The three
                // increments leave two blank rows above the total.
                if (SdlCache.ActiveVenue.VenueID != 16981 && SdlCache.ActiveVenue.VenueID != 16218 && SdlCache.ActiveVenue.VenueID != 16082 && SdlCache.ActiveVenue.VenueID != 17829)
                {
                    this.mRow++;
                    this.mRow++;
                    this.mRow++;

                    this.mExcelView.setRowFontBold(this.mRow);
                    // The grand total is placed like the section totals. In the summary layout the
                    // label goes under Tax and the figure under Amount including Tax: columns 6
                    // and 7, or 7 and 8 with the Account column. In the detailed layout the label
                    // goes under Account (11) and the figure under Amount (13).
                    if (this.mSummarised || this.mGroupAccounts)
                    {
                        if (mGroupAccounts)
                        {
                            this.mExcelView.setCellValue(this.mRow, 7, "Month-end Total");
                            this.mExcelView.setCellValue(this.mRow, 8, this.mTotal);
                        }
                        else
                        {
                            this.mExcelView.setCellValue(this.mRow, 6, "Month-end Total");
                            this.mExcelView.setCellValue(this.mRow, 7, this.mTotal);
                        }
                    }
                    else
                    {
                        this.mExcelView.setCellValue(this.mRow, 11, "Month-end Total");
                        this.mExcelView.setCellValue(this.mRow, 13, this.mTotal);
                    }
                }
                this.mExcelView.setPageOrientation(true);

                // The closing balance is saved from mTotal only after every section has added to
                // it. The branch condition above ensures all category sections ran whenever this
                // flag is set.
                if (pSaveClosingBalance)
                {
                    MonthEndAnalysisClass.GenerateBalances(pMonthEndID, this.mTotal, false);
                }

                // The converter receives the sheet, the title, an empty list, the heading lines,
                // and the month-end date as both start and end. The viewer it builds is the
                // method's result.
                TorteBex.ReportConverter.FromExcelReport lFromExcelReport = new TorteBex.ReportConverter.FromExcelReport(mExcelView, lTitle, new List<string>(), lParameters, this.mMonthEndDate, this.mMonthEndDate, false);

                return lFromExcelReport.GetReportViewer();
            }
            catch (Exception lEx)
            {
                // Every failure is rethrown under one message with the original kept as the inner
                // exception. A failure inside a section therefore shows its own "Could not get
                // transactions" one level down.
                throw new Exception("Could not run posting report", lEx);
            }
        }

        /// <summary>
        /// Writes the Sales (Charges) section: transactions matching the export's charges filter
        /// whose ReturnedDate is unset, meaning NULL or not later than the SQL Server datetime
        /// minimum. With pInclReversals it adds reversed product transactions under the same
        /// ReturnedDate test. getReturns applies the opposite ReturnedDate test to the same filter,
        /// so each charge falls into one of the two sections. The section total is added to mTotal.
        /// </summary>
        private void getCharges(bool pInclReversals = false)
        {
            decimal lTotalCharges = 0;

            try
            {
                StringBuilder lSQL = new StringBuilder();
                if (this.mSummarised || this.mGroupAccounts)
                {
                    // Summary result positions: 0 GL code, 1 count of non-null Quantity values (a
                    // row count, not a quantity sum), 2 summed tax, 3 summed amount, 4 Tax1Perc, 5
                    // account name only with mGroupAccounts, then GL description and IsReversal.
                    // The reading loop finds the last two through lDescColumn.
                    lSQL.Append("SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((" + TaxTotal + ")),SUM(SdTransactions.Amount)");
                    lSQL.Append(",Tax1Perc");

                    if (this.mGroupAccounts)
                    {
                        // Correlated subquery on the shared accounts table. It is valid in a
                        // grouped SELECT because SdTransactions.AccountID is added to the GROUP BY
                        // further down under the same flag.
                        lSQL.Append(",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)");
                    }

                    // IsReversal is 1 when the transaction's Reversed_MonthEndID equals the
                    // export's RecondID. The reading loop uses it to negate the figures and colour
                    // the row red.
                    lSQL.Append(",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal");
                    // GL code join. When both the transaction and the GL row carry a POS revenue
                    // ID, those must match as well as the product. When neither carries one, only
                    // the product must match. A transaction with a revenue ID never joins a GL row
                    // without one, and the reverse also fails.
                    lSQL.Append(" FROM SdTransactions FULL OUTER JOIN SdlGLCodes ON ((SdTransactions.ProductID=SdlGLCodes.ProductID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.ProductID=SdTransactions.ProductID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))");

                    if (pInclReversals)
                    {
                        // Replace removes the WHERE keyword from the export's clauses so each can
                        // be wrapped in parentheses and ORed. The result keeps charges-filter
                        // rows, or product rows matching the reversal filter, both with
                        // ReturnedDate unset.
                        String lSDSql = "(" + this.mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)) )";
                        String lReversalSql = "(SdTransactions.ProductID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)))";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        // Without reversals, the export clause is appended whole, so it supplies
                        // the WHERE keyword that the following AND extends.
                        lSQL.Append(this.mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME))");
                    }

                    // Grouping by Reversed_MonthEndID keeps reversed and ordinary transactions of
                    // one GL code in separate rows. Each row then has a single IsReversal value,
                    // and its sign can be flipped as a unit. Grouping by Tax1Perc also splits a GL
                    // code into one row per distinct rate.
                    lSQL.Append(" GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                    lSQL.Append(",Tax1Perc");
                    lSQL.Append(", SdTransactions.Reversed_MonthEndID");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",SdTransactions.AccountID");
                    }

                    lSQL.Append(" ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                }
                else
                {
                    // Detailed result positions: 0 invoice ID (first non-cancelled invoice link),
                    // 1 created, 2 effective, 3 product name and description, 4 comments, 5
                    // reservation ID, 6 guest, 7 group name, 8 account name, 9 tax total, 10
                    // amount, 11 creator, 12 editor, 13 change reason, 14 cancel transaction ID,
                    // 15 GL code, 16 Tax1Perc, 17 Tax1, 18 IsReversal.
                    lSQL.Append("SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" + TaxTotal + "),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID,");
                    // The detail GL code is the first SdlGLCodes row matching on product only,
                    // without the POS revenue test used by the summary join. A product with
                    // several GL rows shows whichever one TOP 1 returns.
                    lSQL.Append("(SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WHERE SdlGLCodes.ProductID = SdTransactions.ProductID) AS GLAccount,SdTransactions.Tax1Perc,SdTransactions.Tax1,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal FROM SdTransactions");

                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)) )";
                        String lReversalSql = "(SdTransactions.ProductID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME)) )";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        lSQL.Append(this.mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NULL OR SdTransactions.ReturnedDate <= CAST('1753-1-1' AS DATETIME))");
                    }

                    lSQL.Append(" ORDER BY SdTransactions.ProductID");
                }

                // Runs the assembled SQL. The empty second argument is passed as is. Any failure
                // here or in the loop below reaches the catch and is rethrown as "Could not get
                // transactions".
                DataTable lReportDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSQL.ToString(), ""));

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                // Bold section title in column 1. Data rows begin on the next row.
                this.mExcelView.setCellValue(this.mRow, 1, "Sales (Charges)");

                // Position of the GL description in the summary result: 5 normally, or 6 when the
                // account name column comes before it. IsReversal sits one position further on.
                int lDescColumn = 5;

                if (this.mGroupAccounts)
                {
                    lDescColumn = 6;
                }

                foreach (DataRow lRow in lReportDataTable.Rows)
                {
                    this.mRow++;
                    this.mCol = 1;

                    if (this.mSummarised || this.mGroupAccounts)
                    {

                        // Tax and amount arrive as sums, and the amount excluding tax is their
                        // difference, taken before any sign flip. Example: a reversed row with tax
                        // 15 and amount 115 gives 100. All three then become -15, -115 and -100,
                        // and the row turns red.
                        decimal lTaxAmount =SBase.Utils.SQLObjectGetDecimal(lRow[2]);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[3]);
                        decimal lAmountExclTax = lAmount - lTaxAmount;
                        if (SBase.Utils.SQLGetObjectBoolean(lRow[lDescColumn + 1]))
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                            lTaxAmount = lTaxAmount * -1;
                            lAmount = lAmount * -1;
                            lAmountExclTax = lAmountExclTax * -1;
                        }

                        // Cells follow the summary header: period, GL code, GL description,
                        // optional account, count, amount less tax, tax, amount, Tax %. A blank GL
                        // code or description shows "Unspecified", and a blank account name shows
                        // "Guest".
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mPeriod);

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[0]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[0]).Trim()));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[lDescColumn]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[lDescColumn]).Trim()));
                        if (this.mGroupAccounts)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[5]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(lRow[5]).Trim()));
                        }

                        // The count comes from COUNT, which returns a number and not NULL, so
                        // Convert.ToInt32 does not meet a DBNull here.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt32(lRow[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmountExclTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);
                        // The section total adds the signed amount, so a reversed row lowers it.
                        // Example: rows of 115 and reversed -40 total 75.
                        lTotalCharges = lTotalCharges + lAmount;

                        // Charges select only Tax1Perc, so their Tax % shows that rate alone. The
                        // levy, expense and payment sections fall back through Tax2Perc to
                        // Tax5Perc.
                        double lTaxPerc = SBase.Utils.SQLGetDouble(lRow[4]);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxPerc);
                    }
                    else
                    {
                        // In detailed rows the reversal flag is at position 18. A reversal negates
                        // both tax and amount before they are written and totalled, and colours
                        // the row red.
                        bool lReversal = SBase.Utils.SQLGetObjectBoolean(lRow[18]);
                        if (lReversal)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[9]) * (lReversal ? -1 : 1);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[10]) * (lReversal ? -1 : 1);

                        // Folio shows the reservation ID, or stays blank when SQLObjectGetId gives
                        // -1, which this code treats as no value.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[5]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[5]).ToString() : "");
                        // Invoice # goes through getInvoiceNumber, which blanks any ID of 0 or
                        // less.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getInvoiceNumber(SBase.Utils.SQLObjectGetId(lRow[0])));
                        // Created is written as the full date-and-time text of the current
                        // culture. Effective Date is written as the short date text.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[2]).ToShortDateString());
                        // Bank Date (column 5) is left empty for charges. Skipping it keeps GL
                        // Code in column 6.
                        this.mCol++;
                        // GL code from position 15 goes under GL Code, the product from 3 under
                        // Product Code and the comments from 4 under Description.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[15]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[14]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[14]).ToString() : "");

                        // Tax % 1 and Tax Amount 1 are written only for ordinary rows. For a
                        // reversed row, tax appears only as the negated total in column 12.
                        if (!lReversal)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[16]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[17]));
                        }

                        // A row linked to a cancel transaction is coloured red as well, the same
                        // colour used for reversals.
                        if (SBase.Utils.SQLObjectGetId(lRow[14]) > 0)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        lTotalCharges = lTotalCharges + lAmount;
                    }
                }

                // Total row directly below the last data row. When the query returns nothing, it
                // sits directly under the title and shows 0.
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);

                // Label and figure use the same columns as the grand total, so section totals and
                // the month total line up in one column.
                if (this.mSummarised || this.mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        this.mExcelView.setCellValue(this.mRow, 7, "Total Sales (Charges)");
                        this.mExcelView.setCellValue(this.mRow, 8, lTotalCharges);
                    }
                    else
                    {
                        this.mExcelView.setCellValue(this.mRow, 6, "Total Sales (Charges)");
                        this.mExcelView.setCellValue(this.mRow, 7, lTotalCharges);
                    }
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 11, "Total Sales (Charges)");
                    this.mExcelView.setCellValue(this.mRow, 13, lTotalCharges);
                }
                // The section total joins the grand total only after every row has been written.
                // An exception before this point leaves mTotal without this section's amount.
                this.mTotal = this.mTotal + lTotalCharges;
            }
            catch (Exception lEx)
            {
                // Every section wraps its failures under this same message. The inner exception
                // carries the SQL or conversion error that identifies the cause.
                throw new Exception("Could not get transactions", lEx);
            }
        }

        /// <summary>
        /// Writes the Levies section. GL codes are joined and rows filtered on LevyID with the
        /// export's levy clause. Otherwise it follows getCharges, except that all five tax
        /// rate/amount pairs are read and there is no ReturnedDate split.
        /// </summary>
        private void getLevies(bool pInclReversals = false)
        {
            decimal lTotalLevies = 0;

            try
            {
                StringBuilder lSQL = new StringBuilder();
                if (this.mSummarised || this.mGroupAccounts)
                {
                    // Summary result positions: 0 GL code, 1 count, 2 tax sum, 3 amount sum, 4 to
                    // 8 Tax1Perc to Tax5Perc, 9 account name only with mGroupAccounts, then GL
                    // description (9 or 10) with IsReversal one after it.
                    lSQL.Append("SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((" + TaxTotal + ")),SUM(SdTransactions.Amount)");
                    lSQL.Append(",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)");
                    }

                    lSQL.Append(",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal");
                    // Same POS revenue rule as the charges join, keyed on LevyID instead of
                    // ProductID.
                    lSQL.Append(" FROM SdTransactions FULL OUTER JOIN SdlGLCodes ON ((SdTransactions.LevyID=SdlGLCodes.LevyID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.LevyID=SdTransactions.LevyID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))");

                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ")";
                        // Requiring a LevyID keeps reversed transactions of other categories out
                        // of this section.
                        String lReversalSql = "(SdTransactions.LevyID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        lSQL.Append(this.mExport.GetLeviesSQLWhere());
                    }

                    lSQL.Append("GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                    // All five rates are in the GROUP BY, so transactions that differ in any one
                    // rate get separate summary rows.
                    lSQL.Append(",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc");
                    lSQL.Append(", SdTransactions.Reversed_MonthEndID");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",SdTransactions.AccountID");
                    }
                    lSQL.Append(" ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                }
                else
                {
                    // Same detailed layout as charges up to position 14, with the levy name at 3.
                    // Then 15 is the GL code, 16 to 25 are Tax1Perc/Tax1 through Tax5Perc/Tax5 in
                    // rate-amount pairs, and 26 is IsReversal.
                    lSQL.Append("SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT SdlLevies.Name FROM SdlLevies WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" + TaxTotal + "),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID,");
                    lSQL.Append("(SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WHERE SdlGLCodes.LevyID = SdTransactions.LevyID) AS GLAccount,SdTransactions.Tax1Perc,SdTransactions.Tax1,SdTransactions.Tax2Perc,SdTransactions.Tax2,SdTransactions.Tax3Perc,SdTransactions.Tax3,SdTransactions.Tax4Perc,SdTransactions.Tax4,SdTransactions.Tax5Perc,SdTransactions.Tax5,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal FROM SdTransactions");

                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetLeviesSQLWhere().Replace("WHERE", "") + ")";
                        String lReversalSql = "(SdTransactions.LevyID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        lSQL.Append(this.mExport.GetLeviesSQLWhere());
                    }
                    lSQL.Append(" ORDER BY SdTransactions.LevyID");
                }

                DataTable lReportDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSQL.ToString(), ""));

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                this.mExcelView.setCellValue(this.mRow, 1, "Levies");

                // 9 without the account column, 10 with it; IsReversal is read at lDescColumn + 1.
                int lDescColumn = 9;

                if (this.mGroupAccounts)
                {
                    lDescColumn = 10;
                }

                foreach (DataRow lRow in lReportDataTable.Rows)
                {
                    this.mRow++;
                    this.mCol = 1;

                    if (this.mSummarised || this.mGroupAccounts)
                    {
                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[2]);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[3]);
                        decimal lAmountExclTax = lAmount - lTaxAmount;
                        // Same sign handling as charges: the amount excluding tax is derived
                        // before the flip, then all three figures are negated for a reversed
                        // group.
                        if (SBase.Utils.SQLGetObjectBoolean(lRow[lDescColumn + 1]))
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                            lTaxAmount = lTaxAmount * -1;
                            lAmount = lAmount * -1;
                            lAmountExclTax = lAmountExclTax * -1;
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mPeriod);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[0]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[0]).Trim()));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[lDescColumn]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[lDescColumn]).Trim()));

                        if (this.mGroupAccounts)
                        {
                            // The account name sits at position 9 for levies because the five rate
                            // columns come before it.
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[9]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(lRow[9]).Trim()));
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt32(lRow[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmountExclTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);

                        // The signed amount goes into the section total, so reversed groups reduce
                        // it.
                        lTotalLevies = lTotalLevies + lAmount;

                        // Tax % is the first positive rate among Tax1Perc to Tax5Perc. Example:
                        // rates 0, 0, 14, 0, 0 give 14. When all five are 0 the cell shows 0.
                        double lTaxPerc = SBase.Utils.SQLGetDouble(lRow[4]);
                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[5]);
                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[6]);

                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[7]);
                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[8]);
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxPerc);
                    }
                    else
                    {
                        // IsReversal is at position 26 in the levy detail query, after the ten tax
                        // columns.
                        bool lReversal = SBase.Utils.SQLGetObjectBoolean(lRow[26]);
                        if (lReversal)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[9]) * (lReversal ? -1 : 1);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[10]) * (lReversal ? -1 : 1);

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[5]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[5]).ToString() : "");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getInvoiceNumber(SBase.Utils.SQLObjectGetId(lRow[0])));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[2]).ToShortDateString());
                        // Bank Date is skipped here too, keeping GL Code in column 6.
                        this.mCol++;

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[15]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[11]).Trim());

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[14]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[14]).ToString() : "");

                        // Ordinary rows fill the five rate/amount pairs in columns 18 to 27 from
                        // positions 16 to 25. Reversed rows leave all ten cells blank.
                        if (!lReversal)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[16]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[17]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[18]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[19]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[20]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[21]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[22]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[23]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[24]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[25]));
                        }

                        // A positive cancel transaction ID colours the row red, whether or not it
                        // is a reversal.
                        if (SBase.Utils.SQLObjectGetId(lRow[14]) > 0)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        lTotalLevies = lTotalLevies + lAmount;
                    }
                }

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                if (this.mSummarised || this.mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        this.mExcelView.setCellValue(this.mRow, 7, "Total Levies");
                        this.mExcelView.setCellValue(this.mRow, 8, lTotalLevies);
                    }
                    else
                    {
                        this.mExcelView.setCellValue(this.mRow, 6, "Total Levies");
                        this.mExcelView.setCellValue(this.mRow, 7, lTotalLevies);
                    }
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 11, "Total Levies");
                    this.mExcelView.setCellValue(this.mRow, 13, lTotalLevies);
                }
                // The levy total joins the grand total only after the loop completes.
                this.mTotal = this.mTotal + lTotalLevies;
            }
            catch (Exception lEx)
            {
                throw new Exception("Could not get transactions", lEx);
            }
        }

        /// <summary>
        /// Writes the Returns (Charges) section from the charges filter, keeping only rows whose
        /// ReturnedDate is later than the SQL Server datetime minimum. Column layout, sign handling
        /// and totals follow getCharges line for line.
        /// </summary>
        private void getReturns(bool pInclReversals = false)
        {
            decimal lTotalReturns = 0;

            try
            {
                StringBuilder lSQL = new StringBuilder();
                if (this.mSummarised || this.mGroupAccounts)
                {
                    lSQL.Append("SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((" + TaxTotal + ")),SUM(SdTransactions.Amount)");
                    lSQL.Append(",Tax1Perc");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)");
                    }

                    lSQL.Append(",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal");
                    lSQL.Append(" FROM SdTransactions FULL OUTER JOIN SdlGLCodes ON ((SdTransactions.ProductID=SdlGLCodes.ProductID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.ProductID=SdTransactions.ProductID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))");

                    if (pInclReversals)
                    {
                        // This ReturnedDate test is the exact negation of the one in getCharges:
                        // NOT NULL and later than the minimum, against NULL or not later. A charge
                        // therefore appears in one section or the other.
                        String lSDSql = "(" + this.mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";
                        String lReversalSql = "( SdTransactions.ProductID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        // Without reversals, the export's charges clause supplies the WHERE, and
                        // the returned-date condition is added with AND.
                        lSQL.Append(this.mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME))");
                    }

                    lSQL.Append(" GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                    lSQL.Append(",Tax1Perc");
                    lSQL.Append(", SdTransactions.Reversed_MonthEndID");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",SdTransactions.AccountID");
                    }

                    lSQL.Append(" ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                }
                else
                {
                    lSQL.Append("SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" + TaxTotal + "),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID,");
                    lSQL.Append("(SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WHERE SdlGLCodes.ProductID = SdTransactions.ProductID) AS GLAccount,SdTransactions.Tax1Perc,SdTransactions.Tax1,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal FROM SdTransactions");

                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetChargesSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";
                        String lReversalSql = "(SdTransactions.ProductID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME)) )";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        lSQL.Append(this.mExport.GetChargesSQLWhere() + " AND (SdTransactions.ReturnedDate IS NOT NULL AND SdTransactions.ReturnedDate > CAST('1753-1-1' AS DATETIME))");
                    }

                    lSQL.Append(" ORDER BY SdTransactions.ProductID");
                }

                DataTable lReportDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSQL.ToString(), ""));

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                this.mExcelView.setCellValue(this.mRow, 1, "Returns (Charges)");

                // 5 or 6, as in charges, since only Tax1Perc is selected.
                int lDescColumn = 5;

                if (this.mGroupAccounts)
                {
                    lDescColumn = 6;
                }

                foreach (DataRow lRow in lReportDataTable.Rows)
                {
                    this.mRow++;
                    this.mCol = 1;

                    if (this.mSummarised || this.mGroupAccounts)
                    {
                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[2]);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[3]);
                        decimal lAmountExclTax = lAmount - lTaxAmount;
                        // A reversed group of returns is negated and coloured red just as in
                        // charges.
                        if (SBase.Utils.SQLGetObjectBoolean(lRow[lDescColumn + 1]))
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                            lTaxAmount = lTaxAmount * -1;
                            lAmount = lAmount * -1;
                            lAmountExclTax = lAmountExclTax * -1;
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mPeriod);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[0]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[0]).Trim()));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[lDescColumn]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[lDescColumn]).Trim()));

                        if (this.mGroupAccounts)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[5]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(lRow[5]).Trim()));
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt32(lRow[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmountExclTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);

                        // Returns are added to the section total with their stored sign; the only
                        // sign change made here is for reversals.
                        lTotalReturns = lTotalReturns + lAmount;

                        double lTaxPerc = SBase.Utils.SQLGetDouble(lRow[4]);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxPerc);
                    }
                    else
                    {
                        bool lReversal = SBase.Utils.SQLGetObjectBoolean(lRow[18]);
                        if (lReversal)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[9]) * (lReversal ? -1 : 1);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[10]) * (lReversal ? -1 : 1);

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[5]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[5]).ToString() : "");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getInvoiceNumber(SBase.Utils.SQLObjectGetId(lRow[0])));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[2]).ToShortDateString());
                        this.mCol++;

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[15]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[13]).Trim());
                        // Cancel LinkID is blank when SQLObjectGetId gives -1.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[14]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[14]).ToString() : "");

                        if (!lReversal)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[16]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[17]));
                        }

                        if (SBase.Utils.SQLObjectGetId(lRow[14]) > 0)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        lTotalReturns = lTotalReturns + lAmount;
                    }
                }

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                if (this.mSummarised || this.mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        this.mExcelView.setCellValue(this.mRow, 7, "Total Returns (Charges)");
                        this.mExcelView.setCellValue(this.mRow, 8, lTotalReturns);
                    }
                    else
                    {
                        this.mExcelView.setCellValue(this.mRow, 6, "Total Returns (Charges)");
                        this.mExcelView.setCellValue(this.mRow, 7, lTotalReturns);
                    }
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 11, "Total Returns (Charges)");
                    this.mExcelView.setCellValue(this.mRow, 13, lTotalReturns);
                }
                // The returns total is added into the grand total like any other section.
                this.mTotal = this.mTotal + lTotalReturns;
            }
            catch (Exception lEx)
            {
                throw new Exception("Could not get transactions", lEx);
            }
        }

        /// <summary>
        /// Writes the Cost of Sales (Expenses) section: expense-type transactions joined to GL
        /// codes on ExpenseTypeID. It keeps only the event deposit and event charge types plus
        /// types whose ShowRefund is false. Types with ShowRefund true, other than those two, go to
        /// the receipts run of getPayments instead.
        /// </summary>
        private void getExpenses(bool pInclReversals = false)
        {
            decimal lTotalExpenses = 0;

            try
            {
                StringBuilder lSQL = new StringBuilder();
                if (this.mSummarised || this.mGroupAccounts)
                {
                    lSQL.Append("SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((" + TaxTotal + ")),SUM(SdTransactions.Amount)");
                    lSQL.Append(",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)");
                    }

                    lSQL.Append(",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal");
                    lSQL.Append(" FROM SdTransactions FULL OUTER JOIN SdlGLCodes ON ((SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL))");

                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ")";
                        // Requiring an ExpenseTypeID keeps reversed rows of other categories out
                        // of this section.
                        String lReversalSql = "(SdTransactions.ExpenseTypeID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        lSQL.Append(this.mExport.GetExpensesSQLWhere());
                    }
                    // This AND is appended after the whole WHERE: after the closing parenthesis
                    // when reversals are included, or after the export clause otherwise. It
                    // therefore restricts ordinary and reversed rows alike. NOLOCK reads the
                    // expense types without waiting on locks held by other sessions.
                    lSQL.Append(" AND ((SdTransactions.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypes.EventDeposit).ToString() + ") OR (SdTransactions.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypes.EventCharge).ToString() + ") OR (SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")))");
                    lSQL.Append(" GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                    lSQL.Append(",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc");
                    lSQL.Append(", SdTransactions.Reversed_MonthEndID");			
                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",SdTransactions.AccountID");
                    }

                    lSQL.Append(" ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                }
                else
                {
                    lSQL.Append("SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" + TaxTotal + "),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID,");
                    // Same detail positions as the levy query: expense type name at 3, GL code at
                    // 15, tax pairs at 16 to 25 and IsReversal at 26.
                    lSQL.Append("(SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WHERE SdlGLCodes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS GLAccount,SdTransactions.Tax1Perc,SdTransactions.Tax1,SdTransactions.Tax2Perc,SdTransactions.Tax2,SdTransactions.Tax3Perc,SdTransactions.Tax3,SdTransactions.Tax4Perc,SdTransactions.Tax4,SdTransactions.Tax5Perc,SdTransactions.Tax5,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal FROM SdTransactions");

                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetExpensesSQLWhere().Replace("WHERE", "") + ")";
                        String lReversalSql = "(SdTransactions.ExpenseTypeID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + ")");
                    }
                    else
                    {
                        lSQL.Append(this.mExport.GetExpensesSQLWhere());
                    }
                    // The detail query applies the same expense-type restriction, so both layouts
                    // list the same transactions.
                    lSQL.Append(" AND ((SdTransactions.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypes.EventDeposit).ToString() + ") OR (SdTransactions.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypes.EventCharge).ToString() + ") OR (SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")))");
                    lSQL.Append(" ORDER BY SdTransactions.ExpenseTypeID");
                }

                DataTable lReportDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSQL.ToString(), ""));

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                this.mExcelView.setCellValue(this.mRow, 1, "Cost of Sales (Expenses)");

                int lDescColumn = 9;

                if (this.mGroupAccounts)
                {
                    lDescColumn = 10;
                }

                foreach (DataRow lRow in lReportDataTable.Rows)
                {
                    this.mRow++;
                    this.mCol = 1;

                    if (this.mSummarised || this.mGroupAccounts)
                    {
                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[2]);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[3]);
                        decimal lAmountExclTax = lAmount - lTaxAmount;
                        // A reversed expense group is negated and coloured red.
                        if (SBase.Utils.SQLGetObjectBoolean(lRow[lDescColumn + 1]))
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                            lTaxAmount = lTaxAmount * -1;
                            lAmount = lAmount * -1;
                            lAmountExclTax = lAmountExclTax * -1;
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mPeriod);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[0]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[0]).Trim()));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[lDescColumn]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[lDescColumn]).Trim()));

                        if (this.mGroupAccounts)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[9]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(lRow[9]).Trim()));
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt32(lRow[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmountExclTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);

                        lTotalExpenses = lTotalExpenses + lAmount;

                        // Tax % falls back from Tax1Perc to Tax5Perc until it finds a positive
                        // rate, as in levies.
                        double lTaxPerc = SBase.Utils.SQLGetDouble(lRow[4]);
                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[5]);
                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[6]);

                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[7]);
                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[8]);
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxPerc);
                    }
                    else
                    {
                        // IsReversal is at position 26 for expenses.
                        bool lReversal = SBase.Utils.SQLGetObjectBoolean(lRow[26]);
                        if (lReversal)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[9]) * (lReversal ? -1 : 1);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[10]) * (lReversal ? -1 : 1);

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[5]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[5]).ToString() : "");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getInvoiceNumber(SBase.Utils.SQLObjectGetId(lRow[0])));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[2]).ToShortDateString());
                        this.mCol++;

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[15]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[14]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[14]).ToString() : "");

                        // Only ordinary rows get the ten rate/amount cells.
                        if (!lReversal)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[16]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[17]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[18]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[19]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[20]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[21]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[22]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[23]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[24]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[25]));
                        }

                        if (SBase.Utils.SQLObjectGetId(lRow[14]) > 0)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        lTotalExpenses = lTotalExpenses + lAmount;
                    }
                }

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                if (this.mSummarised || this.mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        this.mExcelView.setCellValue(this.mRow, 7, "Total Cost of Sales (Expenses)");
                        this.mExcelView.setCellValue(this.mRow, 8, lTotalExpenses);
                    }
                    else
                    {
                        this.mExcelView.setCellValue(this.mRow, 6, "Total Cost of Sales (Expenses)");
                        this.mExcelView.setCellValue(this.mRow, 7, lTotalExpenses);
                    }
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 11, "Total Cost of Sales (Expenses)");
                    this.mExcelView.setCellValue(this.mRow, 13, lTotalExpenses);
                }
                // The expenses total is added with the sign it has after reversal handling.
                this.mTotal = this.mTotal + lTotalExpenses;
            }
            catch (Exception lEx)
            {
                throw new Exception("Could not get transactions", lEx);
            }
        }

        /// <summary>
        /// Writes one payments section. With pIsSupplierPayment it takes only supplier payments
        /// that have no invoice link. Otherwise it takes every other payment type, supplier
        /// payments that do have an invoice link, and expense transactions whose type shows refunds
        /// (excluding event deposits and event charges). Each run writes its own title and total
        /// and adds to mTotal.
        /// </summary>
        private void getPayments(bool pIsSupplierPayment = false, bool pInclReversals = false)
        {
            decimal lTotalPayments = 0;

            try
            {
                StringBuilder lSQL = new StringBuilder();

                if (this.mSummarised || this.mGroupAccounts)
                {
                    // Summary positions match the levy query: rates at 4 to 8, the optional
                    // account name at 9, then GL description and IsReversal.
                    lSQL.Append("SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((" + TaxTotal + ")),SUM(SdTransactions.Amount)");
                    lSQL.Append(",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)");
                    }

                    lSQL.Append(",SdlGLCodes.GLAccountDescription,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal");
                    // GL codes are joined on the payment type when one is set, otherwise on the
                    // expense type. This join has no POS revenue condition.
                    lSQL.Append(" FROM SdTransactions FULL OUTER JOIN SdlGLCodes ON (((SdTransactions.PaymentTypeID IS NOT NULL) AND (SdTransactions.PaymentTypeID=SdlGLCodes.PaymentTypeID)) OR ((SdTransactions.ExpenseTypeID IS NOT NULL) AND (SdTransactions.ExpenseTypeID=SdlGLCodes.ExpenseTypeID)))");
                    string lExpensesSQL = "";
                    string lAdditionalSQL = "";
                    string lInvoiceSQL = "";
                    if (pIsSupplierPayment)
                    {
                        // Supplier run: payment type Supplier with no SxInvoiceTransaction row for
                        // the transaction.
                        lExpensesSQL = " AND  ((SdTransactions.PaymentTypeID = " + ((int)SdlUtils.Enums.PaymentTypes.Supplier).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))";
                    }
                    else
                    {
                        // Receipts run: any payment type other than Supplier, or Supplier with an
                        // invoice link. In SQL a NULL PaymentTypeID fails the <> comparison, so
                        // transactions without a payment type can enter only through
                        // lAdditionalSQL.
                        lExpensesSQL = " AND  ((SdTransactions.PaymentTypeID <> " + ((int)SdlUtils.Enums.PaymentTypes.Supplier).ToString() + ") OR ((SdTransactions.PaymentTypeID = " + ((int)SdlUtils.Enums.PaymentTypes.Supplier).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))";

                        // Refund-type expenses: excludes the two event types that getExpenses
                        // takes and keeps types with ShowRefund true. This is the opposite
                        // ShowRefund value from the set getExpenses uses.
                        lInvoiceSQL = " AND (SdTransactions.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypes.EventDeposit).ToString() + ") AND (SdTransactions.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypes.EventCharge).ToString() + ") AND (SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + "))";

                        // ORed after the payment terms, so these expense rows are not subject to
                        // the payment-type split in lExpensesSQL.
                        lAdditionalSQL = " OR ((" + this.mExport.GetExpensesSQLWhere().Replace("WHERE", string.Empty) + ")" + lInvoiceSQL + ")";
                    }
                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + ")";
                        String lReversalSql = "(SdTransactions.PaymentTypeID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")";

                        // Reversed refund-type expenses are added only in the receipts run, when
                        // lAdditionalSQL is set. They must have an ExpenseTypeID, meet the
                        // lInvoiceSQL conditions and match the reversal filter.
                        String lAltSql = string.IsNullOrEmpty(lAdditionalSQL) ? string.Empty : " OR (((SdTransactions.ExpenseTypeID IS NOT NULL)" + lInvoiceSQL + ") AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + ")";

                        // The shape is ((payments OR reversed payments) AND payment-type split) OR
                        // refund expenses OR reversed refund expenses. In the supplier run the
                        // last two parts are empty strings.
                        lSQL.Append(" WHERE (((" + lSDSql + " OR " + lReversalSql + ") " + lExpensesSQL + ")" + lAdditionalSQL + lAltSql + ")");
                    }
                    else
                    {
                        lSQL.Append(" WHERE ((" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + lExpensesSQL + ")" + lAdditionalSQL + ")");
                    }


                    lSQL.Append(" GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                    lSQL.Append(",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc");
                    lSQL.Append(", SdTransactions.Reversed_MonthEndID");
                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",SdTransactions.AccountID");
                    }
                    lSQL.Append(" ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                }
                else
                {
                    // Detail positions: as in the other sections up to 14, with position 3 holding
                    // the payment type name, or the expense type name when no payment type is set.
                    // Then 15 is BankDate, 16 the GL code, 17 to 26 the tax pairs and 27
                    // IsReversal. Each of these is one position further than in levies because of
                    // BankDate.
                    lSQL.Append("SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT CASE WHEN (SdTransactions.PaymentTypeID IS NOT NULL) THEN (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) ELSE (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) END) AS Payment, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" + TaxTotal + "),  SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, SdTransactions.BankDate,");
                    lSQL.Append("(SELECT TOP 1 SdlGLCodes.GLAccount FROM SdlGLCodes WHERE SdlGLCodes.PaymentTypeID = SdTransactions.PaymentTypeID) AS GLAccount,SdTransactions.Tax1Perc,SdTransactions.Tax1,SdTransactions.Tax2Perc,SdTransactions.Tax2,SdTransactions.Tax3Perc,SdTransactions.Tax3,SdTransactions.Tax4Perc,SdTransactions.Tax4,SdTransactions.Tax5Perc,SdTransactions.Tax5,(CASE WHEN SdTransactions.Reversed_MonthEndID=" + this.mExport.RecondID.ToString() + " THEN (SELECT 1) ELSE (SELECT 0) END) AS IsReversal FROM SdTransactions");
                    string lExpensesSQL = "";
                    string lAdditionalSQL = "";

                    if (pIsSupplierPayment)
                    {
                        lExpensesSQL = " AND  ((SdTransactions.PaymentTypeID = " + ((int)SdlUtils.Enums.PaymentTypes.Supplier).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))";
                    }
                    else
                    {
                        // In the detailed receipts query, refund-type expense rows are ORed in
                        // without a separate reversed-expense term.
                        lAdditionalSQL = " OR ((" + this.mExport.GetExpensesSQLWhere().Replace("WHERE", string.Empty) + ") AND (SdTransactions.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypes.EventDeposit).ToString() + ") AND (SdTransactions.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypes.EventCharge).ToString() + ") AND (SdTransactions.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";

                        lExpensesSQL = " AND  ((SdTransactions.PaymentTypeID <> " + ((int)SdlUtils.Enums.PaymentTypes.Supplier).ToString() + ") OR ((SdTransactions.PaymentTypeID = " + ((int)SdlUtils.Enums.PaymentTypes.Supplier).ToString() + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))";
                    }
                    if (pInclReversals)
                    {
                        String lSDSql = "(" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + lExpensesSQL + ")";
                        // Here the payment-type split sits inside both the ordinary and the
                        // reversed payment terms.
                        String lReversalSql = "(SdTransactions.PaymentTypeID IS NOT NULL AND " + this.mExport.GetReversalsSQLWhere().Replace("WHERE", "") + lExpensesSQL + ")";

                        lSQL.Append(" WHERE (" + lSDSql + " OR " + lReversalSql + lAdditionalSQL + ")");
                    }
                    else
                    {
                        lSQL.Append(" WHERE ((" + this.mExport.GetPaymentsSQLWhere().Replace("WHERE", "") + lExpensesSQL + ")" + lAdditionalSQL + ")");
                    }

                    // Rows are ordered by expense type, then payment type.
                    lSQL.Append(" ORDER BY SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID");
                }

                DataTable lReportDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSQL.ToString(), ""));

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                // The title depends on the run. Both runs label their own total row "Total
                // Payments".
                this.mExcelView.setCellValue(this.mRow, 1, (pIsSupplierPayment ? "Payments (Suppliers)" : "Payments (Receipts)"));

                int lDescColumn = 9;

                if (this.mGroupAccounts)
                {
                    lDescColumn = 10;
                }

                foreach (DataRow lRow in lReportDataTable.Rows)
                {
                    this.mRow++;
                    this.mCol = 1;

                    if (this.mSummarised || this.mGroupAccounts)
                    {

                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[2]);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[3]);
                        decimal lAmountExclTax = lAmount - lTaxAmount;
                        // A reversed group is negated and coloured red, as in the other category
                        // sections.
                        if (SBase.Utils.SQLGetObjectBoolean(lRow[lDescColumn + 1]))
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                            lTaxAmount = lTaxAmount * -1;
                            lAmount = lAmount * -1;
                            lAmountExclTax = lAmountExclTax * -1;
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mPeriod);

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[0]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[0]).Trim()));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[lDescColumn]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[lDescColumn]).Trim()));

                        if (this.mGroupAccounts)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[9]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(lRow[9]).Trim()));
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt32(lRow[1]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmountExclTax);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);

                        // The signed amount goes into this run's total.
                        lTotalPayments = lTotalPayments + lAmount;

                        double lTaxPerc = SBase.Utils.SQLGetDouble(lRow[4]);
                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[5]);
                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[6]);

                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[7]);
                        }

                        if (lTaxPerc <= 0)
                        {
                            lTaxPerc = SBase.Utils.SQLGetDouble(lRow[8]);
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxPerc);
                    }
                    else
                    {
                        // IsReversal is at position 27 for payments.
                        bool lReversal = SBase.Utils.SQLGetObjectBoolean(lRow[27]);
                        if (lReversal)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        decimal lTaxAmount = SBase.Utils.SQLObjectGetDecimal(lRow[9]) * (lReversal ? -1 : 1);
                        decimal lAmount = SBase.Utils.SQLObjectGetDecimal(lRow[10]) * (lReversal ? -1 : 1);

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[5]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[5]).ToString() : "");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getInvoiceNumber(SBase.Utils.SQLObjectGetId(lRow[0])));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[2]).ToShortDateString());
                        // Payments are the only section that fills Bank Date (column 5), from
                        // position 15. The GL code therefore comes from position 16.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[15]).ToShortDateString());

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[16]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[3]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[4]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[6]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[7]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[8]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lAmount);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[11]).Trim());

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[14]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[14]).ToString() : "");

                        if (!lReversal)
                        {
                            // Tax pairs are read from positions 17 to 26, one further than in
                            // levies.
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[17]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[18]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[19]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[20]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[21]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[22]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[23]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[24]));

                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLGetDouble(lRow[25]));
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[26]));
                        }

                        if (SBase.Utils.SQLObjectGetId(lRow[14]) > 0)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        // Every written row's signed amount goes into this run's total.
                        lTotalPayments = lTotalPayments + lAmount;
                    }
                }

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                if (this.mSummarised || this.mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        this.mExcelView.setCellValue(this.mRow, 7, "Total Payments");
                        this.mExcelView.setCellValue(this.mRow, 8, lTotalPayments);
                    }
                    else
                    {
                        this.mExcelView.setCellValue(this.mRow, 6, "Total Payments");
                        this.mExcelView.setCellValue(this.mRow, 7, lTotalPayments);
                    }
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 11, "Total Payments");
                    this.mExcelView.setCellValue(this.mRow, 13, lTotalPayments);
                }
                // Each of the two payment runs adds its own total to mTotal.
                this.mTotal = this.mTotal + lTotalPayments;
            }
            catch (Exception lEx)
            {
                throw new Exception("Could not get transactions", lEx);
            }
        }

        private void getReversals()
        {
            decimal lTotalReversals = 0;

            try
            {
                StringBuilder lSQL = new StringBuilder();
                if (this.mSummarised || this.mGroupAccounts)
                {
                    // Negation happens in SQL, so positions 2 and 3 hold minus the tax sum and
                    // minus the amount sum, and the loop writes them unchanged. Positions: 0 GL
                    // code, 1 count, 2 tax, 3 amount, 4 Tax1Perc, 5 account name only with
                    // mGroupAccounts, then GL description.
                    lSQL.Append("SELECT GLAccount,COUNT(SdTransactions.Quantity),(SUM(" + TaxTotal + ") * -1),(SUM(SdTransactions.Amount) * -1)");
                    lSQL.Append(",Tax1Perc");

                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)");
                    }

                    lSQL.Append(",SdlGLCodes.GLAccountDescription");
                    // GL codes join on whichever of product, levy, expense type or payment type
                    // matches, each under the POS revenue rule of the category sections. The
                    // reversal clause is appended whole, so it supplies its own WHERE.
                    lSQL.Append(" FROM SdTransactions FULL OUTER JOIN SdlGLCodes ON (((SdTransactions.ProductID=SdlGLCodes.ProductID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.ProductID=SdTransactions.ProductID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)) OR " +
                        "((SdTransactions.LevyID = SdlGLCodes.LevyID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.LevyID=SdTransactions.LevyID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)) OR " +
                        "((SdTransactions.ExpenseTypeID = SdlGLCodes.ExpenseTypeID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)) OR " +
                        "((SdTransactions.PaymentTypeID = SdlGLCodes.PaymentTypeID AND SdlGLCodes.PosRevenueID = SdTransactions.POSRevenueID AND SdlGLCodes.PosRevenueID IS NOT NULL AND SdTransactions.POSRevenueID IS NOT NULL) OR " +
                        " (SdlGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID  AND SdlGLCodes.PosRevenueID IS NULL AND SdTransactions.POSRevenueID IS NULL)))" + this.mExport.GetReversalsSQLWhere() + " GROUP BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");

                    // Grouped by Tax1Perc but not by Reversed_MonthEndID, since every row in this
                    // section is a reversal.
                    lSQL.Append(",Tax1Perc");
                    if (this.mGroupAccounts)
                    {
                        lSQL.Append(",SdTransactions.AccountID");
                    }
                    lSQL.Append(" ORDER BY SdlGLCodes.GLAccount,SdlGLCodes.GLAccountDescription");
                }
                else
                {
                    // Detail positions: 0 invoice ID, 1 created, 2 effective, 3 product, 4 levy, 5
                    // payment type, 6 expense type names, 7 comments, 8 reservation ID, 9 guest,
                    // 10 group, 11 account, 12 negated tax, 13 negated amount, 14 creator, 15
                    // editor, 16 change reason, 17 cancel transaction ID. This query has no GL
                    // code or per-rate tax columns.
                    lSQL.Append("SELECT  (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, (SELECT (SdlProducts.Name + ' ' + SdlProducts.Description) FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, (SELECT SdlLevies.Name FROM SdlLevies WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, (SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment, (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, SdTransactions.Comments, SdTransactions.ReservationID, (SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID AND SdTransactions.ContactID IS NOT NULL) AS Guest, (SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL) AS Grp, (SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, ((" + TaxTotal + ") * -1),  (SdTransactions.Amount * -1), (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID FROM SdTransactions" + this.mExport.GetReversalsSQLWhere() + " ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID");
                }

                // The month-end date is bound as @DateChanged and the query runs through
                // GetDataSet2. In this class no other query passes parameters.
                List<DBParam> lParam = new List<DBParam>();
                DBParam lP;

                lP = new DBParam();
                lP.Name = "@DateChanged";
                lP.DBType = DbType.DateTime;
                lP.Value = this.mMonthEndDate;
                lParam.Add(lP);

                DataTable lReportDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL.ToString(), lParam));

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                this.mExcelView.setCellValue(this.mRow, 1, "Corrections/Reversals for transactions recorded on previous month-end");

                // 5 or 6, as in charges. No IsReversal column follows the description in this
                // query.
                int lDescColumn = 5;

                if (this.mGroupAccounts)
                {
                    lDescColumn = 6;
                }

                foreach (DataRow lRow in lReportDataTable.Rows)
                {
                    this.mRow++;
                    this.mCol = 1;

                    if (this.mSummarised || this.mGroupAccounts)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mPeriod);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[0]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[0]).Trim()));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[lDescColumn]) == "" ? "Unspecified" : SBase.Utils.SQLObjectGetString(lRow[lDescColumn]).Trim()));

                        // Tax % shows Tax1Perc alone for this section.
                        double lTaxPerc = SBase.Utils.SQLGetDouble(lRow[4]);
                        //Guest
                        if (this.mGroupAccounts)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetString(lRow[5]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(lRow[5]).Trim()));
                        }

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt32(lRow[1]));
                        // Amount less Tax is the negated amount minus the negated tax. Example: a
                        // reversal of amount 115 with tax 15 gives -115 - (-15) = -100.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (SBase.Utils.SQLObjectGetDecimal(lRow[3]) - SBase.Utils.SQLObjectGetDecimal(lRow[2])));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[2]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDecimal(lRow[3]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, lTaxPerc);

                        // The total adds the negated amount sum, so each reversal lowers it.
                        lTotalReversals = lTotalReversals + SBase.Utils.SQLObjectGetDecimal(lRow[3]);
                    }
                    else
                    {
                        // Folio comes from position 8 and the invoice from 0, then the two dates.
                        // The two bare increments that follow skip Bank Date and GL Code, so the
                        // next value lands in column 7.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[8]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[8]).ToString() : "");
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getInvoiceNumber(SBase.Utils.SQLObjectGetId(lRow[0])));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[1]).ToString());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[2]).ToShortDateString());
                        this.mCol++;
                        this.mCol++;

                        // Positions are read out of order: 3 product, 7 comments, 9 guest and 10
                        // group. With Bank Date and GL Code skipped, they land under Product Code,
                        // Description, Guest and Group in columns 7 to 10.
                        if (lRow[3] != null)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[3]).Trim());
                        }

                        if (lRow[4] != null)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[7]).Trim());
                        }

                        if (lRow[5] != null)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[9]).Trim());
                        }

                        if (lRow[6] != null)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[10]).Trim());
                        }

                        // Positions 11 to 17 fill Account, Tax, Amount, Created By, Edit/Cancel
                        // By, Edit/Cancel Reason and Cancel LinkID in columns 11 to 17. The Tax %
                        // columns stay empty.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[11]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[12]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[13]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[14]).Trim());
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[15]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetString(lRow[16]));
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SBase.Utils.SQLObjectGetId(lRow[17]) != -1 ? SBase.Utils.SQLObjectGetId(lRow[17]).ToString() : "");
                        if (SBase.Utils.SQLObjectGetId(lRow[17]) > 0)
                        {
                            this.mExcelView.setRowFontColor(this.mRow, System.Drawing.Color.Red);
                        }

                        // The total adds position 13, the amount already negated in SQL.
                        lTotalReversals = lTotalReversals + SBase.Utils.SQLObjectGetDecimal(lRow[13]);
                    }
                }

                this.mRow++;

                this.mExcelView.setRowFontBold(this.mRow);

                if (this.mSummarised || this.mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        this.mExcelView.setCellValue(this.mRow, 7, "Total Corrections/Reversals");
                        this.mExcelView.setCellValue(this.mRow, 8, lTotalReversals);
                    }
                    else
                    {
                        this.mExcelView.setCellValue(this.mRow, 6, "Total Corrections/Reversals");
                        this.mExcelView.setCellValue(this.mRow, 7, lTotalReversals);
                    }
                }
                else
                {
                    this.mExcelView.setCellValue(this.mRow, 11, "Total Corrections/Reversals");
                    this.mExcelView.setCellValue(this.mRow, 13, lTotalReversals);
                }

                // Added to mTotal like any other section, so a reversal of 115 lowers the grand
                // total by 115.
                this.mTotal = this.mTotal + lTotalReversals;
            }
            catch (Exception lEx)
            {
                throw new Exception("Could not get transactions", lEx);
            }
        }

        /// <summary>
        /// Reads MonthEndDate for the given ID. With no matching row the current date and time is
        /// returned; with several rows the last one read wins. Errors come back as "Could not get
        /// Month-end Date" with the cause inside.
        /// </summary>
        private DateTime getMonthEndDate(int pMonthEndID)
        {
            DateTime lMonthEndDate = DateTime.Now;
            try
            {
                foreach (DataRow lRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows)
                {
                    lMonthEndDate = SBase.Utils.SQLObjectGetDateTime(lRow[0]);
                }
            }
            catch (Exception lEx)
            {
                throw new Exception("Could not get Month-end Date", lEx);
            }
            return lMonthEndDate;
        }

        /// <summary>
        /// Maps an invoice ID to its display text. An ID of 0 or less, which covers the -1 this
        /// code treats as no value, gives an empty string; 1234 gives "1234".
        /// </summary>
        private string getInvoiceNumber(int invoiceID)
        {
            if (invoiceID <= 0)
            {
                return "";
            }
            return invoiceID.ToString();
        }
    }
}
