/*
 * Builds the "Income by Type" spreadsheet report. It has one section per POS table type, listing
 * each non-deleted table created in the chosen period with its covers, terminal, sales incl. and
 * excl. tax, expenses and payments, followed by section totals and grand totals.
 * IncomeByTypeReport writes the header row, prepares the shared date parameters and SQL, then
 * calls printIncomeByTypeData once per table type in a fixed order. The excelView, mRow and mCol
 * fields are shared state: excelView must be created and mRow set before the first section call,
 * and each section call advances mRow so later rows land below it. Running totals come back
 * through a ref struct.
 */
using SdlUtils;
//using SdlUtils.Helpers;
using SdlUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace TorteBex.POS_And_Stock
{
    public class IncomeByType
    {
        /// <summary>
        /// Grand totals across all sections; it is passed by ref so every section call adds into
        /// the same instance instead of a copy.
        /// </summary>
        private struct IncomeByTypeTotals
        {
            public int Covers;
            public decimal SalesIncl;
            public decimal SalesExcl;
            public decimal Payments;
            public decimal Expenses;
        }

        /// <summary>
        /// Worksheet builder and cursor shared by both methods; between steps mRow points at the
        /// last row written.
        /// </summary>
        private ClosedXML excelView;
        private int mRow;
        private int mCol;

        /// <summary>
        /// Reports tables created from the start of pStartDate's day to the end of pEndDate's day;
        /// both time parts are dropped.
        /// </summary>
        public Report IncomeByTypeReport(DateTime pStartDate, DateTime pEndDate)
        {
            string tSQLSTR;
            List<DBParam> mParams = new List<DBParam>();
            string title1;
            List<string> pDescription = new List<string>();

            title1 = "Income by Type";
            pDescription.Add("This report displays all tables by table type e.g Sit Down / Sale / Take Out / Delivery");
            pDescription.Add("It also displays the sales, expenses and payments on the tables by creation date of the transactions which fall within the user selected period.");
            pDescription.Add("This report excludes deleted tables.");

            // Column layout: 1 table name, 2 terminal, 3 date created, 4 covers, 5 sales incl., 6
            // sales excl., 7 expenses, 8 payments. The totals rows write into columns 3 to 8 by
            // these positions, so they must stay in step.
            excelView = new ClosedXML("Income by Type");
            mRow = 1;
            mCol = 1;
            excelView.setRowFontBold(mRow);
            excelView.addRowToColumnHeadersRange(mRow);
            excelView.setCellValue(mRow, mCol, "Table Name");
            excelView.setColAlignment(mCol, HorizontalAlignment.Left);
            excelView.setColFormat(mCol, "@");
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setCellValue(mRow, mCol, "Terminal");
            excelView.setColAlignment(mCol, HorizontalAlignment.Left);
            excelView.setColFormat(mCol, "@");
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setCellValue(mRow, mCol, "Date Created");
            excelView.setColAlignment(mCol, HorizontalAlignment.Left);
            excelView.setColFormat(mCol, "dd/MM/yyyy");
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, "@");
            excelView.setCellValue(mRow, mCol, "No. of Covers");
            excelView.setColAlignment(mCol, HorizontalAlignment.Center);
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Sales(Incl.)");
            excelView.setColAlignment(mCol, HorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Sales(Excl.)");
            excelView.setColAlignment(mCol, HorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Expenses");
            excelView.setColAlignment(mCol, HorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());
            excelView.setCellValue(mRow, mCol, "Total Payments");
            excelView.setColAlignment(mCol, HorizontalAlignment.Right);
            excelView.setColWidth(mCol, 15);
            mCol++;

            // The end bound becomes 23:59:59 of the end day (Date drops the time, plus one day,
            // minus one second), so the <= tests include the whole end day.
            mParams = new List<DBParam>
            {
                new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) },
            };

            // Result indices, read by position later: 0 name, 1 tab date created, 2 covers, 3
            // terminal of the first non-cancelled transaction returned, 4 sum of Amount for
            // product or levy lines, 5 sum of Tax1 for those lines, 6 sum of Amount for expense
            // lines, 7 sum of Amount for payment lines. The money subqueries skip rows with a
            // Cancel_TransactionID and use the same date window as the tab. @TableTypeID is not in
            // mParams; each section call appends it.
            tSQLSTR = @"SELECT SdPosTabs.Name,SdPosTabs.DateCreated,SdPosTabs.Covers,(SELECT TOP 1 (PosTerminalIDs) FROM SdTransactions (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PosTabID = SdPosTabs.PosTabID),(SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PosTabID = SdPosTabs.PosTabID AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate),(SELECT SUM(Tax1) FROM SdTransactions (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PosTabID = SdPosTabs.PosTabID AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate),(SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PosTabID = SdPosTabs.PosTabID AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate),(SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PosTabID = SdPosTabs.PosTabID AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate) FROM SdPosTabs (NOLOCK) WHERE TableTypeID = @TableTypeID AND IsDeleted = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                " AND SdPosTabs.DateCreated >= @StartDate AND SdPosTabs.DateCreated <= @EndDate";

            IncomeByTypeTotals pTotals = new IncomeByTypeTotals();
            pTotals.SalesIncl = pTotals.SalesExcl = pTotals.Payments = pTotals.Expenses = 0;
            pTotals.Covers = 0;

            // Sections print in this order; only SitDown's section skips the blank separator row,
            // so it is expected right under the header.
            printIncomeByTypeData(mParams, tSQLSTR, SdlUtils.Enums.PosTableType.SitDown, ref pTotals);
            printIncomeByTypeData(mParams, tSQLSTR, SdlUtils.Enums.PosTableType.Sale, ref pTotals);
            printIncomeByTypeData(mParams, tSQLSTR, SdlUtils.Enums.PosTableType.TakeOut, ref pTotals);
            printIncomeByTypeData(mParams, tSQLSTR, SdlUtils.Enums.PosTableType.Delivery, ref pTotals);
            printIncomeByTypeData(mParams, tSQLSTR, SdlUtils.Enums.PosTableType.POSCashier, ref pTotals);

            // The grand totals row directly follows the last section's totals row. The label sits
            // in column 3 so the values fall under header columns 4 to 8. If no section returned
            // rows, this lands at row 2 with zeros.
            mCol = 3;
            mRow++;
            excelView.setRowFontBold(mRow);

            excelView.setCellValue(mRow, mCol++, "Grand Totals:");
            excelView.setCellValue(mRow, mCol, pTotals.Covers);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.SalesIncl);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.SalesExcl);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.Expenses);
            mCol++;
            excelView.setCellValue(mRow, mCol, pTotals.Payments);

            // The worksheet is converted together with the title, the description lines and the
            // dates as passed in.
            return ReportConverter.Converter.ConvertFromExcel(excelView, title1, pDescription, pStartDate, pEndDate);
        }


        /// <summary>
        /// Runs the query for one table type. When rows come back, it writes a bold type-name row,
        /// one row per table and a bold totals row of SUM formulas, and adds each table's figures
        /// into pTotals. With no rows nothing is written and mRow is unchanged, so an empty type
        /// leaves no trace in the sheet.
        /// </summary>
        private void printIncomeByTypeData(List<DBParam> pParms, string pSQLstr, SdlUtils.Enums.PosTableType pTableTypeID, ref IncomeByTypeTotals pTotals)
        {
            // Copies the shared date parameters into a new array one slot longer and puts
            // @TableTypeID last, so the caller's list is never modified between the five calls.
            DBParam[] mTarray = new DBParam[pParms.Count + 1];
            pParms.CopyTo(mTarray, 0);

            mTarray[mTarray.Length - 1] = new DBParam { Name = "@TableTypeID", DBType = DbType.Int32, Value = (int)pTableTypeID };
            DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(pSQLstr, mTarray.ToList()));

            mCol = 1;

            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                // A blank row separates this section from the previous one, except for SitDown.
                if (pTableTypeID != SdlUtils.Enums.PosTableType.SitDown) { mRow++; }
                mRow++;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, pTableTypeID.ToString());

                // start is the type-name row, which holds text only in column 1, so including it
                // in the SUM ranges below adds nothing to columns 4 to 8.
                int start = mRow;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    mCol = 1;
                    mRow++;
                    // Cells are read by result index, not display order: the terminal at index 3
                    // goes to column 2 and the date at index 1 to column 3.
                    int covers = SBase.Utils.SQLGetObjectZeroId(dt.Rows[i][2]);
                    decimal totalIncl = SBase.Utils.SQLObjectGetDecimal(dt.Rows[i][4]);
                    decimal totalTax = SBase.Utils.SQLObjectGetDecimal(dt.Rows[i][5]);
                    decimal totalExpenses = SBase.Utils.SQLObjectGetDecimal(dt.Rows[i][6]);
                    decimal totalPayments = SBase.Utils.SQLObjectGetDecimal(dt.Rows[i][7]);

                    pTotals.SalesIncl += totalIncl;
                    // Excl. is derived per table as incl. minus tax, e.g. 115.00 of sales with
                    // 15.00 Tax1 gives 100.00.
                    pTotals.SalesExcl += totalIncl - totalTax;
                    pTotals.Expenses += totalExpenses;
                    pTotals.Payments += totalPayments;
                    pTotals.Covers += covers;

                    excelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dt.Rows[i][0]));
                    excelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dt.Rows[i][3]));
                    excelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(dt.Rows[i][1]).ToString("dd/MM/yyyy"));
                    excelView.setCellValue(mRow, mCol++, covers);
                    // Money cells are written as two-decimal strings, while pTotals keeps the full
                    // decimal values.
                    excelView.setCellValue(mRow, mCol++, totalIncl.ToString("0.00"));
                    excelView.setCellValue(mRow, mCol++, (totalIncl - totalTax).ToString("0.00"));
                    excelView.setCellValue(mRow, mCol++, totalExpenses.ToString("0.00"));
                    excelView.setCellValue(mRow, mCol++, totalPayments.ToString("0.00"));
                }

                // Each SUM spans from start to the row just above the totals row in the same
                // column. For example, with the type name at row 2 and three tables in rows 3 to
                // 5, the totals go in row 6 and each formula spans rows 2 to 5.
                mCol = 3;
                mRow++;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Totals:");
                excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(start, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
                mCol++;
                excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(start, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
                mCol++;
                excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(start, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
                mCol++;
                excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(start, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
                mCol++;
                excelView.setCellFormula1(mRow, mCol, "=Sum(" + excelView.getCellName(start, mCol) + ":" + excelView.getCellName(mRow - 1, mCol) + ")");
            }
        }
    }
}
