/*
 * Builds the stock planner's product list for one terminal from cached products, terminals and
 * categories. Each active stock product in a category the terminal sells gets its balance summed
 * over the storage areas the terminal links to that category. It also gets a display of that
 * balance and an order quantity that brings it up to its rounded-up re-order level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SdlUtils;

namespace LordaliaServer.Services
{
    /// <summary>
    /// The stock planner of a POS terminal: the stock products of the categories the terminal sells, with what the storage
    /// areas it takes them from hold, and what to order to bring each back to its re-order level.
    /// </summary>
    public class StockPlanner
    {
        /// <summary>The terminal's stock products in category, sub-category and name order; none for a terminal that is not known.</summary>
        public static List<StockPlannerProduct> LoadProducts(string pTerminalNo)
        {
            List<StockPlannerProduct> lList = new List<StockPlannerProduct>();
            // Terminal numbers match after trimming both sides and ignoring case; a null number
            // counts as empty, and no match returns the empty list.
            SdhTerminal lTerminal = SdlCache.Terminals.FirstOrDefault(T => T.TermNo.Trim().Equals((pTerminalNo ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
            if (lTerminal == null)
            {
                return lList;
            }
            foreach (SdhProduct lProduct in SdlCache.Products.Where(P => P.IsActive && P.IsStockItem && lTerminal.ProductTypes.Contains(P.ProductTypeID)))
            {
                // Areas come from the terminal's rows for this product's category with an area
                // above zero; Distinct keeps an area named by two rows from being counted twice.
                List<int> lAreaIDs = lTerminal.CategoryStoragePrinterList.Where(C => C.CategoryID == lProduct.ProductTypeID && C.StorageAreaID > 0).Select(C => C.StorageAreaID).Distinct().ToList();
                decimal lStock = lAreaIDs.Sum(A => SdhProducts.GetCurrentBalanceInStorageArea(lProduct.ProductID, A));
                decimal lUnits = lStock, lSmallerUnits = 0;
                SdhProduct lSmaller = null;
                // These three values go in by reference and feed only the StockOnHand text; Stock
                // and OrderQty use the unsplit balance.
                SdlCache.doStockProductFractionUnits(lProduct, ref lUnits, ref lSmallerUnits, ref lSmaller);
                // The level is rounded up, so 4.2 becomes 5; against 5, a stock of 2.5 orders
                // Ceiling(2.5) = 3, a stock of -1 orders 6, and a stock at or above the level
                // orders 0.
                int lReOrderLevel = (int)Math.Ceiling(lProduct.ReOrderLevel);
                SdhProductType lType = SdlCache.GetProductType(lProduct.ProductTypeID);
                SubCategory lSub = SubCategory.GetSubCategory(lProduct.SubCategoryID);
                lList.Add(new StockPlannerProduct()
                {
                    ProductID = lProduct.ProductID,
                    ProductTypeName = lType == null ? "" : lType.Name,
                    SubCategory = lSub == null ? "" : lSub.Name,
                    ProductName = lProduct.Name,
                    ProductDescription = lProduct.Description,
                    ReOrderLevel = lReOrderLevel,
                    OrderQty = lStock < lReOrderLevel ? Math.Ceiling(lReOrderLevel - lStock) : 0,
                    StorageAreaIDs = String.Join(",", lAreaIDs.Select(A => A.ToString(CultureInfo.InvariantCulture)).ToArray()),
                    StorageAreas = String.Join(", ", lAreaIDs.Select(A => SdlCache.GetStorageAreaName(A)).ToArray()),
                    StockOnHand = lUnits.ToString("0.##", CultureInfo.InvariantCulture) + (lSmaller != null && lSmallerUnits != 0 ? " + " + lSmallerUnits.ToString("0.##", CultureInfo.InvariantCulture) + " " + lSmaller.Name : ""),
                    Stock = lStock.ToString("0.####", CultureInfo.InvariantCulture),
                    NegativeStock = lStock < 0,
                    ReOrderedStock = lStock < lReOrderLevel
                });
            }
            // Sorted by category name, then sub-category, then product name.
            return lList.OrderBy(P => P.ProductTypeName).ThenBy(P => P.SubCategory).ThenBy(P => P.ProductName).ToList();
        }
    }
}
