using System;
using System.Collections.Generic;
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
