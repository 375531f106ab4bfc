using System;
using System.Data;

namespace SdlUtils
{
    /// <summary>
    /// The stock side of a product (reports II). A stock product is counted in master units (a bottle, a case, or for a
    /// bulk product a litre or kilogram); SalesQuantity is the master unit's content in its measure (units, ml or mg),
    /// and SmallUnitsProductID names the smaller product (a tot, a slice) that it is sold in.
    /// </summary>
    public partial class SdhProduct
    {
        DataRow mStockRow;

        /// <summary>The cost price captured on the product (SdlProducts.CostPrice).</summary>
        public decimal CostPrice
        {
            get { return SdlData.GetDecimal(stockRow(), "CostPrice"); }
            set { stockRow()["CostPrice"] = value; }
        }

        /// <summary>The stock level at which the product is re-ordered (SdlProducts.ReOrderLevel).</summary>
        public decimal ReOrderLevel
        {
            get { return SdlData.GetDecimal(stockRow(), "ReOrderLevel"); }
            set { stockRow()["ReOrderLevel"] = value; }
        }

        /// <summary>The product's SdlProducts row, read on first use.</summary>
        DataRow stockRow()
        {
            if (mStockRow == null)
            {
                DataTable lTable = SdlData.GetTable("SELECT * FROM SdlProducts WITH (NOLOCK) WHERE ProductID = " + ProductID);
                mStockRow = lTable.Rows.Count > 0 ? lTable.Rows[0] : lTable.NewRow();
            }
            return mStockRow;
        }

        /// <summary>
        /// What pUnits master units of the product cost now: the received prices (of the storage area, -1 for all)
        /// averaged over the units received, else the cost price captured on the product.
        /// </summary>
        public static decimal GetProductCurrentCostPrice(SdhProduct pProduct, decimal pUnits, int pStorageAreaID)
        {
            if (pProduct == null)
            {
                return 0;
            }
            DataTable lTable = SdlData.GetTable("SELECT SUM(D.UnitPrice * D.NumUnitsReceived), SUM(D.NumUnitsReceived) " +
                "FROM SdlGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber = D.OrderNumber " +
                "WHERE D.ProductID = " + pProduct.ProductID + " AND D.NumUnitsReceived > 0" + (pStorageAreaID > 0 ? " AND H.StorageAreaID = " + pStorageAreaID : ""));
            if (lTable.Rows.Count > 0 && lTable.Rows[0][1] != DBNull.Value && Convert.ToDecimal(lTable.Rows[0][1]) > 0)
            {
                return Math.Round(Convert.ToDecimal(lTable.Rows[0][0]) / Convert.ToDecimal(lTable.Rows[0][1]) * pUnits, 4);
            }
            return pProduct.CostPrice * pUnits;
        }

        /// <summary>Sets the product's stock on hand to nothing in every storage area that holds it; false where there is no such product.</summary>
        public static bool ClearProductStock(int pProductID, int pActiveUserID)
        {
            if (SdlCache.GetProduct(pProductID) == null)
            {
                return false;
            }
            foreach (int lAreaID in PosDb.Rows("SELECT DISTINCT StorageAreaID FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID = " + pProductID, (D, R) => D.SQLGetId(R, 0)))
            {
                UpdateStockOnHand(pProductID, lAreaID, 0, 0, true, pActiveUserID, 0, "", "cleared");
            }
            return true;
        }
    }

    /// <summary>The cost of a stock take's variances.</summary>
    public partial class StockTakeVariance
    {
        /// <summary>
        /// The cost of a variance of pUnits master units and pSmallerUnits of the product's smaller units: at pCostPrice
        /// a master unit where it is given, else at the product's current cost in the storage area.
        /// </summary>
        public static decimal GetTotalVarianceCost(decimal pUnits, decimal pSmallerUnits, SdhProduct pProduct, int pStorageAreaID, decimal pCostPrice = -1)
        {
            if (pProduct == null)
            {
                return 0;
            }
            decimal lUnits = pUnits;
            SdhProduct lSmaller = pProduct.SmallUnitsProductID > 0 ? SdlCache.GetProduct(pProduct.SmallUnitsProductID) : null;
            decimal lContent = SdlCache.GetMasterUnitContent(pProduct);
            if (pSmallerUnits != 0 && lSmaller != null && lContent > 0)
            {
                lUnits += pSmallerUnits * lSmaller.SalesQuantity / lContent;
            }
            decimal lCost = pCostPrice >= 0 ? pCostPrice : SdhProduct.GetProductCurrentCostPrice(pProduct, 1, pStorageAreaID);
            return Math.Round(lUnits * lCost, 4);
        }
    }
}
