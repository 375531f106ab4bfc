/*
 * Builds the stock-on-hand report as a spreadsheet and turns it into a Report. It writes a header
 * row, then queries every distinct product and storage-area pair with a non-zero available
 * balance, filtered by optional category, subcategory and storage area and by the bulk flag. For
 * each pair it writes one row of quantities, measurement labels, cost prices, selling prices and
 * gross profit, and adds to running totals that go into a totals row at the end. Selling prices
 * come from the current month's rates for the active venue's default rate name, with tax removed
 * by product type. The row and col fields are the write cursor shared by the whole run, and
 * StockOnHandReport resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;

using SBase;
//using SBase.Classes;
//using SBase.Classes.Delegates;
using DatabaseHandlers;
using ClosedXML;

using SdlUtils;
using SdlUtils.Enums;
//using SdlUtils.Classes;
//using SdlUtils.Constants;
using SdlUtils.Structs;
//using SdlUtils.Procedures;

using TorteBex; 
using TorteBex.ReportConverter; 







namespace TorteBex.POS_And_Stock
{
    public class StockOnHand
    {
        /// <summary>
        /// Sheet being filled, created fresh by each StockOnHandReport call and handed to the
        /// converter at the end.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Current 1-based sheet row; set to 1 for the header, then moved down as section, product
        /// and totals rows are written.
        /// </summary>
        private int row;
        /// <summary>
        /// Current 1-based sheet column; reset to 1 for each product and advanced by col++ after
        /// every cell written.
        /// </summary>
        private int col;

        // Creates the Stock on Hand report.
        public Report StockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID, bool pShowBulkProducts)
        {

            // Collects extra WHERE conditions, each starting with " AND ", so they can be appended
            // after the fixed "BalanceAvail <> 0" condition of the product query.
            string txtsql = "";

            // The type and the notes go to the converter together with the sheet when the report
            // is returned.
            string reportType; List<string> reportNotes = new List<string>();
            reportType = "Stock On Hand"; reportNotes.Add("This report lists all products where there is stock on hand available for the product. Included in the report are the " +
                                                          "products ordered by category, the storage areas, units available, portions available (smaller unit products), " +
                                                          " measurements, total cost value of the available stock, average cost price of the available stock, latest cost price (taken from the latest goods received entry), total selling value and the selling price ( from the default rate).");

            // Creating the sheet here and resetting the cursor means each call starts from an
            // empty report.
            excelView = new ClosedXML("Stock On Hand");
            col = 1;
            row = 1;

            // Any negative id means "no filter" for that field, so only ids of 0 or more add a
            // condition.
            if (pCategoryID > -1) txtsql = txtsql + " AND SdlProducts.ProductTypeID=" + Utils.SQLSetIdStr(pCategoryID);
            if (pSubCategoryID > -1) txtsql = txtsql + " AND SdlProducts.SubCategoryID=" + Utils.SQLSetIdStr(pSubCategoryID);
            if (pStorageAreaID > -1) txtsql = txtsql + " AND SdlGoodsOnHand.StorageAreaID=" + Utils.SQLSetIdStr(pStorageAreaID);

            // The bulk condition is added on every call, so one report lists either bulk or
            // non-bulk products, never both.
            txtsql = txtsql + " AND SdlProducts.IsBulkProduct=" + DatabaseHandler.SQLBoolean(pShowBulkProducts);

            // Stays true until the first section heading is written, so each report gets a single
            // heading line.
            bool titleSet = true;

            // Define cost and sales total. 
            decimal ttlCst = 0;
            decimal ttlSale = 0;
            // ttlCst, ttlSale and gpTotal are summed over every written product row and printed in
            // the totals row below the data.
            decimal gpTotal = 0;


            #region "Title Headings"

            // The header row is bold and registered as the column-header range; the 18 column
            // titles written below must stay in the same order as the 18 cells written for each
            // product row.
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row); // Make these the column headers
            excelView.setColWidth(col, 20); // Product
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col = col + 1;

            excelView.setColWidth(col, 20); // Product Description
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col = col + 1;

            excelView.setColWidth(col, 20); // Storage Area
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col = col + 1;

            excelView.setColWidth(col, 14); // Full Master Units
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Full Master Units");
            col = col + 1;

            excelView.setColWidth(col, 12); // Measurement
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement");
            col = col + 1;

            excelView.setColWidth(col, 20); // Smaller Units (excludes full units)
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col, "Smaller Units (Excludes Full Units)");
            col = col + 1;

            excelView.setColWidth(col, 12); // Measurement
            excelView.setColFontSize(col, 8);
            excelView.setCellValue(row, col, "Measurement");
            col = col + 1;

            excelView.setColWidth(col, 20); // Full Smaller Unit (may be calculated + portions)
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Total Smaller Units (Smaller + Full)");
            col = col + 1;

            excelView.setColWidth(col, 12); // Measurement
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Measurement");
            col = col + 1;


            excelView.setColWidth(col, 25); // Total Cost Value (Excl.)
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Value (Excl.)");
            col = col + 1;

            excelView.setColWidth(col, 20); // Average Cost Price (Excl.)
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Average Cost Price (Excl.)");
            col = col + 1;

            excelView.setColWidth(col, 16); // Last Cost Price (Excl.)
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Last Cost Price (Excl.)");
            col = col + 1;

            excelView.setColWidth(col, 20); // Selling Price (Excl.)
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Selling Price (Excl.)");
            col = col + 1;

            excelView.setColWidth(col, 25); // Total Selling Value (Excl.)
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Selling Value (Excl.)");
            col = col + 1;

            excelView.setColWidth(col, 25); // Gross Profit per Smaller Unit
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.) / Smaller Unit");
            col = col + 1;

            excelView.setColWidth(col, 25); // Gross Profit
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit (Excl.)");
            col = col + 1;

            excelView.setColWidth(col, 25); // Gross Profit Percentage per Smaller Unit
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Gross Profit % / Smaller Unit");
            col = col + 1;

            excelView.setColWidth(col, 25); // Gross Profit Percentage
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            // The last header column does not advance col, and the next step skips one blank row
            // before the data.
            excelView.setCellValue(row, col, "Gross Profit % (Excl.)");

            row = row + 2;

            #endregion "Title Headings"

            // These values are reused from row to row; when a product has no price, the code below
            // sets the amount and percentage back to zero so the previous row's figures don't
            // carry over.
            SdlCache.CalculationType gross = new SdlCache.CalculationType();
            SdlCache.CalculationType gross_small = new SdlCache.CalculationType();
            SdhMonthRates mo = new SdhMonthRates();


            // Each result row holds ProductID in index 0 and StorageAreaID in index 1. The order
            // by bulk flag, then name, sets the order in which product rows appear in the sheet.
            DataTable productsResult = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT DISTINCT SdlGoodsOnHand.ProductID ,StorageAreaID ,SdlProducts.Name ,SdlProducts.IsBulkProduct FROM SdlGoodsOnHand INNER JOIN SdlProducts ON " +
                                                                                            "SdlGoodsOnHand.ProductID = SdlProducts.ProductID WHERE BalanceAvail <> 0 " + txtsql + 
                                                                                            "ORDER BY SdlProducts.IsBulkProduct,SdlProducts.Name", ""));

            // Rates are loaded only when there is at least one product row. If they are not
            // loaded, the price lookups below treat a null mRateVals as a price of 0.
            if (productsResult.Rows.Count > 0)
            {
                // Rates come from the active venue's default rate name for the current month and
                // year; the day of the month picks the day's value later.
                int pRateNameId = SdlCache.ActiveVenue.DefaultRateNameID;
                // Set the values
                int pMonth = DateTime.Now.Month;
                loadMonthRates(ref mo, pRateNameId, pMonth, DateTime.Now.Year);
            }

            // One pass per product and storage-area pair; col goes back to 1 so each product row
            // starts in the first column.
            foreach (DataRow row1 in productsResult.Rows)
            {
                col = 1;
                #region "Get Latest Goods Received"

                // The received date this returns is never read; the loop over its rows runs once
                // when at least one row comes back and not at all otherwise, so only pairs whose
                // product is active and has a goods-on-hand row go on to produce a sheet row.
                DataTable latestDateReceivedResult = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT TOP 1 goods.DateTimeReceived FROM SdlProducts AS prod INNER JOIN SdlGoodsOnHand AS goods ON " +
                                                                                                            "prod.ProductID=goods.ProductID WHERE goods.ProductID=" + Utils.SQLObjectGetId(row1[0]) +
                                                                                                            " AND StorageAreaID=" + Utils.SQLObjectGetId(row1[1]) + " AND prod.IsActive=" +
                                                                                                            DatabaseHandler.SQLBoolean(true), ""));

                // Reused formatting buffers for the quantity text written in the unit columns.
                string amount = "";
                string featyr = "";

                foreach (DataRow row2 in latestDateReceivedResult.Rows)
                {
                    #region "Get Products"

                    SdhProduct smallProduct = null;

                    SdhProduct prod = SdlCache.GetProduct(Utils.SQLObjectGetId(row1[0]));
                    // fullBalance is the balance in this row's storage area only; the steps below
                    // rescale it into master units, litres or kilograms.
                    decimal fullBalance = SdhProducts.GetCurrentBalanceInStorageArea(prod.ProductID, Utils.SQLObjectGetId(row1[1]));
                    decimal largeBalance = SdhProducts.GetCurrentBalanceInAllStorageAreas(prod.ProductID);
                    decimal newFullBalance = 0;


                    #region "Add title tag if new product type"

                    // Only the first product that reaches this point writes a heading, on its own
                    // row in column 1, labelled by that product's bulk flag.
                    if (titleSet && prod.IsBulkProduct == false)
                    {
                        titleSet = false;
                        excelView.setRowFontBold(row);
                        excelView.setCellValue(row, col, "Non-Bulk Products");
                        row = row + 1;
                    }
                    else if (titleSet && prod.IsBulkProduct == true)
                    {
                        titleSet = false;
                        excelView.setRowFontBold(row);
                        excelView.setCellValue(row, col, "Bulk Products");
                        row = row + 1;
                    }

                    #endregion "Add title tag if new product type"


                    // A zero balance in this storage area writes no product row and leaves row
                    // unchanged.
                    if (fullBalance != 0)
                    {
                        #region "Produce Results and Calculate Total Cost Value per Product"

                        // Turns the base-unit balance into a count of master units; for example
                        // 1500 with SalesQuantity 750 gives 2.
                        if (prod.MeasurementTypeID > 0 && prod.SalesQuantity > 0)
                        {
                            fullBalance = fullBalance / (prod.SalesQuantity);
                        }

                        // When a smaller-unit product is set, newFullBalance counts the stock in
                        // smaller units. For example, 2 units of 750 multiplied back to 1500 and
                        // divided by a smaller SalesQuantity of 25 give 60. Both branches divide
                        // by the smaller product's SalesQuantity, so it must be non-zero.
                        if (prod.SmallUnitsProductID > 0)
                        {
                            smallProduct = SdlCache.GetProduct(prod.SmallUnitsProductID);

                            if (prod.SalesQuantity > 0)
                            {
                                newFullBalance = ((fullBalance * prod.SalesQuantity) / smallProduct.SalesQuantity);
                            }
                            else
                            {
                                newFullBalance = (fullBalance / (smallProduct.SalesQuantity));
                            }
                        }
                        else
                        {
                            // With no smaller-unit product, newFullBalance equals the master-unit
                            // count.
                            newFullBalance = fullBalance;
                        }


                        // Bulk balances are scaled by 1000 for volumetric and by 1,000,000 for
                        // mass, matching the "1 litre" and "1 kg" labels written later; 2500
                        // becomes 2.5. newFullBalance was set earlier and keeps the unscaled
                        // value.
                        if (prod.IsBulkProduct == true && prod.MeasurementTypeID == (int)MeasurementTypes.VOLUMETRIC)
                        {
                            fullBalance = fullBalance / 1000;
                        }
                        else if (prod.IsBulkProduct == true && prod.MeasurementTypeID == (int)MeasurementTypes.MASS)
                        {
                            fullBalance = fullBalance / 1000000;
                        }

                        String stn = SdlCache.GetStorageAreaName(Utils.SQLObjectGetId(row1[1]));
                        excelView.setCellValue(row, col++, prod.Name);
                        excelView.setCellValue(row, col++, prod.Description);
                        excelView.setCellValue(row, col++, stn);

                        decimal itemQuan = 0;

                        #region "Extract Fractions"

                        // fullBalance, itemQuan and smallProduct are passed by ref, so this call
                        // may change any of them; itemQuan starts at 0 and is what the
                        // smaller-units column shows.
                        SdlCache.doStockProductFractionUnits(prod, ref fullBalance, ref itemQuan, ref smallProduct);

                        #endregion "Extract Fractions"

                        amount = "";
                        // "0.####" keeps up to four decimals and drops trailing zeros. For a
                        // "UNITS" measurement, only the part before the dot is kept, which cuts
                        // off rather than rounds: 3.75 is shown as 3.
                        featyr = fullBalance.ToString("0.####");

                        if (SdlCache.GetProductMeasurementString(prod).Trim().ToUpper() == "UNITS")
                        {
                            if (featyr.Contains("."))
                            {
                                amount = featyr.Substring(0, featyr.IndexOf("."));
                            }
                            else
                            {
                                amount = featyr;
                            }
                        }
                        else
                        {
                            amount = featyr;
                        }


                        excelView.setCellValue(row, col++, amount);
                        excelView.setCellValue(row, col++, SdlCache.GetProductMeasurementString(prod));
                        // The smaller-units quantity and its measurement are filled only when a
                        // smaller-unit product is set; otherwise both cells are empty strings.
                        excelView.setCellValue(row, col++, ((smallProduct != null) ? (itemQuan).ToString("0.####") : ""));
                        excelView.setCellValue(row, col++, ((smallProduct != null) ? SdlCache.GetProductMeasurementString(smallProduct) : ""));


                        // Measurement label for the generic branch below: the smaller product's
                        // SalesQuantity (or a single space when there is none) followed by the
                        // product's measurement-type string.
                        string ms = (smallProduct == null ? " " : smallProduct.SalesQuantity.ToString("0.####")) +
                                            SdlCache.GetProductMeasurementTypeString(prod.ProductID);

                        // The volumetric and mass branches apply only when SmallUnitsProductID is
                        // negative. An id of exactly 0 matches neither this test nor the earlier
                        // "> 0" test, so such a product goes to the INDIVIDUAL or generic branch.
                        // Every branch writes exactly two cells, which keeps the later columns
                        // under their headers.
                        if (prod.MeasurementTypeID == (int)MeasurementTypes.VOLUMETRIC && prod.SmallUnitsProductID < 0)
                        {
                            if (prod.IsBulkProduct == true)
                            {
                                // Bulk volume is shown per litre: 2500 divided by 1000 gives 2.5.
                                excelView.setCellValue(row, col++, (newFullBalance / 1000m).ToString("0.####"));
                                excelView.setCellValue(row, col++, "1 litre");
                            }
                            else
                            {
                                excelView.setCellValue(row, col++, newFullBalance.ToString("0.####"));

                                // Pack sizes under 1000 are labelled in ml and larger ones in
                                // litres, so 750 gives "750 ml" and 1500 gives "1.5 litre".
                                if (prod.SalesQuantity < 1000)
                                {
                                    excelView.setCellValue(row, col++, prod.SalesQuantity.ToString() + " " + "ml");
                                }
                                else
                                {
                                    excelView.setCellValue(row, col++, (prod.SalesQuantity / 1000m).ToString() + " " + "litre");
                                }

                            }
                        }
                        else if (prod.MeasurementTypeID == (int)MeasurementTypes.MASS && prod.SmallUnitsProductID < 0)
                        {
                            if (prod.IsBulkProduct == true)
                            {
                                excelView.setCellValue(row, col++, (newFullBalance / 1000000m).ToString("0.####"));
                                excelView.setCellValue(row, col++, "1 kg");

                            }
                            else
                            {
                                excelView.setCellValue(row, col++, newFullBalance.ToString("0.####"));

                                // Mass labels use three bands: 2,000,000 gives "2 kg", 999 or less
                                // gives "999 mg", and anything in between is shown in grams, so
                                // 500,000 gives "500 g".
                                if (prod.SalesQuantity >= 1000000)
                                {
                                    excelView.setCellValue(row, col++, (prod.SalesQuantity / 1000000m).ToString() + " " + "kg");
                                }
                                else if (prod.SalesQuantity ==   999 || prod.SalesQuantity < 999)
                                {
                                    excelView.setCellValue(row, col++, prod.SalesQuantity.ToString() + " " + "mg");
                                }
                                else
                                {
                                    excelView.setCellValue(row, col++, (prod.SalesQuantity / 1000m).ToString() + " " + "g");
                                }

                            }
                        }
                        else if (prod.MeasurementTypeID == (int)MeasurementTypes.INDIVIDUAL)
                        {
                            // Individual items have no total in smaller units, so both cells are
                            // left blank.
                            excelView.setCellValue(row, col++, "");
                            excelView.setCellValue(row, col++, "");
                        }
                        else
                        {
                            // Unformatted decimal text keeps its scale: 2.5 has one fractional
                            // digit and is written formatted as "2.5"; 2.75 or 3.00 takes the else
                            // path, where "0.####" gives "2.75" or "3" and a "UNITS" measurement
                            // cuts 2.75 down to "2".
                            if (newFullBalance.ToString().Contains("."))
                            {

                                string itValue = newFullBalance.ToString();
                                string[] vals = itValue.Split(System.Convert.ToChar("."));

                                if (vals[1].Length == 1)
                                {
                                    excelView.setCellValue(row, col++, newFullBalance.ToString("0.####"));
                                    excelView.setCellValue(row, col++, ms);
                                }
                                else
                                {
                                    amount = "";
                                    featyr = newFullBalance.ToString("0.####");

                                    if (SdlCache.GetProductMeasurementString(prod).Trim().ToUpper() == "UNITS")
                                    {
                                        if (featyr.Contains("."))
                                        {
                                            amount = featyr.Substring(0, featyr.IndexOf("."));
                                        }
                                        else
                                        {
                                            amount = featyr;
                                        }

                                    }
                                    else
                                    {


                                        amount = featyr;
                                    }

                                    excelView.setCellValue(row, col++, amount);
                                    excelView.setCellValue(row, col++, ms);
                                }
                            }
                            else
                            {

                                excelView.setCellValue(row, col++, newFullBalance.ToString("0.####"));
                                excelView.setCellValue(row, col++, ms);
                            }
                        }

                        
                        // The last price is also the cost used in the gross-profit figures below;
                        // the tax percent is looked up by the product's type.
                        decimal prodLastPrice = SdhProduct.GetProductLastPrice(prod.ProductID);
                        decimal prodTaxPercent = getTaxPercent(prod.ProductTypeID);

                        #region "Product Sales Price"


                        // Reads today's rate for this product: mUnit is indexed by day of month
                        // minus one, so the 1st reads index 0. A product missing from the rates
                        // gives 0. Tax is then removed, so 115 at 15% becomes 100.
                        decimal prodSalesPrice = mo.mRateVals == null ? 0 : mo.mRateVals.Where(t => t.mProductID == prod.ProductID).Select(t => t.mUnit[DateTime.Now.Day - 1]).FirstOrDefault();
                        prodSalesPrice = removeTax(prodSalesPrice, prodTaxPercent);

                        // These start at zero so that, for a product without a smaller unit, every
                        // smallUnitSales > 0 test below is false and the master-unit figures are
                        // used.
                        decimal smallsTotalCost = 0, smallUnitCost = 0, smallUnitSales = 0, smallTaxPercent = 0;
                        if (smallProduct != null)
                        {
                            // Values the smaller product's own balance in this storage area at its
                            // average cost; the result is added to the total cost only.
                            smallsTotalCost = getValue(smallProduct, largeBalance, Utils.SQLObjectGetId(row1[1]));

                            decimal smallerFull = (smallProduct.SalesQuantity > 0 ? smallProduct.SalesQuantity : 0);

                            // Bulk cost per smaller unit is the portion size in litres or
                            // kilograms times the last price; for example, 25 ml at 80 gives 0.025
                            // × 80 = 2. Bulk products of other measurement types keep a cost of 0.
                            if (prod.IsBulkProduct == true)
                            {
                                MeasurementTypes curUnit = (MeasurementTypes)(prod.MeasurementTypeID);

                                switch (curUnit)
                                {
                                    case MeasurementTypes.VOLUMETRIC:
                                        smallUnitCost = ((smallerFull / 1000m) * prodLastPrice);
                                        break;
                                    case MeasurementTypes.MASS:
                                        smallUnitCost = ((smallerFull / 1000000m) * prodLastPrice);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // Non-bulk cost per smaller unit is the portion's share of the
                                // master unit times the last price; for example, 25 / 750 × 150 =
                                // 5. It stays 0 when SalesQuantity is not positive.
                                if (prod.SalesQuantity > 0)
                                {
                                    smallUnitCost = (smallerFull / prod.SalesQuantity) * prodLastPrice;
                                }
                            }

                            // The smaller product's price comes from today's rate for that
                            // product, with its own type's tax removed, just as for the master
                            // product.
                            smallTaxPercent = getTaxPercent(smallProduct.ProductTypeID);
                            smallUnitSales = mo.mRateVals == null ? 0 : mo.mRateVals.Where(t => t.mProductID == smallProduct.ProductID).Select(t => t.mUnit[DateTime.Now.Day - 1]).FirstOrDefault();
                            smallUnitSales = removeTax(smallUnitSales, smallTaxPercent);
                        }


                        #endregion "Product Sales Price"

                        // Cost figures are read for this product in this row's storage area only
                        // and written as two-decimal text into the three cost columns.
                        ProductCostPrices costSummary = SdlUtils.GoodsOnHand.GetCostPricesForProducts(new List<int>() { prod.ProductID }, Utils.SQLObjectGetId(row1[1]))[prod.ProductID];
                        excelView.setCellValue(row, col++, costSummary.TotalCostPrice.ToString("0.00"));
                        excelView.setCellValue(row, col++, costSummary.AverageCostPrice.ToString("0.00"));
                        excelView.setCellValue(row, col++, prodLastPrice.ToString("0.00"));

                        // With a smaller unit, the price and total selling value are per smaller
                        // unit times newFullBalance; otherwise they are the master price times
                        // fullBalance. A price of zero or less prints "Not Specified".
                        if (smallProduct != null)
                        {
                            excelView.setCellValue(row, col++, smallUnitSales > 0 ? smallUnitSales.ToString("0.00") : "Not Specified");
                            excelView.setCellValue(row, col++, smallUnitSales > 0 ? (newFullBalance * smallUnitSales).ToString("0.00") : "Not Specified");
                        }
                        else
                        {
                            excelView.setCellValue(row, col++, prodSalesPrice > 0 ? prodSalesPrice.ToString("0.00") : "Not Specified");
                            excelView.setCellValue(row, col++, prodSalesPrice > 0 ? (fullBalance * prodSalesPrice).ToString("0.00") : "Not Specified");
                        }



                        #region "Gross Profit Calcs"

                        // Only mGpAmount and mGpPercentage of the result are used. Without a
                        // smaller-unit price, both are set to zero so the previous product's
                        // values are not reused.
                        if (smallUnitSales > 0)
                        {
                            gross_small = SdlCache.CalculateAmountsFromPriceIncl(smallUnitSales, smallUnitCost, 0, false);
                        }
                        else
                        {
                            gross_small.mGpAmount = 0;
                            gross_small.mGpPercentage = 0;
                        }

                        // Adds profit per smaller unit times the smaller-unit count, e.g. 3 × 60 =
                        // 180; this adds 0 for products without a smaller-unit price.
                        gpTotal += gross_small.mGpAmount * newFullBalance;
                        excelView.setCellValue(row, col++, gross_small.mGpAmount);


                        // Master-unit gross profit uses the tax-free price and the last cost
                        // price, and is written to the sheet even when a smaller-unit price is
                        // used for the totals.
                        if (prodSalesPrice > 0)
                        {
                            gross = SdlCache.CalculateAmountsFromPriceIncl(prodSalesPrice, prodLastPrice, 0, false);
                        }
                        else
                        {
                            gross.mGpAmount = 0;
                            gross.mGpPercentage = 0;
                        }

                        excelView.setCellValue(row, col++, gross.mGpAmount);
                        // Percentages are written as text with two decimals and a "%" sign, so
                        // 42.5 becomes "42.50%".
                        excelView.setCellValue(row, col++, gross_small.mGpPercentage.ToString("0.00") + "%");
                        excelView.setCellValue(row, col++, gross.mGpPercentage.ToString("0.00") + "%");

                        // The cost total includes the smaller product's stock value. The selling
                        // and gross-profit totals use the same choice as the selling-value column,
                        // so each product's profit is counted once: from smaller units when they
                        // have a price, otherwise from fullBalance times the master figures.
                        ttlCst = ttlCst + costSummary.TotalCostPrice + smallsTotalCost;
                        ttlSale = ttlSale + (smallUnitSales > 0 ? (newFullBalance * smallUnitSales) : (fullBalance * prodSalesPrice));
                        gpTotal += (smallUnitSales > 0 ? 0 : gross.mGpAmount * fullBalance);
                        #endregion "Gross Profit Calcs"

                        // The row moves down only after a product row is written, so skipped pairs
                        // leave no gaps.
                        row = row + 1;

                        #endregion "Produce Results and Calculate Total Cost Value per Product"

                    }
                    #endregion "Get Products"
                }

                #endregion "Get Latest Goods Received"

            }

            // Leaves one blank row under the data, then writes a bold totals row.
            row = row + 2;
            excelView.setRowFontBold(row);
            // Totals go in fixed column letters (F/G, J/K, L/M), not at the col cursor, so adding
            // or removing a header column does not move them.
            excelView.setCellValue(row, "F", "Total Cost Value :");
            excelView.setCellValue(row, "G", ttlCst);
            excelView.setCellValue(row, "J", "Total Selling Value : ");
            excelView.setCellValue(row, "K", ttlSale);

            excelView.setCellValue(row, "L", "Total Gross Profit (Excl.) : ");
            excelView.setCellValue(row, "M", gpTotal);

            #region "Report View"

            // The current time is passed as both date arguments, since the report shows stock at
            // the moment it is run.
            return ReportConverter.Converter.ConvertFromExcel(excelView, reportType, reportNotes, DateTime.Now, DateTime.Now);

            #endregion "Report View"
        }


        /// <summary>
        /// Loads the rates for the given rate name, month and year into pMonthRates through its own
        /// Load and returns Load's success flag unchanged.
        /// </summary>
        private bool loadMonthRates(ref SdhMonthRates pMonthRates, int pRateNameID, int pMonth, int pYear)
        {
            return pMonthRates.Load(pRateNameID, pMonth, pYear);
        }

        /// <summary>
        /// Returns the Percentage of a tax linked to the product type. With several linked taxes
        /// the last row read wins; with no rows or an empty value the result is 0. decimal.Parse
        /// throws on text that is not a number.
        /// </summary>
        private decimal getTaxPercent(int productTypeID)
        {
            decimal retTax = 0;
            DataSet prodMinusVAT = HelperClass.GetDataSet1("SELECT Percentage FROM SdlTaxes sdt INNER JOIN SxProductTypeTax sxt ON sdt.TaxID = sxt.TaxID WHERE sxt.ProductTypeID = " + productTypeID.ToString(), "");
            DataTable dtprodMinusVAT = HelperClass.GetDataSetTable(prodMinusVAT);

            foreach (DataRow prodV in dtprodMinusVAT.Rows)
            {
                retTax = prodV[0].ToString().Length > 0 ? decimal.Parse(prodV[0].ToString()) : 0;
            }

            return retTax;
        }

        /// <summary>
        /// Strips a tax that is included in the price by dividing by 1 plus the rate; 115 at 15%
        /// gives 115 / 1.15 = 100, and a rate of 0 returns the amount unchanged.
        /// </summary>
        private decimal removeTax(decimal pAmmount, decimal pTaxPercentage)
        {
            return (pAmmount / (1 + (pTaxPercentage / 100)));
        }



        /// <summary>
        /// Values a product's stock in one storage area at its average cost price. The balance is
        /// first converted by measurement type: individual, linear and any other type use the raw
        /// balance; non-bulk volume or mass is divided by SalesQuantity; bulk volume or mass is
        /// divided by 1000 or 1,000,000. For example, 1500 at 750 gives 2 packs, and 2 × an average
        /// of 40 gives 80.
        /// </summary>
        public decimal getValue(SdhProduct pProduct, decimal pTotalBalance, int pStorageAreaID)
        {
            decimal qtyOnHand = 0;

            MeasurementTypes mtType = SdlCache.GetProductMeasurementType(pProduct.ProductID);
            switch (mtType)
            {
                case MeasurementTypes.INDIVIDUAL: // Unit Based
                case MeasurementTypes.LINEAR: // Linear
                default:
                    qtyOnHand = SdhProducts.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID);
                    break;
                case MeasurementTypes.VOLUMETRIC: // Volumetric
                case MeasurementTypes.MASS: // Mass Based
                    if (!SdlCache.GetProduct(pProduct.ProductID).IsBulkProduct)
                    {
                        // Non-bulk volume or mass becomes a pack count, so SalesQuantity must be
                        // non-zero.
                        qtyOnHand = SdhProducts.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID) /
                                                SdlCache.GetProduct(pProduct.ProductID).SalesQuantity;
                    }
                    else
                    {
                        // Bulk stock is converted to litres or kilograms so it matches a per-litre
                        // or per-kilogram average cost.
                        qtyOnHand = SdhProducts.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID) /
                                    (SdlCache.GetProduct(pProduct.ProductID).MeasurementTypeID == (int)MeasurementTypes.VOLUMETRIC ? 1000 : 1000000);
                    }
                    break;
            }

            return SdlUtils.GoodsOnHand.GetCostPricesForProducts(new List<int>() { pProduct.ProductID }, pStorageAreaID)[pProduct.ProductID].AverageCostPrice * qtyOnHand;
        }

    }

}
