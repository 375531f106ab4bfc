/*
 * Produces a price list with one row per active product and one price column per chosen rate,
 * priced for today. Each rate's month prices are loaded once before the product loop, in the same
 * order as the rate header columns. The loop then looks up each product's price on every loaded
 * rate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class Pricelist
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>The active products (those with stock on hand only where pStockOnHandOnly) with their last cost price and their price today on a rate, or on every active rate.</summary>
        public Report PricelistReport(int pRateID, bool pStockOnHandOnly)
        {
            string lTitle = "Pricelist Report";
            List<string> lDescription = new List<string>() { "This report produces a breakdown of the product's on the selected or all rates, cost price and selling price included." };
            // A positive pRateID selects that rate whether or not it is active. Otherwise every
            // active rate is taken.
            List<SdhRateName> lRateNames = SdlCache.RateNames.Where(R => pRateID > 0 ? R.RateNameID == pRateID : R.IsActive).ToList();
            // Each rate's prices are loaded for the current month and year, so prices reflect
            // today only.
            List<SdhMonthRates> lRates = lRateNames.Select(R =>
            {
                SdhMonthRates lMonth = new SdhMonthRates();
                lMonth.Load(R.RateNameID, DateTime.Today.Month, DateTime.Today.Year);
                return lMonth;
            }).ToList();

            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            mExcelView.setColumnHeaders(mRow++, new[] { "Product", "Description", "Category", "Cost Price" }.Concat(lRateNames.Select(R => R.Name)).ToArray());
            // Column 4 is the cost price, and the rate columns run from 5 to 4 + count. With two
            // rates, columns 4 to 6 get the currency format.
            for (int c = 4; c <= 4 + lRateNames.Count; c++)
            {
                mExcelView.setColFormat(c, mExcelView.getCurrencyFormat());
            }
            foreach (SdhProduct lProduct in SdlCache.Products.Where(P => P.IsActive).OrderBy(P => P.ProductTypeID).ThenBy(P => P.Name))
            {
                // With pStockOnHandOnly, non-stock items and items with zero or negative total
                // balance are skipped.
                if (pStockOnHandOnly && (!lProduct.IsStockItem || SdhProducts.GetCurrentBalanceInAllStorageAreas(lProduct.ProductID) <= 0))
                {
                    continue;
                }
                mExcelView.setRowValues(mRow, lProduct.Name, lProduct.Description, SdlCache.GetProductTypeNameFromProductTypeID(lProduct.ProductTypeID), SdhProduct.GetProductLastPrice(lProduct.ProductID));
                for (int i = 0; i < lRates.Count; i++)
                {
                    // Column 5 + i matches header i, because lRates was built from lRateNames in
                    // the same order.
                    mExcelView.setCellValue(mRow, 5 + i, lRates[i].GetProductPrice(lProduct.ProductID, DateTime.Today));
                }
                mRow++;
            }
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, DateTime.Today, DateTime.Today);
        }
    }
}
