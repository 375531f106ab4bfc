using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils.Structs
{
    /// <summary>What the stock of a product on hand cost, excl. tax: in all, and a master unit on average.</summary>
    public partial class ProductCostPrices
    {
        public int ProductID;
        public decimal TotalCostPrice;
        public decimal AverageCostPrice;
    }
}

namespace SdlUtils
{
    /// <summary>
    /// The stock on hand (SdlGoodsOnHand: product, storage area, balance). The balance is kept in the product's
    /// smallest measure: units for a counted product, ml or mg for one sold by volume or mass.
    /// </summary>
    public partial class GoodsOnHand
    {
        public int GoodsOnHandID = -1;
        public int ProductID = -1;
        public int StorageAreaID = -1;
        public decimal BalanceAvail;
        public DateTime DateTimeReceived;

        #region Balances

        /// <summary>The balance of a product in a storage area, as SdlGoodsOnHand keeps it.</summary>
        public static decimal getGoodsOnHandForProduct(int pProductID, int pStorageAreaID)
        {
            return SdhProducts.GetCurrentBalanceInStorageArea(pProductID, pStorageAreaID);
        }

        /// <summary>
        /// A balance as SdlGoodsOnHand keeps it in the product's master units: a product sold by volume or mass holds
        /// SalesQuantity ml or mg a unit (a bulk product a litre or a kilogram); a counted product is kept in units.
        /// </summary>
        public static decimal GetDbBalanceAsUnits(SdhProduct pProduct, decimal pDbBalance)
        {
            // A null product leaves the balance as it stands.
            if (pProduct == null)
            {
                return pDbBalance;
            }
            switch ((MeasurementTypes)pProduct.MeasurementTypeID)
            {
                case MeasurementTypes.VOLUMETRIC:
                case MeasurementTypes.MASS:
                    decimal lContent = SdlCache.GetMasterUnitContent(pProduct);
                    // Example: with a content of 750, a kept balance of 1500 is 2 master units. A
                    // content of 0 or less leaves the balance as it stands rather than dividing by
                    // it.
                    return lContent > 0 ? pDbBalance / lContent : pDbBalance;
                default:
                    return pDbBalance;
            }
        }

        /// <summary>
        /// A GRV line's units as changed: each product's stock in its area moves by its new units less pOldNumUnits (what
        /// the line held before). False where a product is unknown.
        /// </summary>
        public static bool Save(int pOldNumUnits, List<GoodsOnHand> pGoodsOnHand)
        {
            // Every line is checked before any stock moves, so an unknown product or an area of 0
            // or less changes nothing.
            if (pGoodsOnHand == null || pGoodsOnHand.Any(G => SdlCache.GetProduct(G.ProductID) == null || G.StorageAreaID <= 0))
            {
                return false;
            }
            // Only the difference moves. Example: with 10 units before, a line now at 12 adds 2
            // and a line at 7 takes off 3. A line unchanged at 10 is skipped.
            foreach (GoodsOnHand lGoods in pGoodsOnHand.Where(G => G.BalanceAvail != pOldNumUnits))
            {
                // The change is in master units and is turned into the kept measure before the
                // stock is updated.
                decimal lBalance = GetUnitsAsDbBalance(SdlCache.GetProduct(lGoods.ProductID), lGoods.BalanceAvail - pOldNumUnits);
                SdhProduct.UpdateStockOnHand(lGoods.ProductID, lGoods.StorageAreaID, lBalance, lBalance, false, -1, 0, "", "GRV line changed from " + pOldNumUnits + " units");
            }
            return true;
        }

        /// <summary>The goods of a GRV made from a purchase order go into stock; false where the GRV is not saved yet or a product is unknown.</summary>
        public static bool SaveGoodsOnHandOnGRVConvert(List<GoodsOnHand> pData, string pOrderNumber, int pActiveUserID)
        {
            // The GRV header must already be saved; otherwise no stock moves.
            if (pData == null || !GoodsReceived.exists("SdlGoodsReceivedHeader", pOrderNumber) || pData.Any(G => SdlCache.GetProduct(G.ProductID) == null || G.StorageAreaID <= 0))
            {
                return false;
            }
            foreach (GoodsOnHand lGoods in pData)
            {
                // Unlike Save, the whole of each line's units goes in, not a difference.
                decimal lBalance = GetUnitsAsDbBalance(SdlCache.GetProduct(lGoods.ProductID), lGoods.BalanceAvail);
                SdhProduct.UpdateStockOnHand(lGoods.ProductID, lGoods.StorageAreaID, lBalance, lBalance, false, pActiveUserID, 0, pOrderNumber, "received on GRV " + pOrderNumber);
            }
            return true;
        }

