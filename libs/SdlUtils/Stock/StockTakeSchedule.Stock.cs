using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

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
