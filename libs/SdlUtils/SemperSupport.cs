using System;
using System.Data;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The maker's support tools (Semper, the product's other name): checks and clean-ups run on a site's data.</summary>
    public class SemperSupport
    {
        /// <summary>True where the last close-and-post (SdAccountingExports) has been exported to the accounting package (its DateExported).</summary>
        public static bool LastCloseHasExportDate()
        {
            DataTable lLast = SdlData.GetTable("SELECT TOP 1 DateExported FROM SdAccountingExports WITH (NOLOCK) ORDER BY ExportID DESC");
            return lLast.Rows.Count > 0 && SdlData.GetDate(lLast.Rows[0], "DateExported") != DateTime.MinValue;
        }

        /// <summary>Clears the stock on hand of every product in every storage area (SdlGoodsOnHand; the receipts stay), for a fresh count.</summary>
        public static bool ClearStock()
        {
            int lRows = PosDb.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail = 0 WHERE BalanceAvail <> 0");
            SdlActivityLog.AddActivity("Stock on hand cleared: " + lRows + " balances set to nil", ActivityCategory.Stock, -1, -1);
            return true;
        }
    }
}
