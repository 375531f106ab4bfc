using System;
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

        /// <summary>
        /// The order's lines as stored; for a copy (pCopyOrder) at the products' last cost prices and the tax percentage pTaxPerc.
        /// </summary>
        public static List<PurchaseOrderTableInfo> GetExistingPurchaseOrderTableInfo(string pOrderNumber, bool pCopyOrder, decimal pTaxPerc)
        {
            return lines(pOrderNumber).Select(L => pCopyOrder ? line(L.ProductID, L.NumUnits, SdhProduct.GetProductLastPrice(L.ProductID), pTaxPerc) : L).ToList();
        }

        /// <summary>What of the order is still to be received: each line's units less those a GRV of the order's number received, the lines with units left.</summary>
        public static List<PurchaseOrderTableInfo> GetGRVPurchaseOrderTableInfo(string pOrderNumber)
        {
            List<PurchaseOrderTableInfo> lLeft = new List<PurchaseOrderTableInfo>();
            foreach (PurchaseOrderTableInfo lLine in lines(pOrderNumber))
            {
                decimal lUnits = lLine.NumUnits - GoodsOnHand.grvUnits(pOrderNumber, lLine.ProductID);
                if (lUnits > 0)
                {
                    lLeft.Add(line(lLine.ProductID, lUnits, lLine.UnitPrice, lLine.TaxPerc));
                }
            }
            return lLeft;
        }

        /// <summary>The products a new order may hold (the active stock items, by name), each at its last cost price and the tax percentage given.</summary>
        public static List<PurchaseOrderTableInfo> GetNewPOProducts(double pTaxPercentage)
        {
            return SdlCache.Products.Where(P => P.IsActive && P.IsStockItem).OrderBy(P => P.Name).Select(P => line(P.ProductID, 0, SdhProduct.GetProductLastPrice(P.ProductID), (decimal)pTaxPercentage)).ToList();
        }

        /// <summary>Cancels the order; false where it is unknown, cancelled already, or goods were received on it.</summary>
        public static bool Cancel(string pOrderNo, int pActiveUserID)
        {
            if (GoodsReceived.exists("SdlGoodsReceivedHeader", pOrderNo) ||
                PosDb.Execute("UPDATE SdlPurchaseOrderHeader SET IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " WHERE IsCancelled = " +
                              DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND OrderNumber = " + Utils.SQLString(pOrderNo ?? "", false)) == 0)
            {
                return false;
            }
            SdlActivityLog.AddActivity("Purchase order " + pOrderNo + " cancelled", Enums.ActivityCategory.Stock, -1, pActiveUserID);
            return true;
        }

        static List<PurchaseOrderTableInfo> lines(string pOrderNumber)
        {
            return PosDb.Rows("SELECT ProductID, NumUnits, UnitPrice, TaxPerc FROM SdlPurchaseOrderDetail WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false) + " ORDER BY PurchaseOrderDetailID",
                              (D, R) => line(D.SQLGetId(R, 0), D.SQLGetDecimal(R, 1), D.SQLGetDecimal(R, 2), D.SQLGetDecimal(R, 3)));
        }

        static PurchaseOrderTableInfo line(int pProductID, decimal pUnits, decimal pUnitPrice, decimal pTaxPerc)
        {
            return new PurchaseOrderTableInfo()
            {
                ProductID = pProductID, ProductName = SdhProducts.GetProductName(pProductID), Measurement = SdlCache.GetProductMeasurementString(pProductID), NumUnits = pUnits, UnitPrice = pUnitPrice,
                TaxPerc = pTaxPerc, UnitPriceInclTax = Math.Round(pUnitPrice * (1 + pTaxPerc / 100), 2), LineTotal = Math.Round(pUnits * pUnitPrice, 2)
            };
        }
    }
}
