using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using SBase;

namespace SdlUtils
{
    /// <summary>A stock close (SdClosingStockList) and the stock on hand it recorded (SdClosingStockOnHand, master units).</summary>
    public partial class StockClose
    {
        /// <summary>When the stock was closed; DateTime.MinValue for an unknown close.</summary>
        public static DateTime GetStockCloseDate(int pClosingStockListID)
        {
            DataTable lTable = SdlData.GetTable("SELECT CloseDate FROM SdClosingStockList WITH (NOLOCK) WHERE ClosingStockListID = " + pClosingStockListID);
            return lTable.Rows.Count == 0 ? DateTime.MinValue : SdlData.GetDate(lTable.Rows[0], "CloseDate");
        }

        /// <summary>The master units of a product that the close recorded in a storage area (all areas for -1).</summary>
        public static decimal GetStockRecordedForProduct(int pClosingStockListID, int pStorageAreaID, int pProductID)
        {
            try
            {
                DataTable lTable = SdlData.GetTable("SELECT SUM(Quantity) AS Quantity FROM SdClosingStockOnHand WITH (NOLOCK) WHERE ClosingStockListID = " + pClosingStockListID +
                                                    " AND ProductID = " + pProductID + (pStorageAreaID > 0 ? " AND StorageAreaID = " + pStorageAreaID : ""));
                return lTable.Rows.Count == 0 ? 0 : SdlData.GetDecimal(lTable.Rows[0], "Quantity");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the stock recorded at the close", ex);
            }
        }

        /// <summary>True where the stock was closed at or after the date and time (the stock of then may no longer change).</summary>
        public static bool StockIsClosedForDate(DateTime pDate)
        {
            return Utils.CountRows("SdClosingStockList", "WHERE CloseDate >= " + DatabaseHandlers.DatabaseHandler.SQLDate(pDate)) > 0;
        }

        /// <summary>
        /// Closes the stock: what each stock item has on hand in each storage area is recorded (SdClosingStockList and
        /// SdClosingStockOnHand, in master units) with its average and last cost and its selling price excl. tax at the venue's
        /// default rate (none where it has no price). The sales not taken off the stock stay as they are, for the report of
        /// unprocessed sales between two closes. False where the user is not known.
        /// </summary>
        public static bool CloseStock(int pActiveUserID)
        {
            if (!SdlCache.Users.Exists(U => U.UserID == pActiveUserID))
            {
                return false;
            }
            int lCloseID = PosDb.InsertIdentity("INSERT INTO SdClosingStockList (CloseDate, UserID) VALUES (GETDATE(), " + pActiveUserID + ")", D => { });
            int lRateNameID = SdlCache.ActiveVenue.DefaultRateNameID;
            DataTable lOnHand = SdlData.GetTable("SELECT G.ProductID, G.StorageAreaID, SUM(G.BalanceAvail) AS Balance FROM SdlGoodsOnHand G WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = G.ProductID " +
                                                 "WHERE P.StockItem = 1 GROUP BY G.ProductID, G.StorageAreaID");
            foreach (DataRow lRow in lOnHand.Rows)
            {
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID"));
                int lAreaID = SdlData.GetInt(lRow, "StorageAreaID");
                if (lProduct == null)
                {
                    continue;
                }
                decimal lPrice = lRateNameID > 0 ? SdhMonthRates.GetProductPriceForDate(lRateNameID, lProduct.ProductID, DateTime.Today) : 0;
                SdhProductType lType = SdlCache.GetProductType(lProduct.ProductTypeID);
                string lSelling = lPrice > 0 ? (lPrice - SdlCache.CalculateTax(lPrice, lType != null ? lType.TaxID : -1)).ToString(CultureInfo.InvariantCulture) : "NULL";
                PosDb.Execute("INSERT INTO SdClosingStockOnHand (ClosingStockListID, ProductID, StorageAreaID, Quantity, CostPrice, LastCostPrice, SellingPrice) VALUES (" + lCloseID + ", " +
                              lProduct.ProductID + ", " + lAreaID + ", " + GoodsOnHand.GetDbBalanceAsUnits(lProduct, SdlData.GetDecimal(lRow, "Balance")).ToString(CultureInfo.InvariantCulture) + ", " +
                              GoodsOnHand.GetCostPricesForProducts(new List<int>() { lProduct.ProductID }, lAreaID)[lProduct.ProductID].AverageCostPrice.ToString(CultureInfo.InvariantCulture) + ", " +
                              SdhProduct.GetProductLastPrice(lProduct.ProductID).ToString(CultureInfo.InvariantCulture) + ", " + lSelling + ")");
            }
            SdlActivityLog.AddActivity("Stock closed (close " + lCloseID + ", " + lOnHand.Rows.Count + " products on hand)", Enums.ActivityCategory.Stock, lCloseID, pActiveUserID);
            return lCloseID > 0;
        }
    }
}
