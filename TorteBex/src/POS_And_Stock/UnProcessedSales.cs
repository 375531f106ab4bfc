/*
 * Lists stock-controlled sales that were never deducted from stock on hand, grouped per folio,
 * account, product and category, for the period between two stock closes. The constructor first
 * settles that period in doValidationProcess, which reads close dates through getCloseDate. It
 * then writes headings with setupExcel and fills data rows with generateReport; those two share
 * the mRow and mCol cursor, so their order is fixed. generateReport runs one grouped SQL query
 * bounded by the period and falls back to getPreviousCloseDate when no start date is known. The
 * finished sheet is exposed as a Report or as bytes.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data;
using SdlUtils;
using TorteBex.ReportConverter;
using System.Windows.Forms;
using System.Data.SqlTypes;
using System.Data.Common;
using SBase;

namespace TorteBex.POS_And_Stock
{
    public class UnProcessedSales
    {
        private readonly ClosedXML mExcelView;
        private int mRow;
        private int mCol;
        /// <summary>
        /// Not readonly, because doValidationProcess reorders the IDs and fills in the dates in
        /// place.
        /// </summary>
        private CloseDetails mStockCloseDetails;
        private readonly String mReportName;
        /// <summary>
        /// When true, a title, subheading and description block is written above the table.
        /// </summary>
        private readonly bool mPrintHeaders;
        /// <summary>
        /// The dates are used as the exclusive start and inclusive end of the sales period.
        /// </summary>
        public struct CloseDetails
        {
            public int FirstStockCloseID;
            public int LastStockCloseID;
            public DateTime FirstStockCloseDate;
            public DateTime LastStockCloseDate;
        }

        public UnProcessedSales(CloseDetails pDetails, bool pPrintHeaders = false)
        {
            mStockCloseDetails = pDetails;
            mPrintHeaders = pPrintHeaders;
            mReportName = $"Sales & Stock Analysis - Unprocessed Sales";
            mExcelView = new ClosedXML($"{mReportName}");
            mRow = 1;
            mCol = 1;
            // An ID of -1 on either side skips validation, so the dates are used exactly as
            // supplied.
            if (pDetails.FirstStockCloseID != -1 && pDetails.LastStockCloseID != -1)
            {
                doValidationProcess();
            }
            setupExcel();
            generateReport();
        }

        private void doValidationProcess()
        {
            // Puts the IDs in ascending order, so 9 and 4 become 4 and 9.
            if (mStockCloseDetails.FirstStockCloseID > mStockCloseDetails.LastStockCloseID)
            {
                //swap them
                int lTmp = mStockCloseDetails.FirstStockCloseID;
                mStockCloseDetails.FirstStockCloseID = mStockCloseDetails.LastStockCloseID;
                mStockCloseDetails.LastStockCloseID = lTmp;
            }

            // A first ID of zero or below gets SqlDateTime.MinValue as its date; getCloseDate also
            // returns that value when an ID has no record.
            mStockCloseDetails.FirstStockCloseDate = mStockCloseDetails.FirstStockCloseID > 0 ? getCloseDate(mStockCloseDetails.FirstStockCloseID) : SqlDateTime.MinValue.Value;
            mStockCloseDetails.LastStockCloseDate = getCloseDate(mStockCloseDetails.LastStockCloseID);

            // retrieve the previous close date if first close id is minimum or if summary is run for stock close
            if (mStockCloseDetails.FirstStockCloseDate == SqlDateTime.MinValue.Value || mStockCloseDetails.FirstStockCloseID == mStockCloseDetails.LastStockCloseID)
            {
                if (mStockCloseDetails.LastStockCloseID <= 1)
                {
                    //WE HAVE NO CLOSE RECORDS ONLY A STOCK IMPORT RECORD?!
                    mStockCloseDetails.FirstStockCloseDate = mStockCloseDetails.LastStockCloseDate.AddMonths(-1);
                }
                else
                {
                    // Takes the record whose ID is one less; if none exists, getCloseDate yields
                    // SqlDateTime.MinValue and the start stays at that minimum.
                    mStockCloseDetails.FirstStockCloseDate = getCloseDate(mStockCloseDetails.LastStockCloseID - 1);
                }
            }
        }

        //headings
        private void setupExcel()
        {
            if (mPrintHeaders)
            {
                // The cursor continues one row above the row number that setHeader returns.
                mRow = mExcelView.setHeader("Sales & Stock Analysis - Unprocessed Sales");
                mRow--;
                mCol = 1;
                List<string> lHeadings, lDescription;
                getHeaderAndDescription(out lHeadings, out lDescription);

                // Each subheading gets its own bold row. A blank row then separates them from the
                // description lines, and another blank row follows those.
                foreach(String lHeading in lHeadings)
                {
                    
                    mExcelView.setCellValue(mRow, mCol, lHeading);
                    mExcelView.setRowFontBold(mRow++);
                }

                mRow++;

                foreach(String lDesc in lDescription)
                {
                    mExcelView.setCellValue(mRow++, mCol, lDesc);
                }

                mRow++;
            }


            mCol = 1;
            // The table title sits in bold with an empty row under it, followed by the bold
            // heading row. Its eight columns match, in order, the reader columns written in
            // generateReport.
            mExcelView.setCellValue(mRow, mCol, "Unprocessed Sales : ");
            mExcelView.setRowFontBold(mRow++);
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio No.");
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account No.");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Sales Category");
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            // Avg. Unit Amount and Total Amount get the currency format; Quantity does not.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Avg. Unit Amount");
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Quantity");
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Total Amount");


            // Data rows start directly under the heading row.
            mRow++;
        }


        //data
        private void generateReport()
        {

            // Selects sales where StockUpdated is false and a product is set. The category must
            // not be flagged minibar, and no category counts as not minibar. DateCreated must fall
            // in (start, end], with no cancelling transaction. The product must have a
            // NormalProduct type and be a small product, a recipe or a stock item. Rows are
            // grouped by folio, account, product and category, with unit price averaged and
            // quantity and amount summed. A category with no matching type name shows as
            // 'Reservations/Conference'.
            string lSqlStatement = "SELECT T.ReservationID,T.AccountID,P.Name,P.Description,ISNULL((SELECT SdlProductTypes.Name FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeID=T.CategoryID), 'Reservations/Conference') AS Category,AVG(T.UnitPrice) AS AvgUnitAmount,SUM(T.Quantity) AS Quantity,SUM(T.Amount) FROM SdTransactions T LEFT JOIN SdlProducts P ON T.ProductID = P.ProductID WHERE T.StockUpdated=" +
            DatabaseHandler.SQLBoolean(false) + " AND T.ProductID IS NOT NULL AND ISNULL((SELECT CAST(SdlProductTypes.IsMiniBar AS INT) FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeID=T.CategoryID), " + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(false) +
            " AND T.DateCreated > @StartDate AND T.DateCreated <= @EndDate AND T.Cancel_TransactionID IS NULL AND P.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeType=" + (int)StockControlDB.ProductTypeTypesEnum.NormalProduct + ") " +
            "AND CAST((CASE WHEN P.IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) +
            " THEN " + DatabaseHandler.SQLBoolean(true) +
            " ELSE CASE WHEN P.IsRecipe=" + DatabaseHandler.SQLBoolean(true) +
            " THEN " + DatabaseHandler.SQLBoolean(true) +
            " ELSE P.StockItem END END) AS INT)=" + DatabaseHandler.SQLBoolean(true) +
            " GROUP BY T.ReservationID,T.AccountID,P.Name,P.Description,T.CategoryID ORDER BY T.ReservationID,T.AccountID,Category,P.Name";

            // Each query opens and disposes its own database handler.
            using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler(""))
            {

                lDatabase.CreateCommand(lSqlStatement, null);
                // A start equal to DateTime.MinValue, such as an unset struct field, falls back to
                // the latest close date. SqlDateTime.MinValue, as set by validation, is a
                // different value and is used as given, leaving the period open back to that
                // minimum.
                DateTime startDate = mStockCloseDetails.FirstStockCloseDate != DateTime.MinValue ? mStockCloseDetails.FirstStockCloseDate : getPreviousCloseDate();
                DateTime endDate = mStockCloseDetails.LastStockCloseDate;

                lDatabase.AddParameter("@StartDate", DbType.DateTime, startDate, ParameterDirection.Input);
                lDatabase.AddParameter("@EndDate", DbType.DateTime, endDate, ParameterDirection.Input);

                using (DbDataReader lReader = lDatabase.ExecuteReader())
                {

                    while (lReader.Read())
                    {

                        mCol = 1;

                        // Reader ordinals follow the SELECT list: 0 folio, 1 account, 2 name, 3
                        // description, 4 category, 5 average unit price, 6 quantity, 7 total
                        // amount. IDs of zero or below print as blank cells.
                        int lFolioNumber = lReader[0].SQLObjectGetId();
                        mExcelView.setCellValue(mRow, mCol++, lFolioNumber > 0 ? lFolioNumber.ToString() : "");

                        int lAccountID = lReader[1].SQLObjectGetId();
                        // Account IDs are shown as names from SdlCache rather than as numbers.
                        mExcelView.setCellValue(mRow, mCol++, lAccountID > 0 ? SdlCache.GetAccountName(lAccountID) : "");

                        mExcelView.setCellValue(mRow, mCol++, lReader[2].SQLObjectGetString());
                        mExcelView.setCellValue(mRow, mCol++, lReader[3].SQLObjectGetString());
                        mExcelView.setCellValue(mRow, mCol++, lReader[4].SQLObjectGetString());
                        // The three numeric columns are passed as decimals rather than as
                        // formatted text.
                        mExcelView.setCellValue(mRow, mCol++, lReader[5].SQLObjectGetDecimal());
                        mExcelView.setCellValue(mRow, mCol++, lReader[6].SQLObjectGetDecimal());
                        mExcelView.setCellValue(mRow, mCol++, lReader[7].SQLObjectGetDecimal());

                        mRow++;

                    }


                }
            }


        }


        /// <summary>
        /// Returns the most recent CloseDate in SdClosingStockList, or SqlDateTime.MinValue when
        /// the table has no rows.
        /// </summary>
        private DateTime getPreviousCloseDate()
        {

            DateTime lCloseDate = SqlDateTime.MinValue.Value;

            string lSqlStatement = @"SELECT TOP 1 CloseDate FROM SdClosingStockList ORDER BY CloseDate DESC";
            using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler(""))
            {

                lDatabase.CreateCommand(lSqlStatement, null);


                using (DbDataReader lReader = lDatabase.ExecuteReader())
                {

                    if (lReader.Read())
                    {
                        lCloseDate = lReader[0].SQLObjectGetDateTime();
                    }

                }
            }

            return lCloseDate;
        }


        /// <summary>
        /// Reads one close's date by ID; SqlDateTime.MinValue is the not-found result that
        /// doValidationProcess checks for.
        /// </summary>
        private DateTime getCloseDate(int pClosingStockListID)
        {

            DateTime lCloseDate = SqlDateTime.MinValue.Value;

            string lSqlStatement = @"SELECT CloseDate FROM SdClosingStockList WHERE ClosingStockListID = @ClosingStockListID";
            using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler(""))
            {

                lDatabase.CreateCommand(lSqlStatement, null);
                lDatabase.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, ParameterDirection.Input);


                using (DbDataReader lReader = lDatabase.ExecuteReader())
                {

                    if (lReader.Read())
                    {
                        lCloseDate = lReader[0].SQLObjectGetDateTime();
                    }

                }
            }

            return lCloseDate;
        }
        

        //get header and description of report

        private void getHeaderAndDescription(out List<String> subHeadings, out List<String> description)
        {
            description = new List<string>();
            subHeadings = new List<string>();

            // Shows a range such as 'Stock Close : 4 - 9', or a single ID such as 'Stock Close :
            // 5' when both IDs match. After validation the IDs are already in ascending order.
            subHeadings.Add("Stock Close : " + mStockCloseDetails.FirstStockCloseID.ToString() + (mStockCloseDetails.LastStockCloseID != mStockCloseDetails.FirstStockCloseID  ? " - " + mStockCloseDetails.LastStockCloseID.ToString() : "" ));
            description.Add("This report gives a list of all sales where the product being sold is stock controlled but the sale was not deducted from stock on hand (e.g. products sold from the reservation or conference systems)");

        }


        //get  report generated.

        public Report GetViewer()
        {
            List<string> lSubHeadings, lDescription;
            getHeaderAndDescription(out lSubHeadings, out lDescription);
            // Passes the same subheading and description that setupExcel may have printed, with
            // the current time as both dates.
            return Converter.ConvertFromExcel(mExcelView, mReportName, lSubHeadings, lDescription, DateTime.Now, DateTime.Now, true);
        }

        public byte[] GetBytes()
        {
            // Returns the bytes of the sheet built in the constructor.
            return mExcelView.GetAsStreamBytes();
        }



    }
}
