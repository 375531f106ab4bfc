/*
 * Builds an income analysis for a date range as a 14-column spreadsheet, groups it into category
 * blocks, and converts it into a Report. One SQL query returns sales and stock figures, sorted by
 * category name and then product name. A single loop walks those rows in order. It merges
 * consecutive rows for the same product into one sheet row. When the category name changes, it
 * closes the previous block with a Totals row of Sum formulas. The gross profit terms of each
 * Totals row are chained into formula strings, which produce the grand-total, discount, voided and
 * net profit rows under the last block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SdlUtils;
using SdlUtils.Structs;
using System.Linq;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Keeps the sheet builder and the write cursor in fields, so they are shared state for one
    /// report; every call to IncomeAnalByCategoryReport reassigns all of them before it writes
    /// anything.
    /// </summary>
    public class IncomeAnalByCategory
    {
        /// <summary>
        /// A new sheet builder is created on each report call, so rows from an earlier report never
        /// carry over.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// One-based sheet cursor: row moves down through the whole sheet, and col is used only
        /// while the header row is laid out.
        /// </summary>
        int row;
        int col;

        DateTime mStartDate;
        DateTime mEndDate;

        /// <summary>
        /// Writes the header row, runs the query, writes the product rows and the category Totals
        /// rows, then the summary rows, and returns the converted Report; each step depends on the
        /// row cursor left by the step before.
        /// </summary>
        public Report IncomeAnalByCategoryReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // DEFINE HEADERS
            string reportName;
            List<string> reportNotes = new List<string>();
            List<string> reportDetails = new List<string>();
            reportName = "Income Analysis by Category";
            reportNotes.Add("This report produces an analysis by product per category for a selected period.");
            reportNotes.Add("Income and expenses occurred for each product is analysed and displayed.");
            reportNotes.Add("The total Gross and Net profit for that period is calculated for the sake of analysis. " +
            "Please Note : This report is date and time dependent.");
            // Dates are written day first with 24-hour time; the trailing space after the start
            // date separates it from "to".
            reportDetails.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));

            excelView = new ClosedXML("Income Analysis by Category");
            // The date, gross-profit and gross-profit-percent widths reuse the quantity width of
            // 14.
            const int productColWidth = 24;
            const int quantityColWidth = 14;
            const int amountColWidth = 22;
            const int dateColWidth = quantityColWidth;
            const int gpColWidth = quantityColWidth;
            const int gpPerColWidth = quantityColWidth;

            const int detailsNameFontSize = 8;
            const int bigNumFontSize = 8;
            HorizontalAlignment bigNumAlignment = HorizontalAlignment.Right;
            const int smallNumFontSize = 8;
            HorizontalAlignment smallNumAlignment = HorizontalAlignment.Right;

            // Each header block below sets the width, font, alignment and format of the current
            // column and then writes its title with col++. This lays out columns 1 to 14 in order,
            // and the fixed column numbers used later depend on that order.
            row = 1;
            col = 1;

            excelView.addRowToColumnHeadersRange(row);
            excelView.setRowFontBold(row);
            excelView.setColWidth(col, productColWidth);
            excelView.setColFontSize(col, detailsNameFontSize);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Product");

            excelView.setColWidth(col, dateColWidth);
            excelView.setColFontSize(col, bigNumFontSize);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col++, "Sales");

            // Column 3 has no title; product rows use it for the remainder in a smaller unit,
            // written only when that remainder is positive.
            excelView.setColWidth(col, dateColWidth);
            excelView.setColFontSize(col, bigNumFontSize);
            excelView.setCellValue(row, col++, "");

            excelView.setColWidth(col, amountColWidth);
            excelView.setColFontSize(col, smallNumFontSize);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Cost / Unit (Excl.)");

            excelView.setColWidth(col, amountColWidth);
            excelView.setColFontSize(col, smallNumFontSize);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Cost / Unit (Incl.)");

            excelView.setColWidth(col, amountColWidth);
            excelView.setColFontSize(col, smallNumFontSize);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Cost (All Units) (Excl.)");

            excelView.setColWidth(col, amountColWidth);
            excelView.setColFontSize(col, smallNumFontSize);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Cost (All Units) (Incl.)");

            // The two average sales price columns are 3 wider than the other amount columns.
            excelView.setColWidth(col, amountColWidth + 3);
            excelView.setColFontSize(col, smallNumFontSize);
            excelView.setColAlignment(col, smallNumAlignment);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Sales Price / Unit (Excl.)");

            excelView.setColWidth(col, amountColWidth + 3);
            excelView.setColFontSize(col, smallNumFontSize);
            excelView.setColAlignment(col, smallNumAlignment);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Average Sales Price / Unit (Incl.)");

            excelView.setColWidth(col, quantityColWidth);
            excelView.setColFontSize(col, bigNumFontSize);
            excelView.setColAlignment(col, smallNumAlignment);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Sales (Excl.)");

            excelView.setColWidth(col, quantityColWidth);
            excelView.setColFontSize(col, bigNumFontSize);
            excelView.setColAlignment(col, smallNumAlignment);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Total Sales (Incl.)");

            excelView.setColWidth(col, quantityColWidth);
            excelView.setColFontSize(col, bigNumFontSize);
            excelView.setColAlignment(col, smallNumAlignment);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Gross Profit (Excl.)");

            excelView.setColWidth(col, gpColWidth);
            excelView.setColFontSize(col, bigNumFontSize);
            excelView.setColAlignment(col, bigNumAlignment);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col++, "Gross Profit (Incl.)");

            excelView.setColWidth(col, gpPerColWidth);
            excelView.setColFontSize(col, bigNumFontSize);
            excelView.setColAlignment(col, bigNumAlignment);
            excelView.setCellValue(row, col++, "Gross Profit%");

            /************************************************************/

            row++;
            // First data row of the current category block; each Totals row sums from here down to
            // the row just above it.
            int rSTart;

            // Both filters are -1, so each "-1 = -1 OR ..." test in the WHERE clause is true and
            // no product type or sub-category is excluded.
            int dealerProductTypeID = -1;
            int categoryID = -1;
            // Concatenated into the discount subquery as a literal, not bound as a parameter.
            const int discountExpenseTypeID = 5;
            var qparameters = new List<DBParam>();
            // The GROUP BY includes TransactionID, CostPrice and CategoryID, so one product can
            // return several rows. The ORDER BY uses the same category-name expression as column
            // 14, then the product name. That keeps a category's rows and a product's rows
            // together, which the loop's change tests rely on. Only non-cancelled transactions
            // dated within the range and of the ProductsServicesRawMaterials type are selected.
            string sql =
