using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// Stock issued to a user or department (SdlIssuedStock): the products leave the storage area's stock on hand at
    /// their current cost, with the reason given.
    /// </summary>
    public class IssueStock
    {
        #region Structs

        /// <summary>A product to issue: Quantity master units from a storage area; Available is what the area has (master units).</summary>
        public class StockIssueValidate
        {
            public int ProductID;
            public int StorageAreaID;
            public decimal Quantity;
            public decimal Available;
            public string ProductName = "";
        }

        /// <summary>A list to issue split in the products that the storage areas have (Stock) and those they lack (NoStock).</summary>
        public class StockIssueListData
        {
            public List<StockIssueValidate> Stock = new List<StockIssueValidate>();
            public List<StockIssueValidate> NoStock = new List<StockIssueValidate>();
        }

        /// <summary>A product that may be issued: its category, measure, the master units on hand in all storage areas and a master unit's current cost.</summary>
        public class StockIssueProductDetails
        {
            public int ProductID;
            public string Name = "";
            public string CategoryName = "";
            public string Measurement = "";
            public decimal UnitsOnHand;
            public decimal CostPrice;
        }

        #endregion

        /// <summary>The products that may be issued: the active stock items that are not recipes and are not marked never issued (SdlProducts.NeverIssued), by name.</summary>
        public static List<StockIssueProductDetails> GetProductsToIssue()
        {
            return SdlData.GetTable("SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE IsActive = 1 AND StockItem = 1 AND (IsRecipe IS NULL OR IsRecipe = 0) AND (NeverIssued IS NULL OR NeverIssued = 0) ORDER BY Name")
                          .Rows.Cast<DataRow>().Select(R => SdlCache.GetProduct(SdlData.GetInt(R, "ProductID"))).Where(P => P != null).Select(P => new StockIssueProductDetails()
                          {
                              ProductID = P.ProductID,
                              Name = P.Name,
                              CategoryName = SdlCache.GetProductType(P.ProductTypeID) == null ? "" : SdlCache.GetProductType(P.ProductTypeID).Name,
                              Measurement = SdlCache.GetProductMeasurementString(P),
                              UnitsOnHand = GoodsOnHand.GetDbBalanceAsUnits(P, SdhProducts.GetCurrentBalanceInAllStorageAreas(P.ProductID)),
                              CostPrice = SdhProduct.GetProductCurrentCostPrice(P, 1, -1)
                          }).ToList();
        }

        /// <summary>Splits the list: a product whose storage area holds the quantity asked (of all the list asks of it there) can be issued.</summary>
        public static StockIssueListData ValidateIssueProductsList(List<StockIssueValidate> pItems)
        {
            StockIssueListData lData = new StockIssueListData();
            Dictionary<string, decimal> lAsked = new Dictionary<string, decimal>();
            foreach (StockIssueValidate lItem in pItems ?? new List<StockIssueValidate>())
            {
                SdhProduct lProduct = SdlCache.GetProduct(lItem.ProductID);
                string lKey = lItem.ProductID + "/" + lItem.StorageAreaID;
                lAsked[lKey] = (lAsked.ContainsKey(lKey) ? lAsked[lKey] : 0) + lItem.Quantity;
                lItem.ProductName = lProduct == null ? "" : lProduct.Name;
                lItem.Available = GoodsOnHand.GetDbBalanceAsUnits(lProduct, GoodsOnHand.getGoodsOnHandForProduct(lItem.ProductID, lItem.StorageAreaID));
                (lProduct != null && lItem.Quantity > 0 && lItem.Available >= lAsked[lKey] ? lData.Stock : lData.NoStock).Add(lItem);
            }
            return lData;
        }

        /// <summary>
        /// Issues the products to pUserID: a SdlIssuedStock line each (its cost a master unit, the recipe it is issued for
        /// where pRecipeID is given), taken off the stock on hand where pUpdateStock. False where nothing was issued.
        /// </summary>
        public static bool StockIssue(int pUserID, List<StockIssueValidate> pItems, int pActiveUserID, string pReason, bool pUpdateStock, int pRecipeID = -1)
        {
            try
            {
                int lIssued = 0;
                foreach (StockIssueValidate lItem in pItems ?? new List<StockIssueValidate>())
                {
                    SdhProduct lProduct = SdlCache.GetProduct(lItem.ProductID);
                    if (lProduct == null || lItem.Quantity <= 0)
                    {
                        continue;
                    }
                    decimal lCost = SdhProduct.GetProductCurrentCostPrice(lProduct, 1, lItem.StorageAreaID);
                    PosDb.InsertIdentity("INSERT INTO SdlIssuedStock (ReceivingUserID, ProductID, ProductName, Quantity, Measurement, StorageAreaID, DateIssued, CostPrice, Reason, RecipeID) " +
                                         "VALUES (" + pUserID + ", " + lProduct.ProductID + ", @Name, @Quantity, @Measurement, " + Utils.SQLSetIdStr(lItem.StorageAreaID) + ", GETDATE(), @Cost, @Reason, " +
                                         Utils.SQLSetIdStr(pRecipeID) + ")", D =>
                                         {
                                             D.AddParameter("@Name", DbType.String, lProduct.Name, ParameterDirection.Input);
                                             D.AddParameter("@Quantity", DbType.Decimal, lItem.Quantity, ParameterDirection.Input);
                                             D.AddParameter("@Measurement", DbType.String, SdlCache.GetProductMeasurementString(lProduct), ParameterDirection.Input);
                                             D.AddParameter("@Cost", DbType.Decimal, lCost, ParameterDirection.Input);
                                             D.AddParameter("@Reason", DbType.String, pReason ?? "", ParameterDirection.Input);
                                         });
                    if (pUpdateStock)
                    {
                        decimal lDbUnits = Math.Round(GoodsOnHand.GetUnitsAsDbBalance(lProduct, lItem.Quantity), 4);
                        SdhProduct.UpdateStockOnHand(lProduct.ProductID, lItem.StorageAreaID, -lDbUnits, -lDbUnits, false, pActiveUserID, lCost, "", "issued to " + SdlCache.UserDisplayName(pUserID));
                    }
                    SdlActivityLog.AddActivity("Issued " + lItem.Quantity.ToString("0.####") + " x " + lProduct.Name + " to " + SdlCache.UserDisplayName(pUserID) + " (" + pReason + ")",
                                               ActivityCategory.Stock, lProduct.ProductID, pActiveUserID);
                    lIssued++;
                }
                return lIssued > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not issue stock", ex);
            }
        }

        /// <summary>Logs the products of an issue that were not issued for want of stock.</summary>
        public static void CreateIssueStockActivityLog(int pUserID, int pActiveUserID, string pReason, List<StockIssueValidate> pNoStock)
        {
            foreach (StockIssueValidate lItem in pNoStock ?? new List<StockIssueValidate>())
            {
                SdlActivityLog.AddActivity("Not issued to " + SdlCache.UserDisplayName(pUserID) + " (" + pReason + "), too little stock: " + lItem.Quantity.ToString("0.####") + " x " +
                                           SdhProducts.GetProductName(lItem.ProductID) + ", " + lItem.Available.ToString("0.####") + " on hand", ActivityCategory.Stock, lItem.ProductID, pActiveUserID);
            }
        }
    }
}
