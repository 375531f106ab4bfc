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
        }

        /// <summary>The stock level at which the product is re-ordered (SdlProducts.ReOrderLevel).</summary>
        public decimal ReOrderLevel
        {
            get { return SdlData.GetDecimal(stockRow(), "ReOrderLevel"); }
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

        /// <summary>The unit price (excl. tax) of the product's latest goods received; 0 where it was never received.</summary>
        public static decimal GetProductLastGRVPrice(int pProductID)
        {
            DataTable lTable = SdlData.GetTable("SELECT TOP 1 D.UnitPrice FROM SdlGoodsReceivedDetail D WITH (NOLOCK) " +
                "INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber = D.OrderNumber " +
                "WHERE D.ProductID = " + pProductID + " ORDER BY H.DateTimeReceived DESC");
            return lTable.Rows.Count == 0 || lTable.Rows[0][0] == DBNull.Value ? 0 : Convert.ToDecimal(lTable.Rows[0][0]);
        }

        /// <summary>
        /// The product's cost per master unit now: the received prices averaged over the units received, else the cost
        /// price captured on the product.
        /// </summary>
        public static decimal GetProductCurrentCostPrice(int pProductID)
        {
            DataTable lTable = SdlData.GetTable("SELECT SUM(D.UnitPrice * D.NumUnitsReceived), SUM(D.NumUnitsReceived) " +
                "FROM SdlGoodsReceivedDetail D WITH (NOLOCK) WHERE D.ProductID = " + pProductID + " AND D.NumUnitsReceived > 0");
            if (lTable.Rows.Count > 0 && lTable.Rows[0][1] != DBNull.Value && Convert.ToDecimal(lTable.Rows[0][1]) > 0)
            {
                return Math.Round(Convert.ToDecimal(lTable.Rows[0][0]) / Convert.ToDecimal(lTable.Rows[0][1]), 4);
            }
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            return lProduct == null ? 0 : lProduct.CostPrice;
        }
    }
}
