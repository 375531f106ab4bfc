/*
 * Builds a one-sheet stock report with one row per terminal, per category-to-storage-area link on
 * that terminal, per active stock product of that category. Each terminal's price list is its own
 * rate name or else the venue default, and each list's rates are loaded once for the current month
 * and shared between terminals. Each row reads the product's balance in that area, today's price,
 * its last cost price and its category's tax rate, and from these works out a gross profit
 * percentage. It flags a transfer when stock on hand is at or below the re-order level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class StorageAreaVariance
    {
        /// <summary>The terminal, storage area and category to look at (0 or less for all).</summary>
        public struct StorageAreaVarianceStruct
        {
            public int PosTerminalID;
            public int StorageAreaID;
            public int CategoryID;
        }

        /// <summary>
        /// Both fields are reset at the start of every call, so the sheet and row counter never
        /// carry over from an earlier report.
        /// </summary>
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>
        /// For each terminal's category and the storage area it sells that category from: the category's stock products with
        /// their stock in that area, the terminal's price (its rate, else the default rate) today, the last cost price, the
        /// margin, the re-order level and whether stock must be transferred to the area (it holds no more than the re-order level).
        /// </summary>
        public Report StorageAreaVarianceReport(StorageAreaVarianceStruct pSelected)
        {
            string lTitle = "Storage Area Variance";
            List<string> lDescription = new List<string>()
            {
                "The objective of this report is to establish if stock is available in each storage area to enable sales to take place.",
                "The stock levels in each area is reported on as well as, the price set, the latest cost price recorded, the profit margin, the reorder level and a flag if additional products need to be transferred to the storage area."
            };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            // The headers take row 1, and mRow++ leaves the first product row at 2.
            mExcelView.setColumnHeaders(mRow++, "Terminal", "Storage Area", "Category", "Product", "Stock On Hand", "Price", "Last Cost Price", "Margin %", "Re-order Level", "Transfer");
            // Columns 6 and 7 are Price and Last Cost Price, counting the headers from 1.
            mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            // Rates are keyed by rate name ID, so terminals sharing a rate name load that month's
            // rates only once.
            Dictionary<int, SdhMonthRates> lRates = new Dictionary<int, SdhMonthRates>();
            foreach (SdhTerminal lTerminal in SdlCache.Terminals.Where(T => pSelected.PosTerminalID <= 0 || T.PosTerminalID == pSelected.PosTerminalID).OrderBy(T => T.TermNo))
            {
                // A terminal with no rate name of its own, meaning an ID of 0 or less, prices from
                // the venue's default rate name.
                int lRateNameID = lTerminal.RateNameID > 0 ? lTerminal.RateNameID : SdlCache.ActiveVenue.DefaultRateNameID;
                if (!lRates.ContainsKey(lRateNameID))
                {
                    lRates[lRateNameID] = new SdhMonthRates();
                    lRates[lRateNameID].Load(lRateNameID, DateTime.Today.Month, DateTime.Today.Year);
                }
                // Links are filtered by area and category, so a category linked to two storage
                // areas on one terminal yields its products twice, once per area.
                foreach (CategoryStoragePrinter lLink in lTerminal.CategoryStoragePrinterList.Where(L => (pSelected.StorageAreaID <= 0 || L.StorageAreaID == pSelected.StorageAreaID)
                                                                                                      && (pSelected.CategoryID <= 0 || L.CategoryID == pSelected.CategoryID)))
                {
                    foreach (SdhProduct lProduct in SdlCache.Products.Where(P => P.ProductTypeID == lLink.CategoryID && P.IsStockItem && P.IsActive).OrderBy(P => P.Name))
                    {
                        // The balance is read for this link's storage area only and converted to
                        // units.
                        decimal lOnHand = GoodsOnHand.GetDbBalanceAsUnits(lProduct, SdhProducts.GetCurrentBalanceInStorageArea(lProduct.ProductID, lLink.StorageAreaID));
                        decimal lPrice = lRates[lRateNameID].GetProductPrice(lProduct.ProductID, DateTime.Today);
                        decimal lCost = SdhProduct.GetProductLastPrice(lProduct.ProductID);
                        SdhProductType lCategory = SdlCache.GetProductType(lProduct.ProductTypeID);
                        // A category that is not found falls back to tax ID 0 for the tax rate.
                        SdlCache.CalculationType lProfit = SdlCache.CalculateAmountsFromPriceIncl(lPrice, lCost, (decimal)SdlCache.GetTaxInfo(lCategory == null ? 0 : lCategory.TaxID).mPercentage, false);
                        // Transfer is "Yes" when on hand does not exceed the re-order level. With
                        // a level of 5, stock of 3 or 5 gives "Yes" and 6 gives "No".
                        mExcelView.setRowValues(mRow++, lTerminal.TerminalName.Length > 0 ? lTerminal.TerminalName : lTerminal.TermNo, SdlCache.GetStorageAreaName(lLink.StorageAreaID),
                            lCategory == null ? "" : lCategory.Name, lProduct.Name, Math.Round(lOnHand, 4), lPrice, lCost, lProfit.mGpPercentage, lProduct.ReOrderLevel,
                            lOnHand <= lProduct.ReOrderLevel ? "Yes" : "No");
                    }
                }
            }
            mExcelView.adjustToContents();
            // The report carries today as both the start and end of its period.
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, DateTime.Today, DateTime.Today);
        }
    }
}
