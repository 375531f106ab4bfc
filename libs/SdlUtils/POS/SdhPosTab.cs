/*
 * Stores POS tabs in SdPosTabs and finds what a tab or an interface line can be charged to. The
 * column list kColumns drives the SELECT, INSERT and UPDATE alike, so the positional reads in
 * loadTabs and the parameters in addParameters must follow its order. An ID of -1 means none:
 * idValue writes such IDs as NULL, and getId reads NULL back as -1. Closing checks the tab's
 * unpaid total in SdTransactions, and the reservation queries list in-house guests, their other
 * accounts and pre-charged products. The interface part imports comma-separated charge and call
 * files when a list is requested, then posts a chosen line as a sale and stamps the line with the
 * resulting transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A POS tab (table) of SdPosTabs: its name, covers, waiter, the guest/account it is for, and its state.</summary>
    public partial class SdhPosTab
    {
        #region Fields

        /// <summary>
        /// The row's identity; 0 or below means the tab is not saved yet, which makes Save insert
        /// instead of update.
        /// </summary>
        public int PosTabID;
        public string Name;
        public int Covers;
        /// <summary>
        /// The waiter who owns the tab. LoadPosTabs filters on it, and GetHeldByUserID falls back
        /// to it when nobody holds the tab.
        /// </summary>
        public int UserID;
        /// <summary>
        /// Not a column: loadTabs fills it from the cache, and Save never writes it.
        /// </summary>
        public string UserDisplayName;
        public bool Closed;
        /// <summary>
        /// The smallest SQL date marks a tab with no close date; addParameters writes that value,
        /// or anything earlier, as NULL.
        /// </summary>
        public DateTime Closed_Date;
        public int Closed_UserID;
        public DateTime DateCreated;
        /// <summary>
        /// Stored as comma-separated integers in one text column; toList and toCSV convert it.
        /// </summary>
        public List<int> SeparatorIndexes;
        /// <summary>
        /// When either this or ExternalAccountID is positive, CloseTable skips its balance check.
        /// </summary>
        public int ExternalReservationID;
        public int ExternalAccountID;
        public int ExternalResContactID;
        public int ExternalResAccountID;
        public int AccountID;
        public int ContactID;
        /// <summary>
        /// Stored as comma-separated integers, like SeparatorIndexes.
        /// </summary>
        public List<int> Rooms;
        /// <summary>
        /// The user currently holding the tab, or -1 when free. CloseTable clears it, and
        /// UpdateHeldByUserID writes it straight to the table.
        /// </summary>
        public int HeldByUserID;
        /// <summary>
        /// Read from and written to the column Open_POSTerminalID, the only field whose column name
        /// differs from the field name.
        /// </summary>
        public string OpenTerminalID;
        public string BuyerAddress;
        public string BuyerLPONumber;
        public string BuyerRegName;
        public string BuyerTaxAccName;
        public string BuyerTPIN;

        #endregion

        /// <summary>
        /// Order matters. loadTabs reads the columns by position in this order, and Save drops the
        /// first entry (the identity PosTabID) to name the INSERT and UPDATE columns and their
        /// @-parameters. addParameters must supply each of those.
        /// </summary>
        const string kColumns = "PosTabID,Name,Covers,UserID,Closed,Closed_Date,Closed_UserID,DateCreated,SeparatorIndexes,ExternalReservationID,ExternalAccountID," +
                                "ExternalResContactID,ExternalResAccountID,AccountID,ContactID,Rooms,HeldByUserID,Open_POSTerminalID,BuyerAddress,BuyerLPONumber,BuyerRegName,BuyerTaxAccName,BuyerTPIN";

        public SdhPosTab()
        {
            Initialise();
        }

        /// <summary>Empties the tab for a new one.</summary>
        public void Initialise()
        {
            // -1 is the no-ID value throughout the tab; idValue turns any ID not above 0 into NULL
            // on save.
            PosTabID = UserID = Closed_UserID = ExternalReservationID = ExternalAccountID = ExternalResContactID = ExternalResAccountID = AccountID = ContactID = HeldByUserID = -1;
            Name = UserDisplayName = OpenTerminalID = BuyerAddress = BuyerLPONumber = BuyerRegName = BuyerTaxAccName = BuyerTPIN = "";
            Covers = 1;
            Closed = false;
            // The same minimum that addParameters tests against, so an unclosed tab saves with a
            // NULL close date.
            Closed_Date = SqlDateTime.MinValue.Value;
            // Save stamps DateCreated again for a new tab, so this value lasts only until the
            // first save.
            DateCreated = DateTime.Now;
            SeparatorIndexes = new List<int>();
            Rooms = new List<int>();
        }

        #region Load

        /// <summary>Loads the tab; false where there is none.</summary>
        public bool Load(int pPosTabID)
        {
            // loadTabs returns a freshly built tab; the loop below copies it into this instance.
            List<SdhPosTab> lTabs = loadTabs("WHERE PosTabID=" + pPosTabID.ToString());
            if (lTabs.Count <= 0)
            {
                return false;
            }
            SdhPosTab lTab = lTabs[0];
            // Copies every public field from the loaded tab into this instance by reflection, so
            // fields added to the class are carried over without changing this method.
            // UserDisplayName is included.
            foreach (System.Reflection.FieldInfo lField in typeof(SdhPosTab).GetFields())
            {
                lField.SetValue(this, lField.GetValue(lTab));
            }
            return true;
        }

        /// <summary>
        /// Open tabs (pClosed false) or closed tabs closed (or, by pByCreated, created) from pFrom up to pTo; of one waiter where pUserID is above 0.
        /// </summary>
        public static List<SdhPosTab> LoadPosTabs(bool pClosed, bool pByCreated, DateTime pFrom, DateTime pTo, int pUserID)
        {
            // Open tabs ignore the dates. Closed tabs are filtered on a half-open range, pFrom
            // inclusive and pTo exclusive, so one midnight to the next covers exactly that day.
            string lWhere = "WHERE Closed=" + DatabaseHandler.SQLBoolean(pClosed);
            if (pClosed)
            {
                // pByCreated switches the range from the close date to the creation date.
                string lDate = pByCreated ? "DateCreated" : "Closed_Date";
                // The dates are written as yyyy-MM-dd HH:mm:ss text in the SQL, so fractions of a
                // second are dropped at both ends.
                lWhere += " AND " + lDate + ">='" + pFrom.ToString("yyyy-MM-dd HH:mm:ss") + "' AND " + lDate + "<'" + pTo.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            // A user ID of 0 or below means tabs of all waiters.
            if (pUserID > 0)
            {
                lWhere += " AND UserID=" + pUserID.ToString();
            }
            return loadTabs(lWhere + " ORDER BY Name");
        }

        /// <summary>
        /// pWhere is appended verbatim after the table name, so it must start with WHERE and may
        /// carry an ORDER BY. NOLOCK reads without waiting for row locks, so the result may include
        /// changes not yet committed.
        /// </summary>
        static List<SdhPosTab> loadTabs(string pWhere)
        {
            List<SdhPosTab> lList = new List<SdhPosTab>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT " + kColumns + " FROM SdPosTabs WITH (NOLOCK) " + pWhere, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        // i walks the columns in kColumns order, and every read below must stay in
                        // step with that list.
                        int i = 0;
                        SdhPosTab lTab = new SdhPosTab();
                        lTab.PosTabID = lDb.SQLGetId(lReader, i++);
                        lTab.Name = lDb.SQLGetString(lReader, i++);
                        lTab.Covers = lDb.SQLGetId(lReader, i++);
                        lTab.UserID = lDb.SQLGetId(lReader, i++);
                        lTab.Closed = lDb.SQLGetBoolean(lReader, i++);
                        lTab.Closed_Date = lDb.SQLGetDateTime(lReader, i++);
                        // Nullable ID columns go through getId so that NULL becomes -1.
                        lTab.Closed_UserID = getId(lDb, lReader, i++);
                        lTab.DateCreated = lDb.SQLGetDateTime(lReader, i++);
                        lTab.SeparatorIndexes = toList(lDb.SQLGetString(lReader, i++));
                        lTab.ExternalReservationID = getId(lDb, lReader, i++);
                        lTab.ExternalAccountID = getId(lDb, lReader, i++);
                        lTab.ExternalResContactID = getId(lDb, lReader, i++);
                        lTab.ExternalResAccountID = getId(lDb, lReader, i++);
                        lTab.AccountID = getId(lDb, lReader, i++);
                        lTab.ContactID = getId(lDb, lReader, i++);
                        lTab.Rooms = toList(lDb.SQLGetString(lReader, i++));
                        lTab.HeldByUserID = getId(lDb, lReader, i++);
                        lTab.OpenTerminalID = lDb.SQLGetString(lReader, i++);
                        lTab.BuyerAddress = lDb.SQLGetString(lReader, i++);
                        lTab.BuyerLPONumber = lDb.SQLGetString(lReader, i++);
                        lTab.BuyerRegName = lDb.SQLGetString(lReader, i++);
                        lTab.BuyerTaxAccName = lDb.SQLGetString(lReader, i++);
                        lTab.BuyerTPIN = lDb.SQLGetString(lReader, i++);
                        // Resolved from the cache for each row, not read from the table.
                        lTab.UserDisplayName = SdlCache.UserDisplayName(lTab.UserID);
                        lList.Add(lTab);
                    }
                }
            }
            return lList;
        }

        /// <summary>
        /// Example: a NULL column gives -1, and a stored 42 gives 42 through SQLGetId.
        /// </summary>
        static int getId(IDatabase pDb, DbDataReader pReader, int pIndex)
        {
            return pReader.IsDBNull(pIndex) ? -1 : pDb.SQLGetId(pReader, pIndex);
        }

        /// <summary>
        /// Null or empty text gives an empty list; otherwise each comma-separated item is parsed as
        /// an Int32, so "2,5,9" gives [2, 5, 9]. An empty item, as in "2,,5", or a non-numeric one
        /// throws FormatException.
        /// </summary>
        static List<int> toList(string pCSV)
        {
            return String.IsNullOrEmpty(pCSV) ? new List<int>() : pCSV.Split(',').Select(Int32.Parse).ToList();
        }

        /// <summary>
        /// The inverse of toList: a null list saves as empty text, which loads back as an empty
        /// list.
        /// </summary>
        static string toCSV(List<int> pList)
        {
            return pList == null ? "" : String.Join(",", pList.Select(I => I.ToString()).ToArray());
        }

        /// <summary>The tab's name.</summary>
        public static string GetName(int pPosTabID)
        {
            // Returns empty text when no tab has that ID.
            SdhPosTab lTab = new SdhPosTab();
            return lTab.Load(pPosTabID) ? lTab.Name : "";
        }

        /// <summary>The user holding the tab (its waiter where nobody holds it).</summary>
        public static int GetHeldByUserID(int pPosTabID)
        {
            SdhPosTab lTab = new SdhPosTab();
            if (!lTab.Load(pPosTabID))
            {
                return -1;
            }
            // Example: with HeldByUserID -1 and UserID 12 the result is 12; with HeldByUserID 5 it
            // is 5. A missing tab gives -1.
            return lTab.HeldByUserID > 0 ? lTab.HeldByUserID : lTab.UserID;
        }

        /// <summary>True where an open line of the tab is in a plate-controlled category.</summary>
        public static bool PosTabHasPlateControlItem(int pPosTabID)
        {
            // Matches the CategoryID of each uncancelled line of the tab against the product type
            // IDs whose PlateControl is set.
            return Utils.CountRows("SdTransactions", "WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND CategoryID IN " +
                                   "(SELECT ProductTypeID FROM SdlProductTypes WHERE PlateControl=" + DatabaseHandler.SQLBoolean(true) + ")") > 0;
        }

        #endregion

        #region Save

        /// <summary>Saves the tab (a new one gets its ID); returns { saved, PosTabID }.</summary>
        public List<object> Save()
        {
            // A tab without a positive ID is inserted, and DateCreated is stamped at save time
            // rather than at construction.
            bool lNew = PosTabID <= 0;
            if (lNew)
            {
                DateCreated = DateTime.Now;
            }
            // Drops PosTabID, which the database assigns on insert and which the UPDATE uses only
            // in its WHERE clause.
            string[] lColumns = kColumns.Split(',').Skip(1).ToArray();
            try
            {
                if (lNew)
                {
                    // addParameters is passed in to fill the INSERT's parameters, and the returned
                    // identity becomes PosTabID. The saved flag is true only when that ID is
                    // positive.
                    PosTabID = PosDb.InsertIdentity("INSERT INTO SdPosTabs (" + String.Join(",", lColumns) + ") VALUES (" + String.Join(",", lColumns.Select(C => "@" + C).ToArray()) + ")", addParameters);
                    return new List<object>() { PosTabID > 0, PosTabID };
                }
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("UPDATE SdPosTabs SET " + String.Join(",", lColumns.Select(C => C + "=@" + C).ToArray()) + " WHERE PosTabID=@PosTabID", null);
                    lDb.AddParameter("@PosTabID", DbType.Int32, PosTabID, ParameterDirection.Input);
                    addParameters(lDb);
                    // Counts as saved only when exactly one row changes; an ID with no matching
                    // row gives false rather than an exception.
                    bool lSaved = lDb.ExecuteNonQuery() == 1;
                    return new List<object>() { lSaved, PosTabID };
                }
            }
            catch (Exception ex)
            {
                // Database errors are logged here and rethrown wrapped, so callers get an
                // exception rather than a false flag.
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not save the POS table", ex);
            }
        }

        /// <summary>
        /// Supplies one parameter for each column after PosTabID, with names matching the @-names
        /// that Save builds from kColumns; a column added there needs a line here too. Null strings
        /// go out as empty text, and IDs not above 0 as NULL.
        /// </summary>
        void addParameters(IDatabase pDb)
        {
            pDb.AddParameter("@Name", DbType.String, Name ?? "", ParameterDirection.Input);
            pDb.AddParameter("@Covers", DbType.Int32, Covers, ParameterDirection.Input);
            pDb.AddParameter("@UserID", DbType.Int32, idValue(UserID), ParameterDirection.Input);
            pDb.AddParameter("@Closed", DbType.Boolean, Closed, ParameterDirection.Input);
            pDb.AddParameter("@Closed_Date", DbType.DateTime, Closed_Date <= SqlDateTime.MinValue.Value ? null : (object)Closed_Date, ParameterDirection.Input);
            pDb.AddParameter("@Closed_UserID", DbType.Int32, idValue(Closed_UserID), ParameterDirection.Input);
            pDb.AddParameter("@DateCreated", DbType.DateTime, DateCreated, ParameterDirection.Input);
            pDb.AddParameter("@SeparatorIndexes", DbType.String, toCSV(SeparatorIndexes), ParameterDirection.Input);
            pDb.AddParameter("@ExternalReservationID", DbType.Int32, idValue(ExternalReservationID), ParameterDirection.Input);
            pDb.AddParameter("@ExternalAccountID", DbType.Int32, idValue(ExternalAccountID), ParameterDirection.Input);
            pDb.AddParameter("@ExternalResContactID", DbType.Int32, idValue(ExternalResContactID), ParameterDirection.Input);
            pDb.AddParameter("@ExternalResAccountID", DbType.Int32, idValue(ExternalResAccountID), ParameterDirection.Input);
            pDb.AddParameter("@AccountID", DbType.Int32, idValue(AccountID), ParameterDirection.Input);
            pDb.AddParameter("@ContactID", DbType.Int32, idValue(ContactID), ParameterDirection.Input);
            pDb.AddParameter("@Rooms", DbType.String, toCSV(Rooms), ParameterDirection.Input);
            pDb.AddParameter("@HeldByUserID", DbType.Int32, idValue(HeldByUserID), ParameterDirection.Input);
            pDb.AddParameter("@Open_POSTerminalID", DbType.String, OpenTerminalID ?? "", ParameterDirection.Input);
            pDb.AddParameter("@BuyerAddress", DbType.String, BuyerAddress ?? "", ParameterDirection.Input);
            pDb.AddParameter("@BuyerLPONumber", DbType.String, BuyerLPONumber ?? "", ParameterDirection.Input);
            pDb.AddParameter("@BuyerRegName", DbType.String, BuyerRegName ?? "", ParameterDirection.Input);
            pDb.AddParameter("@BuyerTaxAccName", DbType.String, BuyerTaxAccName ?? "", ParameterDirection.Input);
            pDb.AddParameter("@BuyerTPIN", DbType.String, BuyerTPIN ?? "", ParameterDirection.Input);
        }

        /// <summary>
        /// Example: 0 and -1 both become NULL, while 7 stays 7.
        /// </summary>
        static object idValue(int pID)
        {
            return pID > 0 ? (object)pID : null;
        }

        /// <summary>Closes the tab; an open tab that still has a balance to pay may not close unless pForce.</summary>
        public static bool CloseTable(int pPosTabID, int pActiveUserID, bool pForce)
        {
            SdhPosTab lTab = new SdhPosTab();
            // A missing or already closed tab gives false without saving anything.
            if (!lTab.Load(pPosTabID) || lTab.Closed)
            {
                return false;
            }
            // The balance check applies only to tabs tied to neither an outside reservation nor an
            // outside account, and pForce skips it.
            if (!pForce && lTab.ExternalReservationID <= 0 && lTab.ExternalAccountID <= 0)
            {
                decimal lBalance = 0;
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // Sums the uncancelled lines of the tab that are not yet charged through
                    // ReservationID, Conf_ReservationID or AccountID; these are what is left to
                    // settle at the tab.
                    lDb.CreateCommand("SELECT SUM(Amount) FROM SdTransactions WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL " +
                                      "AND ReservationID IS NULL AND Conf_ReservationID IS NULL AND AccountID IS NULL", null);
                    using (DbDataReader lReader = lDb.ExecuteReader())
                    {
                        if (lReader.Read())
                        {
                            lBalance = lDb.SQLGetDecimal(lReader, 0);
                        }
                    }
                }
                // Only a positive total blocks closing, so lines of 50 and -50, summing to 0, let
                // the tab close.
                if (lBalance > 0)
                {
                    return false;
                }
            }
            lTab.Closed = true;
            lTab.Closed_Date = DateTime.Now;
            lTab.Closed_UserID = pActiveUserID;
            // Closing also releases any hold. The whole tab is written back through Save, so the
            // result is Save's saved flag.
            lTab.HeldByUserID = -1;
            return (bool)lTab.Save()[0];
        }

        /// <summary>Takes or releases the hold of a user on the tab.</summary>
        public static void UpdateHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID)
        {
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // Taking a hold writes the user's ID through SQLSetIdStr; releasing writes
                    // NULL, which loads back as -1.
                    lDb.CreateCommand("UPDATE SdPosTabs SET HeldByUserID=" + (pTakeHold ? SdlBase.SdlDB.SQLSetIdStr(pActiveUserID) : "NULL") + " WHERE PosTabID=" + pPosTabID.ToString(), null);
                    lDb.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the caller gets no sign that the hold was left
                // unchanged.
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
            }
        }

        #endregion

        #region Reservations

        /// <summary>
        /// The in-house reservations a tab may be charged to: each checked-in (and, where the venue allows, checked-out) reservation
        /// not blocked from the POS, with its guest and, where not blocked, its other account.
        /// </summary>
        public static List<ReserTagInfo> LoadInHouseReservations()
        {
            List<ReserTagInfo> lList = new List<ReserTagInfo>();
            // Contacts and accounts are read from the table names the cache gives for shared
            // tables.
            string lContacts = SdlCache.GetSharedTableName("SdContacts");
            string lAccounts = SdlCache.GetSharedTableName("SdAccounts");
            // Left joins keep reservations that lack a product, contact or other account, and
            // ISNULL turns their missing names into empty text. Results come ordered by room name,
            // then reservation ID.
            string lSQL = "SELECT R.ReservationID, R.IsConference, ISNULL(P.Name,''), R.DateArrival, R.DateDepart, R.ContactID, ISNULL(C.Firstname,''), ISNULL(C.Lastname,''), " +
                          "C.BlockFromPOS, R.Other_AccountID, ISNULL(A.Name,''), A.BlockPOS " +
                          "FROM SdReservations R LEFT JOIN SdlProducts P ON P.ProductID=R.ProductID LEFT JOIN " + lContacts + " C ON C.ContactID=R.ContactID " +
                          "LEFT JOIN " + lAccounts + " A ON A.AccountID=R.Other_AccountID " +
                          "WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.POSBlock=" + DatabaseHandler.SQLBoolean(false) + " AND R.IsTentative=" + DatabaseHandler.SQLBoolean(false) +
                          " AND (R.ReservationStatusID=" + ((int)ResStatus.CheckedIn).ToString() +
                          (SdlCache.ActiveVenue.ActiveOutsInPOS ? " OR R.ReservationStatusID=" + ((int)ResStatus.CheckedOut).ToString() : "") + ") ORDER BY P.Name, R.ReservationID";
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(lSQL, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        // A conference reservation shows "Conference" instead of its room. The
                        // guest name is the first and last name trimmed, so a missing first name
                        // leaves no leading space.
                        ReserTagInfo lGuest = new ReserTagInfo()
                        {
                            ResID = lDb.SQLGetId(lReader, 0),
                            IsConference = lDb.SQLGetBoolean(lReader, 1),
                            Room = lDb.SQLGetBoolean(lReader, 1) ? "Conference" : lDb.SQLGetString(lReader, 2),
                            Arrival = lDb.SQLGetDateTime(lReader, 3),
                            Departure = lDb.SQLGetDateTime(lReader, 4),
                            ContactID = lDb.SQLGetId(lReader, 5),
                            AccountID = -1,
                            Name = (lDb.SQLGetString(lReader, 6) + " " + lDb.SQLGetString(lReader, 7)).Trim()
                        };
                        // A contact blocked from the POS is left out, but the reservation can
                        // still appear below through its other account.
                        if (!lDb.SQLGetBoolean(lReader, 8))
                        {
                            lList.Add(lGuest);
                        }
                        // The other account gets its own entry with ContactID -1 and the
                        // reservation's room and dates, unless that account is blocked. One
                        // reservation can therefore yield 0, 1 or 2 entries.
                        if (lDb.SQLGetId(lReader, 9) > 0 && !lDb.SQLGetBoolean(lReader, 11))
                        {
                            lList.Add(new ReserTagInfo()
                            {
                                ResID = lGuest.ResID, IsConference = lGuest.IsConference, Room = lGuest.Room, Arrival = lGuest.Arrival, Departure = lGuest.Departure,
                                ContactID = -1, AccountID = lDb.SQLGetId(lReader, 9), Name = lDb.SQLGetString(lReader, 10)
                            });
                        }
                    }
                }
            }
            return lList;
        }

        /// <summary>
        /// The products pre-charged to a reservation (of one account or contact where given) that the POS has not processed yet.
        /// </summary>
        public static List<ReservationProductDetails> GetResUnProcessedProducts(int pReservationID, int pAccountID, int pContactID)
        {
            List<ReservationProductDetails> lList = new List<ReservationProductDetails>();
            // Takes only lines that have a product, are not cancelled, are on no tab and are not
            // POS-printed. BlockPOS comes from the product's type through a subquery.
            string lSQL = "SELECT T.TransactionID, T.ReservationID, T.AccountID, T.ContactID, T.ProductID, ISNULL(P.Name,''), T.Quantity, T.Amount, T.IsPOSPrinted, " +
                          "(SELECT PT.BlockPOS FROM SdlProductTypes PT WHERE PT.ProductTypeID=P.ProductTypeID) " +
                          "FROM SdTransactions T LEFT JOIN SdlProducts P ON P.ProductID=T.ProductID " +
                          "WHERE T.ReservationID=" + pReservationID.ToString() + " AND T.Cancel_TransactionID IS NULL AND T.ProductID IS NOT NULL AND T.PosTabID IS NULL " +
                          "AND T.IsPOSPrinted=" + DatabaseHandler.SQLBoolean(false);
            // An account filter takes precedence over a contact filter. The contact filter also
            // keeps lines with no contact at all.
            if (pAccountID > 0)
            {
                lSQL += " AND T.AccountID=" + pAccountID.ToString();
            }
            else if (pContactID > 0)
            {
                lSQL += " AND (T.ContactID=" + pContactID.ToString() + " OR T.ContactID IS NULL)";
            }
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(lSQL + " ORDER BY T.DateCreated", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        // Account and contact IDs may be NULL and come back as -1.
                        lList.Add(new ReservationProductDetails()
                        {
                            TransactionID = lDb.SQLGetId(lReader, 0),
                            ReservationID = lDb.SQLGetId(lReader, 1),
                            AccountID = getId(lDb, lReader, 2),
                            ContactID = getId(lDb, lReader, 3),
                            ProductID = lDb.SQLGetId(lReader, 4),
                            ProductName = lDb.SQLGetString(lReader, 5),
                            Quantity = lDb.SQLGetId(lReader, 6),
                            Amount = lDb.SQLGetDecimal(lReader, 7),
                            IsPOSPrinted = lDb.SQLGetBoolean(lReader, 8),
                            BlockPOS = lDb.SQLGetBoolean(lReader, 9)
                        });
                    }
                }
            }
            return lList;
        }

        #endregion
    }

    /// <summary>
    /// The interfaces of outside systems that charge guests and accounts: a third-party point of sale, whose charges come as
    /// files into the folder the appSetting POSInterfaceFolder names (or over its socket, where the venue says so:
    /// SdVenue.POSInterfaceSocket), and the telephone system (PABX), whose call records come as files into the folder that
    /// TELInterfaceFolder names (relative folders beside the program). A file is read into SdPOSInterface or SdTELInterface
    /// when its list is asked for, and moved into the folder's "read" folder. Lines are posted to a reservation or account
    /// from there: a call under the venue's telephone product (SdVenue.TELInterfaceProductID), a charge under the product
    /// the point of sale names.
    /// POS file line: yyyy-MM-dd HH:mm:ss,room,check number,product ID,description,amount
    /// TEL file line: yyyy-MM-dd HH:mm:ss,extension,number dialled,seconds,cost
    /// </summary>
    public partial class SdhPosTab
    {
        #region Interfaces

        /// <summary>True where the venue's point of sale sends its charges over its socket rather than as files.</summary>
        public static bool IsPosSocket()
        {
            // Read from the active venue on every call.
            return SdlCache.ActiveVenue.POSInterfaceSocket;
        }

        /// <summary>The calls recorded on a day (those not posted yet where pUnpostedChecked), new call files read first.</summary>
        public static List<TELInterfaceStruct> GetTELInterfaceList(DateTime pFilterDate, bool pUnpostedChecked)
        {
            // Reading files first puts any call file dropped since the last look into the table
            // before the query runs.
            readInterfaceFiles(true);
            // IsPosted depends only on TransactionID, which postInterfaceLine stores when it posts
            // the line.
            return interfaceLines(true, "CallDate", pFilterDate, pUnpostedChecked, "").Select(R => new TELInterfaceStruct()
            {
                TELInterfaceID = SdlData.GetInt(R, "TELInterfaceID"), CallDate = SdlData.GetDate(R, "CallDate"), Extension = SdlData.GetString(R, "Extension"),
                NumberDialled = SdlData.GetString(R, "NumberDialled"), Duration = SdlData.GetInt(R, "Duration"), Cost = SdlData.GetDecimal(R, "Cost"),
                ReservationID = idOrNone(R, "ReservationID"), AccountID = idOrNone(R, "AccountID"), TransactionID = idOrNone(R, "TransactionID"), IsPosted = idOrNone(R, "TransactionID") > 0
            }).ToList();
        }

        /// <summary>
        /// The charges the point of sale sent on a day, over its socket or as files as pPOSSocketInterface says (those not posted
        /// yet where pUnpostedChecked); new files are read first.
        /// </summary>
        public static List<POSInterfaceStruct> GetPOSInterfaceList(DateTime pFilterDate, bool pPOSSocketInterface, bool pUnpostedChecked)
        {
            // Socket charges are already in the table, so files are read only for the file
            // interface. The IsSocket filter keeps lines from the two sources apart.
            if (!pPOSSocketInterface)
            {
                readInterfaceFiles(false);
            }
            return interfaceLines(false, "DateReceived", pFilterDate, pUnpostedChecked, " AND IsSocket = " + DatabaseHandler.SQLBoolean(pPOSSocketInterface)).Select(R => new POSInterfaceStruct()
            {
                POSInterfaceID = SdlData.GetInt(R, "POSInterfaceID"), DateReceived = SdlData.GetDate(R, "DateReceived"), Room = SdlData.GetString(R, "Room"),
                CheckNumber = SdlData.GetString(R, "CheckNumber"), Description = SdlData.GetString(R, "Description"), Amount = SdlData.GetDecimal(R, "Amount"), IsSocket = SdlData.GetBool(R, "IsSocket"),
                ReservationID = idOrNone(R, "ReservationID"), AccountID = idOrNone(R, "AccountID"), TransactionID = idOrNone(R, "TransactionID"), IsPosted = idOrNone(R, "TransactionID") > 0
            }).ToList();
        }

        /// <summary>Deletes the point of sale's files that were read (new ones are read first).</summary>
        public static bool ClearPOSInterfaceFiles()
        {
            // Pending files are read first so none are deleted unread. Only the files in the read
            // folder are deleted; the rows already imported stay.
            readInterfaceFiles(false);
            string lRead = Path.Combine(interfaceFolder(false), "read");
            foreach (string lFile in Directory.Exists(lRead) ? Directory.GetFiles(lRead) : new string[0])
            {
                File.Delete(lFile);
            }
            return true;
        }

        /// <summary>The reservations in house that an interface line may be posted to, those of the room it names first.</summary>
        public static List<InterfaceResersPostStruct> GetInterfacePostResersList(bool pIsTelephone, int pPosTelID)
        {
            // The charge's room or the call's extension is compared with each reservation's room
            // name. Empty text matches nothing.
            string lRoom = interfaceReference(pIsTelephone, pPosTelID);
            // Entries for other accounts are dropped, leaving only guests. Those in the line's
            // room sort first, then the rest by room name.
            return LoadInHouseReservations().Where(G => G.AccountID <= 0)
                .Select(G => new InterfaceResersPostStruct() { ReservationID = G.ResID, RoomName = G.Room, GuestName = G.Name, DateArrival = G.Arrival, DateDeparture = G.Departure, IsRoomOfLine = lRoom != "" && G.Room == lRoom })
                .OrderByDescending(G => G.IsRoomOfLine).ThenBy(G => G.RoomName).ToList();
        }

        /// <summary>The active accounts not blocked from the point of sale that an interface line may be posted to, by name (the account it names first), with their balances.</summary>
        public static List<InterfaceAccountsPostStruct> GetInterfacePostAccountList(bool pIsTelephone, int pPosTelID)
        {
            // The same reference is compared with account numbers here, so an account whose number
            // equals the room or extension sorts first.
            string lNumber = interfaceReference(pIsTelephone, pPosTelID);
            // Balance sums all uncancelled transactions of the account.
            return PosDb.Rows("SELECT A.AccountID, A.AccountNumber, A.Name, (SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.AccountID = A.AccountID AND T.Cancel_TransactionID IS NULL) " +
                              "FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND A.BlockPOS = " + DatabaseHandler.SQLBoolean(false),
                              (D, R) => new InterfaceAccountsPostStruct() { AccountID = D.SQLGetId(R, 0), AccountNumber = D.SQLGetString(R, 1), Name = D.SQLGetString(R, 2), Balance = D.SQLGetDecimal(R, 3) })
                        .OrderByDescending(A => lNumber != "" && A.AccountNumber == lNumber).ThenBy(A => A.Name).ToList();
        }

        /// <summary>Posts an interface line (a call where pIsTelephone, else a charge) to the reservation pTag; false where it is posted already, or the reservation is unknown or cancelled.</summary>
        public static bool PostInterfaceReservation(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            SdhReservation lRes = new SdhReservation(pTag);
            // The conditions short-circuit, so nothing is posted for an unknown or cancelled
            // reservation.
            return lRes.ReservationID > 0 && lRes.ReservationStatusID != (int)ResStatus.Cancelled && postInterfaceLine(pIsTelephone, pPosTelID, lRes.ReservationID, -1, pActiveUserID);
        }

        /// <summary>Posts an interface line (a call where pIsTelephone, else a charge) to the account pTag; false where it is posted already or the account is unknown.</summary>
        public static bool PostInterfaceAccount(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            // pTag must exist in the shared accounts table. The line is then posted with
            // reservation -1, which sends it down the account path.
            return Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"), "WHERE AccountID = " + pTag) > 0 && postInterfaceLine(pIsTelephone, pPosTelID, -1, pTag, pActiveUserID);
        }

        /// <summary>
        /// Loads the line only while its TransactionID is NULL, so a second post of the same line
        /// returns false. It builds one Sale from the line, saves it through the reservation or
        /// account path, then stamps the line with the target, transaction, date and user and logs
        /// the activity.
        /// </summary>
        static bool postInterfaceLine(bool pIsTelephone, int pLineID, int pResID, int pAccountID, int pActiveUserID)
        {
            string lTable = pIsTelephone ? "SdTELInterface" : "SdPOSInterface";
            string lKey = (pIsTelephone ? "TELInterfaceID" : "POSInterfaceID") + " = " + pLineID;
            DataTable lLine = SdlData.GetTable("SELECT * FROM " + lTable + " WITH (NOLOCK) WHERE " + lKey + " AND TransactionID IS NULL");
            if (lLine.Rows.Count == 0)
            {
                return false;
            }
            DataRow lRow = lLine.Rows[0];
            // A call always uses the venue's telephone product, while a charge uses the ProductID
            // its file line carried. Nothing is posted when the cache has no such product.
            SdhProduct lProduct = SdlCache.GetProduct(pIsTelephone ? SdlCache.ActiveVenue.TELInterfaceProductID : SdlData.GetInt(lRow, "ProductID"));
            if (lProduct == null)
            {
                return false;
            }
            int lSeconds = SdlData.GetInt(lRow, "Duration");
            string lCheck = pIsTelephone ? "" : SdlData.GetString(lRow, "CheckNumber");
            // Example comments: a 125-second call to 1234 reads "Call to 1234 (2:05)", since 125 /
            // 60 is 2 and 125 % 60 is 5, padded to "05"; a charge "Tea" with check 17 reads "Tea
            // (check 17)". The effective date is the line's day without its time.
            SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale)
            {
                ProductID = lProduct.ProductID, CategoryID = lProduct.ProductTypeID, Quantity = 1, ReservationID = pResID,
                Amount = SdlData.GetDecimal(lRow, pIsTelephone ? "Cost" : "Amount"), DateEffective = SdlData.GetDate(lRow, pIsTelephone ? "CallDate" : "DateReceived").Date,
                Comments = pIsTelephone ? "Call to " + SdlData.GetString(lRow, "NumberDialled") + " (" + lSeconds / 60 + ":" + (lSeconds % 60).ToString("00") + ")"
                                        : SdlData.GetString(lRow, "Description") + (lCheck == "" ? "" : " (check " + lCheck + ")"),
                TerminalID = pIsTelephone ? "TEL" : "POSInterface"
            };
            // The unit price equals the whole amount because the quantity is always 1.
            lTran.UnitPrice = lTran.Amount;
            // A reservation goes through SaveReservationTransaction; an account posting sets the
            // tax itself and saves with the account ID.
            if (pResID > 0)
            {
                SdhTransaction.SaveReservationTransaction(ref lTran, pActiveUserID);
            }
            else
            {
                lTran.setTax();
                lTran.SaveNew(pAccountID, -1, -1, -1, false, pActiveUserID);
            }
            // The line gets either ReservationID or AccountID, matching the path taken. GETDATE
            // stamps the database server's time.
            PosDb.Execute("UPDATE " + lTable + " SET " + (pResID > 0 ? "ReservationID = " + pResID : "AccountID = " + pAccountID) + ", TransactionID = " + lTran.TransactionID +
                          ", DatePosted = GETDATE(), Posted_UserID = " + pActiveUserID + " WHERE " + lKey);
            SdlActivityLog.AddActivity((pIsTelephone ? "Call " : "POS charge ") + pLineID + " posted to " + (pResID > 0 ? "reservation " + pResID : "account " + pAccountID) + ": " + lTran.Comments,
                                       ActivityCategory.Transactions, lTran.TransactionID, pActiveUserID);
            return true;
        }

        /// <summary>The room or account a line names: a call's extension, a charge's room.</summary>
        static string interfaceReference(bool pIsTelephone, int pLineID)
        {
            // Empty text when the line does not exist, so nothing sorts first in the post lists.
            return PosDb.Rows("SELECT " + (pIsTelephone ? "Extension FROM SdTELInterface WITH (NOLOCK) WHERE TELInterfaceID = " : "Room FROM SdPOSInterface WITH (NOLOCK) WHERE POSInterfaceID = ") + pLineID,
                              (D, R) => D.SQLGetString(R, 0)).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Covers one calendar day, from midnight of pDate inclusive to the next midnight
        /// exclusive, whatever time pDate carries. pWhere is raw SQL appended before the ORDER BY,
        /// so it must begin with AND when not empty.
        /// </summary>
        static List<DataRow> interfaceLines(bool pIsTelephone, string pDateColumn, DateTime pDate, bool pUnposted, string pWhere)
        {
            return SdlData.GetTable("SELECT * FROM " + (pIsTelephone ? "SdTELInterface" : "SdPOSInterface") + " WITH (NOLOCK) WHERE " + pDateColumn + " >= " + DatabaseHandler.SQLDate(pDate.Date) +
                                    " AND " + pDateColumn + " < " + DatabaseHandler.SQLDate(pDate.Date.AddDays(1)) + (pUnposted ? " AND TransactionID IS NULL" : "") + pWhere + " ORDER BY " + pDateColumn)
                          .Rows.Cast<DataRow>().ToList();
        }

        static int idOrNone(DataRow pRow, string pColumn)
        {
            // NULL gives -1, matching the no-ID value used elsewhere.
            return SdlData.Column(pRow, pColumn) == DBNull.Value ? -1 : SdlData.GetInt(pRow, pColumn);
        }

        static string interfaceFolder(bool pIsTelephone)
        {
            string lSetting = pIsTelephone ? "TELInterfaceFolder" : "POSInterfaceFolder";
            // Path.Combine resolves a relative setting against the program's folder and keeps an
            // absolute one unchanged. Without the setting, interface/tel or interface/pos beside
            // the program is used.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[lSetting] ?? (pIsTelephone ? "interface/tel" : "interface/pos"));
        }

        /// <summary>Reads the interface's new files, a row a line (a line that does not read is logged and left out), and moves each into the "read" folder.</summary>
        static void readInterfaceFiles(bool pIsTelephone)
        {
            string lFolder = interfaceFolder(pIsTelephone);
            // No folder means nothing to import, and no read folder is created.
            if (!Directory.Exists(lFolder))
            {
                return;
            }
            // CreateDirectory leaves an existing folder as it is, so this also just yields the
            // full path.
            string lRead = Directory.CreateDirectory(Path.Combine(lFolder, "read")).FullName;
            // Files are taken in name order, so names that sort by time are imported in time
            // order. GetFiles lists no subfolders, so the read folder is never read again.
            foreach (string lFile in Directory.GetFiles(lFolder).OrderBy(F => F))
            {
                string lName = Path.GetFileName(lFile);
                // Blank and whitespace-only lines are skipped.
                foreach (string lText in File.ReadAllLines(lFile).Where(L => L.Trim().Length > 0))
                {
                    // The date is always the first field and the amount the last, whatever the
                    // count in between.
                    string[] f = lText.Split(',');
                    try
                    {
                        // The exact layout and the invariant culture are required, so any other
                        // date form raises FormatException, and the line is logged and skipped.
                        DateTime lDate = DateTime.ParseExact(f[0].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        decimal lAmount = Decimal.Parse(f[f.Length - 1].Trim(), CultureInfo.InvariantCulture);
                        // A charge's description joins every field between the fourth and the
                        // last, so commas inside it survive. The line "date,12,88,301,Tea,
                        // scones,45.50" gives room 12, check 88, product 301, description "Tea,
                        // scones" and amount 45.50.
                        PosDb.Execute(pIsTelephone
                            ? "INSERT INTO SdTELInterface (CallDate, Extension, NumberDialled, Duration, Cost, FileName) VALUES (" + DatabaseHandler.SQLDate(lDate) + ", " + Utils.SQLString(f[1].Trim(), false) + ", " +
                              Utils.SQLString(f[2].Trim(), false) + ", " + Int32.Parse(f[3].Trim(), CultureInfo.InvariantCulture) + ", " + GoodsReceived.sql(lAmount) + ", " + Utils.SQLString(lName, false) + ")"
                            : "INSERT INTO SdPOSInterface (DateReceived, IsSocket, Room, CheckNumber, ProductID, Description, Amount, FileName) VALUES (" + DatabaseHandler.SQLDate(lDate) + ", " +
                              DatabaseHandler.SQLBoolean(false) + ", " + Utils.SQLString(f[1].Trim(), false) + ", " + Utils.SQLString(f[2].Trim(), false) + ", " + Int32.Parse(f[3].Trim(), CultureInfo.InvariantCulture) + ", " +
                              Utils.SQLString(String.Join(",", f.Skip(4).Take(f.Length - 5)).Trim(), false) + ", " + GoodsReceived.sql(lAmount) + ", " + Utils.SQLString(lName, false) + ")");
                    }
                    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException)
                    {
                        // Only format, missing-field and overflow errors skip a single line. Any
                        // other exception leaves the loop with the file still in place.
                        Utils.WriteLog("Interface file " + lName + ": line not read: " + lText + " (" + ex.Message + ")", Utils.LogType.Error);
                    }
                }
                // Copy with overwrite followed by delete, so a file of the same name read earlier
                // is replaced in the read folder.
                File.Copy(lFile, Path.Combine(lRead, lName), true);
                File.Delete(lFile);
            }
        }

        #endregion
    }
}
