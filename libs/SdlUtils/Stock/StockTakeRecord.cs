using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The counts of a stock take (SdlStockTake.UnitsRecorded, kept as the stock on hand keeps balances).</summary>
    public class StockTakeRecord
    {
        /// <summary>A product counted: whole master units and the smaller units (of its smaller product) of an opened one.</summary>
        public class StockTakeRecordProduct
        {
            public int ProductID;
            public decimal Units;
            public decimal SmallerUnits;
            public string ProductName = "";
            public string Measurement = "";
            public int StorageAreaID;
        }

        /// <summary>The products on a stock take's list with what was counted of them so far (whole master units and smaller units), by name.</summary>
        public static List<StockTakeRecordProduct> GetStockTakeProductsList(int pScheduleID)
        {
            List<StockTakeRecordProduct> lList = new List<StockTakeRecordProduct>();
            foreach (DataRow lRow in SdlData.GetTable("SELECT ProductID, StorageAreaID, UnitsRecorded FROM SdlStockTake WITH (NOLOCK) WHERE ProductID IS NOT NULL AND ScheduleID = " + pScheduleID).Rows)
            {
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID"));
                StockTakeRecordProduct lItem = new StockTakeRecordProduct()
                {
                    ProductID = SdlData.GetInt(lRow, "ProductID"),
                    ProductName = lProduct == null ? "" : lProduct.Name,
                    Measurement = lProduct == null ? "" : SdlCache.GetProductMeasurementString(lProduct),
                    StorageAreaID = SdlData.GetInt(lRow, "StorageAreaID"),
                    Units = GoodsOnHand.GetDbBalanceAsUnits(lProduct, SdlData.GetDecimal(lRow, "UnitsRecorded"))
                };
                SdhProduct lSmaller = null;
                SdlCache.doStockProductFractionUnits(lProduct, ref lItem.Units, ref lItem.SmallerUnits, ref lSmaller);
                lList.Add(lItem);
            }
            return lList.OrderBy(P => P.ProductName).ToList();
        }

        /// <summary>
        /// The latest date that a stock take's counts may be dated: the moment the next stock take (of its storage area, or
        /// of all areas) listed its stock, else now; DateTime.MinValue for an unknown stock take.
        /// </summary>
        public static DateTime GetLatestStockTakeRecordableDate(int pScheduleID)
        {
            StockTakeSchedule lSchedule = StockTakeSchedule.Load(pScheduleID);
            if (lSchedule == null)
            {
                return DateTime.MinValue;
            }
            DataTable lNext = SdlData.GetTable("SELECT MIN(StockListCreatedDateTime) AS NextListed FROM SdlStockSchedule WITH (NOLOCK) WHERE ScheduleID > " + pScheduleID +
                                               (lSchedule.StorageAreaID > 0 ? " AND (StorageAreaID IS NULL OR StorageAreaID = " + lSchedule.StorageAreaID + ")" : ""));
            DateTime lNextListed = SdlData.GetDate(lNext.Rows[0], "NextListed");
            return lNextListed > DateTime.MinValue && lNextListed < DateTime.Now ? lNextListed : DateTime.Now;
        }

        /// <summary>
        /// Records the counts of a storage area, dated pRecordDate, and marks the stock take as taken then; a take already
        /// taken keeps its date unless pChangeRecordDate. False where the take is unknown or its stock was updated.
        /// </summary>
        public static bool Save(int pScheduleID, int pStorageAreaID, DateTime pRecordDate, bool pChangeRecordDate, int pActiveUserID, List<StockTakeRecordProduct> pProducts)
        {
            if (!StockTakeSchedule.IsOpen(pScheduleID))
            {
                return false;
            }
            foreach (StockTakeRecordProduct lCount in pProducts ?? new List<StockTakeRecordProduct>())
            {
                StockTakeSchedule.SaveStockTakeCount(pScheduleID, pStorageAreaID, lCount.ProductID, lCount.Units, lCount.SmallerUnits, pRecordDate, pActiveUserID);
            }
            PosDb.Execute("UPDATE SdlStockSchedule SET StockTakenDateTime = " + DatabaseHandler.SQLDate(pRecordDate) + " WHERE ScheduleID = " + pScheduleID +
                          (pChangeRecordDate ? "" : " AND StockTakenDateTime IS NULL"));
            SdlActivityLog.AddActivity("User recorded stock take #" + pScheduleID + " (" + SdlCache.GetStorageAreaName(pStorageAreaID) + ")", ActivityCategory.StockTakes, pScheduleID, pActiveUserID);
            return true;
        }
    }
}
