using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    public partial class StockTakeSchedule
    {
        public int ScheduleID;
        public int StorageAreaID;
        public DateTime StockListCreatedDate;
        public DateTime StockTakenDate;
        public DateTime DateStockUpdated;

        /// <summary>A stock take (SdlStockSchedule); null where there is none. A date not yet set is DateTime.MinValue.</summary>
        public static StockTakeSchedule Load(int pScheduleID)
        {
            DataTable lTable = SdlData.GetTable("SELECT ScheduleID, StorageAreaID, StockListCreatedDateTime, StockTakenDateTime, DateStockUpdated FROM SdlStockSchedule WITH (NOLOCK) WHERE ScheduleID = " + pScheduleID);
            if (lTable.Rows.Count == 0)
            {
                return null;
            }
            DataRow lRow = lTable.Rows[0];
            return new StockTakeSchedule()
            {
                ScheduleID = SdlData.GetInt(lRow, "ScheduleID"),
                StorageAreaID = SdlData.GetInt(lRow, "StorageAreaID"),
                StockListCreatedDate = SdlData.GetDate(lRow, "StockListCreatedDateTime"),
                StockTakenDate = SdlData.GetDate(lRow, "StockTakenDateTime"),
                DateStockUpdated = SdlData.GetDate(lRow, "DateStockUpdated")
            };
        }

        /// <summary>
        /// Saves the stock take: a new one (ScheduleID not set) gets its ID and its list date now; one whose stock is not
        /// yet updated gets its storage area.
        /// </summary>
        public bool SaveStockSchedule()
        {
            try
            {
                if (ScheduleID > 0)
                {
                    return PosDb.Execute("UPDATE SdlStockSchedule SET StorageAreaID = " + Utils.SQLSetIdStr(StorageAreaID) + " WHERE ScheduleID = " + ScheduleID + " AND DateStockUpdated IS NULL") > 0;
                }
                StockListCreatedDate = DateTime.Now;
                ScheduleID = PosDb.InsertIdentity("INSERT INTO SdlStockSchedule (StorageAreaID, StockListCreatedDateTime) VALUES (" + Utils.SQLSetIdStr(StorageAreaID) + ", @Created)",
                                                  D => D.AddParameter("@Created", DbType.DateTime, StockListCreatedDate, ParameterDirection.Input));
                return ScheduleID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not save the stock take", ex);
            }
        }

        /// <summary>True where the stock take exists and its stock is not updated yet (its list and counts may change).</summary>
        public static bool IsOpen(int pScheduleID)
        {
            StockTakeSchedule lSchedule = Load(pScheduleID);
            return lSchedule != null && lSchedule.DateStockUpdated == DateTime.MinValue;
        }

        /// <summary>Records a count of master units and smaller units of a product, kept as the stock on hand keeps balances.</summary>
        public static void SaveStockTakeCount(int pScheduleID, int pStorageAreaID, int pProductID, decimal pUnits, decimal pSmallerUnits, DateTime pDate, int pUserID)
        {
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            SaveStockTakeRecording(pScheduleID, pProductID, pUserID, pDate, GoodsOnHand.GetUnitsAsDbBalance(lProduct, GoodsOnHand.GetUnitsWithSmallerUnits(lProduct, pUnits, pSmallerUnits)), pStorageAreaID);
        }

        /// <summary>Deletes a stock take with its list; false where there is none or its stock was updated.</summary>
        public static bool DeleteSchedule(int pScheduleID)
        {
            if (!IsOpen(pScheduleID))
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SdlStockTake WHERE ScheduleID = " + pScheduleID);
            return PosDb.Execute("DELETE FROM SdlStockSchedule WHERE ScheduleID = " + pScheduleID) > 0;
        }

        /// <summary>
        /// Puts products on the stock take's list (those not on it yet), each with the balance that the take's storage area
        /// (all areas where it has none) holds now and its current cost a master unit; false where the take is closed.
        /// </summary>
        public static bool AddProductsToStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
        {
            StockTakeSchedule lSchedule = Load(pScheduleID);
            if (lSchedule == null || lSchedule.DateStockUpdated > DateTime.MinValue)
            {
                return false;
            }
            List<int> lListed = GetProductsInStockTake(pScheduleID);
            foreach (int lProductID in (pProductIDs ?? new List<int>()).Distinct().Where(P => !lListed.Contains(P)))
            {
                SdhProduct lProduct = SdlCache.GetProduct(lProductID);
                if (lProduct == null)
                {
                    continue;
                }
                decimal lBalance = lSchedule.StorageAreaID > 0 ? GoodsOnHand.getGoodsOnHandForProduct(lProductID, lSchedule.StorageAreaID) : SdhProducts.GetCurrentBalanceInAllStorageAreas(lProductID);
                PosDb.InsertIdentity("INSERT INTO SdlStockTake (ScheduleID, ProductID, ProductTypeID, SubCategoryID, StorageAreaID, BalanceAvailable, UnitsRecorded, CostPrice, IsTransCreated) VALUES (" +
                                     pScheduleID + ", " + lProductID + ", " + Utils.SQLSetIdStr(lProduct.ProductTypeID) + ", " + Utils.SQLSetIdStr(lProduct.SubCategoryID) + ", " +
                                     Utils.SQLSetIdStr(lSchedule.StorageAreaID) + ", @Balance, 0, @Cost, 0)", D =>
                                     {
                                         D.AddParameter("@Balance", DbType.Decimal, lBalance, ParameterDirection.Input);
                                         D.AddParameter("@Cost", DbType.Decimal, SdhProduct.GetProductCurrentCostPrice(lProduct, 1, lSchedule.StorageAreaID), ParameterDirection.Input);
                                     });
            }
            SdlActivityLog.AddActivity("Products added to stock take #" + pScheduleID, ActivityCategory.StockTakes, pScheduleID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Lists the stock of a storage area on a stock take (the take is given the area where one is named): each active
        /// stock item that the area holds (that any area holds where the take has none) is put on the list with its
        /// balance now. False where the take is unknown or its stock was updated.
        /// </summary>
        public static bool SaveStockList(int pScheduleID, int pActiveUserID, int pStorageAreaID)
        {
            StockTakeSchedule lSchedule = Load(pScheduleID);
            if (lSchedule == null || lSchedule.DateStockUpdated > DateTime.MinValue)
            {
                return false;
            }
            if (pStorageAreaID > 0 && lSchedule.StorageAreaID != pStorageAreaID)
            {
                lSchedule.StorageAreaID = pStorageAreaID;
                lSchedule.SaveStockSchedule();
            }
            List<int> lProductIDs = SdlData.GetTable("SELECT DISTINCT G.ProductID FROM SdlGoodsOnHand G WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = G.ProductID " +
                                                     "WHERE P.IsActive = 1 AND P.StockItem = 1 AND (P.IsRecipe IS NULL OR P.IsRecipe = 0)" + (lSchedule.StorageAreaID > 0 ? " AND G.StorageAreaID = " + lSchedule.StorageAreaID : ""))
                                           .Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ProductID")).ToList();
            return AddProductsToStockList(pScheduleID, pActiveUserID, lProductIDs);
        }

        /// <summary>Takes products off the stock take's list; false where none was on it.</summary>
        public static bool RemoveProductsFromStockList(int pScheduleID, List<int> pProductIDs)
        {
            bool lRemoved = false;
            foreach (int lProductID in pProductIDs ?? new List<int>())
            {
                lRemoved = RemoveProductFromStockList(pScheduleID, lProductID) || lRemoved;
            }
            return lRemoved;
        }

        /// <summary>The products on the stock take's list.</summary>
        public static List<int> GetProductsInStockTake(int pScheduleID)
        {
            return SdlData.GetTable("SELECT DISTINCT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ProductID IS NOT NULL AND ScheduleID = " + pScheduleID)
                          .Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ProductID")).ToList();
        }

        /// <summary>The products on the lists of the stock takes pScheduleID to pScheduleOtherID (or only pScheduleID where the other is 0 or less).</summary>
        public static List<int> GetProductsInStockTakesRange(int pScheduleID, int pScheduleOtherID)
        {
            int lEndID = pScheduleOtherID > 0 ? pScheduleOtherID : pScheduleID;
            return SdlData.GetTable("SELECT DISTINCT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ProductID IS NOT NULL AND ScheduleID >= " + Math.Min(pScheduleID, lEndID) +
                                    " AND ScheduleID <= " + Math.Max(pScheduleID, lEndID) + " ORDER BY ProductID").Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ProductID")).ToList();
        }

        /// <summary>
        /// The opening balance of a product in a storage area over the stock takes pScheduleID to pOtherScheduleID (or
        /// only pScheduleID; the next one too where both are the same): the units counted at the first of them that
        /// lists the product; 0 where none does.
        /// </summary>
        public static decimal GetStockOpenBalanceForProductsFirstAppearance(int pScheduleID, int pOtherScheduleID, int pStorageAreaID, int pProductID)
        {
            int lEndID = pOtherScheduleID > 0 ? pOtherScheduleID : pScheduleID;
            if (pOtherScheduleID > 0 && pScheduleID == lEndID)
            {
                lEndID = lEndID + 1;
            }
            DataTable lTable = SdlData.GetTable("SELECT ScheduleID, SUM(UnitsRecorded) AS UnitsRecorded FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID >= " + Math.Min(pScheduleID, lEndID) +
                                                " AND ScheduleID <= " + Math.Max(pScheduleID, lEndID) + " AND ProductID = " + pProductID +
                                                (pStorageAreaID > 0 ? " AND StorageAreaID = " + pStorageAreaID : "") + " GROUP BY ScheduleID ORDER BY ScheduleID");
            return lTable.Rows.Count == 0 ? 0 : SdlData.GetDecimal(lTable.Rows[0], "UnitsRecorded");
        }
    }
}
