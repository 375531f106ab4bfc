/*
 * Builds a worksheet of POS returns within a date range as soon as it is constructed, then exposes
 * it as a Report or as raw bytes. The constructor normalises the range and calls generateReport,
 * which creates the sheet, writes the column headers and then one row per returned transaction.
 * getReportData reads the matching rows from SdTransactions and resolves product, tab and user
 * names for each row. GetViewer and GetBytes only read the finished sheet, so they depend on the
 * constructor having completed.
 */
using System;
using System.Collections.Generic;
using SBase;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data.Common;
using System.Data;
using SdlUtils;
using System.Windows.Forms;
using SdlUtils.Structs;

namespace TorteBex.POS_And_Stock
{
    public class POSReturns
    {
        /// <summary>
        /// One returned transaction with its product, tab and user already resolved to display
        /// names.
        /// </summary>
        private struct ReturnsTransStruct
        {
            public DateTime ReturnedDate;
            public string Product;
            public decimal Amount;
            public string TableName;
            public string ReturnedUser;
            public bool StockUpdated;
            public string ReturnedReason;
        }

        #region Constructors
        public POSReturns(DateTime pStartDate, DateTime pEndDate)
        {
            // The start is cut to midnight and the end goes through ToEndOfDay, so both boundary
            // days are meant to be covered in full.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.ToEndOfDay();
            mReportName = "POS Returns";

            // The whole sheet is built here; nothing further needs to be called before GetViewer
            // or GetBytes.
            generateReport();
        }
        #endregion Constructors

        #region Methods
        private void generateReport()
        {
            mExcelView = new ClosedXML(mReportName);
            mExcelView.setActiveSheetName("POS Returns");

            List<string> subHeadings;
            List<string> description;

            getReportInfo(out subHeadings, out description); 
            
            for (int i = 1; i < mRow; i++)
            {
                mExcelView.setRowFontBold(i);
                mExcelView.setRowFontSize(i, 10);
            }

            // mRow starts at 1, so this step puts the column headers on row 2.
            mRow++; //Skip a row for some additional white space.

            printColHeaders();
            printReturns();
        }

        private void getReportInfo(out List<string> pSubHeading, out List<string> pDescription)
        {
            pSubHeading = new List<string>();
            pDescription = new List<string>();

            pSubHeading.Add(string.Format("Generated for {0:dd/MM/yyyy} to {1:dd/MM/yyyy}", mStartDate, mEndDate));
            pDescription.Add("This report displays a list of all items returned within the user specified time period.");
        }
        
        /// <summary>
        /// Writes the seven headers at the current row and configures each column, leaving mRow on
        /// the first data row; printReturns writes values in the same column order.
        /// </summary>
        public void printColHeaders()
        {
            mCol = 1;

            mExcelView.addRowToColumnHeadersRange(mRow); 
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            // Return dates display with seconds.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol++, "Date Returned");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");
            
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Table Name");
            
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");
            
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Stock Returned");
           
            mExcelView.setColWidth(mCol, 35);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Reason");
         
            mRow++;
        }

        private void printReturns()
        {
            List<ReturnsTransStruct> returns = getReportData();
            
            // With no returns the sheet holds only the headers.
            if (returns == null || returns.Count <= 0)
            {
                return;
            }
            
            try
            {
                foreach (var item in returns)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, item.ReturnedDate);
                    mExcelView.setCellValue(mRow, mCol++, item.Product);
                    mExcelView.setCellValue(mRow, mCol++, item.Amount);
                    mExcelView.setCellValue(mRow, mCol++, item.TableName);
                    mExcelView.setCellValue(mRow, mCol++, item.ReturnedUser);
                    mExcelView.setCellValue(mRow, mCol++, (item.StockUpdated ? "Yes" : "No"));
                    // The reason is printed only when StockUpdated is true; otherwise the cell is
                    // left blank.
                    mExcelView.setCellValue(mRow, mCol++, (item.StockUpdated ? item.ReturnedReason : ""));

                    mRow++;
                }
            }
            catch (Exception pEx)
            {
                // Rethrown with the same message and the original exception kept as the inner
                // exception.
                throw new Exception(pEx.Message, pEx);
            }
        }

        private List<ReturnsTransStruct> getReportData()
        {
            List<ReturnsTransStruct> returns = new List<ReturnsTransStruct>();
            
            try
            {
                // Keeps rows with a return date in range that belong to a POS tab, have no
                // cancelling transaction and carry no payment type.
                string strSQL = "SELECT T.ReturnedDate,T.ProductID,T.Amount,T.PosTabID,T.UserID,T.StockUpdated,T.ReturnedReason " +
                                "FROM SdTransactions T " +
                                "WHERE T.ReturnedDate IS NOT NULL " +
                                "AND T.ReturnedDate >= @StartDate AND T.ReturnedDate <= @EndDate " + 
                                "AND T.PosTabID IS NOT NULL " +
                                "AND T.Cancel_TransactionID IS NULL " +
                                "AND T.PaymentTypeID IS NULL";
                                
                // The using blocks dispose the handler and the reader even when reading fails.
                using (IDatabase tDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    tDb.CreateCommand(strSQL, (DbTransaction)null);
                    tDb.AddParameter("@StartDate", DbType.DateTime, mStartDate, ParameterDirection.Input);
                    tDb.AddParameter("@EndDate", DbType.DateTime, mEndDate, ParameterDirection.Input);

                    using (DbDataReader tReader = tDb.ExecuteReader())
                    {
                        if (tReader.HasRows)
                        {
                            while (tReader.Read())
                            {
                                ReturnsTransStruct tReturnedItem = new ReturnsTransStruct();
                                tReturnedItem.ReturnedDate = tDb.SQLGetDateTime(tReader, 0);
                                tReturnedItem.Amount = tDb.SQLGetDecimal(tReader, 2);
                                tReturnedItem.StockUpdated = tDb.SQLGetBoolean(tReader, 5);

                                // Each row triggers separate lookups for product, tab and user
                                // names.
                                int tProductId = tDb.SQLGetId(tReader, 1);
                                tReturnedItem.Product = SdhProducts.GetProductName(tProductId);

                                int tPosTabId = tDb.SQLGetId(tReader, 3);
                                tReturnedItem.TableName = SdhPosTab.GetName(tPosTabId);

                                int tUserId = tDb.SQLGetId(tReader, 4);
                                tReturnedItem.ReturnedUser = SdlUsers.getUserFirstLastName(tUserId);
                                
                                tReturnedItem.ReturnedReason = tDb.SQLGetString(tReader, 6);

                                returns.Add(tReturnedItem);
                            }
                        }
                    }
                }
            }
            catch (Exception pEx)
            {
                throw new Exception(pEx.Message, pEx);
            }
            
            return returns;
        }
        
        /// <summary>
        /// The headings are rebuilt from the stored range each time, so the displayed period always
        /// matches the queried one.
        /// </summary>
        public Report GetViewer()
        {
            List<string> subHeadings;
            List<string> description;

            //Get the heading information
            getReportInfo(out subHeadings, out description);

            //Return the created excel view, apply the heading and subheadings to the view.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, 
                                                 subHeadings, description, mStartDate, mEndDate, true);
        }

        /// <summary>
        /// Returns the sheet as it stood after construction, serialized to bytes.
        /// </summary>
        public Byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
        #endregion Methods

        #region Member Variables
        private ClosedXML mExcelView;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private string mReportName;

        /// <summary>
        /// 1-based cursors shared by the header and data writers; printColHeaders resets mCol, and
        /// each data row resets it to 1 again.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        #endregion Member Variables
    }
}
