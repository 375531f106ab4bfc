/*
 * Stores and reads purchase orders keyed by their order number. Save first renames the header and
 * its detail lines when the number changed, then updates the header if one has the number or
 * inserts it. The readers build on info, which gives an empty order (blank number, ids -1) where
 * no header matches; the copy and goods-received readers adjust that result. Supplier details and
 * the order list join the accounts table named by SdlCache.GetSharedTableName, so they read
 * accounts from wherever that cache points.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A purchase order to a supplier (SdlPurchaseOrderHeader): its number, the storage area it is for, its dates and the supplier's reference.</summary>
    public partial class SdlPurchaseOrderHeader
    {
        public string OrderNumber = "";
        /// <summary>
        /// Save refuses any value of 0 or less, so -1 marks an order not yet given a supplier.
        /// </summary>
        public int SupplierID = -1;
        public int StorageAreaID = -1;
        /// <summary>
        /// Left at DateTime.MinValue, Save stores the current time instead.
        /// </summary>
        public DateTime OrderDate;
        /// <summary>
        /// Left at DateTime.MinValue, Save stores NULL.
        /// </summary>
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
            // A null or empty pOldOrderNumber makes lOld equal lNumber, so no rename happens.
            string lOld = String.IsNullOrEmpty(pOldOrderNumber) ? lNumber : pOldOrderNumber.Trim();
            // The clash check runs only on a rename; saving under an unchanged number must pass
            // because that row is then updated. Example: renaming "PO1" to "PO2" while "PO2"
            // exists returns false with nothing changed.
            if (lNumber.Length == 0 || SupplierID <= 0 || (lOld != lNumber && GoodsReceived.exists("SdlPurchaseOrderHeader", lNumber)))
            {
                return false;
            }
            // The detail lines are renamed with the header so they stay linked, and both happen
            // before the existence check below so the renamed header is found and updated, not
            // inserted again. Where no header had the old number, both updates change nothing and
            // the order is inserted.
            if (lOld != lNumber)
            {
                PosDb.Execute("UPDATE SdlPurchaseOrderHeader SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
                PosDb.Execute("UPDATE SdlPurchaseOrderDetail SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
            }
            // The ids and flag are written into the SQL text; the dates and free text go in as
            // parameters.
            string lValues = "SupplierID = " + SupplierID + ", StorageAreaID = " + SdlBase.SdlDB.SQLSetIdStr(StorageAreaID) + ", OrderDate = @OrderDate, DeliveryDate = @DeliveryDate, SupplierRef = @SupplierRef, " +
                             "Comments = @Comments, UserID = " + SdlBase.SdlDB.SQLSetIdStr(UserID) + ", IsCancelled = " + DatabaseHandler.SQLBoolean(IsCancelled);
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // An insert sets only the number and then runs the same update, so both paths
                // share one column list.
                lDb.CreateCommand(GoodsReceived.exists("SdlPurchaseOrderHeader", lNumber) ? "UPDATE SdlPurchaseOrderHeader SET " + lValues + " WHERE OrderNumber = @Number"
                    : "INSERT INTO SdlPurchaseOrderHeader (OrderNumber) VALUES (@Number); UPDATE SdlPurchaseOrderHeader SET " + lValues + " WHERE OrderNumber = @Number", null);
                lDb.AddParameter("@Number", DbType.String, lNumber, ParameterDirection.Input);
                lDb.AddParameter("@OrderDate", DbType.DateTime, OrderDate > DateTime.MinValue ? OrderDate : DateTime.Now, ParameterDirection.Input);
                // The cast to object gives the conditional one type with DBNull.Value.
                lDb.AddParameter("@DeliveryDate", DbType.DateTime, DeliveryDate > DateTime.MinValue ? (object)DeliveryDate : DBNull.Value, ParameterDirection.Input);
                lDb.AddParameter("@SupplierRef", DbType.String, SupplierRef ?? "", ParameterDirection.Input);
                lDb.AddParameter("@Comments", DbType.String, Comments ?? "", ParameterDirection.Input);
                lDb.ExecuteNonQuery();
            }
            // The trimmed number is kept, so the caller sees the number actually stored.
            OrderNumber = lNumber;
            return true;
        }

        /// <summary>True where a purchase order has the number.</summary>
        public static bool IsInternalRefDupplicate(string pOrderNumber)
        {
            // The number is trimmed as Save trims it, so a padded number matches the stored one.
            return GoodsReceived.exists("SdlPurchaseOrderHeader", (pOrderNumber ?? "").Trim());
        }

        /// <summary>When the order was captured; DateTime.MinValue for an unknown order.</summary>
        public static DateTime GetOrderCaptureDate(string pOrderNumber)
        {
            DataTable lTable = SdlData.GetTable("SELECT OrderDate FROM SdlPurchaseOrderHeader WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false));
            return lTable.Rows.Count == 0 ? DateTime.MinValue : SdlData.GetDate(lTable.Rows[0], "OrderDate");
        }

        /// <summary>The order's supplier with its details; an empty one (SupplierID -1) for an unknown order.</summary>
        public static POSupplierDetails GetPOSupplierDetails(string pOrderNumber)
        {
            // The inner join means an order whose supplier has no account row also yields the
            // empty details below.
            DataTable lTable = SdlData.GetTable("SELECT A.* FROM SdlPurchaseOrderHeader H WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) " +
                                                "ON A.AccountID = H.SupplierID WHERE H.OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false));
            if (lTable.Rows.Count == 0)
            {
                return new POSupplierDetails() { SupplierID = -1, Name = "", AccountNumber = "", EmailAddress = "", TelNo = "", VATRegNumber = "", PostalAddress = "" };
            }
            DataRow lRow = lTable.Rows[0];
            // Blank address parts are dropped before joining. Example: "1 Main St", "", "", "0001"
            // gives "1 Main St, 0001".
            string[] lAddress = new[] { "AddressPostalAddress", "AddressPostalCity", "AddressPostalProv", "AddressPostalCode" }.Select(C => SdlData.GetString(lRow, C)).Where(A => A.Length > 0).ToArray();
            return new POSupplierDetails()
            {
                SupplierID = SdlData.GetInt(lRow, "AccountID"), Name = SdlData.GetString(lRow, "Name"), AccountNumber = SdlData.GetString(lRow, "AccountNumber"),
                EmailAddress = SdlData.GetString(lRow, "EmailAddress"), TelNo = SdlData.GetString(lRow, "TelNo"), VATRegNumber = SdlData.GetString(lRow, "VATRegNumber"), PostalAddress = String.Join(", ", lAddress)
            };
        }

        /// <summary>
        /// The order as stored; for a copy (pCopyOrder) without its number, supplier's reference and cancellation, ordered today. An empty
        /// one (no number) for an unknown order.
        /// </summary>
        public static PurchaseOrderInfo GetExistingPurchaseOrderInfo(string pOrderNo, bool pCopyOrder)
        {
            PurchaseOrderInfo lInfo = info(pOrderNo);
            // An empty order from an unknown number is returned unchanged, not turned into a copy.
            if (pCopyOrder && lInfo.OrderNumber.Length > 0)
            {
                // The copy keeps supplier, storage area and comments; clearing the number makes
                // Save treat it as a new order once a number is set.
                lInfo.OrderNumber = lInfo.SupplierRef = "";
                lInfo.OrderDate = DateTime.Today;
                lInfo.DeliveryDate = DateTime.MinValue;
                lInfo.IsCancelled = false;
            }
            return lInfo;
        }

        /// <summary>The order that goods are to be received on: as stored; an empty one (no number) where it is unknown or cancelled.</summary>
        public static PurchaseOrderInfo GetGRVPurchaseOrderInfo(string pOrderNo)
        {
            PurchaseOrderInfo lInfo = info(pOrderNo);
            // A cancelled order is swapped for the lookup of a blank number, so goods cannot be
            // received on it.
            return lInfo.IsCancelled ? info("") : lInfo;
        }

        /// <summary>True where another order of the same supplier holds the order's supplier reference.</summary>
        public static bool CountSupplierRef(string pCurrentPurchaseOrder)
        {
            PurchaseOrderInfo lInfo = info(pCurrentPurchaseOrder);
            // A blank reference never counts as a clash, so an unknown order (blank reference)
            // gives false. The order is excluded by its own number so it does not clash with
            // itself.
            return lInfo.SupplierRef.Length > 0 && Utils.CountRows("SdlPurchaseOrderHeader", "WHERE SupplierID = " + lInfo.SupplierID + " AND SupplierRef = " + Utils.SQLString(lInfo.SupplierRef, false) +
                                                                   " AND OrderNumber <> " + Utils.SQLString(lInfo.OrderNumber, false)) > 0;
        }

        /// <summary>The order takes pNewOrderNumber as the supplier's reference; false for an unknown order.</summary>
        public static bool UpdateSupplierRef(string pOrderNumber, string pNewOrderNumber)
        {
            // The new reference is trimmed; the result is false only where no header has
            // pOrderNumber.
            return PosDb.Execute("UPDATE SdlPurchaseOrderHeader SET SupplierRef = " + Utils.SQLString((pNewOrderNumber ?? "").Trim(), false) + " WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)) > 0;
        }

        /// <summary>The orders of the supplier (all for 0 or less), the cancelled ones where pCancelled else the others, newest first, with their totals excl. tax.</summary>
        public static List<PurchaseOrdersStruct> GetPurchaseOrderList(int pSupplierID, bool pCancelled)
        {
            // Total multiplies units by unit price over the order's detail lines; Received counts
            // goods-received headers for the order. The left join keeps orders whose supplier has
            // no account row, with a blank name.
            string lSQL = "SELECT H.OrderNumber, H.SupplierID, A.Name, H.OrderDate, H.DeliveryDate, H.SupplierRef, H.IsCancelled, " +
                          "(SELECT SUM(D.NumUnits * D.UnitPrice) FROM SdlPurchaseOrderDetail D WITH (NOLOCK) WHERE D.OrderNumber = H.OrderNumber) AS Total, " +
                          "(SELECT COUNT(*) FROM SdlGoodsReceivedHeader G WITH (NOLOCK) WHERE G.OrderNumber = H.OrderNumber) AS Received FROM SdlPurchaseOrderHeader H WITH (NOLOCK) LEFT JOIN " +
                          SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = H.SupplierID WHERE H.IsCancelled = " + DatabaseHandler.SQLBoolean(pCancelled) +
                          (pSupplierID > 0 ? " AND H.SupplierID = " + pSupplierID : "") + " ORDER BY H.OrderDate DESC, H.OrderNumber";
            // Math.Round on a decimal rounds midpoints to even, so a total of 10.005 shows as
            // 10.00 and 10.015 as 10.02.
            return SdlData.GetTable(lSQL).Rows.Cast<DataRow>().Select(R => new PurchaseOrdersStruct()
            {
                OrderNumber = SdlData.GetString(R, "OrderNumber"), SupplierID = SdlData.GetInt(R, "SupplierID"), SupplierName = SdlData.GetString(R, "Name"), OrderDate = SdlData.GetDate(R, "OrderDate"),
                DeliveryDate = SdlData.GetDate(R, "DeliveryDate"), SupplierRef = SdlData.GetString(R, "SupplierRef"), IsCancelled = SdlData.GetBool(R, "IsCancelled"),
                Total = Math.Round(SdlData.GetDecimal(R, "Total"), 2), IsReceived = SdlData.GetInt(R, "Received") > 0
            }).ToList();
        }

        /// <summary>
        /// Reads one order by number for the public readers; the left joins let an order with a
        /// missing supplier or storage area still load, with blank names.
        /// </summary>
        static PurchaseOrderInfo info(string pOrderNumber)
        {
            DataTable lTable = SdlData.GetTable("SELECT H.*, A.Name AS SupplierName, S.Name AS AreaName FROM SdlPurchaseOrderHeader H WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") +
                                                " A WITH (NOLOCK) ON A.AccountID = H.SupplierID LEFT JOIN SdlStorageAreas S WITH (NOLOCK) ON S.AreaID = H.StorageAreaID WHERE H.OrderNumber = " +
                                                Utils.SQLString(pOrderNumber ?? "", false));
            if (lTable.Rows.Count == 0)
            {
                // OrderDate and DeliveryDate are left at DateTime.MinValue, and a blank
                // OrderNumber is what callers test to detect this case.
                return new PurchaseOrderInfo() { OrderNumber = "", SupplierID = -1, SupplierName = "", StorageAreaID = -1, StorageAreaName = "", SupplierRef = "", Comments = "" };
            }
            DataRow lRow = lTable.Rows[0];
            return new PurchaseOrderInfo()
            {
                OrderNumber = SdlData.GetString(lRow, "OrderNumber"), SupplierID = SdlData.GetInt(lRow, "SupplierID"), SupplierName = SdlData.GetString(lRow, "SupplierName"),
                StorageAreaID = SdlData.GetInt(lRow, "StorageAreaID"), StorageAreaName = SdlData.GetString(lRow, "AreaName"), OrderDate = SdlData.GetDate(lRow, "OrderDate"),
                DeliveryDate = SdlData.GetDate(lRow, "DeliveryDate"), SupplierRef = SdlData.GetString(lRow, "SupplierRef"), Comments = SdlData.GetString(lRow, "Comments"), IsCancelled = SdlData.GetBool(lRow, "IsCancelled")
            };
        }
    }
}
