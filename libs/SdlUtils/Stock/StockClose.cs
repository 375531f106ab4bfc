using System;
using System.Data;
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
    }
}