        /// <summary>
        /// Moves master units of stock into a storage area, each product out of its own area, recorded in SdlStockTransfers at its current
        /// cost. All or nothing: "" where all moved, else why none did (a product short of stock, or moved to its own area).
        /// </summary>
        public static string SaveStockTransferInfoList(List<StockTransferInfo> pTransferInfo, int pToStorageAreaID, DateTime pEffectiveDate, int pActiveUserID)
        {
            List<string> lRefused = new List<string>();
            // Lines are grouped by product and source area, so several lines drawing the same
            // stock are checked against it together. Example: 3 and 4 units against 5 on hand are
            // refused.
            foreach (var lFrom in (pTransferInfo ?? new List<StockTransferInfo>()).GroupBy(T => new { T.ProductID, T.FromStorageAreaID }))
            {
                decimal lOnHand = GetDbBalanceAsUnits(SdlCache.GetProduct(lFrom.Key.ProductID), getGoodsOnHandForProduct(lFrom.Key.ProductID, lFrom.Key.FromStorageAreaID));
                // A group is refused where it moves into its own area, holds a quantity of 0 or
                // less, or together asks for more than is on hand.
                if (lFrom.Key.FromStorageAreaID == pToStorageAreaID || lFrom.Any(T => T.Quantity <= 0) || lFrom.Sum(T => T.Quantity) > lOnHand)
                {
                    lRefused.Add(SdhProducts.GetProductName(lFrom.Key.ProductID) + " (" + lOnHand.ToString("0.##") + " on hand)");
                }
            }
            // This is checked after the loop, so every refused product is named at once. A
            // destination of 0 or less, or an empty list, moves nothing.
            if (pToStorageAreaID <= 0 || lRefused.Count > 0 || pTransferInfo.Count == 0)
            {
                return "No stock was moved: " + (lRefused.Count > 0 ? String.Join(", ", lRefused.ToArray()) : "nothing to move") + ".";
            }
            // Stock is written only once every group has passed, which makes the move all or
            // nothing.
            foreach (StockTransferInfo lTransfer in pTransferInfo)
            {
                SdhProduct lProduct = SdlCache.GetProduct(lTransfer.ProductID);
                // The cost is read in the source area before its stock is taken out.
                decimal lCost = SdhProduct.GetProductCurrentCostPrice(lProduct, 1, lTransfer.FromStorageAreaID);
                decimal lBalance = GetUnitsAsDbBalance(lProduct, lTransfer.Quantity);
                // The same kept-measure amount and cost leave the source and enter the
                // destination.
                SdhProduct.UpdateStockOnHand(lTransfer.ProductID, lTransfer.FromStorageAreaID, -lBalance, -lBalance, false, pActiveUserID, lCost, "", "moved to storage area " + pToStorageAreaID);
                SdhProduct.UpdateStockOnHand(lTransfer.ProductID, pToStorageAreaID, lBalance, lBalance, false, pActiveUserID, lCost, "", "moved from storage area " + lTransfer.FromStorageAreaID);
                // Quantity is recorded in master units, not the kept measure; StockMovement reads
                // it back as master units.
                PosDb.Execute("INSERT INTO SdlStockTransfers (ProductID, FromStorageAreaID, ToStorageAreaID, Quantity, CostPrice, TransferDate, UserID) VALUES (" + lTransfer.ProductID + ", " + lTransfer.FromStorageAreaID +
                              ", " + pToStorageAreaID + ", " + GoodsReceived.sql(lTransfer.Quantity) + ", " + GoodsReceived.sql(lCost) + ", '" + pEffectiveDate.ToString("yyyy-MM-dd HH:mm:ss") + "', " + pActiveUserID + ")");
            }
            return "";
        }

        /// <summary>Moves units of a product from its storage area to ToStorageAreaID now, as SaveStockTransferInfoList moves a list; false where none moved.</summary>
        public static bool SaveStockTransferInfo(StockTransferInfo pTransferInfo)
        {
            // An empty answer means the move was made.
            return SaveStockTransferInfoList(new List<StockTransferInfo>() { pTransferInfo }, pTransferInfo.ToStorageAreaID, DateTime.Now, pTransferInfo.ActiveUserID) == "";
        }

