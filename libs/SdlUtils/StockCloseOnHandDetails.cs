/*
 * Reads the stock on hand that a stock close recorded and turns each row into a StockCloseProduct.
 * The product cache splits each quantity into master and smaller units, cost and selling totals
 * are rounded to cents, and gross profit is worked out only where a selling price is stored. The
 * rows come back sorted, and a failure is logged and rethrown wrapped. A cache helper also gets a
 * product's measurement type string from its ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The stock on hand that a stock close recorded (SdClosingStockOnHand: product, storage area, quantity in master
    /// units, cost and selling price excl. tax a master unit), valued and split into master and smaller units.
    /// </summary>
    public partial class StockCloseOnHandDetails
    {
        /// <summary>
        /// Holds one row per product and storage area, with every money value excl. tax; the gross
        /// profit fields stay 0 when SellingPriceExcl is -1.
        /// </summary>
        public struct StockCloseProduct
        {
            public int ProductID;
            public int StorageAreaID;
            public decimal MasterUnits;
            public decimal SmallerUnits;
            public decimal TotalMasterAndSmallerUnits;
            public decimal TotalCostPriceExcl;
            public decimal AverageCostPriceExcl;
            public decimal LastCostPriceExcl;
            public decimal SellingPriceExcl;
            public decimal TotalSellingPriceExcl;
            public decimal GrossProfitSmallerUnitExcl;
            public decimal GrossProfitExcl;
            public decimal GrossProfitPercSmallerUnit;
            public decimal GrossProfitPerc;
        }

        /// <summary>
        /// The products on hand at the stock close, the non-bulk ones first, by name. A product without a selling price
        /// has SellingPriceExcl -1 and no gross profit.
        /// </summary>
        public static List<StockCloseProduct> Load(int pClosingStockListID)
        {
            try
            {
                List<StockCloseProduct> lList = new List<StockCloseProduct>();
                DataTable lRows = SdlData.GetTable("SELECT ProductID, StorageAreaID, Quantity, CostPrice, LastCostPrice, SellingPrice FROM SdClosingStockOnHand WITH (NOLOCK) " +
                    "WHERE ClosingStockListID = " + pClosingStockListID);
                foreach (DataRow lRow in lRows.Rows)
                {
                    SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID"));
                    // Rows whose product the cache cannot resolve are dropped from the list.
                    if (lProduct == null)
                    {
                        continue;
                    }
                    StockCloseProduct lItem = new StockCloseProduct() { ProductID = lProduct.ProductID, StorageAreaID = SdlData.GetInt(lRow, "StorageAreaID") };
                    lItem.TotalMasterAndSmallerUnits = SdlData.GetDecimal(lRow, "Quantity");
                    // The three ref arguments of the next call are read back afterwards as the
                    // master units, the smaller units and the smaller-unit product.
                    decimal lUnits = lItem.TotalMasterAndSmallerUnits, lSmallerUnits = 0;
                    SdhProduct lSmaller = null;
                    SdlCache.doStockProductFractionUnits(lProduct, ref lUnits, ref lSmallerUnits, ref lSmaller);
                    lItem.MasterUnits = lUnits;
                    lItem.SmallerUnits = lSmallerUnits;
                    lItem.AverageCostPriceExcl = SdlData.GetDecimal(lRow, "CostPrice");
                    lItem.LastCostPriceExcl = SdlData.GetDecimal(lRow, "LastCostPrice");
                    // Total cost is taken on the whole quantity, not on the split: 2.5 units at
                    // 10.00 give 25.00.
                    lItem.TotalCostPriceExcl = Math.Round(lItem.AverageCostPriceExcl * lItem.TotalMasterAndSmallerUnits, 2);
                    object lSelling = SdlData.Column(lRow, "SellingPrice");
                    // A NULL selling price becomes -1, which the check below reads as no price; a
                    // stored 0 still counts as a price.
                    lItem.SellingPriceExcl = lSelling == DBNull.Value ? -1 : Convert.ToDecimal(lSelling);
                    if (lItem.SellingPriceExcl >= 0)
                    {
                        // Ratio of the smaller product's sales quantity to the master's, falling
                        // back to 1 when there is no smaller unit or either quantity is not above
                        // 0; 1 over 4 gives 0.25.
                        decimal lPerSmaller = lSmaller != null && lSmaller.SalesQuantity > 0 && lProduct.SalesQuantity > 0 ? lSmaller.SalesQuantity / lProduct.SalesQuantity : 1;
                        lItem.TotalSellingPriceExcl = Math.Round(lItem.SellingPriceExcl * lItem.TotalMasterAndSmallerUnits, 2);
                        lItem.GrossProfitExcl = lItem.TotalSellingPriceExcl - lItem.TotalCostPriceExcl;
                        // With a selling price of 15.00, a cost of 10.00 and a ratio of 0.25:
                        // (15.00 - 10.00) × 0.25 = 1.25.
                        lItem.GrossProfitSmallerUnitExcl = Math.Round((lItem.SellingPriceExcl - lItem.AverageCostPriceExcl) * lPerSmaller, 2);
                        // On the 2.5 units above, the total is 37.50, the profit 12.50 and the
                        // percentage 33.33; a zero total gives 0 instead of dividing by zero.
                        lItem.GrossProfitPerc = lItem.TotalSellingPriceExcl != 0 ? Math.Round(lItem.GrossProfitExcl / lItem.TotalSellingPriceExcl * 100, 2) : 0;
                        lItem.GrossProfitPercSmallerUnit = lItem.SellingPriceExcl != 0 ? Math.Round((lItem.SellingPriceExcl - lItem.AverageCostPriceExcl) / lItem.SellingPriceExcl * 100, 2) : 0;
                    }
                    lList.Add(lItem);
                }
                // false sorts before true, so non-bulk products come first, then by name; the
                // product is looked up again from the cache for each key.
                return lList.OrderBy(I => SdlCache.GetProduct(I.ProductID).IsBulkProduct).ThenBy(I => SdlCache.GetProduct(I.ProductID).Name).ToList();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // The caught exception is logged and kept as the inner exception.
                throw new Exception("Could not load the stock close", ex);
            }
        }
    }

    public partial class SdlCache
    {
        /// <summary>
        /// Fetches the product from the cache by ID and passes it to the overload that takes a
        /// product.
        /// </summary>
        public static string GetProductMeasurementTypeString(int pProductID)
        {
            return GetProductMeasurementTypeString(GetProduct(pProductID));
        }
    }
}
