/*
 * Writes the point-of-sale postings of a period into one sheet. Everything happens in the
 * constructor: it fixes the whole-day period and the summary mode, creates the sheet, then calls
 * printSection once for each chosen part with a condition that separates reservations, accounts
 * and casual sales. printSection queries its lines and appends a heading, column headings, the
 * lines or their sums and a total, starting at the shared row counter mRow. GetViewer converts the
 * finished sheet into a Report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>
    /// POS Postings: the point-of-sale lines (from a tab) of a period posted to reservations, to accounts and, where asked,
    /// the casual (cash) sales, each part listed line by line or summarised by product (pSummariseBy 1) or category (2).
    /// </summary>
    public class POSPostings
    {
        /// <summary>
        /// The constructor fills this sheet completely before GetViewer reads it.
        /// </summary>
        private ClosedXML mExcelView;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// A value of 1 groups by product, 2 groups by category, and any other value lists each
        /// line.
        /// </summary>
        private int mSummariseBy;
        private string mReportName = "POS Postings";
        /// <summary>
        /// The next free row on the sheet, shared by every section and moved on by each one.
        /// </summary>
        private int mRow = 1;

        public POSPostings(DateTime pStartDate, DateTime pEndDate, int pSummariseBy, bool pPrintReservations, bool pPrintAccounts, bool pPrintCasualSales)
        {
            mStartDate = pStartDate.Date;
            // The end is taken to the end of its day because the query compares it with "<=".
            mEndDate = pEndDate.ToEndOfDay();
            mSummariseBy = pSummariseBy;
            mExcelView = new ClosedXML(mReportName);
            mExcelView.setActiveSheetName(mReportName);
            // The base condition applies to every part: uncancelled product lines from a tab.
            string lPOS = "T.PosTabID IS NOT NULL AND T.ProductID IS NOT NULL AND T.Cancel_TransactionID IS NULL";
            if (pPrintReservations)
            {
                // Any line with a reservation lands here, whether or not it also has an account.
                printSection("Posted to reservations", lPOS + " AND T.ReservationID IS NOT NULL", "'Folio ' + CAST(T.ReservationID AS nvarchar(20))");
            }
            if (pPrintAccounts)
            {
                // Account lines are taken only when there is no reservation, so a line that has
                // both is counted once, under reservations.
                printSection("Posted to accounts", lPOS + " AND T.ReservationID IS NULL AND T.AccountID IS NOT NULL", "A.Name");
            }
            if (pPrintCasualSales)
            {
                // Casual sales are the tab lines that have neither a reservation nor an account.
                printSection("Casual sales", lPOS + " AND T.ReservationID IS NULL AND T.AccountID IS NULL", "'Casual sale'");
            }
            mExcelView.adjustToContents();
        }

        /// <summary>A part of the report: its lines (or sums by product or category) with their total.</summary>
        private void printSection(string pHeading, string pWhere, string pPostedTo)
        {
            // Category comes from the transaction's own CategoryID, so it is the category the item
            // was sold under. The period is on the capture date, both ends inclusive, and the
            // lines come back oldest first.
            DataTable lLines = SdlData.GetTable("SELECT T.DateCreated, " + pPostedTo + " AS PostedTo, P.Name AS Product, C.Name AS Category, T.Quantity, T.Amount " +
                "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID LEFT JOIN SdlProductTypes C WITH (NOLOCK) ON C.ProductTypeID = T.CategoryID " +
                "LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A ON A.AccountID = T.AccountID WHERE " + pWhere + " AND T.DateCreated >= '" + mStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "' AND T.DateCreated <= '" + mEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "' ORDER BY T.DateCreated");
            List<DataRow> lRows = lLines.Rows.Cast<DataRow>().ToList();
            mExcelView.setCellValue(mRow, 1, pHeading);
            mExcelView.setRowFontBold(mRow++);
            // The amount is always the last heading, so lAmountCol is 4, 3 or 6 depending on the
            // mode.
            string[] lHeaders = mSummariseBy == 1 ? new[] { "Product", "Category", "Quantity", "Amount" } : mSummariseBy == 2 ? new[] { "Category", "Quantity", "Amount" }
                              : new[] { "Date", "Posted To", "Product", "Category", "Quantity", "Amount" };
            for (int i = 0; i < lHeaders.Length; i++)
            {
                mExcelView.setCellValue(mRow, i + 1, lHeaders[i]);
            }
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow++);
            int lAmountCol = lHeaders.Length;
            mExcelView.setColFormat(lAmountCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(lAmountCol, HorizontalAlignment.Right);
            if (mSummariseBy != 1 && mSummariseBy != 2)
            {
                // Only the line listing has the date in column 1.
                mExcelView.setColFormat(1, "dd/MM/yyyy HH:mm");
            }
            if (mSummariseBy == 1 || mSummariseBy == 2)
            {
                // Groups are sorted by key with the default string comparer.
                foreach (IGrouping<string, DataRow> lGroup in lRows.GroupBy(R => SdlData.GetString(R, mSummariseBy == 1 ? "Product" : "Category")).OrderBy(G => G.Key))
                {
                    int lCol = 1;
                    mExcelView.setCellValue(mRow, lCol++, lGroup.Key);
                    if (mSummariseBy == 1)
                    {
                        // The category shown is taken from the group's earliest line. A product
                        // sold under several categories shows only that first one.
                        mExcelView.setCellValue(mRow, lCol++, SdlData.GetString(lGroup.First(), "Category"));
                    }
                    // Quantities are summed as whole numbers.
                    mExcelView.setCellValue(mRow, lCol++, lGroup.Sum(R => SdlData.GetInt(R, "Quantity")));
                    mExcelView.setCellValue(mRow++, lCol, lGroup.Sum(R => SdlData.GetDecimal(R, "Amount")));
                }
            }
            else
            {
                foreach (DataRow lRow in lRows)
                {
                    mExcelView.setCellValue(mRow, 1, SdlData.GetDate(lRow, "DateCreated"));
                    mExcelView.setCellValue(mRow, 2, SdlData.GetString(lRow, "PostedTo"));
                    mExcelView.setCellValue(mRow, 3, SdlData.GetString(lRow, "Product"));
                    mExcelView.setCellValue(mRow, 4, SdlData.GetString(lRow, "Category"));
                    mExcelView.setCellValue(mRow, 5, SdlData.GetInt(lRow, "Quantity"));
                    mExcelView.setCellValue(mRow++, 6, SdlData.GetDecimal(lRow, "Amount"));
                }
            }
            // The total row shows only the amount; quantities are not totalled.
            mExcelView.setCellValue(mRow, 1, "Total");
            mExcelView.setCellValue(mRow, lAmountCol, lRows.Sum(R => SdlData.GetDecimal(R, "Amount")));
            mExcelView.setRowFontBold(mRow);
            // Skipping two rows leaves a blank row before the next section.
            mRow += 2;
        }

        public Report GetViewer()
        {
            // The end date is printed without its time, so it reads as the last whole day.
            List<string> lSubHeadings = new List<string>() { string.Format("Generated for {0:dd/MM/yyyy} to {1:dd/MM/yyyy}", mStartDate, mEndDate),
                                                             "Summarised by " + (mSummariseBy == 1 ? "product" : mSummariseBy == 2 ? "category" : "none") };
            List<string> lDescription = new List<string>() { "The point-of-sale transactions posted to reservations and accounts, and the casual sales, in the period." };
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, lSubHeadings, lDescription, mStartDate, mEndDate, true);
        }
    }
}
