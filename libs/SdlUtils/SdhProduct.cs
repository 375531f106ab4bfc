using System;
using System.Collections.Generic;
using System.Data;

namespace SdlUtils
{
    /// <summary>
    /// A product (row of SdlProducts). A stock product is counted in master units (a bottle, a case, or for a bulk
    /// product a litre or kilogram); SalesQuantity is the master unit's content in its measure (units, ml or mg), and
    /// SmallUnitsProductID names the smaller product (a tot, a slice) that it is sold in.
    /// </summary>
    public partial class SdhProduct
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProductTypeID { get; set; }
        public int SubCategoryID { get; set; }
        public int CategoryID2 { get; set; }
        public int CategoryID3 { get; set; }
        public int CategoryID4 { get; set; }
        public int CategoryID5 { get; set; }
        public int MasterProductID { get; set; }
        public int SmallUnitsProductID { get; set; }
        public int MeasurementTypeID { get; set; }
        public decimal SalesQuantity { get; set; }
        public decimal CostPrice { get; set; }
        public decimal ReOrderLevel { get; set; }
        public string BarCode { get; set; }
        public bool IsStockItem { get; set; }
        public bool IsRecipe { get; set; }
        public bool IsSmallProduct { get; set; }
        public bool IsBulkProduct { get; set; }
        public bool IsTaxable { get; set; }
        public bool IsActive { get; set; }

        /// <summary>The product of one SdlProducts row.</summary>
        public static SdhProduct FromRow(DataRow pRow)
        {
            return new SdhProduct()
            {
                ProductID = SdlData.GetInt(pRow, "ProductID"),
                Name = SdlData.GetString(pRow, "Name"),
                Description = SdlData.GetString(pRow, "Description"),
                ProductTypeID = SdlData.GetInt(pRow, "ProductTypeID"),
                SubCategoryID = SdlData.GetInt(pRow, "SubCategoryID"),
                CategoryID2 = SdlData.GetInt(pRow, "SubCategoryID2"),
                CategoryID3 = SdlData.GetInt(pRow, "SubCategoryID3"),
                CategoryID4 = SdlData.GetInt(pRow, "SubCategoryID4"),
                CategoryID5 = SdlData.GetInt(pRow, "SubCategoryID5"),
                MasterProductID = SdlData.GetInt(pRow, "MasterProductID"),
                SmallUnitsProductID = SdlData.GetInt(pRow, "SmallUnitsProductID"),
                MeasurementTypeID = SdlData.GetInt(pRow, "MeasurementTypeID"),
                SalesQuantity = SdlData.GetDecimal(pRow, "SalesQuantity"),
                CostPrice = SdlData.GetDecimal(pRow, "CostPrice"),
                ReOrderLevel = SdlData.GetDecimal(pRow, "ReOrderLevel"),
                BarCode = SdlData.GetString(pRow, "BarCode"),
                IsStockItem = SdlData.GetBool(pRow, "StockItem"),
                IsRecipe = SdlData.GetBool(pRow, "IsRecipe"),
                IsSmallProduct = SdlData.GetBool(pRow, "IsSmallProduct"),
                IsBulkProduct = SdlData.GetBool(pRow, "IsBulkProduct"),
                IsTaxable = SdlData.GetBool(pRow, "IsTaxable"),
                IsActive = SdlData.GetBool(pRow, "IsActive")
            };
        }

        /// <summary>Every product, by name.</summary>
        public static List<SdhProduct> LoadAll()
        {
            List<SdhProduct> lProducts = new List<SdhProduct>();
            foreach (DataRow lRow in SdlData.GetTable("SELECT * FROM SdlProducts WITH (NOLOCK) ORDER BY Name").Rows)
            {
                lProducts.Add(FromRow(lRow));
            }
            return lProducts;
        }

        /// <summary>The unit price (excl. tax) of the product's latest goods received; 0 where it was never received.</summary>
        public static decimal GetProductLastPrice(int pProductID)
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
