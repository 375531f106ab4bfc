/*
 * Builds a "Covers" spreadsheet of POS tabs created in a date range and converts it into a Report.
 * CoversReport turns the range into whole days, creates the sheet and resets the cursor.
 * printCovers then writes the header through printCoversHeader and one row per tab from a single
 * SQL query. Rows arrive ordered by creation day, so printCovers writes a bold subtotal whenever
 * the next row falls on another day, and a grand total after the last day when the range held more
 * than one day. mRow and mCol are a write cursor shared by both print methods, so the header must
 * be written before any data row.
 */
using System;
using System.Collections.Generic;
using TorteBex.ReportConverter;
using SdlUtils;
using System.Windows.Forms;
using System.Data;
using DatabaseHandlers;
using Utils = SBase.Utils;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Each CoversReport call replaces mExcelView and resets the cursor and the range fields, so no
    /// sheet data carries over from one report to the next.
    /// </summary>
    public class Covers
    {
        #region mVariables

        /// <summary>
        /// Sheet under construction; created in CoversReport and filled by printCoversHeader and
        /// printCovers.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// 1-based write cursor; printCoversHeader leaves mRow on the first data row and mCol at 1.
        /// </summary>
        int mRow;
        int mCol;
        DateTime mStartDate;
        DateTime mEndDate;
        Decimal mTotalAmount;

        #endregion

        #region Buisness Reports
        /// <summary>
        /// Returns the converted report; both dates are inclusive and only their day part decides
        /// the range.
        /// </summary>
        public Report CoversReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // Inclusive upper bound for the query's <= test: an end of 5 March 14:30 becomes 5
            // March 00:00, then 6 March 00:00, then 5 March 23:59:59.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            string ReportName;
            List<String> s = new List<string>();

            ReportName = "Covers";
            // Description lines handed to the converter together with the report name.
            s.Add("This report generates a list of all recorded covers of POS tables.");
            s.Add("The effective date of the sale must fall between the user specified time period. Included are the dates of the sales, ");
            s.Add("the product sold, the transaction description, amounts and the user.");

            mExcelView = new ClosedXML("Covers");

            // Start at the top-left cell, where printCoversHeader writes the titles.
            mRow = 1;
            mCol = 1;


            printCovers();

           // The caller's original dates go to the converter, not the normalised mStartDate and
           // mEndDate.
           return ReportConverter.Converter.ConvertFromExcel(mExcelView, ReportName, s, pStartDate, pEndDate);
        }

        /// <summary>
        /// Runs the query and writes data rows, day subtotals and the grand total, advancing mRow
        /// as it goes; it relies on the rows being sorted by day.
        /// </summary>
        void printCovers()
        {
            int TotCartonCtr = 0;
            // Two tiers of running sums: ProductAmount, TotalAmountExcl, ProductCost,
            // TotalExpenses and GroupCovers are cleared after each day's subtotal, while
            // TotalAmount, TotalAmountExclCtr1, TotalCost, TotalPayments and TotalCovers cover the
            // whole range.
            Decimal TotalAmount = 0;
            Decimal ProductAmount = 0;
            Decimal TotalCost = 0;
            Decimal ProductCost = 0;
            Decimal TotalExpenses = 0;
            Decimal TotalPayments = 0;
            Decimal AvIncomePerHead = 0;
            Decimal AvIncomePerHeadCtr1 = 0;
            int GroupCovers = 0;
            int TotalCovers = 0;
            Decimal TotalAmountExcl = 0;
            Decimal TotalAmountExclCtr1 = 0;
            // Counts the subtotal rows written; the grand total appears only when this exceeds
            // one.
            int TotCartonCtot = 0;
            // Index of the current row in dt, used to look ahead at the next row's date.
            int trcount = 0;
            printCoversHeader();
            try
            {
                // One row per tab. The LEFT JOIN to SdTransactions only filters tabs by terminal:
                // a transaction's POSTerminalIDs, else its TerminalID, else the tab's opening
                // terminal must appear in SdPOSTerminals. GROUP BY PosTabID collapses the joined
                // rows, and each sum is a separate correlated subquery over the tab's uncancelled
                // transactions, split by product, expense or payment type. Sorting by the day of
                // DateCreated first lets printCovers spot day changes by comparing neighbouring
                // rows.
                string SQL = "SELECT P.Name,(P.Open_POSTerminalID) AS Terminal,P.DateCreated,P.Covers,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Amount,(SELECT SUM(Amount - Tax1) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS AmountExcl,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ExpenseTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Expenses,(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.PaymentTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Payments,(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + SdlCache.GetSharedTableName("SdUsers") + " U (NOLOCK) WHERE U.UserID=P.UserID) AS UserName,(SELECT PR.Name FROM SdlPOSRevenueCentres PR (NOLOCK) WHERE PR.POSRevenueId =  (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = P.Open_POSTerminalID)) AS RevenueCentre FROM SdPosTabs P WITH (NOLOCK) LEFT OUTER JOIN SdTransactions T WITH (NOLOCK) ON P.PosTabID = T.PosTabID WHERE (P.DateCreated >= @StartDate AND P.DateCreated <= @EndDate) AND T.Cancel_TransactionID IS NULL AND P.IsDeleted = " + DatabaseHandler.SQLBoolean(false) + " AND (((T.POSTerminalIDs IS NOT NULL) AND (T.POSTerminalIDs IN (SELECT TerminalNo FROM SdPOSTerminals))) OR ((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NOT NULL) AND (T.TerminalID IN(SELECT TerminalNo FROM SdPOSTerminals))) OR ((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NULL) AND (P.Open_POSTerminalID IN(SELECT TerminalNo FROM SdPOSTerminals)))) GROUP BY P.PosTabID, P.Name, P.Open_POSTerminalID, P.UserID, P.DateCreated, P.Covers ORDER BY CAST(P.DateCreated AS DATE), RevenueCentre, Terminal, UserName";
                // Dates are bound as named DateTime parameters rather than spliced into the SQL
                // text.
                List<SdlUtils.Structs.DBParam> Param = new System.Collections.Generic.List<SdlUtils.Structs.DBParam>();
                SdlUtils.Structs.DBParam tmpParam = new SdlUtils.Structs.DBParam();
                tmpParam.Name = "@StartDate";
                tmpParam.DBType = System.Data.DbType.DateTime;
                tmpParam.Value = mStartDate;
                Param.Add(tmpParam);
                tmpParam = new SdlUtils.Structs.DBParam();
                tmpParam.Name = "@EndDate";
                tmpParam.DBType = System.Data.DbType.DateTime;
                tmpParam.Value = mEndDate;
                Param.Add(tmpParam);
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(SQL, Param));



                mTotalAmount = 0;
                int m = 0;
                mCol = 1;
                List<String> listTableName = new List<string>();
                // Cells follow header order, not query order: the revenue centre dr[9] goes third
                // and the user name dr[8] fifth.
                foreach (DataRow dr in dt.Rows)
                {
                    listTableName.Add(( Utils.SQLObjectGetString(dr[0])));
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(dr[0]));
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(dr[1]));
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(dr[9]));
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDateTime(dr[2]).ToString());
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(dr[8]));
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetId(dr[3]).ToString());
                    mCol++;
                    // Covers feed both the day tally and the range tally.
                    GroupCovers = GroupCovers + Utils.SQLObjectGetId(dr[3]);
                    TotalCovers = TotalCovers + Utils.SQLObjectGetId(dr[3]);
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(dr[4]).ToString());
                    ProductAmount = ProductAmount + Utils.SQLObjectGetDecimal(dr[4]);
                    TotalAmount = TotalAmount + Utils.SQLObjectGetDecimal(dr[4]);
                    // The day average is refreshed only when this row has both a positive amount
                    // and positive covers, so a tab without sales still adds to GroupCovers
                    // without updating it. For example, rows of 4 covers/100 and then 2 covers/50
                    // give 100/4 = 25, then 150/6 = 25.
                    if ((Utils.SQLObjectGetDecimal(dr[4]) > 0))
                    {
                        if ((Utils.SQLObjectGetId(dr[3]) > 0))
                        {
                            AvIncomePerHead = ProductAmount / GroupCovers;
                        }

                    }
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(dr[5]).ToString());
                    TotalAmountExcl = TotalAmountExcl + Utils.SQLObjectGetDecimal(dr[5]);
                    TotalAmountExclCtr1 = TotalAmountExclCtr1 + Utils.SQLObjectGetDecimal(dr[5]);

                    mCol++;
                    // dr[6], the expense sum, fills the "Total Expenses" column and accumulates in
                    // ProductCost and TotalCost, which the totals rows print under that column.
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(dr[6]).ToString());
                    ProductCost = ProductCost + Utils.SQLObjectGetDecimal(dr[6]);
                    TotalCost = TotalCost + Utils.SQLObjectGetDecimal(dr[6]);
                    mCol++;
                    // dr[7], the payment sum, fills "Total Payments" and accumulates in
                    // TotalExpenses and TotalPayments, which the totals rows print under that
                    // column.
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(dr[7]).ToString());
                    TotalExpenses = TotalExpenses + Utils.SQLObjectGetDecimal(dr[7]);
                    TotalPayments = TotalPayments + Utils.SQLObjectGetDecimal(dr[7]);
                    mCol++;
                    // The per-tab average needs both values positive, which also avoids dividing
                    // by zero covers; 120 over 3 covers prints 40, otherwise "0".
                    if ((Utils.SQLObjectGetDecimal(dr[4]) > 0) && (Utils.SQLObjectGetId(dr[3]) > 0))
                    {
                        mExcelView.setCellValue(mRow, mCol++, (Utils.SQLObjectGetDecimal(dr[4]) / Utils.SQLObjectGetId(dr[3])).ToString());
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, "0");
                    }
                    mCol = 1;
                    m++;
                    // Totals start at column 5, so "Totals :" sits under User and the figures line
                    // up with "Number of Covers" through "Av. Income / Head".
                    int coll = 5;
                    // If another row follows, its creation day is compared with this row's as
                    // dd/MM/yyyy strings, and the day group closes only when they differ.
                    if (dt.Rows.Count > trcount + 1)
                  
                    {
                        if (Utils.SQLObjectGetDateTime(dt.Rows[trcount + 1][2].ToString()).ToString("dd/MM/yyyy") != Utils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"))
                        {

                            // The subtotal goes directly below the day's last tab; the increment
                            // after it and the one at the end of the loop leave one blank row
                            // before the next day.
                            mRow++;
                            mExcelView.setCellValue(mRow, coll++, "Totals :");
                            mExcelView.setCellValue(mRow, coll++, GroupCovers.ToString());
                            mExcelView.setCellValue(mRow, coll++, ProductAmount.ToString());
                            mExcelView.setCellValue(mRow, coll++, TotalAmountExcl.ToString());
                            mExcelView.setCellValue(mRow, coll++, ProductCost.ToString());
                            mExcelView.setCellValue(mRow, coll++, TotalExpenses.ToString());
                            mExcelView.setCellValue(mRow, coll++, AvIncomePerHead.ToString());
                            mExcelView.setRowFontBold(mRow);
                            mRow++;
                            ProductAmount = 0;
                            TotalAmountExcl = 0;
                            ProductCost = 0;
                            TotalExpenses = 0;
                            GroupCovers = 0;
                            TotCartonCtr = 0;
                            // Running range average so far, guarded against zero covers; only the
                            // grand total prints it.
                            AvIncomePerHeadCtr1 = TotalCovers > 0 ? TotalAmount / TotalCovers : 0;
                            AvIncomePerHead = 0;
                            TotCartonCtot++;
                        }
                    }
                    else
                    {
                        // Last row: the final day group is always closed, even when it holds a
                        // single tab.
                        mRow++;
                        mExcelView.setCellValue(mRow, coll++, "Totals :");
                        mExcelView.setCellValue(mRow, coll++, GroupCovers.ToString());
                        mExcelView.setCellValue(mRow, coll++, ProductAmount.ToString());
                        mExcelView.setCellValue(mRow, coll++, TotalAmountExcl.ToString());
                        mExcelView.setCellValue(mRow, coll++, ProductCost.ToString());
                        mExcelView.setCellValue(mRow, coll++, TotalExpenses.ToString());
                        mExcelView.setCellValue(mRow, coll++, AvIncomePerHead.ToString());
                        mExcelView.setRowFontBold(mRow);
                        mRow++;
                        ProductAmount = 0;
                        TotalAmountExcl = 0;
                        ProductCost = 0;
                        TotalExpenses = 0;
                        AvIncomePerHeadCtr1 = TotalCovers > 0 ? TotalAmount / TotalCovers : 0;
                        GroupCovers = 0;
                        AvIncomePerHead = 0;
                        TotCartonCtot++;

                        TotCartonCtr = 0;

                        // The grand total is written only when more than one day subtotal exists;
                        // with a single day it would repeat that subtotal.
                        if (TotCartonCtot > 1)
                        {
                            coll = 5;
                            // With the increment after the subtotal, these leave two blank rows
                            // before the grand total.
                            mRow++;
                            mRow++;
                            mExcelView.setCellValue(mRow, coll++, "Totals :");
                            mExcelView.setCellValue(mRow, coll++, TotalCovers.ToString());
                            mExcelView.setCellValue(mRow, coll++, TotalAmount.ToString());
                            mExcelView.setCellValue(mRow, coll++, TotalAmountExclCtr1.ToString());
                            mExcelView.setCellValue(mRow, coll++, TotalCost.ToString());
                            mExcelView.setCellValue(mRow, coll++, TotalPayments.ToString());
                            mExcelView.setCellValue(mRow, coll++, AvIncomePerHeadCtr1.ToString());
                            mExcelView.setRowFontBold(mRow);


                        }
                    }
                    TotCartonCtr++;
                    // Moves to the next data row after the row or subtotal just written.
                    mRow++;
                    trcount++;

                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the same message and the original kept as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the eleven column titles on the current row, setting each column's width, format
        /// and alignment, and leaves the cursor at column 1 of the next row.
        /// </summary>
        void printCoversHeader()
        {
            // Font size 8 is set only on the first six columns.
            for (int i = 1; i <= 6; i++)
            {
                mExcelView.setColFontSize(i, 8);
            }
            mCol = 1;
            // Marks this row as the sheet's column header row before it is filled.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);
            // "@" is the spreadsheet text format, so names and numbers in this column are not
            // reinterpreted.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Table Name");
            mCol++;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Terminal");
            mCol++;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Revenue Centre");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            // Created cells receive DateTime.ToString() text, not date values, in this
            // date-formatted column.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Created");
            mCol++;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "User");
            mCol++;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Number of Covers");
            mCol++;
            mExcelView.setColWidth(mCol, 18);
            // The money columns use the sheet's own currency format.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Total Sales (Incl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Total Sales (Excl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Total Expenses");
            mCol++;
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Total Payments");
            mCol++;
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Av. Income / Head");
            mCol++;
            mRow++;
            mCol = 1;
        }
        #endregion
    }
}
