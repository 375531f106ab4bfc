using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>A purchase order to a supplier (SdlPurchaseOrderHeader): its number, the storage area it is for, its dates and the supplier's reference.</summary>
    public partial class SdlPurchaseOrderHeader
    {
        public string OrderNumber = "";
        public int SupplierID = -1;
        public int StorageAreaID = -1;
        public DateTime OrderDate;
        public DateTime DeliveryDate;
        public string SupplierRef = "";
        public string Comments = "";
        public int UserID = -1;
        public bool IsCancelled;

        /// <summary>
        /// Stores the order under its number; where pOldOrderNumber names it otherwise the order and its lines are renamed
        /// first. False without an order number or supplier, or where another order has the number.
        /// </summary>
        public bool Save(string pOldOrderNumber)
        {
            string lNumber = (OrderNumber ?? "").Trim();
            string lOld = String.IsNullOrEmpty(pOldOrderNumber) ? lNumber : pOldOrderNumber.Trim();
            if (lNumber.Length == 0 || SupplierID <= 0 || (lOld != lNumber && GoodsReceived.exists("SdlPurchaseOrderHeader", lNumber)))
            {
                return false;
            }
            if (lOld != lNumber)
            {
                PosDb.Execute("UPDATE SdlPurchaseOrderHeader SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
                PosDb.Execute("UPDATE SdlPurchaseOrderDetail SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
            }
            string lValues = "SupplierID = " + SupplierID + ", StorageAreaID = " + SdlBase.SdlDB.SQLSetIdStr(StorageAreaID) + ", OrderDate = @OrderDate, DeliveryDate = @DeliveryDate, SupplierRef = @SupplierRef, " +
                             "Comments = @Comments, UserID = " + SdlBase.SdlDB.SQLSetIdStr(UserID) + ", IsCancelled = " + DatabaseHandler.SQLBoolean(IsCancelled);
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(GoodsReceived.exists("SdlPurchaseOrderHeader", lNumber) ? "UPDATE SdlPurchaseOrderHeader SET " + lValues + " WHERE OrderNumber = @Number"
                    : "INSERT INTO SdlPurchaseOrderHeader (OrderNumber) VALUES (@Number); UPDATE SdlPurchaseOrderHeader SET " + lValues + " WHERE OrderNumber = @Number", null);
                lDb.AddParameter("@Number", DbType.String, lNumber, ParameterDirection.Input);
                lDb.AddParameter("@OrderDate", DbType.DateTime, OrderDate > DateTime.MinValue ? OrderDate : DateTime.Now, ParameterDirection.Input);
                lDb.AddParameter("@DeliveryDate", DbType.DateTime, DeliveryDate > DateTime.MinValue ? (object)DeliveryDate : DBNull.Value, ParameterDirection.Input);
                lDb.AddParameter("@SupplierRef", DbType.String, SupplierRef ?? "", ParameterDirection.Input);
                lDb.AddParameter("@Comments", DbType.String, Comments ?? "", ParameterDirection.Input);
                lDb.ExecuteNonQuery();
            }
            OrderNumber = lNumber;
            return true;
        }
    }
}
