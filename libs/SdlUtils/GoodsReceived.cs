using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// Goods received from suppliers (a GRV: SdlGoodsReceivedHeader and its lines SdlGoodsReceivedDetail, by order number)
    /// and goods returned to them (SdlGoodsReturnedDetail). The stock they bring is added with GoodsOnHand.
    /// </summary>
    public partial class GoodsReceived
    {
        /// <summary>A GRV's header: the supplier's invoice, the storage area received into, discount, delivery and currency.</summary>
        public partial class GoodsReceivedHeader
        {
            public string OrderNumber = "";
            public DateTime DateTimeReceived;
            public string InvoiceNumber = "";
            public decimal InvoiceAmount;
            public decimal DiscountAmount;
            public bool DiscountIncTax;
            public decimal DeliveryCost;
            public bool DeliveryCostInclTax;
            public int SupplierID = -1;
            public int StorageAreaID = -1;
            public int ReceivingUserID = -1;
            public int CurrencyNumber = -1;
            public decimal ForeignRate;

            /// <summary>
            /// Stores the header under its order number; where pOldGRVNumber names it otherwise the GRV and its lines are
            /// renamed first. False without an order number or where another GRV has the number.
            /// </summary>
            public bool Save(string pOldGRVNumber)
            {
                string lNumber = (OrderNumber ?? "").Trim();
                string lOld = String.IsNullOrEmpty(pOldGRVNumber) ? lNumber : pOldGRVNumber.Trim();
                if (lNumber.Length == 0 || (lOld != lNumber && exists("SdlGoodsReceivedHeader", lNumber)))
                {
                    return false;
                }
                if (lOld != lNumber)
                {
                    PosDb.Execute("UPDATE SdlGoodsReceivedHeader SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
                    PosDb.Execute("UPDATE SdlGoodsReceivedDetail SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
                }
                string lValues = "DateTimeReceived = @Received, InvoiceNumber = @Invoice, InvoiceAmount = @InvoiceAmount, DiscountAmount = @Discount, DiscountIncTax = " + DatabaseHandler.SQLBoolean(DiscountIncTax) +
                                 ", DeliveryCost = @Delivery, DeliveryCostInclTax = " + DatabaseHandler.SQLBoolean(DeliveryCostInclTax) + ", SupplierID = " + SdlBase.SdlDB.SQLSetIdStr(SupplierID) +
                                 ", StorageAreaID = " + SdlBase.SdlDB.SQLSetIdStr(StorageAreaID) + ", ReceivingUserID = " + SdlBase.SdlDB.SQLSetIdStr(ReceivingUserID) +
                                 ", CurrencyNumber = " + SdlBase.SdlDB.SQLSetIdStr(CurrencyNumber) + ", ForeignRate = @Rate";
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand(exists("SdlGoodsReceivedHeader", lNumber) ? "UPDATE SdlGoodsReceivedHeader SET " + lValues + " WHERE OrderNumber = @Number"
                        : "INSERT INTO SdlGoodsReceivedHeader (OrderNumber) VALUES (@Number); UPDATE SdlGoodsReceivedHeader SET " + lValues + " WHERE OrderNumber = @Number", null);
                    lDb.AddParameter("@Number", DbType.String, lNumber, ParameterDirection.Input);
                    lDb.AddParameter("@Received", DbType.DateTime, DateTimeReceived > DateTime.MinValue ? DateTimeReceived : DateTime.Now, ParameterDirection.Input);
                    lDb.AddParameter("@Invoice", DbType.String, InvoiceNumber ?? "", ParameterDirection.Input);
                    lDb.AddParameter("@InvoiceAmount", DbType.Decimal, InvoiceAmount, ParameterDirection.Input);
                    lDb.AddParameter("@Discount", DbType.Decimal, DiscountAmount, ParameterDirection.Input);
                    lDb.AddParameter("@Delivery", DbType.Decimal, DeliveryCost, ParameterDirection.Input);
                    lDb.AddParameter("@Rate", DbType.Decimal, ForeignRate, ParameterDirection.Input);
                    lDb.ExecuteNonQuery();
                }
                OrderNumber = lNumber;
                return true;
            }
        }

        /// <summary>The lines of GRVs.</summary>
        public partial class GoodsReceivedDetails
        {
            /// <summary>Puts the lines given in place of those of their GRVs; false where a GRV has no header or a line no product.</summary>
            public static bool Save(List<DetailsStruct> pDetails)
            {
                if (pDetails == null || pDetails.Any(D => SdlCache.GetProduct(D.ProductID) == null || !exists("SdlGoodsReceivedHeader", D.OrderNumber)))
                {
                    return false;
                }
                foreach (string lOrder in pDetails.Select(D => D.OrderNumber).Distinct())
                {
                    PosDb.Execute("DELETE FROM SdlGoodsReceivedDetail WHERE OrderNumber = " + Utils.SQLString(lOrder, false));
                }
                foreach (DetailsStruct lLine in pDetails)
                {
                    PosDb.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, TotUnitsReceived, NumUnitsReturned, TaxPerc) VALUES (" + Utils.SQLString(lLine.OrderNumber, false) +
                                  ", " + lLine.ProductID + ", " + sql(lLine.UnitPrice) + ", " + sql(lLine.NumUnitsReceived) + ", " + sql(lLine.TotUnitsReceived > 0 ? lLine.TotUnitsReceived : lLine.NumUnitsReceived) +
                                  ", 0, " + sql(lLine.TaxPerc) + ")");
                }
                return true;
            }
        }

        /// <summary>The goods sent back to suppliers.</summary>
        public partial class GoodsReturnedDetails
        {
            /// <summary>
            /// Returns units of products received on GRVs: each return is recorded, counted on its GRV line and taken off the
            /// stock of its storage area (the GRV's where none is given). Nothing is returned where a product was not received
            /// on its GRV or more units go back than are left of it.
            /// </summary>
            public static bool Save(List<GoodsReturnDetailsStruct> pDetails, int pActiveUserID)
            {
                if (pDetails == null || pDetails.Count == 0)
                {
                    return false;
                }
                foreach (var lProduct in pDetails.GroupBy(R => new { R.OrderNumber, R.ProductID }))
                {
                    DataTable lLeft = SdlData.GetTable("SELECT SUM(NumUnitsReceived - ISNULL(NumUnitsReturned, 0)) AS UnitsLeft FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber = " +
                                                       Utils.SQLString(lProduct.Key.OrderNumber, false) + " AND ProductID = " + lProduct.Key.ProductID);
                    if (lProduct.Any(R => R.NumUnitsReturned <= 0) || lProduct.Sum(R => R.NumUnitsReturned) > SdlData.GetDecimal(lLeft.Rows[0], "UnitsLeft"))
                    {
                        return false;
                    }
                }
                foreach (GoodsReturnDetailsStruct lReturn in pDetails)
                {
                    string lOrder = Utils.SQLString(lReturn.OrderNumber, false);
                    int lAreaID = lReturn.StorageAreaID > 0 ? lReturn.StorageAreaID
                        : PosDb.Rows("SELECT StorageAreaID FROM SdlGoodsReceivedHeader WHERE OrderNumber = " + lOrder, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
                    PosDb.Execute("INSERT INTO SdlGoodsReturnedDetail (OrderNumber, ProductID, DateReturned, NumUnitsReturned, UnitPrice, TaxPerc, StorageAreaID) VALUES (" + lOrder + ", " + lReturn.ProductID +
                                  ", '" + (lReturn.DateReturned > DateTime.MinValue ? lReturn.DateReturned : DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") + "', " + sql(lReturn.NumUnitsReturned) + ", " +
                                  sql(lReturn.UnitPrice) + ", " + sql(lReturn.TaxPerc) + ", " + SdlBase.SdlDB.SQLSetIdStr(lAreaID) + ")");
                    PosDb.Execute("UPDATE SdlGoodsReceivedDetail SET NumUnitsReturned = ISNULL(NumUnitsReturned, 0) + " + sql(lReturn.NumUnitsReturned) + " WHERE GoodsReceivedDetailID = " +
                                  "(SELECT MIN(GoodsReceivedDetailID) FROM SdlGoodsReceivedDetail WHERE OrderNumber = " + lOrder + " AND ProductID = " + lReturn.ProductID + ")");
                    decimal lBalance = GoodsOnHand.GetUnitsAsDbBalance(SdlCache.GetProduct(lReturn.ProductID), lReturn.NumUnitsReturned);
                    SdhProduct.UpdateStockOnHand(lReturn.ProductID, lAreaID, -lBalance, -lBalance, false, pActiveUserID, lReturn.UnitPrice, lReturn.OrderNumber, "returned to the supplier");
                }
                return true;
            }
        }

        /// <summary>The products' cost prices (SdlProducts.CostPrice) become the unit prices they were received at.</summary>
        public static void UpdateGRVProductCostPrices(List<DetailsStruct> pDetails)
        {
            foreach (DetailsStruct lLine in pDetails ?? new List<DetailsStruct>())
            {
                PosDb.Execute("UPDATE SdlProducts SET CostPrice = " + sql(lLine.UnitPrice) + " WHERE ProductID = " + lLine.ProductID);
            }
        }

        internal static bool exists(string pTable, string pOrderNumber)
        {
            return Utils.CountRows(pTable, "WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)) > 0;
        }

        internal static string sql(decimal pValue)
        {
            return pValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
