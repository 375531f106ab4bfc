/*
 * Builds a per-product income spreadsheet for a date range and turns it into a Report. One SQL
 * query returns transaction lines with cost, sales-price, stock and category data. A single pass
 * over those rows writes one sheet row for each run of adjacent rows that share product, category
 * and subcategory. While writing, the method keeps its position in the row and col fields, so the
 * header, data, totals and summary blocks must be written in the order shown; the summary formulas
 * find the totals row by fixed offsets from the current row. getTaxPercent supplies the tax rate
 * per product type, and AddTax and RemoveTax convert between tax-exclusive and tax-inclusive
 * amounts.
 */
namespace TorteBex.POS_And_Stock {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;
    using SBase;
    using TorteBex.ReportConverter;
    using SdlUtils.Structs;
    //using CurrencyCodes;
    public class IncomeAnalysis {
        /// <summary>
        /// Workbook being built. It is replaced on every call to IncomeAnalysisReport, so each call
        /// starts a fresh sheet.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Column cursor, used only while the header row is written; data cells use fixed column
        /// numbers instead.
        /// </summary>
        private int col;
        /// <summary>
        /// Row cursor shared by every block of the report. Two calls running at once on one
        /// instance would both move it.
        /// </summary>
        private int row;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Writes headers, queries the period, fills one row per product/category/subcategory run,
        /// adds totals and a profit summary, then converts the workbook to a Report. A category or
        /// subcategory of -1 disables that filter. pGroupBy 1 orders by product name; any other
        /// value orders by category, then subcategory.
        /// </summary>
        public Report IncomeAnalysisReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pSubCategoryID, int pGroupBy) {
            string sql;
            DataTable dt1;
            List<DBParam> prms = new List<DBParam>();
            DBParam prm;
            this.mStartDate = pStartDate;
            this.mEndDate = pEndDate;
            string title;
            List<string> Reportdescr = new List<string>();
            List<string> ReportInfo = new List<string>();
            // Both ends of the period are shown with time of day, because the query compares full
            // date-times.
            ReportInfo.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));
            title = "Income Analysis";
            Reportdescr.Add("This report produces an analysis by product for a selected period.");
            Reportdescr.Add("Income and expenses occurred for each product is analysed and displayed.");
            Reportdescr.Add("The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent.");
            // The sheet is given the same name as the report title.
            this.excelView = new ClosedXML("Income Analysis");
            this.col = 1;
            this.row = 1;
            // Row 1 is the header row. Each block below sets width, font size, alignment and, for
            // money columns, currency format for the column at col, then writes its header and
            // advances col.
            this.excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            this.excelView.setColWidth(this.col, 24);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Left);
            excelView.setCellValue(this.row, this.col++, "Product");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Left);
            excelView.setCellValue(this.row, this.col++, "Category");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Left);
            excelView.setCellValue(this.row, this.col++, "Sub Category");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Left);
            excelView.setCellValue(this.row, this.col++, "Sales");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            // Column 5 has an empty header. Data rows use it for the issued-unit text and leave it
            // blank when nothing was issued.
            excelView.setCellValue(this.row, this.col++, "");
            this.excelView.setColWidth(this.col, 22);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Average Cost / Unit (Excl.)");
            this.excelView.setColWidth(this.col, 22);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Average Cost / Unit (Incl.)");
            this.excelView.setColWidth(this.col, 22);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Total Cost (All Units) (Excl.)");
            this.excelView.setColWidth(this.col, 22);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Total Cost (All Units) (Incl.)");
            this.excelView.setColWidth(this.col, 25);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Average Sales Price / Unit (Excl.)");
            this.excelView.setColWidth(this.col, 25);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Average Sales Price / Unit (Incl.)");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Total Sales (Excl.)");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Total Sales (Incl.)");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Gross Profit (Excl.)");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            this.excelView.setColFormat(this.col, excelView.getCurrencyFormat());
            excelView.setCellValue(this.row, this.col++, "Gross Profit (Incl.)");
            this.excelView.setColWidth(this.col, 14);
            this.excelView.setColFontSize(this.col, 8);
            this.excelView.setColAlignment(this.col, HorizontalAlignment.Right);
            // Column 16 (Gross Profit %) gets no currency format and col is not advanced after it.
            // Its percentage format is applied later, when the totals row is written.
            excelView.setCellValue(this.row, this.col, "Gross Profit %");
            // Data starts on row 2.
            this.row++;
            int CategoryID = pCategoryID;
            int SubCategoryID = pSubCategoryID;
            decimal DiscountsIncl = 0m;
            decimal TotalCostExcl = 0m;
            decimal TotalSalesExcl = 0m;
            decimal TotalSalesIncl = 0m;
            decimal TotalGPExcl = 0m;
            decimal TaxPercent = 0m;
            decimal VoidedIncl;
            // -2 marks that no row has been processed yet. Both merge tests treat it as "continue
            // the current run", so the first data row lands on row 2 without advancing the row.
            int LastProductID = -2;
            decimal Counter = 0m;
            int ProductCount = 0;
            decimal RefundTaxIncl = 0M;
            decimal RefundIncl = 0M;
            decimal RefundTotal = 0M;
            decimal RefundTotalAll = 0M;
            decimal GrossProfit = 0M;
            decimal TotalAmount = 0m;
            string FamilyKey = "";
            string Family = "";
            string LastFamily = "";
            string LastFamilyKey = "";

            string CategoryList = "";
            string CategoryLabel = "";
            string SubCategoryList = "";
            string SubCategoryLabel = "";
            // Result columns used below: 0 ProductID, 1 quantity, 3 units received, 5 transaction
            // amount, 6 amounts with ExpenseTypeID 5, 7 stock-loss amounts, 9 CostPrice, 10 master
            // units received, 11 average price incl. tax, 12 average price excl. tax, 13 issued
            // quantity, 16 IsSmallProduct, 17 MasterProductID, 19 category name, 20 subcategory
            // name.
            sql = "SELECT SdTransactions.ProductID,SUM(Quantity),"; //(2)
            sql = sql + "(SELECT AVG(UnitPrice) FROM SdlGoodsReceivedDetail INNER JOIN SdlGoodsReceivedheader ON SdlGoodsReceivedDetail.OrderNumber = SdlGoodsReceivedheader.Ordernumber WHERE SdlGoodsReceivedDetail.ProductID = SdTransactions.ProductID),"; //(3)
            sql = sql + "(SELECT ISNULL(SUM(NumUnitsReceived),0) FROM SdlGoodsReceivedDetail INNER JOIN SdlGoodsReceivedheader ON SdlGoodsReceivedDetail.OrderNumber = SdlGoodsReceivedheader.Ordernumber WHERE SdlGoodsReceivedDetail.ProductID=SdTransactions.ProductID AND SdlGoodsReceivedheader.DateTimeReceived >=@StartDate AND SdlGoodsReceivedheader.DateTimeReceived <=@EndDate),"; //(3)
            sql = sql + "(SELECT ISNULL(SUM(NumUnitsReceived*UnitPrice),0) FROM SdlGoodsReceivedDetail inner join SdlGoodsReceivedheader on SdlGoodsReceivedDetail.OrderNumber=SdlGoodsReceivedheader.Ordernumber WHERE SdlGoodsReceivedDetail.ProductID=SdTransactions.ProductID and SdlGoodsReceivedheader.DateTimeReceived >=@StartDate AND SdlGoodsReceivedheader.DateTimeReceived <=@EndDate),"; //(3)
            // The ExpenseTypeID and stock-loss subqueries are not tied to the outer product, so
            // every result row carries the same period-wide totals for them.
            sql = sql + "(SELECT ISNULL(SUM(Amount),0) FROM SdTransactions AS trans1 WHERE trans1.TransactionID = SdTransactions.TransactionID AND Cancel_TransactionID IS NULL)," +
                        "(SELECT ISNULL(SUM(Amount),0) FROM SdTransactions AS trans1 WHERE ExpenseTypeID=" + 5 + " AND DateEffective >= @StartDate AND DateEffective <= @EndDate AND PosTabID IS NOT NULL)," +
                        "(SELECT ISNULL(SUM(Amount),0) FROM SdTransactions AS trans1 WHERE TransactionID IN (SELECT TransactionID FROM SdlStockLoss WHERE DateCreated>=@StartDate AND DateCreated<=@EndDate)) ," +
                        "StockUpdated,SdTransactions.CostPrice," +
                            "(SELECT SUM(TotUnitsReceived) " +
                            "FROM SdlGoodsReceivedDetail INNER JOIN SdlGoodsReceivedHeader ON SdlGoodsReceivedDetail.OrderNumber=SdlGoodsReceivedHeader.OrderNumber " +
                            "WHERE SdlGoodsReceivedDetail.ProductID=SdlProducts.MasterProductID AND SdlGoodsReceivedheader.DateTimeReceived>=@StartDate AND SdlGoodsReceivedheader.DateTimeReceived<=@EndDate)," +//(1) NumUnitsReceived -- OLD (3)
                            "(SELECT SUM(Amount)/NULLIF(SUM(Quantity),0) FROM SdTransactions T WHERE T.ProductID=SdTransactions.ProductID AND T.DateEffective>=@StartDate AND T.DateEffective<=@EndDate AND Cancel_TransactionID IS NULL"
                        + ((pCategoryID> 0) ? " AND CategoryID = " + pCategoryID : "") +") ," +//(1) AvgSalesPrice -- OLD (5)
                            "(SELECT (SUM(Amount) - SUM(Tax1))/NULLIF(SUM(Quantity),0) FROM SdTransactions T WHERE T.ProductID=SdTransactions.ProductID AND T.DateEffective>=@StartDate AND T.DateEffective<=@EndDate AND Cancel_TransactionID IS NULL"
                        + ((pCategoryID> 0) ? " AND CategoryID = " + pCategoryID : "") +") ," +//(1) NonInclAvgSalesPrice -- OLD (5)
                        "(SELECT ISNULL(SUM(Quantity),0) FROM SdlIssuedStock WHERE ProductID=(SELECT ISNULL(MasterProductID,ProductID) from SdlProducts where ProductID = SdTransactions.ProductID) AND DateIssued>=@StartDate AND DateIssued <= @EndDate)," +//(6) NumUnitsIssued
                        "(SELECT Percentage FROM SdlTaxes sdt INNER JOIN SxProductTypeTax sxt ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = (SELECT SdlProducts.ProductTypeID FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID))," +
                        "(SELECT SdlProducts.IsTaxable FROM SdlProducts where SdlProducts.ProductID = SdTransactions.ProductID)," +
                        "(SELECT SdlProducts.IsSmallProduct FROM SdlProducts where SdlProducts.ProductID = SdTransactions.ProductID)," +
                        "(SELECT SdlProducts.MasterProductID FROM SdlProducts where SdlProducts.ProductID = SdTransactions.ProductID)," +
                        "SdlProducts.Name," +
                        "(select name from sdlproducttypes where sdlproducttypes.producttypeid=SdTransactions.CategoryID) AS Categories,"+
                        "(SELECT Name FROM SdlSubCategories SC (NOLOCK) WHERE SC.SubCategoryID = SdTransactions.SubCategoryID) AS SubCat " +
                        "FROM SdTransactions" +
                    " LEFT OUTER JOIN SdlProducts ON SdTransactions.ProductID=SdlProducts.ProductID" +
                    " WHERE (" + CategoryID + " = -1 OR (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + CategoryID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + CategoryID + ")))) AND (" + SubCategoryID + " = -1 OR (SdlProducts.SubCategoryID =  " + SubCategoryID + " OR SdlProducts.SubCategoryID2 =  " + SubCategoryID + " OR SdlProducts.SubCategoryID3 =  " + SubCategoryID + " OR SdlProducts.SubCategoryID4 =  " + SubCategoryID + " OR SdlProducts.SubCategoryID5 =  " + SubCategoryID + ")) AND SdTransactions.DateEffective>=@StartDate AND SdTransactions.DateEffective<=@EndDate AND Cancel_TransactionID IS NULL" +
                    " GROUP BY SdTransactions.ProductID,SdTransactions.UnitPrice,SdlProducts.Name,SdlProducts.Description,SdTransactions.StockUpdated,SdTransactions.TransactionID,SdTransactions.CostPrice,SdlProducts.MasterProductID,SdTransactions.CategoryID,SdTransactions.SubCategoryID ";
            // Only adjacent rows can merge in the loop, so this ordering decides which rows share
            // a sheet row.
            sql = sql + " ORDER BY ";
            if (pGroupBy == 1) {
                sql = sql + "SdlProducts.Name,SdlProducts.Description,SdTransactions.ProductID";
            } else {
                // The CASE key sorts rows with no category name after named ones, and the next key
                // does the same for subcategories.
                sql = sql + " case when (select name from sdlproducttypes where sdlproducttypes.producttypeid=SdTransactions.CategoryID) is null then 1 else 0 end, Categories";
                sql = sql + ",case when (SELECT Name FROM SdlSubCategories SC (NOLOCK) WHERE SC.SubCategoryID = SdTransactions.SubCategoryID) is null then 1 else 0 end, SubCat";
            }
            // The dates are bound as DateTime parameters and reused by every subquery that
            // references them.
            prm = new DBParam{ Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate};
            prms.Add(prm);
            prm = new DBParam{ Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate};
            prms.Add(prm);
            // Runs the query and takes its result table.
            dt1 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, prms));
            TotalCostExcl = 0M;
            TotalSalesExcl = 0M;
            TotalSalesIncl = 0M;
            TotalGPExcl = 0M;
            TaxPercent = 0M;
            VoidedIncl = 0M;
            LastProductID = -2;
            Counter = 0;
            ProductCount = 0;
            RefundTaxIncl = 0M;
            RefundIncl = 0M;
            RefundTotal = 0M;
            RefundTotalAll = 0M;
            FamilyKey = "";
            Family = "";
            // First data row (2). The totals formulas sum from here up to the last data row.
            int StartIndex = row;
            GrossProfit = 0M;
            TotalAmount = 0m;
            decimal AverageCost = 0m;
            decimal AverageCostIncl = 0m;

            // Clone copies the schema without rows. The collection is filled with each non-small
            // product row, followed by the first small-product row whose MasterProductID equals
            // that product's ID. The nested scan grows with the square of the row count.
            DataRowCollection dataRowCollection = dt1.Clone().Rows;
            dataRowCollection.Clear();
            if (dt1.Rows != null)
            {
                foreach (DataRow dr in dt1.Rows)
                {
                    if (!Utils.SQLGetObjectBoolean(dr[16]))
                    {
                        dataRowCollection.Add(dr.ItemArray);
                        foreach (DataRow rec in dt1.Rows)
                        {
                            if (Utils.SQLGetObjectBoolean(rec[16]) && Utils.SQLObjectGetId(rec[17]) == Utils.SQLObjectGetId(dr[0]))
                            {
                                dataRowCollection.Add(rec.ItemArray);
                                break;
                            }
                        }
                    }
                }
            }
            
            // Walks the query rows in ORDER BY order.
            foreach (DataRow dr in dt1.Rows) {
                AverageCost = 0m;
                // Rows whose product cannot be found write nothing. DiscountsIncl is still read
                // from them, so it ends up holding the value from the last row either way.
                SdlUtils.SdhProduct product = SdlUtils.SdhProducts.GetProduct(Utils.SQLObjectGetId(dr[0]));
                DiscountsIncl = Convert.ToDecimal(dr[6]);
                if (product != null) {
                    // TaxPercent, DiscountsIncl and VoidedIncl are overwritten on each row, so the
                    // summary block uses the values from the last row processed.
                    TaxPercent = getTaxPercent(product.ProductTypeID);
                    VoidedIncl = Convert.ToDecimal(dr[7]);
                    // Get Family
                    Family = Utils.SQLObjectGetString(dr[19]);
                    FamilyKey = Utils.SQLObjectGetString(dr[20]);
                    // A row continues the current run only if category name, subcategory name and
                    // product all match the previous row (or it is the first row). Its quantity
                    // and cost × quantity are then added. Otherwise the run restarts and the row
                    // cursor advances.
                    if ((Family == LastFamily && FamilyKey == LastFamilyKey && product.ProductID == LastProductID) || LastProductID == -2) {
                        Counter = Counter + Convert.ToInt32(dr[1]);
                        RefundIncl += dr[9] != DBNull.Value ? Convert.ToDecimal(dr[9]) * Convert.ToInt32(dr[1]) : 0;
                        RefundTotal += dr[9] != DBNull.Value ? Convert.ToDecimal(dr[9]) * Convert.ToInt32(dr[1]) : 0;
                    }
                    else {
                        Counter = Convert.ToInt32(dr[1]);
                        RefundIncl = dr[9] != DBNull.Value ? Convert.ToDecimal(dr[9]) * Convert.ToInt32(dr[1]) : 0;
                        // RefundTotal adds on both branches, so it keeps a running sum across all
                        // runs, while RefundIncl only covers the current run.
                        RefundTotal += dr[9] != DBNull.Value ? Convert.ToDecimal(dr[9]) * Convert.ToInt32(dr[1]) : 0;
                        row++;
                    }
                    // Small products without a master keep zero stock.
                    decimal NumUnitsInStock = 0;
                    if (!product.IsSmallProduct) {
                        // Stock balance is converted to sales units by dividing by SalesQuantity.
                        // A zero or negative SalesQuantity uses 1. Small products read their
                        // master's balance.
                        NumUnitsInStock = SdlUtils.SdhProducts.GetCurrentBalanceInAllStorageAreas(product.ProductID)/ (product.SalesQuantity >0 ? product.SalesQuantity : 1);
                    }
                    else if(product.IsSmallProduct && product.MasterProductID > 0){
                        NumUnitsInStock = SdlUtils.SdhProducts.GetCurrentBalanceInAllStorageAreas(product.MasterProductID)/ (product.SalesQuantity >0 ? product.SalesQuantity : 1);
                    }


                    // Negative values are clamped to zero.
                    decimal costPrice = Convert.ToDecimal(dr[13]) > 0 ? Convert.ToDecimal(dr[13]) : 0;
                    if (product.IsBulkProduct) {
                        // Bulk products scale stock and cost down: by 1,000 for measurement type 1
                        // and by 1,000,000 for type 2.
                        if (product.MeasurementTypeID == 1) {//Kilo's 
                            NumUnitsInStock = NumUnitsInStock / 1000;
                            costPrice = costPrice / 1000;
                        }
                        else if (product.MeasurementTypeID == 2) {//Litres 
                            NumUnitsInStock = NumUnitsInStock / 1000000;
                            costPrice = costPrice / 1000000;
                        }
                    }
                    else if (product.IsSmallProduct && product.MasterProductID>0 && product.SalesQuantity > 0){
                        // For a small product whose master is bulk, cost is split across
                        // SalesQuantity. For example, 12.00 with SalesQuantity 4 gives 3.00.
                        if(SdlUtils.SdhProducts.GetProduct(product.MasterProductID).IsBulkProduct){
                            costPrice = costPrice/product.SalesQuantity;
                        }
                    }
                    decimal numUnitsSold = Convert.ToInt32(dr[3]);
                    if (product.IsSmallProduct && product.SalesQuantity > 0 && product.MasterProductID > 0) {
                        // Small products with a master take units sold from column 10, divided by
                        // SalesQuantity.
                        numUnitsSold = Utils.SQLObjectGetDecimal(dr[10]) / product.SalesQuantity;
                    }

                    // Snapshot of the run's quantity before doStockProductFractionUnits can
                    // rewrite Counter by reference. The recipe cost branches and the sales totals
                    // use this snapshot.
                    decimal NumUnitsSold = Counter;
                    decimal NumUnitsReceived = NumUnitsInStock - numUnitsSold + Counter + costPrice;
                    decimal numUnitsIssued = 0;
                    // Because IsRecipe is tested first in the cost branches, the recipe part of
                    // this flag never decides them. The flag only selects non-stock items that are
                    // not small products.
                    bool recipeOrNotStock = ((product.IsRecipe) || !product.IsStockItem && !product.IsSmallProduct);

                    SdlUtils.SdhProduct masterSdhProduct = null;
                    SdlUtils.SdlCache.doStockProductFractionUnits(product, ref NumUnitsReceived, ref numUnitsIssued, ref masterSdhProduct);

                    // Recipes get a "(R)" suffix and small products a "---" prefix, so sub-items
                    // stand out in the list.
                    this.excelView.setCellValue(this.row, 1, (product.IsRecipe ? product.Name + "(R)" : (product.IsSmallProduct ? "---" + product.Name : product.Name)));
                    this.excelView.setCellValue(this.row, 2, Family);
                    this.excelView.setCellValue(this.row, 3, FamilyKey);
                    TotalAmount += Convert.ToDecimal(dr[5]);

                    // Counter, numUnitsIssued and masterSdhProduct are passed by reference. The
                    // Counter value left by this call is what column 4 shows and what the average
                    // cost is divided by.
                    SdlUtils.SdlCache.doStockProductFractionUnits(product, ref Counter, ref numUnitsIssued, ref masterSdhProduct);
                    this.excelView.setCellValue(this.row, 4, Counter.ToString() + " x " + SdlUtils.SdlCache.GetProductMeasurementString(product));
                    // Issued units are shown only when positive, with the master product's
                    // measurement when a master was returned.
                    this.excelView.setCellValue(this.row, 5, (numUnitsIssued > 0 ? numUnitsIssued.ToString() + (masterSdhProduct != null ? " x " + SdlUtils.SdlCache.GetProductMeasurementString(masterSdhProduct) : "") : ""));

                    // Weighted average cost of the run. For example, rows with cost 10 × 2 and 13
                    // × 1 give RefundIncl 33; if Counter is 3, that is 11 per unit. A zero Counter
                    // gives 0 instead of dividing.
                    AverageCost = Counter != 0 ? RefundIncl / Counter : 0;
                    AverageCostIncl = AverageCost;

                    SdlUtils.SdlCache.doStockProductFractionUnits(product, ref NumUnitsInStock, ref numUnitsIssued, ref masterSdhProduct);
                    this.excelView.setCellValue(this.row, 6, AverageCost);
                    // For example, 11 at 15% gives 12.65.
                    AverageCostIncl = AddTax(AverageCost, TaxPercent);
                    this.excelView.setCellFormat(this.row, 7, this.excelView.getCurrencyFormat());
                    this.excelView.setCellAlignment(this.row, 7, HorizontalAlignment.Right);
                    this.excelView.setCellValue(this.row, 7, AverageCostIncl);

                    //Expense Cost
                    if (product.IsRecipe){
                        // Recipes cost the pre-conversion quantity times average cost.
                        excelView.setCellValue(row, 8, NumUnitsSold * AverageCost);
                    }
                    else if (recipeOrNotStock){
                        // Non-stock items show the text "0.00", which the SUM formulas in the
                        // totals row skip.
                        this.excelView.setCellValue(this.row, 8, "0.00");
                    }
                    else{
                        // Other items use Counter as left by the conversion call, times average
                        // cost.
                        this.excelView.setCellValue(this.row, 8, Counter * AverageCost);
                    }

                    if (product.IsRecipe) {
                        this.excelView.setCellValue(this.row, 9, NumUnitsSold * AverageCostIncl);
                    }
                    else if (recipeOrNotStock) {
                        this.excelView.setCellValue(this.row, 9, "0.00");
                    }
                    else {
                        this.excelView.setCellValue(this.row, 9, Counter * AverageCostIncl);
                    }

                    TotalCostExcl += 0;
                    // Column 10 takes the tax-exclusive average price (result column 12) and
                    // column 11 the inclusive one (result column 11).
                    this.excelView.setCellValue(this.row, 10, Utils.SQLObjectGetDecimal(dr[12]));
                    this.excelView.setCellValue(this.row, 11, Utils.SQLObjectGetDecimal(dr[11]));
                    // Gross profit amount and percentage come from the exclusive average price
                    // against average cost, with a zero extra amount and the flag set to false.
                    SdlUtils.SdlCache.CalculationType amnts = SdlUtils.SdlCache.CalculateAmountsFromPriceIncl(Utils.SQLObjectGetDecimal(dr[12]), AverageCost, 0.00M, false);
                    GrossProfit = amnts.mGpAmount;
                    // RefundTaxIncl adds up gross profit while the product repeats and restarts on
                    // a new product. This test must run before LastProductID is updated below.
                    if (product.ProductID == LastProductID || LastProductID == -2) {
                        RefundTaxIncl += GrossProfit;
                    
                    }else {
                        RefundTaxIncl = GrossProfit;
                    }
                    TotalGPExcl += GrossProfit;
                    RefundTotalAll += GrossProfit;

                    TotalCostExcl += RefundTotalAll - AverageCost;
                    LastProductID = product.ProductID;
                    ProductCount++;

                    // Sales totals are quantity × average price: column 12 is exclusive, column 13
                    // inclusive.
                    TotalSalesIncl += NumUnitsSold * Utils.SQLObjectGetDecimal(dr[12]);
                    this.excelView.setCellValue(this.row, 12, NumUnitsSold * Utils.SQLObjectGetDecimal(dr[12]));
                    TotalSalesExcl += NumUnitsSold * Utils.SQLObjectGetDecimal(dr[11]);
                    this.excelView.setCellValue(this.row, 13, NumUnitsSold * Utils.SQLObjectGetDecimal(dr[11]));

                    // Gross profit is kept as live formulas (sales minus cost, exclusive and
                    // inclusive), so edits to the cost or sales cells flow through.
                    this.excelView.setCellSumFormula1(this.row, 14, "=" + this.excelView.getCellName(this.row, 12) + "-" + this.excelView.getCellName(this.row, 8));
                    this.excelView.setCellSumFormula1(this.row, 15, "=" + this.excelView.getCellName(this.row, 13) + "-" + this.excelView.getCellName(this.row, 9));

                    // Written as text such as "25.00%". On a merged row, each pass overwrites the
                    // cells with the latest row's figures.
                    this.excelView.setCellValue(this.row, 16, (amnts.mGpPercentage.ToString("0.00") + "%"));

                    // Saved last, so the next row's merge test compares against this row's
                    // category and subcategory.
                    LastFamily = Family;
                    LastFamilyKey = FamilyKey;
                }
            }
            // Totals row, one below the last data row. Call it T; the summary block below finds it
            // by offsets from the current row.
            this.row++;
            excelView.setRowFontBold(this.row);
            this.excelView.setCellAlignment(this.row, 7, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 7, "Totals :");
            // Each SUM covers StartIndex up to the last data row. If no data was written, the
            // range is just row 2.
            excelView.setCellSumFormula1(this.row, 8, "=Sum(" + this.excelView.getCellName(StartIndex, 8) + ":" + this.excelView.getCellName(this.row - 1, 8) + ")");
            excelView.setCellSumFormula1(this.row, 9, "=Sum(" + this.excelView.getCellName(StartIndex, 9) + ":" + this.excelView.getCellName(this.row - 1, 9) + ")");
            excelView.setCellSumFormula1(this.row, 10, "=Sum(" + this.excelView.getCellName(StartIndex, 10) + ":" + this.excelView.getCellName(this.row - 1, 10) + ")");
            excelView.setCellSumFormula1(this.row, 11, "=Sum(" + this.excelView.getCellName(StartIndex, 11) + ":" + this.excelView.getCellName(this.row - 1, 11) + ")");
            excelView.setCellSumFormula(this.row, 12, StartIndex, 12, this.row - 1, 12, 0);
            excelView.setCellSumFormula(this.row, 13, StartIndex, 13, this.row - 1, 13, 0);
            CategoryList = CategoryList + "+(" + this.excelView.getCellName(this.row, 12) + "-" + this.excelView.getCellName(this.row, 8) + ")";
            SubCategoryList = SubCategoryList + "+(" + this.excelView.getCellName(this.row, 13) + "-" + this.excelView.getCellName(this.row, 9) + ")";
            excelView.setCellSumFormula1(this.row, 14, "=" + this.excelView.getCellName(this.row, 12) + "-" + this.excelView.getCellName(this.row, 8));
            excelView.setCellSumFormula1(this.row, 15, "=" + this.excelView.getCellName(this.row, 13) + "-" + this.excelView.getCellName(this.row, 9));
            // Makes column 16 display a percentage, matching the ratio formula written in the
            // totals row.
            this.excelView.setColFormat(16, "0.00%".ToString());
            // Total gross-profit ratio = exclusive profit / exclusive sales. IFERROR returns 0
            // when sales are zero.
            excelView.setCellSumFormula1(this.row, 16, "=IFERROR(" + this.excelView.getCellName(this.row, 14) + "/" + this.excelView.getCellName(this.row, 12) + ",0)");
            TotalSalesExcl = 0;
            TotalSalesIncl = 0;
            RefundTotalAll = 0;
            // Leaves a blank row, so the summary starts at T+2.
            this.row++;
            this.row++;

            // From T+2, row-2 points back to the totals row T: exclusive sales minus exclusive
            // cost.
            CategoryLabel = "=(" + this.excelView.getCellName(this.row - 2, 12) + "-" + this.excelView.getCellName(this.row - 2, 8) + ")";
            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Total Gross Profit (Excl.):");
            excelView.setCellSumFormula1(this.row, 3, CategoryLabel);
            this.row++;

            // From T+3, row-3 again points to T, for the inclusive figures.
            SubCategoryLabel = "=(" + this.excelView.getCellName(this.row - 3, 13) + "-" + this.excelView.getCellName(this.row - 3, 9) + ")";
            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Total Gross Profit (Incl.):");
            excelView.setCellSumFormula1(this.row, 3, SubCategoryLabel);
            this.row++;

            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Total Discounts (Excl.):");
            // This evaluates to RemoveTax(DiscountsIncl, TaxPercent). For example, 115 at 15%
            // gives 100.
            this.excelView.setCellValue(this.row, 3, (DiscountsIncl - (DiscountsIncl - this.RemoveTax(DiscountsIncl, TaxPercent))));

            this.row++;
            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Total Discounts (Incl.):");
            this.excelView.setCellValue(this.row, 3, DiscountsIncl);
            this.row++;

            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Total Voided (Excl.):");
            // Same reduction as the discounts: 230 voided at 15% shows 200.
            this.excelView.setCellValue(this.row, 3, (VoidedIncl - (VoidedIncl - this.RemoveTax(VoidedIncl, TaxPercent))));
            this.row++;
            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Total Voided (Incl.):");
            this.excelView.setCellValue(this.row, 3, VoidedIncl);
            this.row++;
            // A second increment leaves a blank row before the net-profit lines, at T+9.
            this.row++;

            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Net Profit(Excl):");
            // row-9 points back to T. The exclusive discount is written into the formula as a
            // "0.00" literal, so it does not update if cells are edited.
            excelView.setCellSumFormula1(this.row, 3, "=(" + this.excelView.getCellName(this.row - 9, 12) + "-" + this.excelView.getCellName(this.row - 9, 8) + ")-" + this.RemoveTax(DiscountsIncl, TaxPercent).ToString("0.00"));
            this.row++;
            excelView.setRowFontBold(this.row);
            this.excelView.setCellFormat(this.row, 3, this.excelView.getCurrencyFormat());
            this.excelView.setCellAlignment(this.row, 2, HorizontalAlignment.Left);
            this.excelView.setCellAlignment(this.row, 3, HorizontalAlignment.Right);
            this.excelView.setCellValue(this.row, 2, "Net Profit(Incl):");
            // row-10 points back to T. Adding or removing a summary line above would shift these
            // offsets off the totals row.
            excelView.setCellSumFormula1(this.row, 3, "=(" + this.excelView.getCellName(this.row - 10, 13) + "-" + this.excelView.getCellName(this.row - 10, 9) + ")-" + DiscountsIncl.ToString("0.00"));
            // Hands the workbook, title, info lines, description and period to the converter,
            // which produces the returned Report.
            return ReportConverter.Converter.ConvertFromExcel(this.excelView, title, ReportInfo, Reportdescr ,this.mStartDate, this.mEndDate,true);

        }

        /// <summary>
        /// Returns the tax percentage linked to a product type. With several matching rows the last
        /// one wins; with no rows or an empty value it returns 0. The text is parsed with
        /// decimal.Parse under the current culture.
        /// </summary>
        private decimal getTaxPercent(int productTypeID) {
            decimal taxPercent = 0M;
            foreach (DataRow dr in HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT Percentage FROM SdlTaxes sdt INNER JOIN SxProductTypeTax sxt ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID, "")).Rows) {
                taxPercent = dr[0].ToString().Length > 0 ? decimal.Parse(dr[0].ToString()) : 0m;
            }
            return taxPercent;
        }

        /// <summary>
        /// Strips tax from an inclusive amount: 115 at 15 gives 115 / 1.15 = 100. At 0% the amount
        /// is unchanged.
        /// </summary>
        private decimal RemoveTax(decimal pAmmount, decimal pTaxPercentage) {
            return pAmmount / (1 + (pTaxPercentage / 100));
        }
        /// <summary>
        /// Adds tax to an exclusive amount: 100 at 15 gives 115. AddTax and RemoveTax undo each
        /// other.
        /// </summary>
        private decimal AddTax(decimal pAmmount, decimal pTaxPercentage) {
            return pAmmount * (1 + (pTaxPercentage / 100));
        }
    }
}
