/*
 * Lists the POS tables created in a period with their sales totals, one spreadsheet row per table,
 * then a bold totals row, and converts the sheet into a Report. A single grouped SQL query does
 * the summing per table. The loop writes each row and keeps running totals of amount and tax. The
 * two fields hold the sheet being built and the next free row, and both are reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Structs;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class IncomeBySalesType
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>
        /// The POS tables created in the period (not deleted) of a sales type (SdPosTabs.TableTypeID, a PosTableType; 0 or less
        /// for all) with the sales on them, by date and then table.
        /// </summary>
        public Report IncomeBySalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID)
        {
            string lTitle = "Income by Sales Type";
            List<string> lDescription = new List<string>()
            {
                "This report displays a list of your POS income by Sales Type (Sit Downs, Take Outs or Cash Sales) which were created in between the user selected period.",
                "The report is ordered by date and then by table ID."
            };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            // The header takes row 1. The post-increment leaves mRow at 2, where the first data
            // row goes.
            mExcelView.setColumnHeaders(mRow++, "Date", "Table ID", "Table Name", "Sales Type", "Sales (Incl.)", "Tax", "Sales (Excl.)");
            mExcelView.setColFormat(1, "dd/MM/yyyy HH:mm");
            for (int c = 5; c <= 7; c++)
            {
                mExcelView.setColFormat(c, mExcelView.getCurrencyFormat());
            }

            // The join only counts uncancelled transactions that carry a product or a levy.
            // Grouping per table sums those into Amount and Tax, and a null Tax1 counts as 0. The
            // table type filter is added only where pStatusID is positive.
            string lSQL = "SELECT P.PosTabID, P.Name, P.DateCreated, P.TableTypeID, SUM(T.Amount) AS Amount, SUM(ISNULL(T.Tax1, 0)) AS Tax FROM SdPosTabs P WITH (NOLOCK) " +
                          "INNER JOIN SdTransactions T WITH (NOLOCK) ON T.PosTabID = P.PosTabID AND T.Cancel_TransactionID IS NULL AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) " +
                          "WHERE P.IsDeleted = 0 AND P.DateCreated >= @StartDate AND P.DateCreated <= @EndDate" + (pStatusID > 0 ? " AND P.TableTypeID = " + pStatusID : "") +
                          " GROUP BY P.PosTabID, P.Name, P.DateCreated, P.TableTypeID ORDER BY P.DateCreated, P.PosTabID";
            // The end bound is the last second of the end day, so the whole of pEndDate is
            // included whatever its time part.
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
            decimal lAmount = 0, lTax = 0;
            foreach (DataRow lRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParams)).Rows)
            {
                decimal lRowAmount = SdlData.GetDecimal(lRow, "Amount"), lRowTax = SdlData.GetDecimal(lRow, "Tax");
                lAmount += lRowAmount;
                lTax += lRowTax;
                // Sales excluding tax are derived here as amount less tax. For example, 115 with
                // 15 tax shows 100.
                mExcelView.setRowValues(mRow++, SdlData.GetDate(lRow, "DateCreated"), SdlData.GetInt(lRow, "PosTabID"), SdlData.GetString(lRow, "Name"),
                    ((PosTableType)SdlData.GetInt(lRow, "TableTypeID")).ToString(), lRowAmount, lRowTax, lRowAmount - lRowTax);
            }
            // Skipping a row leaves one blank line between the last table and the totals row.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowValues(mRow, null, null, null, "Total :", lAmount, lTax, lAmount - lTax);
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
