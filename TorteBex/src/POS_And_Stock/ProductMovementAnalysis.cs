/*
 * Builds an Excel stock-movement report for stock-controlled products. The period starts at a
 * stock close or stock take and ends at a later one or at the present. GenerateExcel stores and
 * orders the chosen IDs, then builds one of two layouts. The single-product layout prints per-area
 * sections of GRVs, sales, transfers, variances, issues, losses and returns, each with totals,
 * followed by per-area footers. The all-products layout prints one row per product per area in
 * three groups (sold, sold via reservations or conference, unsold), with gross profit totals.
 * Every writer shares one ClosedXML sheet and the mRow/mCol cursor, so each writer starts where
 * the previous one stopped. GetBytes and ToReport read that same sheet after generation.
 */
using TorteBex.ReportConverter;
using SdlUtils;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Keeps all report state in instance fields, and the workbook is created once in the
    /// constructor, so one instance produces one workbook.
    /// </summary>
    public class ProductMovementAnalysis
    {
        #region Structs

        /// <summary>
        /// One product's figures for one storage area in the all-products layout. Quantity fields
        /// are sums of absolute values. ClosingStock leaves variances out and ActualClosingStock
        /// includes them. The "Smaller" fields cover only sale lines whose product is a small
        /// product.
        /// </summary>
        private struct ProductMovement
        {
            /// <summary>
            /// Raw movement lists that the totals below were computed from.
            /// </summary>
            public StockMovement StockMovement;
            public int ProductID;
            public string ProductName;
            public string MeasurementTypeName;

            /// <summary>
            /// Balance recorded at the starting stock close or stock take for this product and
            /// area, taken from getOpeningBalanceUnits.
            /// </summary>
            public decimal OpeningStock;
            public decimal Purchases;
            public decimal Sales;
            public decimal Returns;
            public decimal Issued;
            public decimal TransferedTo;
            /// <summary>
            /// Comma-joined distinct names of the areas that stock was transferred out to.
            /// </summary>
            public string TransferedToAreaNames;
            public decimal TransferRecieved;
            /// <summary>
            /// Comma-joined distinct names of the areas that transferred stock in.
            /// </summary>
            public string TransferRecievedAreaNames;
            public decimal StockLoss;
            public decimal ClosingStock;
            /// <summary>
            /// Absolute value of the net variance, so gains and losses cancel before the sign is
            /// dropped.
            /// </summary>
            public decimal VarianceRecorded;
            /// <summary>
            /// Comma-joined distinct reasons from all variance lines.
            /// </summary>
            public string VarianceReason;
            /// <summary>
            /// Plain mean of the absolute variance cost prices, not weighted by quantity.
            /// </summary>
            public decimal VarianceCostPerUnit;
            public decimal ActualClosingStock;
            public decimal AverageCostPriceExcl;
            public decimal AverageSellingPriceExcl;
            /// <summary>
            /// Stored as a fraction, for example 0.25, and shown as 25.00% by the column's 0.00%
            /// format.
            /// </summary>
            public decimal AverageGPPercentage;
            /// <summary>
            /// Profit per unit times the number of units sold, for non-small-product sale lines.
            /// </summary>
            public decimal GPAmount;
            public decimal AverageCostPriceSmallerExcl;
            public decimal AverageSellingPriceSmallerExcl;
            /// <summary>
            /// Same fraction as AverageGPPercentage, computed over small-product sale lines only.
            /// </summary>
            public decimal AverageGPPercentageSmaller;
            public decimal GPAmountSmaller;
        }
        /// <summary>
        /// Products with any movement in one storage area. Because this is a struct, copying it and
        /// replacing Products on the copy leaves the original element in its list untouched.
        /// </summary>
        private struct MovementByStorageArea
        {
            public int StorageAreaID;
            public string StorageAreaName;
            /// <summary>
            /// Built by getProdMvmntForStorageArea and holds only products whose in and out totals
            /// are not both zero.
            /// </summary>
            public List<ProductMovement> Products;
        }

        #endregion Structs

        #region Fields

        //Report info
        private ClosedXML mExcelView;

        /// <summary>
        /// Current 1-based sheet row. Every writer advances it, so call order fixes where each
        /// block lands.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Current sheet column. Most writers reset it to 1 before filling a row.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Sheet title, also passed to the converter in ToReport.
        /// </summary>
        private string mHeader;
        /// <summary>
        /// Description lines printed under the header. GenerateExcel appends one line per call.
        /// </summary>
        private List<string> mDescription = new List<string>();
        private bool mPrintReportHeader;
        /// <summary>
        /// Starting stock close ID, or 0 when the period starts at a stock take. After the swap in
        /// GenerateExcel it holds the lower of the two IDs.
        /// </summary>
        private int mStockCloseID;
        /// <summary>
        /// End ID, read as a stock close or a stock take according to which start ID is set. When
        /// 0, the period runs to the present.
        /// </summary>
        private int mStockOtherID;
        /// <summary>
        /// Starting stock take schedule ID, or 0. When set, it takes precedence over mStockCloseID
        /// for dates and opening balances.
        /// </summary>
        private int mStockScheduleID;
        /// <summary>
        /// Product to report on. Any value of 0 or less selects the all-products layout.
        /// </summary>
        private int mProductID;
        /// <summary>
        /// Area filter. Values of 0 or less mean all active areas. For a stock take without an area
        /// it is filled from the schedule.
        /// </summary>
        private int mStorageAreaID;
        /// <summary>
        /// Sum of every area's gross profit total in the all-products layout. Reset at the start of
        /// generateReportAllProducts.
        /// </summary>
        private decimal mGrandTotal;

        /// <summary>
        /// Column of the Gross Profit header, set by setupExcelAllProducts. printGpTotal writes its
        /// label one column to the left of it.
        /// </summary>
        private int mGPColIdx;

        //Stock take products
        private HashSet<int> mStockTakeProductIDs = new HashSet<int>();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Puts the cursor at row 1, column 1 and gives the sheet its title. No data is read until
        /// GenerateExcel runs.
        /// </summary>
        public ProductMovementAnalysis()
        {
            mExcelView = new ClosedXML("Product Movement Analysis");
            mRow = 1;
            mCol = 1;
            mHeader = "Product Movement Analysis";
            mDescription = new List<string>();
        }

        #endregion Constructor

        #region Publics

        /// <summary>
        /// Fills the shared sheet and returns it. ID arguments of 0 or less mean "not chosen".
        /// Where a label or date could come from either start ID, the stock close wins for labels
        /// and the stock take wins for dates.
        /// </summary>
        public ClosedXML GenerateExcel(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID, bool pPrintReportHeader)
        {
            mStockCloseID = pStockCloseID;
            mStockScheduleID = pStockScheduleID;
            mStockOtherID = pStockOtherID;
            mProductID = pProductID;
            mStorageAreaID = pStorageAreaID;
            mPrintReportHeader = pPrintReportHeader;

            // Makes the start ID the lower one by swapping it with the end ID. For example, close
            // 12 with other 9 becomes close 9 with other 12. The stock close pair is checked
            // first, and the schedule pair only when the first test fails.
            if (mStockOtherID > 0)
            {
                if (mStockCloseID > 0 && (mStockOtherID < mStockCloseID))
                {
                    int temp = mStockOtherID;
                    mStockOtherID = mStockCloseID;
                    mStockCloseID = temp;
                }
                else if (mStockScheduleID > 0 && (mStockOtherID < mStockScheduleID))
                {
                    int temp = mStockOtherID;
                    mStockOtherID = mStockScheduleID;
                    mStockScheduleID = temp;
                }
            }

            // With a stock take and no area argument, the area comes from the (possibly swapped)
            // starting schedule. The single-product layout then reports only that area.
            if (mStockScheduleID > 0 && pStorageAreaID <= 0)
            {
                StockTakeSchedule stockSchedule = StockTakeSchedule.Load(mStockScheduleID);
                mStorageAreaID = stockSchedule.StorageAreaID;
            }

            string desc = "";
            // Picks the description wording for a range or for start-to-present. The noun is
            // "close" when a stock close ID is set and "take" otherwise.
            if (mStockOtherID > 0 && (mStockCloseID != mStockOtherID || mStockScheduleID != mStockOtherID))
            {
                desc = "This report displays the stock movement from one selected stock " + (mStockCloseID > 0 ? "close" : "take") + " date to another selected stock " + (mStockCloseID > 0 ? "close" : "take") + " date.";
            }
            else
            {
                desc = "This report displays the stock movement from the selected stock " + (mStockCloseID > 0 ? "close" : "take") + " date to the present date.";
            }
            // Appended before any sheet setup, because both setup methods print mDescription in
            // the header block.
            mDescription.Add(desc);

            // Each layout pairs its own column setup with its own data writer, so the two calls
            // must stay together and in this order.
            if (mProductID > 0)
            {
                setupExcel();
                generateReport();
            }
            else
            {
                setupExcelAllProducts();
                generateReportAllProducts();
            }

            return mExcelView;
        }

        /// <summary>
        /// Forwards to StockMovement.GetStockMovementDetails. The argument order differs from this
        /// method's own (area before dates). pSoldViaResConf selects the reservation/conference
        /// view of the movement.
        /// </summary>
        private StockMovement getData(int pProductID, DateTime pFromDate, DateTime pToDate, int pStorageAreaID, bool pSoldViaResConf = false)
        {
            return StockMovement.GetStockMovementDetails(pProductID, pStorageAreaID, pFromDate, pToDate, pSoldViaResConf);
        }

        #endregion Publics

        #region Single Product Report

        /// <summary>
        /// Writes the optional header block, then the single-product column header row. It leaves
        /// mRow two rows below the column headers and mCol past the last column.
        /// </summary>
        private void setupExcel()
        {
            if (mPrintReportHeader)
            {
                // The row returned by setHeader is stepped back by one so the "Generated from"
                // line lands there.
                mRow = mExcelView.setHeader(mHeader);
                mRow--;

                // Shows a from-to range only when an end ID exists and differs from the start ID
                // that is set. Otherwise only the start number is printed.
                if (mStockOtherID > 0 && (mStockScheduleID > 0 && mStockScheduleID != mStockOtherID || mStockCloseID > 0 && mStockCloseID != mStockOtherID))
                {
                    mExcelView.setCellValue(mRow, mCol, "Generated from stock " + (mStockCloseID > 0 ? "close" : "take") + " no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID) + " to " + (mStockCloseID > 0 ? "close" : "take") + " no. :" + mStockOtherID);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, "Generated from stock " + (mStockCloseID > 0 ? "close" : "take") + " no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID));
                }
                mRow++;

                foreach (string desc in mDescription)
                {
                    mExcelView.setCellValue(mRow++, mCol, desc);
                }
                // Leaves a blank row between the description lines and the column headers.
                mRow++;
            }

            // Marks this row as the column header row for the sheet.
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Column map used by every single-product writer: 1 label/product, 2 date, 3 supplier,
            // 4 stock out, 5 stock in, 6 cost, 7 selling price, 8 storage area, 9 stock balance,
            // 10 reason. packSectionTotal writes to 3, 4 and 5 by number, so reordering columns
            // here breaks the totals.
            mExcelView.setColWidth(mCol, 75);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            SdhProduct product = SdlCache.GetProduct(mProductID);
            mExcelView.setCellValue(mRow, mCol, "Product Name - " + product.Name);
            mCol++;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 10);
            // Date column format, so DateTime values written by the section writers display as
            // day/month/year.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mCol++;

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Supplier");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock Out");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock In");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Cost Price (Excl.) Per Unit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Selling Price (Excl.) Per Unit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock Balance");
            mCol++;

            // Header-less wide column that holds variance, issue, loss and return reasons.
            mExcelView.setColWidth(mCol, 60);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "");
            mCol++;

            //blank row
            mRow++;

            mRow++;
        }

        /// <summary>
        /// Builds the single-product body. It writes the opening on-hand position, then one section
        /// per movement type, each listing every area and closing with a total, then a three-row
        /// footer per area. It stops after the column headers when getReportDates finds no valid
        /// start date.
        /// </summary>
        private void generateReport()
        {
            if (!getReportDates(out DateTime fromDate, out DateTime toDate))
            {
                return;
            }

            //Getting data for all storage areas creates duplicates
            List<int> StorageAreaIDs = new List<int>();
            if (mStorageAreaID <= 0)
            {
                // All active areas from the cache. With none active, the sections and footers
                // print only their totals.
                StorageAreaIDs = SdlCache.StorageAreas.Where(sa => sa.IsActive).Select(sa => sa.AreaID).ToList();
            }
            else
            {
                StorageAreaIDs.Add(mStorageAreaID);
            }

            // Keyed by area ID. Dictionary.Add throws if the same area ID appears twice.
            Dictionary<int, StockMovement> reportData = new Dictionary<int, StockMovement>();
            foreach (int areaID in StorageAreaIDs)
            {
                StockMovement data = getData(mProductID, fromDate, toDate, areaID);
                reportData.Add(areaID, data);
            }

            // Opening balance per area taken from the starting stock close or take, printed in the
            // on-hand header rows.
            Dictionary<int, decimal> prodStockPerAreaDict = new Dictionary<int, decimal>();
            foreach (KeyValuePair<int, StockMovement> keyvalue in reportData)
            {
                decimal prodBalancePerArea = getOpeningBalanceUnits(keyvalue.Key, mProductID);
                prodStockPerAreaDict.Add(keyvalue.Key, prodBalancePerArea);
            }
            packReportHeadder(fromDate, prodStockPerAreaDict);

            decimal totalStockIn = 0;
            decimal totalStockOut = 0;

            // Each section resets both totals, so the side a section does not use shows as 0 in
            // its total row.
            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                // Sections run by movement type across areas: GRVs for every area, then their
                // total, then sales for every area, and so on.
                totalStockIn += packGRVData(movementsPerArea.Value.GoodsRecieved, movementsPerArea.Key);
            }
            packSectionTotal("Total GRVs:", totalStockIn, totalStockOut);

            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                totalStockOut += packSalesData(movementsPerArea.Value.Sales, movementsPerArea.Key);
            }
            packSectionTotal("Total Sales:", totalStockIn, totalStockOut);

            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                // Transfers out of each area count as stock out.
                totalStockOut += packTransferFromData(movementsPerArea.Value.Transfers, movementsPerArea.Key);
            }
            packSectionTotal("Total Transferred From:", totalStockIn, totalStockOut);

            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                // Transfers into each area count as stock in.
                totalStockIn += packTransferToData(movementsPerArea.Value.Transfers, movementsPerArea.Key);
            }
            packSectionTotal("Total Transferred To:", totalStockIn, totalStockOut);

            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                // The result is a dynamic anonymous object, so StockIn and StockOut are bound at
                // run time. StockOut keeps its sign. For example, variances of +3, -2 and -5 give
                // StockIn 3 and StockOut -7, and the variance total row shows -7.
                var x = packStockTakeData(movementsPerArea.Value.Variances, movementsPerArea.Key);
                totalStockIn += x.StockIn;
                totalStockOut += x.StockOut;
            }
            packSectionTotal("Total Stock Variance:", totalStockIn, totalStockOut);

            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                totalStockOut += packIssuedStockData(movementsPerArea.Value.Issues, movementsPerArea.Key);
            }
            packSectionTotal("Total Issued Stock:", totalStockIn, totalStockOut);

            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                totalStockOut += packStockLossData(movementsPerArea.Value.Losses, movementsPerArea.Key);
            }
            packSectionTotal("Total Stock Loss:", totalStockIn, totalStockOut);

            totalStockOut = totalStockIn = 0;
            foreach (KeyValuePair<int, StockMovement> movementsPerArea in reportData)
            {
                // The returns section adds to stock in, even though the writer's local total is
                // named stockOut.
                totalStockIn += packPOSReturnsData(movementsPerArea.Value.Returns, movementsPerArea.Key);
            }
            packSectionTotal("Total POS Returns:", totalStockIn, totalStockOut);

            // Footer per area. Totals come from getMovementTotal including variances, and the
            // opening balance and current on-hand quantity are fetched again for each area.
            foreach (KeyValuePair<int, StockMovement> movement in reportData)
            {
                var total = getMovementTotal(movement.Value, true);
                packReportFooter(total.TotalStockIn, total.TotalStockOut, getOpeningBalanceUnits(movement.Key, mProductID), getProdClosingStock(movement.Key, SdlCache.GetProduct(mProductID)), movement.Key);
            }
        }

        /// <summary>
        /// Single-area on-hand row. The area name is written only when a specific area was chosen,
        /// with the area in column 8 and the balance in column 9.
        /// </summary>
        private void packReportHeadder(DateTime pGeneratedFromDate, decimal pGoodsOnHandBalance)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "From Date - On Hand Position");
            mExcelView.setCellValue(mRow, mCol++, pGeneratedFromDate);
            // Skips columns 3 to 7 so the area name and balance land in the Storage Area and Stock
            // Balance columns.
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, mStorageAreaID > 0 ? getStorageAreaName(mStorageAreaID) : "");
            mExcelView.setCellValue(mRow, mCol++, pGoodsOnHandBalance);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// One on-hand row per area, then a Total row, all in columns 8 and 9. For example, areas
        /// holding 10 and 5 units print two rows and a total of 15.
        /// </summary>
        private void packReportHeadder(DateTime pGeneratedFromDate, Dictionary<int, decimal> pProdStockPerAreaDict)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "From Date - On Hand Position");
            mExcelView.setCellValue(mRow, mCol++, pGeneratedFromDate);
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;

            // Column positions are fixed before the loop, so every area row uses the same two
            // columns.
            int storageAreaCol = mCol++;
            int goodsOnHandCol = mCol++;

            decimal totalPosition = 0;
            foreach (KeyValuePair<int, decimal> prodStockPerArea in pProdStockPerAreaDict)
            {
                int areaID = prodStockPerArea.Key;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, storageAreaCol, areaID > 0 ? getStorageAreaName(areaID) : "");
                mExcelView.setCellValue(mRow, goodsOnHandCol, prodStockPerArea.Value);
                totalPosition += prodStockPerArea.Value;
                mRow++;
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, storageAreaCol, "Total:");
            mExcelView.setCellValue(mRow, goodsOnHandCol, totalPosition);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Three bold rows for one area. Row one is the movement totals (out in column 4, in in
        /// column 5, net in column 9). Row two is the computed position, and row three is the
        /// on-hand quantity now. Rows two and three can differ when movement happened after the
        /// report's end date or was not captured.
        /// </summary>
        private void packReportFooter(decimal pTotalStockIn, decimal pTotalStockOut, decimal pStartingBalance, decimal pGoodsOnHandBalance, int pStorageAreaID)
        {
            string areaName = getStorageAreaName(pStorageAreaID);
            mRow++;
            // Net movement. For example, in 10 and out 7 gives 3.
            var stockInLessStockOut = pTotalStockIn - pTotalStockOut;
            // row 1 : << Total Stock-> & -OUT >>
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Movement Total (" + areaName + ")");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, pTotalStockOut);//out
            mExcelView.setCellValue(mRow, mCol++, pTotalStockIn);//In
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, stockInLessStockOut);
            mRow++;

            // row 2 : << stock position at date= total -in - total - out in current storage area>
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Stock Position (" + areaName + ")");
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            // Opening balance plus in minus absolute out. For example, start 20, in 10, out 7
            // gives 23.
            mExcelView.setCellValue(mRow, mCol++, pStartingBalance + pTotalStockIn - Math.Abs(pTotalStockOut));
            mRow++;

            // row 3 : << stock on hand now>
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Stock On Hand (Current) (" + areaName + ")");
            // Stamped with the current time, because pGoodsOnHandBalance is the live balance, not
            // the balance at the report's end date.
            mExcelView.setCellValue(mRow, mCol++, DateTime.Now);
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, pGoodsOnHandBalance);
            mRow++;
        }

        /// <summary>
        /// Closes a section with a bold right-aligned label in column 3, out in column 4 and in in
        /// column 5. It then leaves two blank rows before the next section.
        /// </summary>
        private void packSectionTotal(string pString, decimal pStockIn, decimal pStockOut)
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, 3, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 3, pString);
            // Written as text. A zero total is forced to "0", because a decimal such as 0.00m
            // would otherwise print "0.00".
            mExcelView.setCellValue(mRow, 4, pStockOut == 0 ? "0" : pStockOut.ToString());//out
            mExcelView.setCellValue(mRow, 5, pStockIn == 0 ? "0" : pStockIn.ToString());//In
            mRow++;
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Writes a bold GRV summary row for one area with the total in the Stock In column, then
        /// one detail row per GRV. Returns the signed quantity sum. LINQ Sum throws if the list is
        /// null.
        /// </summary>
        private decimal packGRVData(List<StockMovement.GoodsRecievedStruct> pGRVs, int pStorageAreaID)
        {
            int startRow = mRow;
            decimal stockIn = pGRVs.Sum(x => x.Quantitiy);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "GRVs (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, stockIn);//In
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            // Detail row: date, supplier name, quantity as stock in and cost price. The remaining
            // columns are cleared.
            foreach (StockMovement.GoodsRecievedStruct grv in pGRVs.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, grv.DateRecieved);
                mExcelView.setCellValue(mRow, mCol++, getSupplierName(grv.SupplierID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, grv.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, grv.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            // Groups the detail rows under the summary row so they can be collapsed in Excel.
            mExcelView.group(startRow + 1, mRow - 1);

            return stockIn;
        }

        /// <summary>
        /// Sales summary and detail rows for one area, counted as stock out. Column 1 of a detail
        /// row names the sale line's own product, which can be a small product rather than the
        /// reported one.
        /// </summary>
        private decimal packSalesData(List<StockMovement.SalesStruct> pSales, int pStorageAreaID)
        {
            int startRow = mRow;
            decimal stockOut = pSales.Sum(x => x.Units);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Sales (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            // The unit sum is signed here, whereas getMovementTotal sums absolute units for the
            // footer.
            mExcelView.setCellValue(mRow, mCol++, stockOut);//out
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (StockMovement.SalesStruct sales in pSales.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, getProductName(sales.ProductID));
                mExcelView.setCellValue(mRow, mCol++, sales.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, sales.Units);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, sales.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, sales.SalesPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            mExcelView.group(startRow + 1, mRow - 1);

            return stockOut;
        }

        /// <summary>
        /// Writes transfers leaving this area as stock out. Each detail row names the destination
        /// area in column 8.
        /// </summary>
        private decimal packTransferFromData(StockMovement.TransfersStruct pTransfers, int pStorageAreaID)
        {
            int startRow = mRow;
            List<StockMovement.TransferedStruct> transfers = pTransfers.Out.ToList();
            decimal stockOut = transfers.Sum(x => x.Quantitiy);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Transferred From (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, stockOut);//out
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (StockMovement.TransferedStruct transfer in transfers)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transfer.TransferDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transfer.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transfer.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, getStorageAreaName(transfer.ToStorageAreaID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            mExcelView.group(startRow + 1, mRow - 1);

            return stockOut;
        }

        /// <summary>
        /// Writes transfers arriving in this area as stock in. Each detail row names the source
        /// area in column 8.
        /// </summary>
        private decimal packTransferToData(StockMovement.TransfersStruct pTransfers, int pStorageAreaID)
        {
            int startRow = mRow;
            List<StockMovement.TransferedStruct> transfers = pTransfers.In.ToList();
            decimal stockIn = transfers.Sum(x => x.Quantitiy);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Transferred To (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, stockIn);//In
            mRow++;

            foreach (StockMovement.TransferedStruct transfer in transfers)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transfer.TransferDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transfer.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, transfer.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, getStorageAreaName(transfer.FromStorageAreaID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            mExcelView.group(startRow + 1, mRow - 1);

            return stockIn;
        }

        /// <summary>
        /// Writes stock-take variances for one area. Positive variances add to stock in and
        /// negative ones to stock out, with the sum left negative. Returns a dynamic object with
        /// StockIn and StockOut.
        /// </summary>
        private dynamic packStockTakeData(List<StockMovement.VarianceStruct> pStockTakeVariances, int pStorageAreaID)
        {
            int startRow = mRow;
            decimal stockIn = pStockTakeVariances.Where(x => x.Variance > 0).Sum(x => x.Variance);
            decimal stockOut = pStockTakeVariances.Where(x => x.Variance < 0).Sum(x => x.Variance);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Stock Takes (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, stockOut);//out
            mExcelView.setCellValue(mRow, mCol++, stockIn);//in
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (StockMovement.VarianceStruct stockTake in pStockTakeVariances.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, "Stock Take ID " + stockTake.ScheduleID);
                mExcelView.setCellValue(mRow, mCol++, stockTake.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // Each detail row shows the variance's absolute value on one side only. For
                // example, -4 shows "4" in Stock Out with Stock In empty, while a zero variance
                // shows "0" on both sides.
                mExcelView.setCellValue(mRow, mCol++, stockTake.Variance < 0 ? Math.Abs(stockTake.Variance).ToString() : stockTake.Variance == 0 ? "0" : string.Empty);//out
                mExcelView.setCellValue(mRow, mCol++, stockTake.Variance > 0 ? Math.Abs(stockTake.Variance).ToString() : stockTake.Variance == 0 ? "0" : string.Empty);//in
                mExcelView.setCellValue(mRow, mCol++, stockTake.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, stockTake.Reason);
                mRow++;
            }

            mExcelView.group(startRow + 1, mRow - 1);

            return new { StockIn = stockIn, StockOut = stockOut };
        }

        /// <summary>
        /// Writes issued stock for one area as stock out. Each detail row shows the issue reason in
        /// column 10.
        /// </summary>
        private decimal packIssuedStockData(List<StockMovement.IssuedStruct> pIssuedStock, int pStorageAreaID)
        {
            int startRow = mRow;
            decimal stockOut = pIssuedStock.Sum(x => x.Quantitiy);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Issued Stock (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, stockOut);//out
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (StockMovement.IssuedStruct issued in pIssuedStock.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, getProductName(issued.ProductID));
                mExcelView.setCellValue(mRow, mCol++, issued.DateIssued);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, issued.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, issued.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, issued.Reason);
                mRow++;
            }

            mExcelView.group(startRow + 1, mRow - 1);

            return stockOut;
        }

        /// <summary>
        /// Writes stock losses for one area as stock out. Each detail row shows the loss reason in
        /// column 10.
        /// </summary>
        private decimal packStockLossData(List<StockMovement.LossStruct> pStockLoss, int pStorageAreaID)
        {
            int startRow = mRow;
            decimal stockOut = pStockLoss.Sum(x => x.Quantitiy);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Stock Loss (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, stockOut);//out
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (StockMovement.LossStruct loss in pStockLoss.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, getProductName(loss.ProductID));
                mExcelView.setCellValue(mRow, mCol++, loss.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, loss.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, loss.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, loss.Reason);
                mRow++;
            }

            mExcelView.group(startRow + 1, mRow - 1);

            return stockOut;
        }

        /// <summary>
        /// Writes POS returns for one area. The summary sums units from every return line, but a
        /// detail row shows units only when StockReturned is set. The return value is added to
        /// stock in by generateReport.
        /// </summary>
        private decimal packPOSReturnsData(List<StockMovement.ReturnsStruct> pPosReturns, int pStorageAreaID)
        {
            int startRow = mRow;
            decimal stockOut = pPosReturns.Sum(x => x.Units);
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "POS Returns (" + getStorageAreaName(pStorageAreaID) + ")");
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, stockOut);//in
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (StockMovement.ReturnsStruct returns in pPosReturns.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, getProductName(returns.ProductID));
                mExcelView.setCellValue(mRow, mCol++, returns.ReturnedDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // Units are written as text, or left empty when the return did not put stock back.
                mExcelView.setCellValue(mRow, mCol++, returns.StockReturned ? returns.Units.ToString() : string.Empty);
                mExcelView.setCellValue(mRow, mCol++, returns.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, returns.SalesPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, returns.ReturnedReason ?? "");
                mRow++;
            }

            mExcelView.group(startRow + 1, mRow - 1);

            return stockOut;
        }

        #endregion Single Product Report

        #region All Products Report

        /// <summary>
        /// Resolves the reporting period. The start ID's date is the from date and the end ID's
        /// date (or now) is the to date. Returns false when no start date later than the SQL
        /// datetime minimum can be found. A stock take is tried before a stock close.
        /// </summary>
        private bool getReportDates(out DateTime fromDate, out DateTime toDate)
        {
            //Get dates to record balances
            fromDate = DateTime.MinValue;
            toDate = DateTime.Now;
            if (mStockScheduleID > 0)
            {
                StockTakeSchedule stockTake = StockTakeSchedule.Load(mStockScheduleID);
                // Uses the stock-update date when one was recorded, otherwise falls back to the
                // date the stock was taken.
                if (stockTake.DateStockUpdated > SqlDateTime.MinValue.Value)
                {
                    fromDate = stockTake.DateStockUpdated;
                }
                else
                {
                    fromDate = stockTake.StockTakenDate;
                }

                if (mStockOtherID > 0)
                {
                    int endID = mStockOtherID;
                    // When the end ID equals the start ID, the next ID marks the end. For example,
                    // schedule 5 to 5 ends at schedule 6, and if schedule 6 does not load, the
                    // period runs to now.
                    if (mStockScheduleID == endID)
                    {
                        endID = endID + 1;
                    }
                    stockTake = StockTakeSchedule.Load(endID);
                    if (stockTake != null)
                    {
                        if (stockTake.DateStockUpdated > SqlDateTime.MinValue.Value)
                        {
                            toDate = stockTake.DateStockUpdated;
                        }
                        else
                        {
                            toDate = stockTake.StockTakenDate;
                        }
                    }
                }
            }
            else if (mStockCloseID > 0)
            {
                DateTime stockCloseDate = SdlUtils.StockClose.GetStockCloseDate(mStockCloseID);
                // A stock close without a date leaves fromDate at DateTime.MinValue, and the check
                // below then returns false.
                if (stockCloseDate > DateTime.MinValue)
                {
                    fromDate = stockCloseDate;
                }

                if (mStockOtherID > 0)
                {
                    int endID = mStockOtherID;
                    // Same end rule as for stock takes: an equal end ID becomes the next stock
                    // close ID.
                    if (mStockCloseID == endID)
                    {
                        endID = endID + 1;
                    }
                    stockCloseDate = SdlUtils.StockClose.GetStockCloseDate(endID);
                    // A missing or pre-SQL-minimum end date keeps toDate at now.
                    if (stockCloseDate > DateTime.MinValue && stockCloseDate > SqlDateTime.MinValue.Value)
                    {
                        toDate = stockCloseDate;
                    }
                }
            }

            if (fromDate <= SqlDateTime.MinValue.Value)
            {
                return false;
            }
            else
            {
                // Makes the range ascending even when the end date comes before the start date.
                if (fromDate > toDate)
                {
                    DateTime temp = fromDate;
                    fromDate = toDate;
                    toDate = temp;
                }

                return true;
            }
        }

        /// <summary>
        /// Writes the optional header block and the 21-column header row for the all-products
        /// layout. mCol starts at 1 from the constructor, so the Gross Profit column ends up at
        /// index 21. printStorageAreaAndProducts fills cells in exactly this column order.
        /// </summary>
        private void setupExcelAllProducts()
        {
            if (mPrintReportHeader)
            {
                mRow = mExcelView.setHeader(mHeader);
                mRow--;

                if (mStockOtherID > 0 && (mStockScheduleID > 0 && mStockScheduleID != mStockOtherID || mStockCloseID > 0 && mStockCloseID != mStockOtherID))
                {
                    mExcelView.setCellValue(mRow, mCol, "Generated from stock " + (mStockCloseID > 0 ? "close" : "take") + " no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID) + " to " + (mStockCloseID > 0 ? "close" : "take") + " no. :" + mStockOtherID);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, "Generated from stock " + (mStockCloseID > 0 ? "close" : "take") + " no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID));
                }
                mRow++;

                foreach (string desc in mDescription)
                {
                    mExcelView.setCellValue(mRow++, mCol, desc);
                }
                mRow++;
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Column order: product, measurement type, opening, purchases, sales, returns, issued,
            // transferred out and its areas, received and its areas, loss, closing, variance,
            // variance reason, variance cost, actual closing, average cost, average selling price,
            // GP % and gross profit.
            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measurement Type");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Opening Stock");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Purchases");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Sales");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "POS Returns");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Issued");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Transferred");
            mCol++;

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "To Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Received");
            mCol++;

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "From Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Stock Loss");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Closing Stock");
            mCol++;

            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Variance Recorded");
            mCol++;

            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Variance Reason");
            mCol++;

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average Variance Cost Per Unit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Adjusted/Actual Closing Stock");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average Cost (Excl.)");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average Selling Price (Excl.)");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average GP %");
            // Percentage format. AverageGPPercentage is stored as a fraction, so 0.25 displays as
            // 25.00%.
            mExcelView.setColFormat(mCol, "0.00%");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Gross Profit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            // Saved so that area and grand totals line up under this column.
            mGPColIdx = mCol;
            mCol++;

            //blank row
            mRow++;

            mRow++;
        }

        /// <summary>
        /// Builds the all-products body. It fetches regular and reservation/conference movements
        /// for every area, prints the sold group, the res/conf group and the unsold group, and ends
        /// with the grand gross-profit total. It stops after the column headers when getReportDates
        /// fails.
        /// </summary>
        private void generateReportAllProducts()
        {
            //Get stock take products
            if (mStockScheduleID > 0)
            {
                // Must run before getProdMvmntForStorageArea, which skips products outside this
                // set whenever a stock take is selected.
                mStockTakeProductIDs = getStockTakeProductIDsInRange();
            }

            // Reset here because every printStorageAreaAndProducts call adds its area total to
            // this field.
            mGrandTotal = 0;

            //Get dates to record balances
            if (!getReportDates(out DateTime fromDate, out DateTime toDate))
            {
                return;
            }

            //Getting data for all storage areas creates duplicates
            List<int> StorageAreaIDs = new List<int>();
            if (mStockScheduleID > 0)
            {
                // For a stock take, the areas are those of every schedule in the ID range, and
                // mStorageAreaID is not consulted.
                StorageAreaIDs.AddRange(getStockTakeStorageAreaIDsInRange());
            }
            else if (mStorageAreaID <= 0)
            {
                StorageAreaIDs = SdlCache.StorageAreas.Where(sa => sa.IsActive).Select(sa => sa.AreaID).ToList();
            }
            else
            {
                StorageAreaIDs.Add(mStorageAreaID);
            }

            //Get all storage areas with product movements
            List<MovementByStorageArea> NonResConfMovements = new List<MovementByStorageArea>();
            List<MovementByStorageArea> ResConfMovements = new List<MovementByStorageArea>();
            // Two fetches per area: movement not sold via reservations/conference, and movement
            // that was.
            foreach (int areaID in StorageAreaIDs)
            {
                MovementByStorageArea movementForArea = getProdMvmntForStorageArea(fromDate, toDate, areaID, false);
                NonResConfMovements.Add(movementForArea);

                MovementByStorageArea movementSoldViaResConfForArea = getProdMvmntForStorageArea(fromDate, toDate, areaID, true);
                ResConfMovements.Add(movementSoldViaResConfForArea);
            }

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontColor(mRow, Color.Red);
            mExcelView.setCellValue(mRow, mCol, "Sold Stock control products");
            mRow++;
            mRow++;

            // With true, only products that have sales are printed.
            foreach (MovementByStorageArea areaMovement in NonResConfMovements)
            {
                printStorageAreaAndProducts(areaMovement, true);
            }

            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontColor(mRow, Color.Red);
            mExcelView.setCellValue(mRow, mCol, "Stock control products not accounted for (sold via reservations or conference system)");
            mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 2, HorizontalAlignment.Left, System.Windows.Forms.VisualStyles.VerticalAlignment.Center);
            mRow++;
            mRow++;
            // Collects IDs of products with res/conf sales in any area. These are dropped from the
            // unsold group below.
            List<int> alreadySoldResConfProdIDs = new List<int>();
            foreach (MovementByStorageArea areaMovement in ResConfMovements)
            {
                alreadySoldResConfProdIDs.AddRange(areaMovement.Products.Where(p => p.Sales > 0).Select(p => p.ProductID).ToList());
                printStorageAreaAndProducts(areaMovement, true);
            }

            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontColor(mRow, Color.Red);
            mExcelView.setCellValue(mRow, mCol, "Un-Sold Stock control products");
            mRow++;
            mRow++;
            //remove already sold (from res/conf)
            foreach (MovementByStorageArea areaMovement in NonResConfMovements)
            {
                // Copy of the struct. Replacing Products on the copy filters this print only and
                // leaves NonResConfMovements unchanged.
                MovementByStorageArea areaMovementLocal = areaMovement;
                if (alreadySoldResConfProdIDs != null && alreadySoldResConfProdIDs.Count > 0)
                {
                    areaMovementLocal.Products = areaMovement.Products.Where(p => alreadySoldResConfProdIDs.Contains(p.ProductID) == false).ToList();
                }
                // With false, only products without sales print. Their Sales is zero, so their
                // gross profit is zero and adds nothing to the grand total.
                printStorageAreaAndProducts(areaMovementLocal, false);
            }

            //Grand Total Gross Profit
            printGpTotal("Grand Total: ", mGrandTotal, mGPColIdx);
        }

        /// <summary>
        /// Loads every schedule ID from start to end inclusive and collects their distinct areas,
        /// skipping IDs that do not load. For example, 4 to 6 loads 4, 5 and 6, and 4 to 4 with an
        /// end ID set loads 4 and 5.
        /// </summary>
        private List<int> getStockTakeStorageAreaIDsInRange()
        {
            HashSet<int> storageAreaIDs = new HashSet<int>();
            if (mStockScheduleID > 0)
            {
                int startID = mStockScheduleID;
                // Without an end ID, only the starting schedule is read.
                int endID = mStockOtherID > 0 ? mStockOtherID : mStockScheduleID;
                if (mStockOtherID > 0 && mStockScheduleID == endID)
                {
                    endID = endID + 1;
                }

                while (startID <= endID)
                {
                    StockTakeSchedule stockTakeSchedule = StockTakeSchedule.Load(startID);
                    if (stockTakeSchedule != null)
                    {
                        storageAreaIDs.Add(stockTakeSchedule.StorageAreaID);
                    }
                    startID++;
                }
            }

            return storageAreaIDs.ToList();
        }

        /// <summary>
        /// Walks the same ID range as getStockTakeStorageAreaIDsInRange and returns the union of
        /// products counted in those stock takes. A null or empty list for an ID adds nothing.
        /// </summary>
        private HashSet<int> getStockTakeProductIDsInRange()
        {
            HashSet<int> stockTakeProductIDs = new HashSet<int>();
            if (mStockScheduleID > 0)
            {
                int startID = mStockScheduleID;
                int endID = mStockOtherID > 0 ? mStockOtherID : mStockScheduleID;
                if (mStockOtherID > 0 && mStockScheduleID == endID)
                {
                    endID = endID + 1;
                }

                while (startID <= endID)
                {
                    List<int> productIDs = StockTakeSchedule.GetProductsInStockTake(startID);
                    if (productIDs != null && productIDs.Count > 0)
                    {
                        foreach (int prodID in productIDs)
                        {
                            stockTakeProductIDs.Add(prodID);
                        }
                    }
                    startID++;
                }
            }

            return stockTakeProductIDs;
        }

        /// <summary>
        /// Builds one area's product list. It loads a StockMovement for every qualifying cached
        /// product and keeps those with any in or out. It also computes quantities, closing
        /// figures, variance summaries and sales-weighted prices and GP for each kept product.
        /// </summary>
        private MovementByStorageArea getProdMvmntForStorageArea(DateTime pFromDate, DateTime pToDate, int pStorageAreaID, bool pSoldViaResConf)
        {
            MovementByStorageArea MovementByStorageArea = new MovementByStorageArea()
            {
                StorageAreaID = pStorageAreaID,
                StorageAreaName = getStorageAreaName(pStorageAreaID),
                Products = new List<ProductMovement>()
            };

            foreach (SdhProduct product in SdlCache.Products)
            {
                // Only active stock items that are not small products, recipes, accommodation or
                // conference products get a row. Small products appear only through their parent's
                // second row.
                if (product.IsActive && product.IsStockItem && !product.IsSmallProduct && !product.IsRecipe
                    && !SdlCache.IsAccommodation(product.ProductID) && !SdlCache.IsConference(product.ProductID))
                {
                    //Stock Take - sometimes a stock take isn't include these products
                    if (mStockScheduleID > 0 && !mStockTakeProductIDs.Contains(product.ProductID))
                    {
                        continue;
                    }

                    StockMovement movement = getData(product.ProductID, pFromDate, pToDate, pStorageAreaID, pSoldViaResConf); //only show if with in range
                    var totalForPos = getMovementTotal(movement, true);
                    // Keeps the product when either total, including variances, is non-zero. For
                    // example, a product with only a -2 variance is kept.
                    if (!(totalForPos.TotalStockIn == 0 && totalForPos.TotalStockOut == 0))
                    {
                        // Quantities are sums of absolute values, so a negative line still raises
                        // the total.
                        ProductMovement prodMovement = new ProductMovement()
                        {
                            StockMovement = movement,
                            ProductID = product.ProductID,
                            ProductName = product.Name,
                            MeasurementTypeName = SdlCache.GetProductMeasurementTypeString(product),
                            OpeningStock = getOpeningBalanceUnits(pStorageAreaID, product.ProductID),
                            Purchases = movement.GoodsRecieved == null ? 0 : movement.GoodsRecieved.Sum(i => Math.Abs(i.Quantitiy)),
                            Sales = movement.Sales == null ? 0 : movement.Sales.Sum(i => Math.Abs(i.Units)),
                            Returns = movement.Returns == null ? 0 : movement.Returns.Sum(i => Math.Abs(i.Units)),
                            Issued = movement.Issues == null ? 0 : movement.Issues.Sum(i => Math.Abs(i.Quantitiy)),
                            TransferedTo = movement.Transfers.Out == null ? 0 : movement.Transfers.Out.Sum(i => Math.Abs(i.Quantitiy)),
                            TransferedToAreaNames = string.Join(",", movement.Transfers.Out.Select(i => getStorageAreaName(i.ToStorageAreaID)).Distinct().ToArray()),
                            TransferRecieved = movement.Transfers.In == null ? 0 : movement.Transfers.In.Sum(i => Math.Abs(i.Quantitiy)),
                            TransferRecievedAreaNames = string.Join(",", movement.Transfers.In.Select(i => getStorageAreaName(i.FromStorageAreaID)).Distinct().ToArray()),
                            StockLoss = movement.Losses == null ? 0 : movement.Losses.Sum(i => Math.Abs(i.Quantitiy)),
                        };
                        // Closing stock without variances. For example, opening 10, purchases 5,
                        // sales 3 gives 12.
                        var total = getMovementTotal(movement, false);
                        prodMovement.ClosingStock = prodMovement.OpeningStock + total.TotalStockIn - total.TotalStockOut;
                        decimal totalVariance = 0;
                        foreach (StockMovement.VarianceStruct variance in movement.Variances)
                        {
                            totalVariance += variance.Variance;
                        }
                        // Drops the sign of the net variance. For example, +2 and -2 give 0, and
                        // -3 gives 3.
                        prodMovement.VarianceRecorded = Math.Abs(totalVariance);
                        string[] reasons = movement.Variances.Select(i => i.Reason).Distinct().ToArray();
                        prodMovement.VarianceReason = string.Join(",", reasons);
                        int variances = movement.Variances.Count();
                        // Mean absolute cost price per variance line. For example, cost prices 4
                        // and 6 give 5, and with no lines the divisor is 1 and the result is 0.
                        prodMovement.VarianceCostPerUnit = (movement.Variances == null ? 0 : movement.Variances.Sum(i => Math.Abs(i.CostPrice))) / (variances <= 0 ? 1 : variances);
                        // Includes variances. In the example above, a -2 variance makes actual
                        // closing 10 against a closing of 12.
                        total = getMovementTotal(movement);
                        prodMovement.ActualClosingStock = prodMovement.OpeningStock + total.TotalStockIn - total.TotalStockOut;

                        // Unit-weighted averages over non-small sale lines. For example, 2 units
                        // at cost 5 selling 10 and 3 units at cost 6 selling 12 give cost 28/5 =
                        // 5.6, selling 56/5 = 11.2, GP 0.5 and GP amount 5.6 × 5 = 28.
                        decimal noOfSalesExclSmallerUnit = 0;
                        foreach (StockMovement.SalesStruct sales in movement.Sales)
                        {
                            // Each sale line's own product decides which of the two calculations
                            // it joins, so a parent's sales and its small-unit sales are kept
                            // apart.
                            if (SdlCache.GetProduct(sales.ProductID).IsSmallProduct)
                            {
                                continue;
                            }
                            else
                            {
                                decimal units = Math.Abs(sales.Units);
                                prodMovement.AverageCostPriceExcl += (Math.Abs(sales.CostPrice) * units);
                                prodMovement.AverageSellingPriceExcl += (Math.Abs(sales.SalesPrice) * units);
                                noOfSalesExclSmallerUnit += Math.Abs(sales.Units);
                            }
                        }
                        // A divisor of 1 when nothing was sold keeps the averages at 0 instead of
                        // dividing by zero.
                        prodMovement.AverageCostPriceExcl = prodMovement.AverageCostPriceExcl / (noOfSalesExclSmallerUnit <= 0 ? 1 : noOfSalesExclSmallerUnit);
                        prodMovement.AverageSellingPriceExcl = prodMovement.AverageSellingPriceExcl / (noOfSalesExclSmallerUnit <= 0 ? 1 : noOfSalesExclSmallerUnit);
                        decimal salesPrice = prodMovement.AverageSellingPriceExcl;
                        decimal profitMade = salesPrice - prodMovement.AverageCostPriceExcl;
                        // With a zero selling price the divisor becomes 1, so the stored fraction
                        // equals the raw profit.
                        prodMovement.AverageGPPercentage = profitMade / (salesPrice == 0 ? 1 : salesPrice);
                        prodMovement.GPAmount = profitMade * noOfSalesExclSmallerUnit;

                        //Smaller Unit Prod GP
                        decimal noOfSalesSmallerUnit = 0;
                        // Same weighted calculation as above, over small-product sale lines only.
                        foreach (StockMovement.SalesStruct sales in movement.Sales)
                        {
                            if (SdlCache.GetProduct(sales.ProductID).IsSmallProduct)
                            {
                                decimal units = Math.Abs(sales.Units);
                                prodMovement.AverageCostPriceSmallerExcl += (Math.Abs(sales.CostPrice) * units);
                                prodMovement.AverageSellingPriceSmallerExcl += (Math.Abs(sales.SalesPrice) * units);
                                noOfSalesSmallerUnit += Math.Abs(sales.Units);
                            }
                        }
                        prodMovement.AverageCostPriceSmallerExcl = prodMovement.AverageCostPriceSmallerExcl / (noOfSalesSmallerUnit <= 0 ? 1 : noOfSalesSmallerUnit);
                        prodMovement.AverageSellingPriceSmallerExcl = prodMovement.AverageSellingPriceSmallerExcl / (noOfSalesSmallerUnit <= 0 ? 1 : noOfSalesSmallerUnit);
                        decimal salesPriceSmaller = prodMovement.AverageSellingPriceSmallerExcl;
                        decimal profitMadeSmaller = salesPriceSmaller - prodMovement.AverageCostPriceSmallerExcl;
                        prodMovement.AverageGPPercentageSmaller = profitMadeSmaller / (salesPriceSmaller == 0 ? 1 : salesPriceSmaller);
                        prodMovement.GPAmountSmaller = profitMadeSmaller * noOfSalesSmallerUnit;

                        MovementByStorageArea.Products.Add(prodMovement);
                    }
                }
            }

            return MovementByStorageArea;
        }

        /// <summary>
        /// Prints one area: a bold title, then a row per product filtered by whether it has sales,
        /// plus an optional small-unit row, then the area's gross-profit total. The area total is
        /// added to mGrandTotal.
        /// </summary>
        private void printStorageAreaAndProducts(MovementByStorageArea pMovementByStorageArea, bool pShowSoldStockItems)
        {
            decimal areaProdGroTotal = 0;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, pMovementByStorageArea.StorageAreaName);
            mRow++;

            // Placeholder in the row below the title. The first product printed overwrites it.
            // When no product passes the filter it stays, and the area Total goes on the same row.
            mExcelView.setCellValue(mRow, mCol, "No products");
            foreach (ProductMovement product in pMovementByStorageArea.Products)
            {
                mCol = 1;
                // True prints only products with sales and false prints only products without.
                // Sales is never negative, because it sums absolute units.
                if (pShowSoldStockItems == true && product.Sales <= 0)
                {
                    continue;
                }
                else if (pShowSoldStockItems == false && product.Sales > 0)
                {
                    continue;
                }

                //NOTE: PARENT PROD
                SdhProduct prod = SdlCache.GetProduct(product.ProductID);
                decimal openingBalance = product.OpeningStock;

                //NOTE: CHILD PROD
                SdhProduct smallUnitProduct = null;
                // Both quantities are passed by ref to SdlCache.doStockProductFractionUnits before
                // each cell. The parent row prints iorbQty after the call and the small-unit row
                // prints sorbQty.
                decimal iorbQty = 0;
                decimal sorbQty = 0;
                //--- we only report on where the parent is a stock type and not small medium or large
                if (prod.SmallUnitsProductID > 0)
                {
                    smallUnitProduct = SdlCache.GetProduct(prod.SmallUnitsProductID);
                }

                string measurement = SdlUtils.SdlCache.GetProductMeasurementString(product.ProductID);
                // Quantity suffix. With measurement "Box", 5 prints "5 x Box", while with "Units"
                // it prints "5 " and the unit name is omitted.
                if (measurement != "Units")
                {
                    measurement = " x " + measurement;
                }
                else
                {
                    measurement = " ";
                }

                mExcelView.setCellValue(mRow, mCol++, product.ProductName);
                mExcelView.setCellValue(mRow, mCol++, product.MeasurementTypeName);

                //NOTE: Opening Stock - parent
                iorbQty = openingBalance;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                // The 0.#### format shows up to four decimals and drops trailing zeros, so 2.5000
                // prints "2.5".
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));

                //NOTE: Purchases - parent
                iorbQty = product.Purchases;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));//parent qty
                iorbQty = product.Sales;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                iorbQty = product.Returns;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                iorbQty = product.Issued;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                iorbQty = product.TransferedTo;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                mExcelView.setCellValue(mRow, mCol++, product.TransferedToAreaNames);
                iorbQty = product.TransferRecieved;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                mExcelView.setCellValue(mRow, mCol++, product.TransferRecievedAreaNames);
                iorbQty = product.StockLoss;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                iorbQty = product.ClosingStock;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                iorbQty = product.VarianceRecorded;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                mExcelView.setCellValue(mRow, mCol++, product.VarianceReason);
                // Written as text with two decimals, so it is a string rather than a number in the
                // cell.
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.00}", product.VarianceCostPerUnit));
                iorbQty = product.ActualClosingStock;
                SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", iorbQty, measurement));
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.00}", product.AverageCostPriceExcl));
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.00}", product.AverageSellingPriceExcl));
                // Written as a number so the column's percentage format applies.
                mExcelView.setCellValue(mRow, mCol++, product.AverageGPPercentage);
                mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.00}", product.GPAmount));

                //NOTE: ADD SMALLER UNIT PRODUCT IN A SEPERATE DOWN (if exist)
                if (prod.SmallUnitsProductID > 0 && smallUnitProduct != null)
                {
                    mRow++;
                    mCol = 1;
                    string measurementSmaller = SdlUtils.SdlCache.GetProductMeasurementString(smallUnitProduct);
                    if (measurementSmaller != "Units")
                    {
                        measurementSmaller = " x " + measurementSmaller;
                    }
                    else
                    {
                        measurementSmaller = " ";
                    }
                    mExcelView.setCellValue(mRow, mCol++, "--- " + smallUnitProduct.Name);
                    mExcelView.setCellValue(mRow, mCol++, SdlUtils.SdlCache.GetProductMeasurementTypeString(smallUnitProduct));
                    //NOTE: Opening Stock - smaller prod
                    iorbQty = openingBalance;
                    // Passes the parent product again. This row prints sorbQty from the same call
                    // that gave the parent row its iorbQty.
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    //NOTE: Purchases - smaller prod
                    iorbQty = product.Purchases;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    iorbQty = product.Sales;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    iorbQty = product.Returns;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    iorbQty = product.Issued;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    iorbQty = product.TransferedTo;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    // Leaves the destination-area cell empty in the small-unit row.
                    mCol++;
                    iorbQty = product.TransferRecieved;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    mCol++;
                    iorbQty = product.StockLoss;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    iorbQty = product.ClosingStock;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    iorbQty = product.VarianceRecorded;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    // Skips the variance reason and variance cost cells, which apply to the parent
                    // row only.
                    mCol++;
                    mCol++;
                    iorbQty = product.ActualClosingStock;
                    SdlCache.doStockProductFractionUnits(prod, ref iorbQty, ref sorbQty, ref smallUnitProduct);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.####}{1}", sorbQty, measurementSmaller));
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.00}", product.AverageCostPriceSmallerExcl));
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.00}", product.AverageSellingPriceSmallerExcl));
                    mExcelView.setCellValue(mRow, mCol++, product.AverageGPPercentageSmaller);
                    mExcelView.setCellValue(mRow, mCol++, string.Format("{0:0.00}", product.GPAmountSmaller));
                }

                // The area total includes both parent and small-unit gross profit.
                areaProdGroTotal += product.GPAmount + product.GPAmountSmaller;

                mRow++;
            }

            // Printed on the row after the last product, with the label in column 20 and the value
            // in column 21.
            printGpTotal("Total: ", areaProdGroTotal, mGPColIdx);
            mGrandTotal += areaProdGroTotal;

            //blank row
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Writes a bold label one column left of pColIdx and the value as text with two decimals
        /// in a currency-formatted cell.
        /// </summary>
        private void printGpTotal(string pLabel, decimal pValue, int pColIdx)
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, pColIdx - 1, pLabel);
            mExcelView.setCellFormat(mRow, pColIdx, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, pColIdx, string.Format("{0:0.00}", pValue));
        }

        #endregion All Products Report

        #region Utils

        /// <summary>
        /// Returns whether the cache links any of the product's type or category IDs 2 to 5 to the
        /// given storage area.
        /// </summary>
        private bool productCategoryIsInStorageArea(SdhProduct pProduct, int pStorageAreaID)
        {
            if (SdlCache.IsCategoryAndStorageLinkedToTerminal(new List<int>() { pProduct.ProductTypeID, pProduct.CategoryID2, pProduct.CategoryID3, pProduct.CategoryID4, pProduct.CategoryID5 }, pStorageAreaID))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opening balance for one product in one area. A stock take is read before a stock close,
        /// and the result is 0 when neither ID is set. The stock-take lookup receives both the
        /// start and end schedule IDs.
        /// </summary>
        private decimal getOpeningBalanceUnits(int pStorageAreaID, int pProductID)
        {
            decimal openingBalanceUnits = 0;
            if (mStockScheduleID > 0)
            {
                openingBalanceUnits = StockTakeSchedule.GetStockOpenBalanceForProductsFirstAppearance(mStockScheduleID, mStockOtherID, pStorageAreaID, pProductID);
            }
            else if (mStockCloseID > 0)
            {
                openingBalanceUnits = SdlUtils.StockClose.GetStockRecordedForProduct(mStockCloseID, pStorageAreaID, pProductID);
            }

            return openingBalanceUnits;
        }

        /// <summary>
        /// Current goods on hand, converted to units by GoodsOnHand.GetDbBalanceAsUnits. It does
        /// not depend on the report dates.
        /// </summary>
        private decimal getProdClosingStock(int pStorageAreaID, SdhProduct pProduct)
        {
            decimal goodsOnHand = GoodsOnHand.getGoodsOnHandForProduct(pProduct.ProductID, pStorageAreaID);

            return GoodsOnHand.GetDbBalanceAsUnits(pProduct, goodsOnHand);
        }

        /// <summary>
        /// Sums absolute quantities. In is GRVs, transfers in, positive variances (when included)
        /// and positive returns. Out is sales, transfers out, negative variances (when included),
        /// issues and losses. For example, GRV 5, sales 3 and variance -1 give in 5, out 4. Every
        /// list must be non-null, because LINQ Sum throws on null.
        /// </summary>
        private dynamic getMovementTotal(StockMovement pMovement, bool pInclVariance = true)
        {
            decimal stockIn = 0;
            decimal stockOut = 0;

            stockIn += pMovement.GoodsRecieved.Sum(x => Math.Abs(x.Quantitiy));
            stockIn += pMovement.Transfers.In.Sum(x => Math.Abs(x.Quantitiy));
            if (pInclVariance)
            {
                stockIn += pMovement.Variances.Where(x => x.Variance > 0).Sum(x => Math.Abs(x.Variance));
            }
            // Only return lines with positive units count as stock in.
            stockIn += pMovement.Returns.Where(x => x.Units > 0).Sum(x => Math.Abs(x.Units));

            stockOut += pMovement.Sales.Sum(x => Math.Abs(x.Units));
            stockOut += pMovement.Transfers.Out.Sum(x => Math.Abs(x.Quantitiy));
            if (pInclVariance)
            {
                stockOut += pMovement.Variances.Where(x => x.Variance < 0).Sum(x => Math.Abs(x.Variance));
            }
            stockOut += pMovement.Issues.Sum(x => Math.Abs(x.Quantitiy));
            stockOut += pMovement.Losses.Sum(x => Math.Abs(x.Quantitiy));

            // Dynamic anonymous object. Callers must use the exact names TotalStockIn and
            // TotalStockOut, since a misspelling fails only at run time.
            return new { TotalStockIn = stockIn, TotalStockOut = stockOut };
        }

        private string getProductName(int pProductID)
        {
            return SdhProducts.GetProductName(pProductID);
        }

        private string getStorageAreaName(int pStorageAreaID)
        {
            return SdlCache.GetStorageAreaName(pStorageAreaID);
        }

        private string getSupplierName(int pAccountID)
        {
            return SdlCache.GetAccountName(pAccountID);
        }

        #endregion Utils

        #region Converters

        /// <summary>
        /// Serialises the workbook. It holds report data only after GenerateExcel has run.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// Converts the workbook into a Report stamped with the start ID's date. Unlike
        /// getReportDates, a stock take without a stock-update date does not fall back to its taken
        /// date. When no date is found, DateTime.MinValue is passed.
        /// </summary>
        public Report ToReport()
        {
            //Get date to when stock was closed or updated through stock take
            DateTime reportGeneratedToDate = DateTime.MinValue;
            DateTime printedTime = DateTime.Now;
            if (mStockScheduleID > 0)
            {
                StockTakeSchedule stockSchedule = StockTakeSchedule.Load(mStockScheduleID);
                if (stockSchedule.DateStockUpdated > SqlDateTime.MinValue.Value)
                {
                    reportGeneratedToDate = stockSchedule.DateStockUpdated;
                }
            }
            else if (mStockCloseID > 0)
            {
                DateTime stockCloseDate = SdlUtils.StockClose.GetStockCloseDate(mStockCloseID);
                if (stockCloseDate > DateTime.MinValue)
                {
                    reportGeneratedToDate = stockCloseDate;
                }
            }

            // Passes the same header and description lines that were printed at the top of the
            // sheet.
            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, reportGeneratedToDate, printedTime);
        }

        #endregion Converters
    }
}