        /// <summary>Master units of a product as SdlGoodsOnHand keeps them (the inverse of GetDbBalanceAsUnits).</summary>
        public static decimal GetUnitsAsDbBalance(SdhProduct pProduct, decimal pUnits)
        {
            decimal lContent = pProduct == null ? 0 : SdlCache.GetMasterUnitContent(pProduct);
            bool lMeasured = pProduct != null && (pProduct.MeasurementTypeID == (int)MeasurementTypes.VOLUMETRIC || pProduct.MeasurementTypeID == (int)MeasurementTypes.MASS);
            // Example: 2 master units of a product with a content of 750 are kept as 1500. A
            // counted, unknown or content-less product is kept as given.
            return lMeasured && lContent > 0 ? pUnits * lContent : pUnits;
        }

        /// <summary>Master units and smaller units (of the product's smaller product) counted together, in master units.</summary>
        public static decimal GetUnitsWithSmallerUnits(SdhProduct pProduct, decimal pUnits, decimal pSmallerUnits)
        {
            SdhProduct lSmaller = pProduct != null && pProduct.SmallUnitsProductID > 0 ? SdlCache.GetProduct(pProduct.SmallUnitsProductID) : null;
            decimal lContent = pProduct == null ? 0 : SdlCache.GetMasterUnitContent(pProduct);
            // Example: a master content of 1000 and a smaller unit of 250 make 3 master and 2
            // smaller units 3.5. Without a smaller product or content, the smaller units are
            // dropped.
            return pSmallerUnits != 0 && lSmaller != null && lContent > 0 ? pUnits + pSmallerUnits * lSmaller.SalesQuantity / lContent : pUnits;
        }

        /// <summary>The stock items that have stock on hand in the storage area (what can be moved out of it), by name.</summary>
        public static List<TransferProductTableDisplay> GetStockProductsInStorageArea(int pStorageAreaID)
        {
            // The filter leaves out a balance of 0 and a negative one.
            return productsInArea(pStorageAreaID).Where(P => P.UnitsOnHand > 0).ToList();
        }

        /// <summary>Every active stock item with what it has on hand in the storage area (0 where none), by name, as the web's transfer screen lists them.</summary>
        public static List<TransferProductTableDisplay> GetStockProductsInWebStorageArea(int pStorageAreaID)
        {
            return productsInArea(pStorageAreaID);
        }

        static List<TransferProductTableDisplay> productsInArea(int pStorageAreaID)
        {
            List<SdhProduct> lItems = SdlCache.Products.Where(P => P.IsStockItem && P.IsActive).OrderBy(P => P.Name).ToList();
            // Indexing lCosts by every item's ID holds because GetCostPricesForProducts gives each
            // ID passed an entry.
            Dictionary<int, ProductCostPrices> lCosts = GetCostPricesForProducts(lItems.Select(P => P.ProductID).ToList(), pStorageAreaID);
            return lItems.Select(P => new TransferProductTableDisplay()
            {
                ProductID = P.ProductID, ProductName = P.Name, CategoryName = SdlCache.GetProductTypeNameFromProductTypeID(P.ProductTypeID), Measurement = SdlCache.GetProductMeasurementString(P),
                UnitsOnHand = GetDbBalanceAsUnits(P, getGoodsOnHandForProduct(P.ProductID, pStorageAreaID)), CostPrice = lCosts[P.ProductID].AverageCostPrice
            }).ToList();
        }

        /// <summary>
        /// What of the product that the GRV received (its units, less those returned) is still in stock in the storage area: at most
        /// the area's balance, in master units.
        /// </summary>
        public static decimal GetRemainingGRVAmmount(string pOrderNumber, int pProductID, int pStorageAreaID)
        {
            decimal lOnHand = GetDbBalanceAsUnits(SdlCache.GetProduct(pProductID), getGoodsOnHandForProduct(pProductID, pStorageAreaID));
            // The result is capped at what is on hand and floored at 0. Example: 10 received with
            // 4 on hand gives 4; a negative balance gives 0.
            return Math.Max(0, Math.Min(grvUnits(pOrderNumber, pProductID), lOnHand));
        }

        /// <summary>The units of a product that a GRV received, less those returned (master units).</summary>
        internal static decimal grvUnits(string pOrderNumber, int pProductID)
        {
            // A null NumUnitsReturned counts as none returned.
            return SdlData.GetDecimal(SdlData.GetTable("SELECT SUM(NumUnitsReceived - ISNULL(NumUnitsReturned, 0)) AS Units FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber = " +
                                                       Utils.SQLString(pOrderNumber ?? "", false) + " AND ProductID = " + pProductID).Rows[0], "Units");
        }

