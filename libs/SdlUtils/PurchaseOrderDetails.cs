using System.Collections.Generic;
using System.Linq;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The lines of purchase orders (SdlPurchaseOrderDetail).</summary>
    public partial class PurchaseOrderDetails
    {
        /// <summary>Puts the lines given in place of those of their orders; false where an order is not saved, is cancelled, or a line has no product or units.</summary>
        public static bool Save(List<PurchaseOrderDetailsStruct> pDetails)
        {
            if (pDetails == null || pDetails.Any(D => SdlCache.GetProduct(D.ProductID) == null || D.NumUnits <= 0 ||
                Utils.CountRows("SdlPurchaseOrderHeader", "WHERE IsCancelled = 0 AND OrderNumber = " + Utils.SQLString(D.OrderNumber ?? "", false)) == 0))
            {
                return false;
            }
            foreach (string lOrder in pDetails.Select(D => D.OrderNumber).Distinct())
            {
                PosDb.Execute("DELETE FROM SdlPurchaseOrderDetail WHERE OrderNumber = " + Utils.SQLString(lOrder, false));
            }
            foreach (PurchaseOrderDetailsStruct lLine in pDetails)
            {
                PosDb.Execute("INSERT INTO SdlPurchaseOrderDetail (OrderNumber, ProductID, NumUnits, UnitPrice, TaxPerc) VALUES (" + Utils.SQLString(lLine.OrderNumber, false) + ", " + lLine.ProductID + ", " +
                              GoodsReceived.sql(lLine.NumUnits) + ", " + GoodsReceived.sql(lLine.UnitPrice) + ", " + GoodsReceived.sql(lLine.TaxPerc) + ")");
            }
            return true;
        }
    }
}
