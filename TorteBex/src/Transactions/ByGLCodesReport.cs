/*
 * Builds the whole GL-code sheet in the constructor. One query loads the period's transactions on
 * invoices that are not cancelled, looking up a GL account and description for each row. The rows
 * are then written as sales, expenses and receipts sections. mRow is the shared write position
 * that printColHeaders and printSection advance, so the headers come first and the sections follow
 * in order. GetViewer wraps the finished sheet, so it is only useful after construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SBase;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Invoiced Transactions by GL Codes: the transactions on standing invoices of a period (by effective or creation date),
    /// summed by the GL account they are mapped to (SdlGLCodes), in sections of sales (charges and levies), expenses (COS)
    /// and receipts (payments), each with its total; with each transaction listed under its GL account where asked.
    /// </summary>
    public class ByGLCodesReport
    {
        /// <summary>How the report is made: the date that selects the transactions, and whether they are listed.</summary>
        public class GenerateData
        {
            /// <summary>
            /// When false, transactions are selected, ordered and dated by their creation date.
            /// </summary>
            public bool UseEffectiveDate = true;
            public bool ShowTransactions;
        }

        private ClosedXML mExcelView;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private GenerateData mData;
        private string mReportName = "Invoiced Transactions by GL Codes";
        /// <summary>
        /// The next 1-based sheet row to write.
        /// </summary>
        private int mRow = 1;

        public ByGLCodesReport(DateTime pStartDate, DateTime pEndDate, GenerateData pData)
        {
            // The start is truncated to midnight; both bounds are compared inclusively in the
            // query.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.ToEndOfDay();
            // A null pData falls back to the defaults: effective date, with no transaction
            // listing.
            mData = pData ?? new GenerateData();
            mExcelView = new ClosedXML(mReportName);
            mExcelView.setActiveSheetName("By GL Codes");
            string lDate = mData.UseEffectiveDate ? "T.DateEffective" : "T.DateCreated";
            // {0} is filled once for the account and once for the description. A GL row matches on
            // product, levy, payment type or expense type, and purchase mappings are excluded.
            string lGL = "(SELECT TOP 1 G.{0} FROM SdlGLCodes G WITH (NOLOCK) WHERE (G.ProductID = T.ProductID OR G.LevyID = T.LevyID OR G.PaymentTypeID = T.PaymentTypeID OR G.ExpenseTypeID = T.ExpenseTypeID) " +
                         "AND (G.IsPurchases IS NULL OR G.IsPurchases = 0))";
            // Ordering by the chosen date keeps each GL account's listed transactions in date
            // order, because grouping preserves the row order.
            DataTable lTable = SdlData.GetTable("SELECT T.TransactionID, T.InvoiceID, " + lDate + " AS TranDate, T.ProductID, T.LevyID, T.PaymentTypeID, T.ExpenseTypeID, T.Amount, T.Comments, " +
                string.Format(lGL, "GLAccount") + " AS GLAccount, " + string.Format(lGL, "GLAccountDescription") + " AS GLDescription FROM SdTransactions T WITH (NOLOCK) " +
                "INNER JOIN SdInvoices I WITH (NOLOCK) ON I.InvoiceID = T.InvoiceID WHERE I.IsCancelled = 0 AND T.Cancel_TransactionID IS NULL AND " + lDate + " >= '" + mStartDate.ToString("yyyy-MM-dd HH:mm:ss") +
                "' AND " + lDate + " <= '" + mEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "' ORDER BY " + lDate);
            List<DataRow> lRows = lTable.Rows.Cast<DataRow>().ToList();
            printColHeaders();
            // Sections are chosen by which IDs are positive. A row matching none of them appears
            // in no section.
            printSection("Sales", lRows.Where(R => SdlData.GetInt(R, "ProductID") > 0 || SdlData.GetInt(R, "LevyID") > 0).ToList());
            printSection("Expenses (COS)", lRows.Where(R => SdlData.GetInt(R, "ExpenseTypeID") > 0).ToList());
            printSection("Receipts", lRows.Where(R => SdlData.GetInt(R, "PaymentTypeID") > 0).ToList());
            mExcelView.adjustToContents();
        }

        private void printColHeaders()
        {
            string[] lHeaders = { "GL Account", "Description", "Invoice", "Transaction", "Date", "Comments", "Amount" };
            for (int i = 0; i < lHeaders.Length; i++)
            {
                mExcelView.setCellValue(mRow, i + 1, lHeaders[i]);
            }
            mExcelView.setColFormat(5, "dd/MM/yyyy");
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(7, HorizontalAlignment.Right);
            // Registers row 1 as the column-header range before mRow moves past it.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow++);
        }

        /// <summary>A section: a line a GL account (those not mapped under "No GL code") with its transactions where asked, and the section's total.</summary>
        private void printSection(string pHeading, List<DataRow> pRows)
        {
            // Leaves a blank row before each section heading.
            mRow++;
            mExcelView.setCellValue(mRow, 1, pHeading);
            mExcelView.setRowFontBold(mRow++);
            // Rows are grouped by GL account string. An empty key is shown as "No GL code".
            foreach (IGrouping<string, DataRow> lCode in pRows.GroupBy(R => SdlData.GetString(R, "GLAccount")).OrderBy(G => G.Key))
            {
                mExcelView.setCellValue(mRow, 1, lCode.Key == "" ? "No GL code" : lCode.Key);
                // The description comes from the group's first row.
                mExcelView.setCellValue(mRow, 2, SdlData.GetString(lCode.First(), "GLDescription"));
                mExcelView.setCellValue(mRow, 7, lCode.Sum(R => SdlData.GetDecimal(R, "Amount")));
                mExcelView.setRowFontBold(mRow++);
                if (mData.ShowTransactions)
                {
                    foreach (DataRow lRow in lCode)
                    {
                        mExcelView.setCellValue(mRow, 3, SdlData.GetInt(lRow, "InvoiceID"));
                        mExcelView.setCellValue(mRow, 4, SdlData.GetInt(lRow, "TransactionID"));
                        mExcelView.setCellValue(mRow, 5, SdlData.GetDate(lRow, "TranDate"));
                        mExcelView.setCellValue(mRow, 6, SdlData.GetString(lRow, "Comments"));
                        mExcelView.setCellValue(mRow++, 7, SdlData.GetDecimal(lRow, "Amount"));
                    }
                }
            }
            mExcelView.setCellValue(mRow, 1, "Total " + pHeading);
            // The section total sums all the section's rows, so it equals the sum of its GL lines.
            mExcelView.setCellValue(mRow, 7, pRows.Sum(R => SdlData.GetDecimal(R, "Amount")));
            mExcelView.setRowFontBold(mRow++);
        }

        public Report GetViewer()
        {
            // The subheading states the range and which date column selected the rows.
            List<string> lSubHeadings = new List<string>() { string.Format("Generated for {0:dd/MM/yyyy} to {1:dd/MM/yyyy} by {2} date", mStartDate, mEndDate, mData.UseEffectiveDate ? "effective" : "creation") };
            List<string> lDescription = new List<string>() { "The invoiced transactions of the period summed by the GL code they are mapped to, with totals for sales, expenses and receipts." };
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, lSubHeadings, lDescription, mStartDate, mEndDate, true);
        }
    }
}