        /// <summary>
        /// Takes what the GRV received (its lines less what was returned) out of the stock of its storage area; false where the
        /// order number names no GRV.
        /// </summary>
        public static bool DeleteGoodsOnHand(string pOrderNumber)
        {
            DataTable lHeader = SdlData.GetTable("SELECT StorageAreaID FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false));
            // An unknown order number changes no stock.
            if (lHeader.Rows.Count == 0)
            {
                return false;
            }
            int lAreaID = SdlData.GetInt(lHeader.Rows[0], "StorageAreaID");
            // DISTINCT takes a product on several lines out once, by grvUnits, which sums all its
            // lines.
            foreach (DataRow lLine in SdlData.GetTable("SELECT DISTINCT ProductID FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber, false)).Rows)
            {
                int lProductID = SdlData.GetInt(lLine, "ProductID");
                decimal lBalance = GetUnitsAsDbBalance(SdlCache.GetProduct(lProductID), grvUnits(pOrderNumber, lProductID));
                // A product fully returned has 0 units and is skipped.
                if (lBalance != 0)
                {
                    SdhProduct.UpdateStockOnHand(lProductID, lAreaID, -lBalance, -lBalance, false, -1, 0, pOrderNumber, "GRV " + pOrderNumber + " deleted");
                }
            }
            return true;
        }

        #endregion

        #region Cost prices

        /// <summary>
        /// The cost of the stock on hand of each product in a storage area (all areas for -1). A master unit costs the
        /// average excl. tax price of the goods received of it (net of those returned), into the area where any were
        /// received there, else into any area; the total is that times the master units on hand.
        /// </summary>
        public static Dictionary<int, ProductCostPrices> GetCostPricesForProducts(List<int> pProductIDs, int pStorageAreaID)
        {
            try
            {
                Dictionary<int, ProductCostPrices> lPrices = new Dictionary<int, ProductCostPrices>();
                // A repeated ID is worked out once.
                foreach (int lProductID in pProductIDs.Distinct())
                {
                    DataTable lReceived = SdlData.GetTable("SELECT h.StorageAreaID, SUM(d.NumUnitsReceived - ISNULL(d.NumUnitsReturned, 0)) AS Units, " +
                        "SUM((d.NumUnitsReceived - ISNULL(d.NumUnitsReturned, 0)) * d.UnitPrice) AS Cost FROM SdlGoodsReceivedDetail d WITH (NOLOCK) " +
                        "INNER JOIN SdlGoodsReceivedHeader h WITH (NOLOCK) ON h.OrderNumber = d.OrderNumber WHERE d.ProductID = " + lProductID + " GROUP BY h.StorageAreaID");
                    // Areas whose net units are 0 or less weigh in neither the cost nor the units
                    // divided by.
                    List<DataRow> lRows = lReceived.Rows.Cast<DataRow>().Where(R => SdlData.GetDecimal(R, "Units") > 0).ToList();
                    List<DataRow> lInArea = lRows.Where(R => SdlData.GetInt(R, "StorageAreaID") == pStorageAreaID).ToList();
                    // The fallback applies where the area received none. Example: area A received
                    // 10 at 5 and area B 10 at 7. Area A averages 5, while an area that received
                    // none, or -1, averages 6.
                    if (pStorageAreaID > 0 && lInArea.Count > 0)
                    {
                        lRows = lInArea;
                    }
                    decimal lUnits = lRows.Sum(R => SdlData.GetDecimal(R, "Units"));
                    // The average is rounded to 4 places, and the total to 2 only after
                    // multiplying, so the rounding does not compound.
                    decimal lAverage = lUnits > 0 ? Math.Round(lRows.Sum(R => SdlData.GetDecimal(R, "Cost")) / lUnits, 4) : 0;
                    decimal lDbBalance = pStorageAreaID > 0 ? getGoodsOnHandForProduct(lProductID, pStorageAreaID) : SdhProducts.GetCurrentBalanceInAllStorageAreas(lProductID);
                    decimal lOnHand = GetDbBalanceAsUnits(SdlCache.GetProduct(lProductID), lDbBalance);
                    lPrices[lProductID] = new ProductCostPrices() { ProductID = lProductID, AverageCostPrice = lAverage, TotalCostPrice = Math.Round(lAverage * lOnHand, 2) };
                }
                return lPrices;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // The error is logged and then rethrown wrapped, so a caller never gets a partial
                // dictionary.
                throw new Exception("Could not load the cost prices of the stock on hand", ex);
            }
        }

        #endregion
    }
}
