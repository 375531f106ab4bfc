/*
 * Static operations over point-of-sale tabs (tables) and their transactions: loading open or
 * closed tabs, creating, closing, renaming, changing staff or covers, splitting, combining and
 * re-instating them, plus checks that decide whether an action may go ahead. Most methods open
 * their own handler with DatabaseHandler.GetDatabaseHandler(""), run one statement against
 * SdPosTabs or SdTransactions, and dispose the handler before returning. A failure is rethrown as
 * a new Exception with a short message, with the original kept as InnerException. Successful
 * changes are recorded through ActivityLog.AddPosActivity with the tab ID and the acting user. The
 * nested structs carry inputs and results between callers and these methods, and the class keeps
 * no state of its own apart from writing SdlCache.PredefinedTables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using static StandalonePOS.Structs;
using StandalonePOS.RemoteReservations;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace StandalonePOS
{
    /// <summary>
    /// Every method is static and every nested struct is a plain data carrier, so callers never
    /// create an instance.
    /// </summary>
    public class Tables
    {
        //------------------------------------------------------------------------------------------------
        public struct CreateTableStruct
        {
            /// <summary>
            /// The tab passed to CreateTable. After a successful save its PosTabID holds the new
            /// ID; otherwise it stays at -1.
            /// </summary>
            public SdhPosTab Table;
            /// <summary>
            /// True only when the name check passed and Save reported success.
            /// </summary>
            public bool Response;
            /// <summary>
            /// Empty on success; otherwise a message explaining why the tab was not created.
            /// </summary>
            public string ResponseMsg;
        }

        //------------------------------------------------------------------------------------------------
        public struct SplitTableStruct
        {
            /// <summary>
            /// Transactions currently on the source tab. SplitPosTable walks these one by one and
            /// matches each to FromTrans and ToTrans by TransactionID.
            /// </summary>
            public List<SdhTransaction> TransList; 
            /// <summary>
            /// Quantity and amount that remain on the source tab for each transaction, keyed by
            /// TransactionID.
            /// </summary>
            public List<SplitTableTransStruct> FromTrans;
            /// <summary>
            /// Lines moving to the new tab. An entry with a positive TransactionID also queues that
            /// transaction ID for transfer, and its SplitQty sets the quantity of the copied line.
            /// </summary>
            public List<SplitTableTransStruct> ToTrans;
            /// <summary>
            /// Name given to the tab that createSplitTable creates.
            /// </summary>
            public string NewName;
            public int NewCovers;

            /// <summary>
            /// Becomes the owner of the new tab and is the user recorded on every edit, save and
            /// transfer in the split.
            /// </summary>
            public int ActiveUserID;
            /// <summary>
            /// Passed only to SdhTransaction.TransferPOSTrans.
            /// </summary>
            public int SuperVisorUserID;
        }

        /// <summary>
        /// One line of a split. When FirstOrDefault finds no matching entry it returns a default
        /// instance with TransactionID 0, and SplitPosTable treats that as absent.
        /// </summary>
        public struct SplitTableTransStruct
        {
            public int TransactionID;
            public int ProductID;
            public int ModifierTransactionID;
            public string Comments;
            /// <summary>
            /// Quantity left on the source tab. It is converted to short, so values above 32767
            /// throw OverflowException.
            /// </summary>
            public int Quantity;
            public decimal UnitPrice;
            /// <summary>
            /// Used for the line total only when the source transaction's AmountInclLevies is zero
            /// or less.
            /// </summary>
            public decimal Amount;
            /// <summary>
            /// Quantity for the copy placed on the new tab. It is narrowed to short in the same way
            /// as Quantity.
            /// </summary>
            public int SplitQty;
        }

        //------------------------------------------------------------------------------------------------
        public struct CombineTableListStruct
        {
            public int PosTabID;
            /// <summary>
            /// The tab name. When GetCombineTableList lists every user's tabs, the owner's first
            /// and last name are appended in brackets.
            /// </summary>
            public string Name;
            public int UserID;
        }

        //------------------------------------------------------------------------------------------------
        public struct TableExistStruct
        {
            /// <summary>
            /// Mirrors the parameters of TableNameExists: the name to look for, whether matching is
            /// limited to the active user, and that user.
            /// </summary>
            public string TableName;
            public bool PermitDuplicates;
            public int ActiveUserID;
        }

        #region Create

        //-------------------------------------------------------------------------------
        public static List<SdhPosTab> LoadAll(int pActiveUserID)
        {
            List<SdhPosTab> iRetStruct = new List<SdhPosTab>();
            try
            {
                // Users who are neither POS admins nor allowed SeeOtherUsersTab are limited to
                // their own tabs; -1 removes the user filter.
                int lFilterUserID = (Users.IsPosAdmin(pActiveUserID) == false && SdlCache.UserMayExecute(pActiveUserID, (int)PrivLevelsEnum.SeeOtherUsersTab) == false ? pActiveUserID : -1);
                // The date window runs from today's midnight to the next midnight, so it covers
                // the whole current day.
                iRetStruct = SdhPosTab.LoadPosTabs(false, false, DateTime.Now.Date, DateTime.Now.Date.AddDays(1), lFilterUserID);

                // Tabs owned by someone other than the caller get " (owner display name)"
                // appended. The Contains test stops the suffix being added twice when the loaded
                // name already carries it.
                foreach (SdhPosTab t in iRetStruct)
                    if (pActiveUserID != t.UserID && !t.Name.Contains(" (" + t.UserDisplayName + ")"))
                        t.Name += " (" + t.UserDisplayName + ")";
            }
            catch (Exception st)
            {
                // The original exception is kept as InnerException. The same wrapping pattern is
                // used throughout the class.
                throw new Exception("Could not Load Table Info", st);
            }

            return iRetStruct;
        }
        
        //-------------------------------------------------------------------------------
        public static List<SdhPosTab> LoadOpenTablesForAllUsers()
        {
            try
            {
                // Same window and flags as LoadAll, but with no user filter and no owner-name
                // suffix.
                return SdhPosTab.LoadPosTabs(false, false, DateTime.Now.Date, DateTime.Now.Date.AddDays(1), -1);
            }
            catch (Exception st)
            {
                throw new Exception("Could not Load Table Info", st);
            }
        }

        //-------------------------------------------------------------------------------
        public static SdhPosTab Load(int pPosTabID)
        {
            // The object is created here and filled by its own Load. Only exceptions change the
            // outcome; nothing here checks whether a row was found.
            SdhPosTab iRetStruct = new SdhPosTab();
            try
            {
                iRetStruct.Load(pPosTabID);
            }
            catch (Exception st)
            {
                throw new Exception("Could not Load Table Info", st);
            }

            return iRetStruct;
        }

        //-------------------------------------------------------------------------------
        public static bool IsTableClosed(int pPosTabID)
        {
            // Starts as true, so an ID with no row in SdPosTabs is reported as closed.
            bool iRetStruct = true;
            try
            {
                string sql = "SELECT Closed FROM SdPosTabs WHERE PosTabID = " + pPosTabID;

                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    iDb.CreateCommand(sql, null);
                    using (DbDataReader lRdr = iDb.ExecuteReader())
                    {
                        if (lRdr.Read())
                            iRetStruct = iDb.SQLGetBoolean(lRdr, 0);
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not Check if Table is closed", st);
            }

            return iRetStruct;
        }

        //-------------------------------------------------------------------------------
        public static CreateTableStruct CreateTable(SdhPosTab pTable, bool pPermitDuplicates, int pActiveUserID)
        {
            CreateTableStruct iRetStruct = new CreateTableStruct();

            iRetStruct.Table = pTable;
            iRetStruct.Response = true;
            iRetStruct.ResponseMsg = "";
            // The ID is reset to -1 before anything else. A caller that sees -1 afterwards knows
            // no row was created.
            pTable.PosTabID = -1;

            // The duplicate check sits outside the try block. Its exception, already wrapped by
            // TableNameExists, propagates without the "Could not Create" wrapper, and a duplicate
            // returns Response false without saving.
            if (TableNameExists(iRetStruct.Table.Name, pPermitDuplicates, pActiveUserID))
            {
                iRetStruct.Response = false;
                iRetStruct.ResponseMsg = "Tab/Table already exists! \n Please choose a different table name and try again.";
            }

            try
            {
                if (iRetStruct.Response)
                {
                    // Save returns a list: element 0 is the success flag and element 1 is the new
                    // ID. Both are cast directly.
                    List<object> lRetInfo = pTable.Save();
                    if ((bool)lRetInfo[0])
                    {
                        iRetStruct.Response = true;
                        pTable.PosTabID = (int)lRetInfo[1];
                        iRetStruct.Table = pTable;
                        // Logged against the tab's owner (pTable.UserID), not a separately
                        // supplied active user.
                        ActivityLog.AddPosActivity(" - Created", pTable.PosTabID, pTable.UserID);
                    }
                    else
                    {
                        iRetStruct.Response = false;
                        iRetStruct.ResponseMsg = "Error creating new table!";
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not Create POS Table", st);
            }

            return iRetStruct;
        }

        #endregion

        #region Close

        //-------------------------------------------------------------------------------
        public static bool CloseTable(SdhPosTab pTable, int pActiveUserID, string pActivityStr)
        {
            bool rRetVal = false;

            try
            {
                // Writes the tab's current field values before closing. The Save result is not
                // inspected, so the close is attempted either way.
                pTable.Save();
                rRetVal = SdhPosTab.CloseTable(pTable.PosTabID, pActiveUserID, false);

                // Only after a successful close are the tab's live transactions stamped with the
                // closing user. Lines with Cancel_TransactionID set are left alone.
                if (rRetVal)
                {
                    using (IDatabase db = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        const string sql = "UPDATE SdTransactions SET Originator_UserID=@Originator_UserID "
                                         + "WHERE PosTabID=@PosTabID AND Cancel_TransactionID IS NULL ";

                        db.CreateCommand(sql, null);
                        db.SetCommandTimeout(0);
                        db.AddParameter("@Originator_UserID", DbType.Int32, pActiveUserID);
                        db.AddParameter("@PosTabID", DbType.Int32, pTable.PosTabID);

                        db.ExecuteNonQuery();
                    }
                    // pActivityStr is logged exactly as supplied by the caller.
                    ActivityLog.AddPosActivity(pActivityStr, pTable.PosTabID, pActiveUserID);
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not Close POS Table", st);
            }

            return rRetVal;
        }

        #endregion

        //-------------------------------------------------------------------------------
        public static string GetTableName(bool pIncludeHeader, bool pIncludeCovers = false, int pPosTabID = -1, SdhPosTab pPosTab = null)
        {
            // Stays empty unless pPosTabID is positive. The ID gates both branches, so a supplied
            // pPosTab with an ID of -1 still yields "".
            string rRetStr = "";
            try
            {
                if (pPosTabID > 0)
                {
                    // Without a preloaded tab, Name and Covers are read from SdPosTabs. With one,
                    // its in-memory fields are used and no query runs.
                    if (pPosTab == null)
                    {
                        string sql = "SELECT Name, Covers FROM SdPosTabs WHERE PosTabID = " + pPosTabID;
                        using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                        {
                            iDb.CreateCommand(sql, null);
                            using (DbDataReader lRdr = iDb.ExecuteReader())
                            {
                                if (lRdr.Read())
                                {
                                    if (pIncludeHeader)
                                        rRetStr += "Table : ";
                                    // With header and covers, a tab named "Bar" with 4 covers
                                    // gives "Table : Bar   Covers : 4". If no row matches, the
                                    // result stays empty.
                                    rRetStr += iDb.SQLGetString(lRdr, 0);
                                    if (pIncludeCovers)
                                        rRetStr += "   Covers : " + iDb.SQLGetString(lRdr, 1);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (pIncludeHeader)
                            rRetStr += "Table : ";
                        rRetStr += pPosTab.Name;
                        if (pIncludeCovers)
                            rRetStr += "   Covers : " + pPosTab.Covers;
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not get table name", st);
            }

            return rRetStr;
        }

        //-------------------------------------------------------------------------------
        public static bool ChangeStaff(SdhPosTab pPosTab, string pActivity, int pActiveUserID)
        {
            // A null tab returns false without touching the database.
            if (pPosTab == null)
                return false;

            try
            {
                // Saving persists the tab's new UserID. Only when Save's flag is true is the
                // activity logged and every uncancelled transaction on the tab reassigned to that
                // same UserID.
                bool lRes = Convert.ToBoolean(pPosTab.Save()[0]);
                if (lRes)
                {
                    ActivityLog.AddPosActivity(pActivity, pPosTab.PosTabID, pActiveUserID);
                    using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        const string sql = "UPDATE SdTransactions SET UserID=@UserID WHERE PosTabID=@PosTabID AND Cancel_TransactionID IS NULL";
                        iDb.CreateCommand(sql, null);
                        iDb.AddParameter("@UserID", DbType.Int32, pPosTab.UserID);
                        iDb.AddParameter("@PosTabID", DbType.Int32, pPosTab.PosTabID);
                        iDb.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not Change Table Staff", st);
            }

            // Reached whether or not Save succeeded, so only a null tab yields false.
            return true;
        }

        //-------------------------------------------------------------------------------
        public static bool UserOpenTableExists(int pUserID)
        {
            // Non-positive user IDs return false without a query.
            if (pUserID <= 0)
                return false;

            try
            {
                // Counts the user's open tabs; any count above zero means true.
                int cnt = Utils.CountRows("SdPosTabs", "WHERE UserID=" + pUserID + " AND Closed=" + DatabaseHandler.SQLBoolean(false));
                if (cnt > 0)
                    return true;
            }
            catch (Exception st)
            {
                throw new Exception("Could not Count user open tables", st);
            }

            return false;
        }

        //-------------------------------------------------------------------------------
        public static bool ChangeCovers(int pPosTabID, int pCovers, int pActiveUserID)
        {
            bool res = false;
            string sql = string.Empty;

            try
            {
                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    sql = "UPDATE SdPosTabs SET Covers=" + pCovers + " WHERE PosTabID=" + pPosTabID;
                    iDb.CreateCommand(sql, null);
                    // The assignment inside the condition stores whether at least one row changed.
                    // An unknown PosTabID therefore returns false with no log entry.
                    if (res = iDb.ExecuteNonQuery() > 0)
                    {
                        ActivityLog.AddPosActivity(" - Change Covers", pPosTabID, pActiveUserID);
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not Change Table Covers", st);
            }

            return res;
        }

        //-------------------------------------------------------------------------------
        public static bool SplitPosTable(SplitTableStruct pSplitStruct)
        {
            try
            {
                var transferTranIds = new List<int>();
                // The new tab is created before any transaction is touched. A non-positive ID
                // aborts with false, and no line is changed.
                int posTabID = createSplitTable(pSplitStruct);
                
                if (posTabID > 0)
                {
                    foreach (SdhTransaction T in pSplitStruct.TransList)
                    {
                        // A missing entry comes back as a default struct with TransactionID 0,
                        // which the tests below treat as absent.
                        SplitTableTransStruct From = pSplitStruct.FromTrans.FirstOrDefault(F => F.TransactionID == T.TransactionID);
                        SplitTableTransStruct To = pSplitStruct.ToTrans.FirstOrDefault(F => F.TransactionID == T.TransactionID);

                        // A line listed in FromTrans but not in ToTrans stays entirely on the
                        // source tab.
                        if (From.TransactionID > 0 && To.TransactionID <= 0)
                        {
                            continue;       // no change
                        }

                        //FROM - existing tab
                        if (From.TransactionID > 0)
                        {
                            // The narrowing conversion throws for quantities outside the short
                            // range. That exception is caught and rewrapped at the end of the
                            // method.
                            short fromQty = Convert.ToInt16(From.Quantity);
                            // Unit price including levies is derived from the source line, e.g.
                            // AmountInclLevies 90 over Quantity 3 gives 30. T.Quantity must be
                            // non-zero whenever AmountInclLevies is positive, because decimal
                            // division by zero throws.
                            decimal unitPriceInclTax = (T.AmountInclLevies > 0 ? (T.AmountInclLevies/T.Quantity) : 0);

                            //reduce quantities on existing tab
                            SdhTransaction FromTrans = T;
                            FromTrans.Quantity = fromQty;
                            // With unit price 30 and fromQty 2, the source line becomes 60. When
                            // no unit price could be derived, the caller's From.Amount is used
                            // instead, and tax is recomputed from the new amount and Tax1ID.
                            FromTrans.Amount = (unitPriceInclTax > 0 ? unitPriceInclTax * fromQty : Convert.ToDecimal(From.Amount));
                            FromTrans.Tax1 = SdlCache.CalculateTax(FromTrans.Amount, FromTrans.Tax1ID);
                            // The copy on the new tab is made only after the source line is edited
                            // successfully. A failed edit leaves this item's split quantity
                            // unmoved, and the loop carries on.
                            if (FromTrans.EditTransaction("Split Table", pSplitStruct.ActiveUserID, false, -1))
                            {
                                //create new transaction on new tab
                                SdhTransaction ToTrans = T;
                                // Like the source quantity, SplitQty is narrowed to short.
                                short toQty = Convert.ToInt16(To.SplitQty);

                                ToTrans.TransactionID = -1; //create new transaction
                                ToTrans.Quantity = toQty;
                                // The copy is placed on the new tab and priced as unit price ×
                                // SplitQty, e.g. 30 × 1 = 30. It falls back to To.Amount when no
                                // unit price exists.
                                ToTrans.PosTabID = posTabID;
                                ToTrans.Amount = (unitPriceInclTax > 0 ? unitPriceInclTax * toQty : Convert.ToDecimal(To.Amount));
                                ToTrans.AmountInclLevies = 0;
                                ToTrans.Tax1 = SdlCache.CalculateTax(ToTrans.Amount, ToTrans.Tax1ID);

                                // ToTrans is passed by ref so SaveNewTransaction can write back
                                // into the caller's variable.
                                Transactions.SaveNewTransaction(ref ToTrans, -1, -1, ToTrans.ProductID, -1, true, pSplitStruct.ActiveUserID);
                            }
                        }

                        // A positive To.TransactionID queues the whole original transaction for
                        // transfer to the new tab.
                        if (To.TransactionID > 0)
                        {
                            transferTranIds.Add(Convert.ToInt32(To.TransactionID));
                        }

                        // This block runs inside the loop and transferTranIds is never cleared.
                        // Each later iteration therefore resends every ID gathered so far along
                        // with any new one.
                        if (transferTranIds.Count > 0)
                        {
                            SdhTransaction.TransferPOSTrans(transferTranIds, posTabID, pSplitStruct.ActiveUserID, pSplitStruct.SuperVisorUserID);

                            // Modifier lines are the TransList entries whose
                            // Modifier_TransactionID is one of the transferred IDs. They are moved
                            // to the same tab as the lines they point at.
                            var modifierTransactionIDs = (from a in pSplitStruct.TransList
                                                          where transferTranIds.Contains(a.Modifier_TransactionID)
                                                          select a.TransactionID).ToList();

                            if (modifierTransactionIDs.Count > 0)
                            {
                                SdhTransaction.TransferPOSTrans(modifierTransactionIDs, posTabID, pSplitStruct.ActiveUserID, pSplitStruct.SuperVisorUserID);
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not split pos table", ex);
            }

            // Reached once the loop ends. Individual edit or save failures inside the loop do not
            // change this result.
            return true;
        }

        /// <summary>
        /// Builds and saves a new tab owned by the active user with no contact, account or rooms.
        /// It returns the PosTabID that Save leaves on the object, and SplitPosTable treats a
        /// non-positive value as failure.
        /// </summary>
        private static int createSplitTable(SplitTableStruct pSplitStruct)
        {
            var lNewPosTab = new SdhPosTab();
            lNewPosTab.Initialise();
            lNewPosTab.Name = pSplitStruct.NewName;
            lNewPosTab.Covers = pSplitStruct.NewCovers;
            lNewPosTab.UserID = pSplitStruct.ActiveUserID;
            lNewPosTab.ContactID = -1;
            lNewPosTab.AccountID = -1;
            lNewPosTab.Rooms = new List<int>();

            lNewPosTab.Save();

            return lNewPosTab.PosTabID;
        }

        //-------------------------------------------------------------------------------
        public static List<CombineTableListStruct> GetCombineTableList(int pPosTabID, int pUserID)
        {
            var lCTS = new List<CombineTableListStruct>();

            try
            {
                // Lists open tabs except pPosTabID itself, so a tab is never offered as a merge
                // target for itself.
                string sql = @"SELECT PosTabID, Name, UserID FROM SdPosTabs 
                                WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + @" 
                                  AND PosTabID<>" + pPosTabID;

                // A positive pUserID narrows the list to that user's tabs; otherwise every user's
                // open tabs are listed.
                if (pUserID > 0)
                    sql += "   AND UserID=" + pUserID;

                // The ORDER BY clause must stay last, after any optional user filter is appended.
                sql += " ORDER BY Name";

                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    iDb.CreateCommand(sql, null);
                    using (DbDataReader lRdr = iDb.ExecuteReader())
                    {
                        while (lRdr.Read())
                        {
                            var lTabInfo = new CombineTableListStruct
                                               {
                                                   PosTabID = iDb.SQLGetId(lRdr, 0),
                                                   UserID = iDb.SQLGetId(lRdr, 2)
                                               };

                            // When every user is listed, each name gets " (First Last)" from the
                            // owner's cached user record, e.g. "Bar" becomes "Bar (First Last)".
                            // The cache lookup is made once for each name part.
                            if (pUserID <= 0)
                                lTabInfo.Name = iDb.SQLGetString(lRdr, 1) + " (" + SdlCache.GetUserFromUserID(iDb.SQLGetId(lRdr, 2)).Firstname + " " + SdlCache.GetUserFromUserID(iDb.SQLGetId(lRdr, 2)).Lastname + ")";
                            else
                                lTabInfo.Name = iDb.SQLGetString(lRdr, 1);

                            lCTS.Add(lTabInfo);
                        }
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not get combine tables list", st);
            }

            return lCTS;
        }

        //-------------------------------------------------------------------------------
        public static bool CombineTables(int pOldTabID, int pNewTabID, string pTableName, int pActiveUserID)
        {
            try
            {
                // The merge itself is done by SdhTransaction.CombinePOSTables. The log entry is
                // written against pNewTabID and names the other tab by pTableName.
                bool rRetVal = SdhTransaction.CombinePOSTables(pOldTabID, pNewTabID, pActiveUserID);
                if (rRetVal)
                {
                    ActivityLog.AddPosActivity("Combined Table with - Table : " + pTableName, pNewTabID, pActiveUserID);
                    return true;
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not Combine Tables", st);
            }

            // Reached when CombinePOSTables returns false, so nothing is logged.
            return false;
        }

        //-------------------------------------------------------------------------------
        public static string CheckHeldByUserID(int pPosTabID, int pActiveUserID, string pTerminalNo)
        {
            // Returns the holder's name when the tab is held by another user, or by the same user
            // on a different terminal (compared after trimming). An empty string means no
            // conflicting hold.
            SdhPosTab lCurrTab = Load(pPosTabID);
            if (lCurrTab.HeldByUserID > 0)
            {
                // An empty or null OpenTerminalID never counts as a terminal conflict for the
                // holder.
                if (lCurrTab.HeldByUserID != pActiveUserID || ((lCurrTab.HeldByUserID == pActiveUserID) && !string.IsNullOrEmpty(lCurrTab.OpenTerminalID) && lCurrTab.OpenTerminalID.Trim() != pTerminalNo.Trim()))
                {
                    return SdlUsers.getUserFirstLastName(lCurrTab.HeldByUserID);
                }
            }
            return string.Empty;
        }

        //-------------------------------------------------------------------------------
        public static bool ChangeHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID)
        {
            // Non-positive tab or user IDs return false and start no thread.
            if (pPosTabID <= 0 || pActiveUserID <= 0)
                return false;

            // The hold is written on a background thread at below-normal priority. The method
            // returns true before UpdateHeldByUserID has run, and its outcome is not reported back
            // to the caller.
            var iUpdateInfo = new Thread(() => SdhPosTab.UpdateHeldByUserID(pPosTabID, pTakeHold, pActiveUserID))
                                  {
                                      IsBackground = true,
                                      Priority = ThreadPriority.BelowNormal
                                  };
            iUpdateInfo.Start();
            return true;
        }

        //-------------------------------------------------------------------------------
        public static List<SdhPosTab> LoadAllClosed(int pActiveUserID, ClosedSearchStruct pSearchInfo)
        {
            var lPTL = new List<SdhPosTab>();

            try
            {
                int lFilterUserID = (Users.IsPosAdmin(pActiveUserID) == false && SdlCache.UserMayExecute(pActiveUserID, (int)PrivLevelsEnum.SeeOtherUsersTab) == false ? pActiveUserID : -1);
                // Uses the same user filter as LoadAll. The range runs from StartDate's midnight
                // to the midnight after EndDate, so a start and end on the same day cover that
                // whole day. ByClosed is inverted before it is passed on.
                lPTL = SdhPosTab.LoadPosTabs(true, !pSearchInfo.ByClosed, pSearchInfo.StartDate.Date, pSearchInfo.EndDate.Date.AddDays(1), lFilterUserID);
            }
            catch (Exception st)
            {
                throw new Exception("Could not Load Closed Table Info", st);
            }

            return lPTL;
        }

        //-------------------------------------------------------------------------------
        public static bool TableNameExists(string pTableName, bool pPermitDuplicates, int pActiveUserID)
        {
            try
            {
                // Matches open tabs by exact name after doubling single quotes and trimming, e.g.
                // Chef's Table becomes Chef''s Table. With pPermitDuplicates the search covers
                // only the active user's tabs, so another user's tab of the same name does not
                // count.
                string iStr = "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) 
                            + " AND Name='" + pTableName.Replace("'", "''").Trim() + "'"
                            + (pPermitDuplicates ? " AND UserID=" + pActiveUserID : "");

                int rowsExist = Utils.CountRows("SdPosTabs", iStr);
                if (rowsExist > 0)
                    return true;
            }
            catch (Exception st)
            {
                throw new Exception("Could not check for duplicate table names", st);
            }

            return false;
        }

        //-------------------------------------------------------------------------------
        public static bool UpdateTableName(string pTableName, int pPOSTabID, int pActiveUserID)
        {
            string sql = string.Empty;
            bool res = false;

            try
            {
                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    sql = "UPDATE SdPosTabs SET Name=@Name WHERE PosTabID=" + pPOSTabID;
                    iDb.CreateCommand(sql, null);
                    // A null name is stored as an empty string; the name is passed as a parameter.
                    iDb.AddParameter("@Name", DbType.String, pTableName ?? string.Empty);
                    // The activity is logged, and true returned, only when a row was updated.
                    if (iDb.ExecuteNonQuery() > 0)
                    {
                        ActivityLog.AddPosActivity(" - Changed Table Name", pPOSTabID, pActiveUserID);
                        res = true;
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not update POS Table Name", st);
            }

            return res;
        }

        //-------------------------------------------------------------------------------
        public static decimal GetTabBalanceFromDatabase(int pPosTabID)
        {
            decimal iTabBalance = 0;
            try
            {
                if (pPosTabID > 0)
                {
                    // Sums the amounts of uncancelled lines not charged to a reservation or an
                    // account. Non-positive IDs return 0 without a query.
                    string sql = "SELECT SUM(Amount) FROM SdTransactions WHERE PosTabID=" + pPosTabID + " AND Cancel_TransactionID IS NULL " +
                        " AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
                    using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        iDb.CreateCommand(sql, null);
                        using (DbDataReader lReader = iDb.ExecuteReader())
                        {
                            // The aggregate yields a single row, so the loop reads one value.
                            while (lReader.Read())
                                iTabBalance = iDb.SQLGetDecimal(lReader, 0);
                        }
                    }
                }
            }
            catch (Exception lExc)
            {
                throw new Exception("Could not load the transactions", lExc);
            }

            return iTabBalance;
        }

        //-------------------------------------------------------------------------------
        public static bool MayReinstateTable(int pPosTabID)
        {
            // Re-instating is always refused while SdlCache.Interfaces.ESDActive is set.
            if (SdlCache.Interfaces.ESDActive)
                return false;

            // Otherwise it is allowed only if no uncancelled line has a MonthEndId, export ID or
            // SalesReconID set. A tab with no transactions may be re-instated.
            bool rRetVal = Utils.RowsExist("SdTransactions", "PosTabId", "WHERE PosTabId=" + pPosTabID + " AND Cancel_TransactionId IS NULL " +
                    "AND (MonthEndId IS NOT NULL OR Pastel_ExportId IS NOT NULL OR SalesReconID IS NOT NULL)");

            return !rRetVal;
        }

        //-------------------------------------------------------------------------------
        public static POSResponseStruct ReinstateClosedTable(int pPosTabID, int pActiveUserID)
        {
            // Starts as success. Each refusal below sets Result false with a message and returns
            // at once.
            var RetStruct = new POSResponseStruct { Result = true, ResponseMessage = "" };
            SdhPosTab pTable = new SdhPosTab();
            pTable.Load(pPosTabID);

            // Refuses when the active user already has an open tab of the same name. This is the
            // same test TableNameExists applies with duplicates permitted.
            if (Utils.CountRows("SdPosTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND UserID=" + pActiveUserID +
                                " AND Name='" + pTable.Name.Trim().Replace("'", "''") + "'") > 0)
            {
                RetStruct.ResponseMessage = "Tab/Table already exists !";
                RetStruct.Result = false;
                return RetStruct;
            }

            // When remote reservations are active, one system type refuses outright. For the
            // other, ReverseBatch must succeed on the tab, passed by ref, before continuing.
            IRemoteReservations iRemoteRes = RemoteReservationsWrapper.GetRemoteReservations();
            if (iRemoteRes.IsActive())
            {
                if (iRemoteRes.SystemType == RemoteResTypeEnum.NightsBridge)
                {
                    RetStruct.ResponseMessage = "NightsBridge tables may not be re-instated.";
                    RetStruct.Result = false;
                    return RetStruct;
                }

                if (iRemoteRes.SystemType == RemoteResTypeEnum.Semper && !new LordaliaRemoteReservations().ReverseBatch(ref pTable))
                {
                    RetStruct.ResponseMessage = "Client could not connect to Remote System!";
                    RetStruct.Result = false;
                    return RetStruct;
                }
            }

            try
            {
                // Set once the invoice loop has dealt with the tab. The default re-open after the
                // loop is then skipped.
                bool ChckVoidInvoice = false;

                #region
                DataTable dt = null;
                DataSet ds = new DataSet();
                // Collects reservation links on the tab, including cancelled lines. A non-empty
                // result later stops an invoice from being voided automatically.
                string sqlBookingInvRes = "SELECT ReservationID FROM SdTransactions WHERE PosTabID = " + pPosTabID + " AND ReservationID IS NOT NULL";
                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    iDb.CreateCommand(sqlBookingInvRes, null);
                    iDb.SetCommandTimeout(0);
                    using (var lAdapter = iDb.CreateAdapter())
                    {
                        {
                            lAdapter.Fill(ds);
                            if (ds.Tables.Count > 0)
                            {
                                dt = ds.Tables[0];
                            }
                        }
                    }
                }
                #endregion

                // Finds at most one live invoice that holds an uncancelled line of this tab.
                string sqlInvCheck = "SELECT TOP 1 I.InvoiceID FROM SdInvoices I WHERE I.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
                    "AND I.InvoiceID IN (SELECT X.InvoiceID FROM SxInvoiceTransaction X WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND " +
                    "X.TransactionID IN (SELECT T.Transactionid FROM SdTransactions T WHERE Cancel_TransactionID IS NULL AND T.PosTabID=" + pPosTabID + "))";
                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    iDb.CreateCommand(sqlInvCheck, null);
                    using (DbDataReader reader = iDb.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int invoiceID = iDb.SQLGetId(reader, 0);
                            // When reservation links exist, the user must cancel the invoice, so
                            // Result becomes false and the tab stays closed. Otherwise the invoice
                            // is voided here and the tab is marked open.
                            if (invoiceID > 0 && dt != null && dt.Rows.Count > 0)
                            {
                                RetStruct.ResponseMessage = "This table has been invoiced on invoice #" + invoiceID + ".Please cancel the invoice first !";
                                RetStruct.Result = false;
                                ChckVoidInvoice = true;
                            }
                            else
                            {
                                //1st void off the invoice
                                SdhInvoice iInvoice = new SdhInvoice();
                                iInvoice.Load(invoiceID);
                                iInvoice.VoidInvoice(invoiceID, "POS table re-instated", pActiveUserID, false);

                                ChckVoidInvoice = true;
                                pTable.Closed = false;
                                pTable.Closed_UserID = -1;
                                // Closed_Date is set to the smallest value SqlDateTime supports.
                                pTable.Closed_Date = SqlDateTime.MinValue.Value;
                                RetStruct.ResponseMessage = "POS table re-instated";
                                RetStruct.Result = true;
                            }
                        }
                    }
                }
                // No invoice row was found, so the tab is simply marked open.
                if (!ChckVoidInvoice)
                {
                    pTable.Closed = false;
                    pTable.Closed_UserID = -1;
                    pTable.Closed_Date = SqlDateTime.MinValue.Value;
                }

                // Save is evaluated before Result, so it runs even when the invoice blocked
                // re-instating. In that case the tab's closed fields were never changed, and lRes
                // is false.
                bool lRes = Convert.ToBoolean(pTable.Save()[0]) && RetStruct.Result;
                if (lRes)
                {
                    // Everything after this runs only for a saved, permitted re-open. A failed
                    // Save is not reflected in the returned struct.
                    ActivityLog.AddPosActivity("- re-instated", pTable.PosTabID, pActiveUserID);

                    //3rd final loop sets all transaction items to cash sale where invoice removal dint
                    SdhTransaction lTR = new SdhTransaction();
                    // Loads uncancelled lines still linked to a reservation, a confirmed
                    // reservation or an account.
                    List<SdhTransaction> lstTrans = lTR.LoadTransactions("WHERE PosTabID=" + pTable.PosTabID + " AND Cancel_TransactionID IS NULL " 
                                                + "AND (ReservationID IS NOT NULL OR Conf_ReservationID IS NOT NULL OR AccountID IS NOT NULL)");

                    if (lstTrans != null && lstTrans.Count > 0)
                    {
                        foreach (SdhTransaction myTrans in lstTrans)
                        {
                            // A line becomes a cash sale only when it has no invoice, sales
                            // reconciliation, month end or export ID and IsInvoiced is false. The
                            // CountRows call re-checks the export ID in the database.
                            if (myTrans.InvoiceID <= 0 && myTrans.SalesReconID <= 0 && myTrans.MonthEndID <= 0 && myTrans.Pastel_ExportID <= 0 && !SdhTransaction.IsInvoiced(myTrans.TransactionID))
                            {
                                if (Utils.CountRows("SdTransactions", "WHERE Pastel_ExportID IS NOT NULL AND TransactionID = " + myTrans.TransactionID) <= 0)
                                {
                                    // The chained assignment sets all four links to -1 before the
                                    // line is marked a cash sale and saved.
                                    myTrans.ReservationID = myTrans.AccountID = myTrans.ConfResID = myTrans.ContactID = -1;
                                    myTrans.IsCashSale = true;
                                    myTrans.EditTransaction("POS table re-instated", pActiveUserID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not check if all trans invoiced", st);
            }

            return RetStruct;
        }

        //-------------------------------------------------------------------------------
        public static bool HasPlateControlItem(int pPosTabID)
        {
            return SdhPosTab.PosTabHasPlateControlItem(pPosTabID);
        }

        //-------------------------------------------------------------------------------
        public static List<PredefinedTable> GetPredefinedTables()
        {
            // Reloads on every call and replaces the shared SdlCache.PredefinedTables before
            // returning it.
            SdlCache.PredefinedTables = PredefinedTables.LoadAll();
            return SdlCache.PredefinedTables;
        }

        //-------------------------------------------------------------------------------
        public static bool UpdatePosSeperatorIndexes(SdhPosTab pTable)
        {
            string sql = string.Empty;
            bool pResult = false;

            try
            {
                var sb = string.Empty;
                // Joins SeparatorIndexes into a comma list, e.g. [2, 5, 9] gives "2,5,9". A null
                // or empty list leaves an empty string.
                if (pTable.SeparatorIndexes != null)
                {
                    foreach (int i in pTable.SeparatorIndexes)
                    {
                        sb += i + ",";
                    }
                    if (!string.IsNullOrEmpty(sb))
                    {
                        // Drops the trailing comma left by the loop.
                        sb = sb.Remove(sb.Length - 1);
                    }
                }

                using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The value is passed through SdlUtils.Tables.SQLString together with the
                    // table and column names before it goes into the statement.
                    sql = "UPDATE SdPosTabs SET SeparatorIndexes=" + SdlUtils.Tables.SQLString("SdPosTabs", "SeparatorIndexes", sb, true) +
                          " WHERE PosTabID=" + pTable.PosTabID;
                    iDb.CreateCommand(sql, null);
                    // True only when the tab's row was updated.
                    if (iDb.ExecuteNonQuery() > 0)
                    {
                        pResult = true;
                    }
                }
            }
            catch (Exception st)
            {
                throw new Exception("Could not update POS Table Name", st);
            }

            return pResult;
        }

        //-------------------------------------------------------------------------------
        public static bool HasTransactions(int pPosTabID)
        {
            bool iExtraCover = false;
            try
            {
                if (pPosTabID > 0)
                {
                    // Counts the tab's uncancelled transactions and returns true for at least one.
                    // Non-positive IDs give false without a query.
                    string sql = "SELECT COUNT(TransactionID) FROM SdTransactions WHERE PosTabID=" + pPosTabID + " AND Cancel_TransactionID IS NULL";
                    using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        iDb.CreateCommand(sql, null);
                        using (DbDataReader lReader = iDb.ExecuteReader())
                        {
                            if (lReader.Read())
                                iExtraCover = iDb.SQLGetId(lReader, 0) > 0;
                        }
                    }
                }
            }
            catch (Exception lExc)
            {
                throw new Exception("Could not check table transactions exist", lExc);
            }

            return iExtraCover;
        }

        //-------------------------------------------------------------------------
        public static bool MayCloseTable(int pPosTabID)
        {
            bool rRetVal = false;
            try
            {
                // Non-positive IDs cannot be closed.
                if (pPosTabID <= 0) return rRetVal;

                if(RemoteReservationsWrapper.GetRemoteReservations().IsActive()) //if remote reservations are enabled, check on tab instead
                {
                    // With remote reservations active, closing is blocked while the tab carries an
                    // ExternalReservationID.
                    const string sql = "SELECT COUNT(*) FROM SdPosTabs WHERE PosTabID=@PosTabID AND ExternalReservationID IS NOT NULL";
                    using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        iDb.CreateCommand(sql, null);
                        iDb.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                        using (DbDataReader iRdr = iDb.ExecuteReader())
                        {
                            if (iRdr.Read())
                                rRetVal = iDb.SQLGetId(iRdr, 0) <= 0;     // 0 means OK
                        }
                    }
                }
                else
                {
                    // Otherwise closing is blocked while any uncancelled line on the tab is linked
                    // to a reservation.
                    const string sql = "SELECT COUNT(*) FROM SdTransactions WHERE PosTabID = @PosTabID AND ReservationID IS NOT NULL AND Cancel_TransactionID IS NULL";
                    using (IDatabase iDb = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        iDb.CreateCommand(sql, null);
                        iDb.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                        using (DbDataReader iRdr = iDb.ExecuteReader())
                        {
                            if (iRdr.Read())
                                rRetVal = iDb.SQLGetId(iRdr, 0) <= 0;     // 0 means OK
                        }
                    }
                }
            }
            catch (Exception lExc)
            {
                throw new Exception("Could not check MayCloseTable", lExc);
            }
            return rRetVal;
        }
    }
}
