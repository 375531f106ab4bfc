/*
 * Stores file attachments and records stock take counts through SQL commands run on a database
 * handler. SdlAttachment.Save checks its input, then either updates an existing row by
 * AttachmentID or inserts a new one, with one parameter-binding delegate shared by both paths.
 * StockTakeSchedule records counted units per product and storage area by trying an update first
 * and inserting a line only when none matched. It can also drop a product from a take, and it
 * closes a take by costing variances before stamping the schedule. Counts should be recorded
 * before closing, since variance is costed from UnitsRecorded at that moment.
 */
using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>Files sent to the server.</summary>
    public partial class SdlAttachment
    {
        /// <summary>A file posted by the client: its name and bytes.</summary>
        public class PostedFile
        {
            public string FileName = "";
            public byte[] Data = new byte[0];
        }

        /// <summary>
        /// Non-positive IDs mean "not set": an AttachmentID of 0 or less makes Save insert, and a
        /// link needs at least one positive ID.
        /// </summary>
        public int AttachmentID = -1;
        public int ReservationID = -1;
        public int ContactID = -1;
        public int AccountID = -1;
        public string FileName = "";
        public string Description = "";
        public byte[] FileData = new byte[0];
        public int UserID = -1;

        /// <summary>
        /// Stores a file attached to a reservation, contact or account (SdAttachments; a new one gets its ID); false without
        /// a file name, its bytes, or what it is attached to.
        /// </summary>
        public static bool Save(SdlAttachment pAttachment)
        {
            // A file needs a name, at least one byte and at least one positive link; for example
            // ContactID 7 passes with ReservationID and AccountID both -1.
            if (pAttachment == null || String.IsNullOrEmpty(pAttachment.FileName) || pAttachment.FileData == null || pAttachment.FileData.Length == 0 ||
                (pAttachment.ReservationID <= 0 && pAttachment.ContactID <= 0 && pAttachment.AccountID <= 0))
            {
                return false;
            }
            // Binds the three values sent as parameters; it is called directly on the update path
            // and handed to InsertIdentity on the insert path.
            Action<IDatabase> lParameters = D =>
            {
                D.AddParameter("@FileName", DbType.String, pAttachment.FileName, ParameterDirection.Input);
                D.AddParameter("@Description", DbType.String, pAttachment.Description ?? "", ParameterDirection.Input);
                D.AddParameter("@FileData", DbType.Binary, pAttachment.FileData, ParameterDirection.Input);
            };
            // Only the insert uses these IDs; an update leaves the links and UserID as they are.
            string lIDs = SdlBase.SdlDB.SQLSetIdStr(pAttachment.ReservationID) + ", " + SdlBase.SdlDB.SQLSetIdStr(pAttachment.ContactID) + ", " + SdlBase.SdlDB.SQLSetIdStr(pAttachment.AccountID) + ", " + SdlBase.SdlDB.SQLSetIdStr(pAttachment.UserID);
            if (pAttachment.AttachmentID > 0)
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // True only when exactly one row changed, so an unknown AttachmentID returns
                    // false and does not fall back to an insert.
                    lDb.CreateCommand("UPDATE SdAttachments SET FileName = @FileName, Description = @Description, FileData = @FileData WHERE AttachmentID = " + pAttachment.AttachmentID, null);
                    lParameters(lDb);
                    return lDb.ExecuteNonQuery() == 1;
                }
            }
            // The new identity is written back onto the passed object, and success is a positive
            // ID.
            pAttachment.AttachmentID = PosDb.InsertIdentity("INSERT INTO SdAttachments (ReservationID, ContactID, AccountID, UserID, FileName, Description, FileData, DateCreated) VALUES (" + lIDs +
                                                            ", @FileName, @Description, @FileData, GETDATE())", lParameters);
            return pAttachment.AttachmentID > 0;
        }
    }

    /// <summary>A stock take (SdlStockSchedule) and its counted lines (SdlStockTake).</summary>
    public partial class StockTakeSchedule
    {
        /// <summary>Records the units counted of a product in a storage area (the line is added where the list lacks it).</summary>
        public static bool SaveStockTakeRecording(int pScheduleID, int pProductID, int pUserID, DateTime pDate, decimal pUnits, int pStorageAreaID)
        {
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // A storage area of 0 or less matches the line that has no area.
                    string lArea = pStorageAreaID > 0 ? "StorageAreaID = " + pStorageAreaID : "StorageAreaID IS NULL";
                    lDb.CreateCommand("UPDATE SdlStockTake SET UnitsRecorded = @Units, StockTakeDateTime = @Date WHERE ScheduleID = " + pScheduleID + " AND ProductID = " + pProductID + " AND " + lArea, null);
                    lDb.AddParameter("@Units", DbType.Decimal, pUnits, ParameterDirection.Input);
                    lDb.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                    // Any matched row counts as success, so every matching line for the product
                    // and area gets the new count.
                    if (lDb.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                    // No line matched, so one is added with ProductTypeID and SubCategoryID from
                    // SdlCache; a product missing from the cache gives -1 for the sub-category.
                    // This is a new command, so both parameters are bound again.
                    lDb.CreateCommand("INSERT INTO SdlStockTake (ScheduleID, ProductID, ProductTypeID, SubCategoryID, StorageAreaID, StockTakeDateTime, UnitsRecorded) VALUES (" +
                                      pScheduleID + ", " + pProductID + ", " + SdlBase.SdlDB.SQLSetIdStr(SdlCache.GetProductTypeID(pProductID)) + ", " +
                                      SdlBase.SdlDB.SQLSetIdStr(SdlCache.GetProduct(pProductID) == null ? -1 : SdlCache.GetProduct(pProductID).SubCategoryID) + ", " +
                                      SdlBase.SdlDB.SQLSetIdStr(pStorageAreaID) + ", @Date, @Units)", null);
                    lDb.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                    lDb.AddParameter("@Units", DbType.Decimal, pUnits, ParameterDirection.Input);
                    return lDb.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the caller still sees the failure.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>Takes a product off the stock take's list.</summary>
        public static bool RemoveProductFromStockList(int pScheduleID, int pProductID)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // Deletes every line of the product in this take, across all storage areas.
                lDb.CreateCommand("DELETE FROM SdlStockTake WHERE ScheduleID = " + pScheduleID + " AND ProductID = " + pProductID, null);
                return lDb.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>Closes a stock take: each line's variance is costed and the take is stamped as taken; false where it was taken already.</summary>
        public static bool CompleteStockTake(int pScheduleID, int pUserID)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // Variance cost is (recorded - available) * cost: 8 counted against 10 available
                // at 2.50 gives -5.00. This step runs even on a take already closed, so a repeat
                // call re-costs the lines and still returns false.
                lDb.CreateCommand("UPDATE SdlStockTake SET VarianceCost = (UnitsRecorded - BalanceAvailable) * CostPrice WHERE ScheduleID = " + pScheduleID, null);
                lDb.ExecuteNonQuery();
                // The IS NULL guard stamps a take once, and the result tells whether this call did
                // it.
                lDb.CreateCommand("UPDATE SdlStockSchedule SET StockTakenDateTime = GETDATE() WHERE ScheduleID = " + pScheduleID + " AND StockTakenDateTime IS NULL", null);
                return lDb.ExecuteNonQuery() > 0;
            }
        }
    }
}
