/*
 * Lists POS product lines voided in a period. The query joins SdTransactions to itself, pairing
 * each reversing line R with the original line O named in its Cancel_TransactionID. The date, user
 * and comments come from the reversal, and the table, product, quantity and amount come from the
 * original. Rows are ordered by reversal time, and their amounts are summed into a bold total row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class VoidedPOSTransactions
    {
        /// <summary>
        /// Both fields are reset at the start of each call.
        /// </summary>
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>
        /// The POS product lines voided in the period: each cancelled line with the reversing line that cancelled it (saved after it,
        /// naming it in Cancel_TransactionID), the date and user of the reversal and the reason written on it.
        /// </summary>
        public Report VoidedPOSTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            string lTitle = "Voided / Changed POS Transactions";
            List<string> lDescription = new List<string>()
            {
                "This report generates a list of stock transactions that were voided from the POS.",
                "Included in the report are the products, the dates the transactions were voided on, the amount, the users who voided the transactions & the reasons for voiding them."
            };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            // Column 1 shows the void date with its time, and column 5, Amount, is formatted as
            // currency.
            mExcelView.setColumnHeaders(mRow++, "Date Voided", "Table", "Product", "Quantity", "Amount", "Voided By", "Reason");
            mExcelView.setColFormat(1, "dd/MM/yyyy HH:mm");
            mExcelView.setColFormat(5, mExcelView.getCurrencyFormat());

            string lSQL = "SELECT R.DateCreated, O.PosTabID, O.ProductID, O.Quantity, O.Amount, R.UserID, R.Comments FROM SdTransactions R WITH (NOLOCK) " +
                          "INNER JOIN SdTransactions O WITH (NOLOCK) ON O.TransactionID = R.Cancel_TransactionID AND O.TransactionID < R.TransactionID " +
                          "WHERE O.PosTabID IS NOT NULL AND O.ProductID IS NOT NULL AND R.DateCreated >= @StartDate AND R.DateCreated <= @EndDate ORDER BY R.DateCreated";
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
            decimal lTotal = 0;
            foreach (DataRow lRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParams)).Rows)
            {
                string lComments = SdlData.GetString(lRow, "Comments");
                // The total adds up the original lines' amounts as they are stored.
                lTotal += SdlData.GetDecimal(lRow, "Amount");
                mExcelView.setRowValues(mRow++, SdlData.GetDate(lRow, "DateCreated"), SdlData.GetInt(lRow, "PosTabID"), SdhProducts.GetProductName(SdlData.GetInt(lRow, "ProductID")),
                    SdlData.GetDecimal(lRow, "Quantity"), SdlData.GetDecimal(lRow, "Amount"), SdlCache.UserDisplayName(SdlData.GetInt(lRow, "UserID")),
                    lComments.Contains(" - ") ? lComments.Substring(lComments.LastIndexOf(" - ") + 3) : lComments);
            }
            // Skipping a row leaves a blank line between the last voided line and the total.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            // The label goes in column 4 so that the total sits under the Amount column.
            mExcelView.setRowValues(mRow, null, null, null, "Total :", lTotal);
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
