/*
 * Lists the active stock products with their stock on hand, cost, default-rate price today, margin
 * and profit. Balances per product and storage area are read in one query. The query runs once,
 * and each product's rows are then filtered from it in memory. A product's nonzero area rows
 * supply both its unit total and its list of area names. There is no totals row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class StockMargins
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>
        /// The stock products (of a category, or all) with their stock on hand (in a storage area, or all), last cost price,
        /// selling price on the default rate today, and the profit and margin of that price; those without stock on hand
        /// only where pIsAllProducts.
        /// </summary>
        public Report StockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
        {
            string lTitle = "Stock Margins";
            List<string> lDescription = new List<string>()
            {
                "This report displays a list of all the stock products. Included in the report are the product names, product descriptions, categories, sub-categories, stock on hand, storage areas,",
                "cost prices (last purchase price), selling prices (default rate), profit margin % and profit amounts."
            };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            mExcelView.setColumnHeaders(mRow++, "Product", "Description", "Category", "Sub-Category", "Stock On Hand", "Storage Areas", "Cost Price", "Selling Price", "Margin %", "Profit");
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(10, mExcelView.getCurrencyFormat());

            // A positive pStorageAreaID limits balances to that area. Grouping by product and area
            // lets the row list each area holding stock.
            DataTable lOnHand = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT ProductID, StorageAreaID, SUM(BalanceAvail) AS Balance FROM SdlGoodsOnHand WITH (NOLOCK)" +
                (pStorageAreaID > 0 ? " WHERE StorageAreaID = " + pStorageAreaID : "") + " GROUP BY ProductID, StorageAreaID", ""));
            SdhMonthRates lRates = new SdhMonthRates();
            lRates.Load(SdlCache.ActiveVenue.DefaultRateNameID, DateTime.Today.Month, DateTime.Today.Year);
            foreach (SdhProduct lProduct in SdlCache.Products.Where(P => P.IsStockItem && P.IsActive && (pCategoryID <= 0 || P.ProductTypeID == pCategoryID)).OrderBy(P => P.Name))
            {
                // Area rows with a zero balance are dropped, so they add nothing to the sum and do
                // not appear among the area names.
                List<DataRow> lAreas = lOnHand.Rows.Cast<DataRow>().Where(R => SdlData.GetInt(R, "ProductID") == lProduct.ProductID && SdlData.GetDecimal(R, "Balance") != 0).ToList();
                // The summed database balance is converted to the product's units before it is
                // tested and shown.
                decimal lUnits = GoodsOnHand.GetDbBalanceAsUnits(lProduct, lAreas.Sum(R => SdlData.GetDecimal(R, "Balance")));
                // Unless pIsAllProducts is set, products with zero or negative units are left out.
                if (!pIsAllProducts && lUnits <= 0)
                {
                    continue;
                }
                decimal lCost = SdhProduct.GetProductLastPrice(lProduct.ProductID);
                decimal lPrice = lRates.GetProductPrice(lProduct.ProductID, DateTime.Today);
                SdhProductType lCategory = SdlCache.GetProductType(lProduct.ProductTypeID);
                SubCategory lSubCategory = SubCategory.GetSubCategory(lProduct.SubCategoryID);
                // The margin and profit come from the tax-inclusive price, the last cost price and
                // the category's tax percentage. A product without a category uses tax info for ID
                // 0.
                SdlCache.CalculationType lProfit = SdlCache.CalculateAmountsFromPriceIncl(lPrice, lCost, (decimal)SdlCache.GetTaxInfo(lCategory == null ? 0 : lCategory.TaxID).mPercentage, false);
                // Units are rounded to 4 decimals and profit to 2. Area names are joined with
                // commas, in the order the query returned them.
                mExcelView.setRowValues(mRow++, lProduct.Name, lProduct.Description, lCategory == null ? "" : lCategory.Name, lSubCategory == null ? "" : lSubCategory.Name,
                    Math.Round(lUnits, 4), String.Join(", ", lAreas.Select(R => SdlCache.GetStorageAreaName(SdlData.GetInt(R, "StorageAreaID"))).ToArray()),
                    lCost, lPrice, lProfit.mGpPercentage, Math.Round(lProfit.mGpAmount, 2));
            }
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, DateTime.Today, DateTime.Today);
        }
    }
}
