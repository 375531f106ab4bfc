/*
 * Lists each product with positive stock on hand across all storage areas, sorted by category name
 * and then product name. Each row shows whole units, portions of a smaller product, cost values,
 * the latest cost price and the default-rate selling value. One query picks the products, and one
 * call fetches cost prices for all of them. Both are done before the loop. The loop keeps running
 * totals of cost and selling value for the bold totals row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class StockOnHandPerProduct
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>
        /// The products with stock on hand in any storage area, by category: the whole units and the rest in smaller units, the
        /// cost of the stock (average and total), the latest cost price, and the selling price on the default rate today and its value.
        /// </summary>
        public Report StockOnHandPerProductReport()
        {
            string lTitle = "Stock On Hand Per Product";
            List<string> lDescription = new List<string>()
            {
                "This report lists all products where there is stock on hand available in any storage area for the product.",
                "Included in the report are the products ordered by category, units available, portions available (smaller unit products), measurements, total cost value of the available stock,",
                "average cost price of the available stock, lastest cost price (taken from the latest goods received entry), total selling value and the selling price (from the default rate)."
            };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            mExcelView.setColumnHeaders(mRow++, "Category", "Product", "Units Available", "Portions Available", "Measurement", "Total Cost Value", "Average Cost Price", "Latest Cost Price",
                                        "Total Selling Value", "Selling Price");
            for (int c = 6; c <= 10; c++)
            {
                mExcelView.setColFormat(c, mExcelView.getCurrencyFormat());
            }
            SdhMonthRates lRates = new SdhMonthRates();
            lRates.Load(SdlCache.ActiveVenue.DefaultRateNameID, DateTime.Today.Month, DateTime.Today.Year);
            // The HAVING clause keeps only products whose balance summed over every area is above
            // zero.
            DataTable lOnHand = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT ProductID, SUM(BalanceAvail) AS Balance FROM SdlGoodsOnHand WITH (NOLOCK) GROUP BY ProductID HAVING SUM(BalanceAvail) > 0", ""));
            // IDs with no cached product are dropped. Sorting is by category name and then product
            // name.
            List<SdhProduct> lProducts = lOnHand.Rows.Cast<DataRow>().Select(R => SdlCache.GetProduct(SdlData.GetInt(R, "ProductID"))).Where(P => P != null)
                                                .OrderBy(P => SdlCache.GetProductTypeNameFromProductTypeID(P.ProductTypeID)).ThenBy(P => P.Name).ToList();
            // Cost prices for every listed product come from a single call, which the loop then
            // reads by ProductID. The dictionary must hold an entry for each listed product.
            Dictionary<int, ProductCostPrices> lCosts = GoodsOnHand.GetCostPricesForProducts(lProducts.Select(P => P.ProductID).ToList(), -1);
            decimal lTotalCost = 0, lTotalSelling = 0;
            foreach (SdhProduct lProduct in lProducts)
            {
                // The balance is fetched again per product across all storage areas rather than
                // read from lOnHand, then converted to units.
                decimal lUnits = GoodsOnHand.GetDbBalanceAsUnits(lProduct, SdhProducts.GetCurrentBalanceInAllStorageAreas(lProduct.ProductID));
                decimal lPrice = lRates.GetProductPrice(lProduct.ProductID, DateTime.Today);
                // The selling value is rounded to 2 decimals. For example, 3.5 units at 12.00
                // gives 42.00. lWhole starts as the full unit count before it is split.
                decimal lSelling = Math.Round(lUnits * lPrice, 2), lWhole = lUnits, lPortions = 0;
                SdhProduct lSmaller = null;
                // The three values are passed by ref, so the call can change them. A null lSmaller
                // after the call leaves the portions column blank.
                SdlCache.doStockProductFractionUnits(lProduct, ref lWhole, ref lPortions, ref lSmaller);
                lTotalCost += lCosts[lProduct.ProductID].TotalCostPrice;
                lTotalSelling += lSelling;
                mExcelView.setRowValues(mRow++, SdlCache.GetProductTypeNameFromProductTypeID(lProduct.ProductTypeID), lProduct.Name, lWhole,
                    lSmaller == null ? "" : lPortions + " x " + SdlCache.GetProductMeasurementString(lSmaller), SdlCache.GetProductMeasurementString(lProduct),
                    lCosts[lProduct.ProductID].TotalCostPrice, lCosts[lProduct.ProductID].AverageCostPrice, SdhProduct.GetProductLastPrice(lProduct.ProductID), lSelling, lPrice);
            }
            mRow++;
            mExcelView.setRowFontBold(mRow);
            // The cost total goes in column 6 and the selling total in column 9, under their
            // headers.
            mExcelView.setRowValues(mRow, null, null, null, null, "Totals :", lTotalCost, null, null, lTotalSelling);
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, DateTime.Today, DateTime.Today);
        }
    }
}