@"SELECT SdTransactions.ProductID,
SUM(Quantity), 
(SELECT AVG(UnitPrice) FROM SdlGoodsReceivedDetail INNER JOIN SdlGoodsReceivedheader ON SdlGoodsReceivedDetail.OrderNumber = SdlGoodsReceivedheader.Ordernumber WHERE SdlGoodsReceivedDetail.ProductID = SdTransactions.ProductID),
(SELECT ISNULL(SUM(NumUnitsReceived),0) FROM SdlGoodsReceivedDetail INNER JOIN SdlGoodsReceivedheader ON SdlGoodsReceivedDetail.OrderNumber = SdlGoodsReceivedheader.Ordernumber WHERE SdlGoodsReceivedDetail.ProductID=SdTransactions.ProductID AND SdlGoodsReceivedheader.DateTimeReceived >=@StartDate AND SdlGoodsReceivedheader.DateTimeReceived <=@EndDate),
(SELECT ISNULL(SUM(NumUnitsReceived*UnitPrice),0) FROM SdlGoodsReceivedDetail inner join SdlGoodsReceivedheader on SdlGoodsReceivedDetail.OrderNumber=SdlGoodsReceivedheader.Ordernumber WHERE SdlGoodsReceivedDetail.ProductID=SdTransactions.ProductID and SdlGoodsReceivedheader.DateTimeReceived >=@StartDate AND SdlGoodsReceivedheader.DateTimeReceived <=@EndDate),
(SELECT ISNULL(SUM(Amount),0) FROM SdTransactions AS trans1 WHERE trans1.TransactionID = SdTransactions.TransactionID AND Cancel_TransactionID IS NULL),
(SELECT ISNULL(SUM(Amount),0) FROM SdTransactions AS trans1 WHERE ExpenseTypeID=" + discountExpenseTypeID + @" AND DateEffective >= @StartDate AND DateEffective <= @EndDate AND PosTabID IS NOT NULL),
(SELECT ISNULL(SUM(Amount),0) FROM SdTransactions AS trans1 WHERE TransactionID IN (SELECT TransactionID FROM SdlStockLoss WHERE DateCreated>=@StartDate AND DateCreated<=@EndDate)) ,
StockUpdated,
SdTransactions.CostPrice,
(SELECT SUM(TotUnitsReceived) FROM SdlGoodsReceivedDetail INNER JOIN SdlGoodsReceivedHeader ON SdlGoodsReceivedDetail.OrderNumber=SdlGoodsReceivedHeader.OrderNumber WHERE SdlGoodsReceivedDetail.ProductID=SdlProducts.MasterProductID AND SdlGoodsReceivedheader.DateTimeReceived>=@StartDate AND SdlGoodsReceivedheader.DateTimeReceived<=@EndDate),
(SELECT SUM(Amount)/NULLIF(SUM(Quantity),0) FROM SdTransactions T WHERE T.ProductID=SdTransactions.ProductID AND T.DateEffective>=@StartDate AND T.DateEffective<=@EndDate AND Cancel_TransactionID IS NULL AND SdlProducts.ProductTypeID = T.CategoryID),
(SELECT (SUM(Amount) - SUM(Tax1))/NULLIF(SUM(Quantity),0) FROM SdTransactions T WHERE T.ProductID=SdTransactions.ProductID AND T.DateEffective>=@StartDate AND T.DateEffective<=@EndDate AND Cancel_TransactionID IS NULL AND SdlProducts.ProductTypeID = T.CategoryID),
SdlProducts.Name,
isnull((select name from sdlproducttypes where sdlproducttypes.producttypeid=SdTransactions.CategoryID), SdlProductTypes.Name),
(SELECT ISNULL(SUM(Quantity),0) FROM SdlIssuedStock WHERE ProductID=(SELECT ISNULL(MasterProductID,ProductID) from SdlProducts where ProductID = SdTransactions.ProductID) AND DateIssued>=@StartDate AND DateIssued <= @EndDate),
(SELECT Percentage FROM SdlTaxes sdt INNER JOIN SxProductTypeTax sxt ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = (SELECT SdlProducts.ProductTypeID FROM SdlProducts WHERE SdlProducts.ProductID = SdTransactions.ProductID)),
(SELECT SdlProducts.IsTaxable FROM SdlProducts where SdlProducts.ProductID = SdTransactions.ProductID),
(SELECT SdlProducts.IsSmallProduct FROM SdlProducts where SdlProducts.ProductID = SdTransactions.ProductID),
(SELECT SdlProducts.MasterProductID FROM SdlProducts where SdlProducts.ProductID = SdTransactions.ProductID)
FROM SdTransactions LEFT OUTER JOIN SdlProducts ON SdTransactions.ProductID=SdlProducts.ProductID
LEFT OUTER JOIN SdlProductTypes ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID
WHERE (" + dealerProductTypeID + @" = -1 OR (((SdTransactions.CategoryID IS NULL) AND (SdlProducts.ProductTypeID = " + dealerProductTypeID + @")) OR
((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + dealerProductTypeID + "))))" + @"
AND (" + categoryID + @" = -1 OR (SdlProducts.SubCategoryID =  " + categoryID + " OR SdlProducts.SubCategoryID2 =  " + categoryID + " OR SdlProducts.SubCategoryID3 =  " + categoryID + " OR SdlProducts.SubCategoryID4 =  " + categoryID + " OR SdlProducts.SubCategoryID5 =  " + categoryID + @"))
AND SdTransactions.DateEffective>=@StartDate AND SdTransactions.DateEffective<=@EndDate AND Cancel_TransactionID IS NULL AND SdlProductTypes.ProductTypeType = " + (int)ProductType.ProductsServicesRawMaterials + @"
GROUP BY SdTransactions.ProductID,SdTransactions.UnitPrice,SdlProducts.Name,SdlProducts.Description,SdTransactions.StockUpdated,SdTransactions.TransactionID,SdTransactions.CostPrice,SdlProducts.MasterProductID,SdTransactions.CategoryID,SdlProductTypes.Name,SdTransactions.ExpenseTypeID, SdlProducts.ProductTypeID " +
" ORDER BY isnull((select name from SdlProductTypes where sdlproducttypes.producttypeid=SdTransactions.CategoryID), SdlProductTypes.Name),SdlProducts.Name";
            // Both bounds are inclusive (>= and <=) wherever they are used; the average
            // goods-received unit price in column 2 is not limited by date.
            DBParam param = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate };
            qparameters.Add(param);
            param = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate };
            qparameters.Add(param);
            // Columns by index: 0 product id, 1 quantity, 3 units received, 5 transaction amount,
            // 6 discount total, 7 stock-loss amount, 9 cost price, 10 master units received, 11
            // amount per unit, 12 amount less Tax1 per unit, 14 category name, 15 units issued.
            // The subqueries for columns 6 and 7 do not refer to the outer row, so every row
            // carries the same period totals.
            DataTable products = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, qparameters));
            decimal gpTotal = 0;
            decimal qtyTotal = 0;
            decimal qtyTotal2 = 0;
            decimal amtTotal1 = 0;
            decimal amtSalesTotal = 0;
            decimal amtTotalIncl = 0;
            decimal amtTotalExcl = 0;
            string gpValue = "";
            // -2 means that no row has been written yet; the merge tests check for it directly, so
            // the first product does not advance the row.
            int previousProductID = -2;
            int idx = 0;

            // Overwritten from column 6 on every row, which is the same whole-period discount
            // total on each row, so the summary section can read it after the loop; with no rows
            // it stays 0.
            decimal totalDiscounts = 0;
            decimal discountsValue = 0;
            // Reassigned for each written product, so the summary tax removal uses the tax
            // percentage of the last product written.
            decimal taxPercent = 0;
            // Taken from column 7, the period stock-loss amount that appears on every row; the
            // "Total Voided" summary rows show it.
            decimal productPrice = 0;
            decimal productGP, gpvvValue2 = 0, gpCategoryTotal = 0;
            string selectedProductType = "";
            string currentPrtName = "";
            string gpValue2 = "";
            // With no product rows, rSTart stays at 2, and the final Totals row sums the single
            // blank row 2.
            rSTart = row;
            decimal price = 0, avgCostPrice = 0;
            // make a copy of the returned products with for each each product commences the relavent product measurement unit record.
            DataTable productsCopy = products.Clone();
            productsCopy.Rows.Clear();
            if (products.Rows != null) foreach (DataRow product in products.Rows) // to handle product measurement unit.
            {
                    if (!SBase.Utils.SQLGetObjectBoolean(product[16]))
                    {
                        productsCopy.Rows.Add(product.ItemArray);
                        foreach (DataRow product2 in products.Rows)
                        {
                            if (SBase.Utils.SQLGetObjectBoolean(product2[16]))
                            {
                                if ((SBase.Utils.SQLObjectGetId(product2[17])) == (SBase.Utils.SQLObjectGetId(product[0])))
                                {
                                    productsCopy.Rows.Add(product2.ItemArray);
                                    break;
                                }
                            }
                        }
                    }
            }
            // Rows whose product is not found in the cache are skipped; they change neither
            // currentPrtName nor previousProductID, so a product split around such a row still
            // merges.
            foreach (DataRow product in products.Rows)
            {
                // reset price
                price = 0;
                // Product details such as flags, SalesQuantity and master product come from the
                // cache, not from the query row.
                SdlUtils.SdhProduct sdhProduct = SdlUtils.SdlCache.GetProduct(SBase.Utils.SQLObjectGetId(product[0]));
                // Read before the null check, so even a skipped row sets the discount total.
                totalDiscounts = Convert.ToDecimal(product[6]);
                if (sdhProduct != null)
                {
                    // Column 14 is the transaction's category name, or the product type name when
                    // the transaction has no category.
                    selectedProductType = SBase.Utils.SQLObjectGetString(product[14]);
                    // For the first written product: row moves from 2 to 3 for the bold heading
                    // and to 4 for rSTart. The merge test then sees previousProductID == -2 and
                    // does not advance, so the first product lands on row 4.
                    if (string.IsNullOrEmpty(currentPrtName))
                    {
                        row++;
                        excelView.setRowFontBold(row);
                        excelView.setCellValue(row, 1, selectedProductType);
                        row++;
                        rSTart = row;
                    }
                    else if (selectedProductType != currentPrtName)
                    {
                        // The category changed: row steps past the last product row of the block
                        // to place its Totals row. For example, if the last product is on row 10,
                        // the Totals go on row 11.
                        row++;
                        excelView.setRowFontBold(row);
                        excelView.setCellAlignment(row, 5, HorizontalAlignment.Right);
                        excelView.setCellValue(row, 5, "Totals :");
                        // Columns 6 to 11 get Sum formulas from rSTart to the row above; columns
                        // 10 and 11 use setCellSumFormula, and the others use explicit "=Sum(a:b)"
                        // text.
                        excelView.setCellSumFormula1(row, 6, "=Sum(" + excelView.getCellName(rSTart, 6) + ":" + excelView.getCellName(row - 1, 6) + ")");
                        excelView.setCellSumFormula1(row, 7, "=Sum(" + excelView.getCellName(rSTart, 7) + ":" + excelView.getCellName(row - 1, 7) + ")");
                        excelView.setCellSumFormula1(row, 8, "=Sum(" + excelView.getCellName(rSTart, 8) + ":" + excelView.getCellName(row - 1, 8) + ")");
                        excelView.setCellSumFormula1(row, 9, "=Sum(" + excelView.getCellName(rSTart, 9) + ":" + excelView.getCellName(row - 1, 9) + ")");
                        excelView.setCellSumFormula(row, 10, rSTart, 10, row - 1, 10, 0);
                        excelView.setCellSumFormula(row, 11, rSTart, 11, row - 1, 11, 0);
                        // Each closed block appends a "+(sales cell - cost cell)" term taken from
                        // its own Totals row; the grand-total rows later join these terms into one
                        // formula.
                        gpValue = gpValue + "+(" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6) + ")";
                        gpValue2 = gpValue2 + "+(" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7) + ")";
                        excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
                        excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
                        // IFERROR yields 0 when the block's total sales excluding tax is zero,
                        // instead of a division error.
                        excelView.setCellSumFormula1(row, 14, "=IFERROR(" + excelView.getCellName(row, 12) + "/" + excelView.getCellName(row, 10) + ",0)");

                        amtTotalExcl = 0;
                        gpCategoryTotal = 0;
                        // Leaves one blank row and writes the new heading. From the example above,
                        // the heading goes on row 13 and rSTart on 14, and the merge test's row++
                        // puts the first product on row 14.
                        row++;
                        row++;
                        excelView.setRowFontBold(row);
                        excelView.setCellValue(row, 1, selectedProductType);
                        rSTart = row + 1;
                    }

                    // Runs one tax query per written product row.
                    taxPercent = getTaxPercent(sdhProduct.ProductTypeID);

                    productPrice = System.Convert.ToDecimal(product[7]);
                    // Merges only a row with the same category and the same product as the
                    // previous written row, or the very first row. Merged rows add their quantity
                    // and cost × quantity to the running values and rewrite the same sheet row.
                    // Any other row restarts the values and moves down one row. A null cost price
                    // counts as 0.
                    if ((selectedProductType == currentPrtName && sdhProduct.ProductID == previousProductID) || previousProductID == -2)
                    {
                        qtyTotal = qtyTotal + Convert.ToInt32(product[1]);
                        qtyTotal2 = qtyTotal2 + (product[9] != DBNull.Value ? Convert.ToDecimal(product[9]) * Convert.ToInt32(product[1]) : 0);
                        discountsValue = discountsValue + (product[9] != DBNull.Value ? Convert.ToDecimal(product[9]) * Convert.ToInt32(product[1]) : 0);
                    }
                    else
                    {
                        qtyTotal = Convert.ToInt32(product[1]);
                        qtyTotal2 = (product[9] != DBNull.Value ? Convert.ToDecimal(product[9]) * Convert.ToInt32(product[1]) : 0);
                        discountsValue = discountsValue + (product[9] != DBNull.Value ? Convert.ToDecimal(product[9]) * Convert.ToInt32(product[1]) : 0);
                        row++;
                    }

                    // Current stock balance across all storage areas, divided by SalesQuantity, or
                    // by 1 when that is not positive. Small products use their master product's
                    // balance. A small product without a master keeps 0.
                    decimal stockItemAvgCostPrice = 0;
                    if (!sdhProduct.IsSmallProduct)
                    {
                        var balanceInAllStorageAreas = SdlUtils.SdhProducts.GetCurrentBalanceInAllStorageAreas(sdhProduct.ProductID);
                        stockItemAvgCostPrice = balanceInAllStorageAreas / (sdhProduct.SalesQuantity > 0 ? sdhProduct.SalesQuantity : 1);
                    }
                    else if (sdhProduct.IsSmallProduct && sdhProduct.MasterProductID > 0)
                    {
                        var balanceInAllStorageAreas = SdlUtils.SdhProducts.GetCurrentBalanceInAllStorageAreas(sdhProduct.MasterProductID);
                        stockItemAvgCostPrice = balanceInAllStorageAreas / (sdhProduct.SalesQuantity > 0 ? sdhProduct.SalesQuantity : 1);
                    }

                    // Column 15 is the quantity issued in the period, floored at zero.
                    avgCostPrice = Convert.ToDecimal(product[15]) > 0 ? Convert.ToDecimal(product[15]) : 0;

                    // cater for when they are selling small packets and its a bulkproduct. it would be like 1kg / 50 ? and need to be converted.
                    if (sdhProduct.IsBulkProduct)
                    {
                        // need to divide by 1000 cause this must be stored in a invisible unit column. 1000 grams must become 1 kilogram.
                        if (sdhProduct.MeasurementTypeID == 1) // Kilograms
                        {
                            // Bulk products of any other measurement type keep their values
                            // unscaled.
                            stockItemAvgCostPrice = stockItemAvgCostPrice / 1000;
                            avgCostPrice = avgCostPrice / 1000;
                        }
                        else if (sdhProduct.MeasurementTypeID == 2) // Tons
                        {
                            stockItemAvgCostPrice = stockItemAvgCostPrice / 1000000;
                            avgCostPrice = avgCostPrice / 1000000;
                        }
                    }
                    else if (sdhProduct.IsSmallProduct && sdhProduct.MasterProductID > 0 && 
                             sdhProduct.SalesQuantity > 0 && 
                             SdlUtils.SdlCache.GetProduct(sdhProduct.MasterProductID).IsBulkProduct) // if its from a masterproduct that is weighed like grams / tons 
                    {
                        // The master-product lookup is reached only after MasterProductID > 0 and
                        // SalesQuantity > 0 are checked, because && short-circuits; this also
                        // makes the division safe.
                        avgCostPrice = avgCostPrice / sdhProduct.SalesQuantity;
                    }

                    // Convert.ToInt32 rounds the received quantity to a whole number; column 3 is
                    // wrapped in ISNULL, so it is never DBNull.
                    decimal nRows = Convert.ToInt32(product[3]); // units received in the period.
                    if (sdhProduct.IsSmallProduct && sdhProduct.SalesQuantity > 0  && sdhProduct.MasterProductID > 0)
                    {
                        // For a small product, the master's units received are divided by the pack
                        // size; for example, 100 received units with a SalesQuantity of 4 give 25.
                        nRows = SBase.Utils.SQLObjectGetDecimal(product[10]) / sdhProduct.SalesQuantity; // this is done to calculate how many small product packets are in one big product packet
                    }

                    // Captures the accumulated quantity before doStockProductFractionUnits can
                    // change qtyTotal by reference; the total sales columns and the recipe cost
                    // use this value.
                    var quantitySold = qtyTotal;    // the actual db quantity column
                    var stockBalance = stockItemAvgCostPrice - nRows + qtyTotal + avgCostPrice; // amount in stock - amount in issue = amount there is - amount reversed + amount of product deviated.
                    
                    // Recipes are tested first in the cost cells, so only non-recipe, non-stock,
                    // non-small products get the "0.00" text; SUM ignores text cells.
                    var isexcludedfromcosting = sdhProduct.IsRecipe || (!sdhProduct.IsStockItem && !sdhProduct.IsSmallProduct); // rare case when unit cost price is not long to the sdlproducts table but is tagged as a stock product in the productrelatives table.

                    decimal smallerUnits;
                    smallerUnits = 0;
                    SdlUtils.SdhProduct smallerProduct = null;
                    SdlUtils.SdlCache.doStockProductFractionUnits(sdhProduct, ref stockBalance, ref smallerUnits, ref smallerProduct);
                    // Recipes get an "(R)" suffix, and small products get a "---" prefix.
                    excelView.setCellValue(row, 1,
                        sdhProduct.IsRecipe ? sdhProduct.Name + "(R)" : 
                        sdhProduct.IsSmallProduct ? "---" + sdhProduct.Name : 
                        sdhProduct.Name);
                    // add the product cost price now since if small packets the final would be sold on a full bulkproduct write off.
                    amtSalesTotal = amtSalesTotal + Convert.ToDecimal(product[5]);

                    // qtyTotal, smallerUnits and smallerProduct are passed by reference and may be
                    // rewritten. Column 2 shows the resulting qtyTotal with the product's
                    // measurement text. Column 3 shows smallerUnits only when it is positive,
                    // adding the smaller product's measurement text when there is one.
                    SdlUtils.SdlCache.doStockProductFractionUnits(sdhProduct, ref qtyTotal, ref smallerUnits, ref smallerProduct);
                    excelView.setCellValue(row, 2, qtyTotal.ToString() + " x " + SdlUtils.SdlCache.GetProductMeasurementString(sdhProduct) );
                    excelView.setCellValue(row, 3, smallerUnits > 0 ? smallerUnits.ToString() + (smallerProduct != null ? " x " + SdlUtils.SdlCache.GetProductMeasurementString(smallerProduct) : "") : "");
                    
                    // Average cost per unit, with 0 when the quantity is zero. For example, two
                    // merged rows of quantity 2 and 3 at cost 5 give 25 / 5 = 5, provided the unit
                    // conversion leaves the quantity at 5.
                    price = qtyTotal != 0 ? qtyTotal2 / qtyTotal : 0;
                    var cSalesPrice = price;
                    SdlUtils.SdlCache.doStockProductFractionUnits(sdhProduct, ref stockItemAvgCostPrice, ref smallerUnits, ref smallerProduct); // use smallerUnits as dummy
                    excelView.setCellValue(row, 4, price); // price
                    // With a price of 10 and a tax of 15, the including-tax value is 10 × 1.15 =
                    // 11.5.
                    cSalesPrice = addTax(price, taxPercent);
                    excelView.setCellFormat(row, 5, excelView.getCurrencyFormat());
                    excelView.setCellAlignment(row, 5, HorizontalAlignment.Right);
                    excelView.setCellValue(row, 5, cSalesPrice); // price incl.
                    // Recipes cost quantitySold × price; other costed products use qtyTotal after
                    // its unit conversion.
                    excelView.setCellValue(row, 6, sdhProduct.IsRecipe ? (object)(quantitySold * price) : isexcludedfromcosting ? "0.00" : (object)(qtyTotal * price)); // amount
                    excelView.setCellValue(row, 7, sdhProduct.IsRecipe ? (object)(quantitySold * cSalesPrice) : isexcludedfromcosting ? "0.00" : (object)(qtyTotal * cSalesPrice)); // amount incl.
                    amtTotalIncl += 0; // dummy var.
                    // NULLIF in the query leaves these averages NULL when a product's quantities
                    // sum to zero.
                    excelView.setCellValue(row, 8, SBase.Utils.SQLObjectGetDecimal(product[12])); // sales price excl.
                    excelView.setCellValue(row, 9, SBase.Utils.SQLObjectGetDecimal(product[11])); // sales price incl.
                    // set gross profit
                    var prof = SdlUtils.SdlCache.CalculateAmountsFromPriceIncl(SBase.Utils.SQLObjectGetDecimal(product[12]), price, 0, false);
                    // Gross profit comes from the cached helper, using the excluding-tax average
                    // sale price and the average cost.
                    productGP = prof.mGpAmount;
                    if (sdhProduct.ProductID == previousProductID || previousProductID == -2)
                        gpvvValue2 += productGP;
                    else
                        gpvvValue2 = productGP;

                    gpTotal = gpTotal + productGP;
                    gpCategoryTotal += productGP;
                    amtTotalIncl += gpCategoryTotal - price;
                    // Only rows with a cached product update this value, which drives both the
                    // merge test and the row advance.
                    previousProductID = sdhProduct.ProductID;
                    idx++;
                    var uph = SBase.Utils.SQLObjectGetDecimal(product[1]);
                    amtTotalExcl = amtTotalExcl + quantitySold * SBase.Utils.SQLObjectGetDecimal(product[12]);
                    // Uses the pre-conversion accumulated quantity; for example, a quantity of 5
                    // at an average of 20 excluding tax gives 100.
                    excelView.setCellValue(row, 10, quantitySold * SBase.Utils.SQLObjectGetDecimal(product[12])); // total sales excl.
                    amtTotal1 = amtTotal1 + quantitySold * SBase.Utils.SQLObjectGetDecimal(product[11]);
                    excelView.setCellValue(row, 11, quantitySold * SBase.Utils.SQLObjectGetDecimal(product[11])); // total sales incl.
                    // The per-row gross profit cells are formulas, so they follow any later edits
                    // to the sales or cost cells.
                    excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
                    excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
                    // Written as text with its own percent sign, so it is not affected by the
                    // percentage format set on column 14 later.
                    excelView.setCellValue(row, 14, prof.mGpPercentage.ToString("0.00") + "%"); 

                    // Updated last, so the next row's category test compares against the last
                    // written product.
                    currentPrtName = selectedProductType;
                }
            }
            // Closes the final block in the same way as the category-change branch; this always
            // appends one more term to gpValue and gpValue2.
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellAlignment(row, 5, HorizontalAlignment.Right);
            excelView.setCellValue(row, 5, "Totals :");
            excelView.setCellSumFormula1(row, 6, "=Sum(" + excelView.getCellName(rSTart, 6) + ":" + excelView.getCellName(row - 1, 6) + ")");
            excelView.setCellSumFormula1(row, 7, "=Sum(" + excelView.getCellName(rSTart, 7) + ":" + excelView.getCellName(row - 1, 7) + ")");
            excelView.setCellSumFormula1(row, 8, "=Sum(" + excelView.getCellName(rSTart, 8) + ":" + excelView.getCellName(row - 1, 8) + ")");
            excelView.setCellSumFormula1(row, 9, "=Sum(" + excelView.getCellName(rSTart, 9) + ":" + excelView.getCellName(row - 1, 9) + ")");
            excelView.setCellSumFormula(row, 10, rSTart, 10, row - 1, 10, 0);
            excelView.setCellSumFormula(row, 11, rSTart, 11, row - 1, 11, 0);
            gpValue = gpValue + "+(" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6) + ")";
            gpValue2 = gpValue2 + "+(" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7) + ")";
            excelView.setCellSumFormula1(row, 12, "=" + excelView.getCellName(row, 10) + "-" + excelView.getCellName(row, 6));
            excelView.setCellSumFormula1(row, 13, "=" + excelView.getCellName(row, 11) + "-" + excelView.getCellName(row, 7));
            // Formats column 14 as a percentage for the numeric IFERROR results in the Totals
            // rows; the per-row text values stay as they are.
            excelView.setColFormat(14, "0.00%".ToString());
            excelView.setCellSumFormula1(row, 14, "=IFERROR(" + excelView.getCellName(row, 12) + "/" + excelView.getCellName(row, 10) + ",0)");

            amtTotal1 = 0;
            amtTotalExcl = 0;
            gpCategoryTotal = 0;
            row++;
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Gross Profit (Excl.):");
            // Drops the leading '+' and prefixes '=' to give, for example, "=(a-b)+(c-d)"; this is
            // always possible because the final Totals row appended at least one term.
            gpValue = "=" + gpValue.Remove(0, 1);
            excelView.setCellSumFormula1(row, 2, gpValue);
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Gross Profit (Incl.):"); 
            gpValue2 = "=" + gpValue2.Remove(0, 1);
            excelView.setCellSumFormula1(row, 2, gpValue2);

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Discounts (Excl.):");
            // The expression reduces to removeTax(totalDiscounts, taxPercent); for example, 115
            // with 15 percent gives 100.
            excelView.setCellValue(row, 2, totalDiscounts - (totalDiscounts - removeTax(totalDiscounts, taxPercent)));

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Discounts (Incl.):");
            excelView.setCellValue(row, 2, totalDiscounts); 

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Voided (Excl.):");
            // Removes tax from the column 7 amount of the last row, using the last product's tax
            // percentage.
            excelView.setCellValue(row, 2, productPrice - (productPrice - removeTax(productPrice, taxPercent)));

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Total Voided (Incl.):");
            excelView.setCellValue(row, 2, productPrice); 

            row++;
            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Net Profit(Excl):");
            // Appends the excluding-tax discount as a two-decimal literal to the grand
            // gross-profit formula, giving for example "=(a-b)+(c-d)-100.00".
            excelView.setCellSumFormula1(row, 2, gpValue + "-" + removeTax(totalDiscounts, taxPercent).ToString("0.00"));

            row++;
            excelView.setRowFontBold(row);
            excelView.setCellFormat(row, 2, excelView.getCurrencyFormat());
            excelView.setCellAlignment(row, 1, HorizontalAlignment.Left);
            excelView.setCellAlignment(row, 2, HorizontalAlignment.Right);
            excelView.setCellValue(row, 1, "Net Profit(Incl):");
            // Subtracts the discount total as a literal, with tax left in.
            excelView.setCellSumFormula1(row, 2, gpValue2 + "-" + (totalDiscounts).ToString("0.00"));

            // Hands the sheet, its title, the details and notes, and the period to the shared
            // converter that produces the returned Report.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, reportName, reportDetails, reportNotes, pStartDate, pEndDate, true);
        }

        /// <summary>
        /// Reads every tax percentage linked to the product type; when several rows match, the last
        /// one read wins, and no match or an empty value gives 0.
        /// </summary>
        private decimal getTaxPercent(int productTypeID)
        {
            decimal percentage = 0;
            var taxParameters = new List<DBParam>();
            taxParameters.Add(new DBParam { Name = "@ProductTypeID", DBType = DbType.Int32, Value = productTypeID });
            DataTable mtbl = HelperClass.GetDataSetTable(
                HelperClass.GetDataSet2("SELECT Percentage FROM SdlTaxes sdt INNER JOIN SxProductTypeTax sxt " +
                "ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = @ProductTypeID", taxParameters));
            foreach (DataRow rw in mtbl.Rows)
            {
                // The value is parsed from its string form, so a non-empty text that is not a
                // number throws a FormatException.
                percentage = (rw[0].ToString().Length > 0 ? decimal.Parse(rw[0].ToString()) : 0);
            }
            return percentage;
        }
        /// <summary>
        /// Scales the amount up by the percentage; for example, 10 at 15 percent gives 11.5, and 0
        /// percent returns the amount unchanged.
        /// </summary>
        private decimal addTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return pAmmount * (1 + (pTaxPercentage / 100));
        }
        /// <summary>
        /// Reverses addTax; for example, 115 at 15 percent gives 100. A percentage of -100 makes
        /// the divisor zero, and decimal division then throws a DivideByZeroException.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return pAmmount / (1 + (pTaxPercentage / 100));
        }
    }
}
