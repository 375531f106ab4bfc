using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Reads rows with one query; each row is mapped by the caller.</summary>
    static class PosDb
    {
        public static List<T> Rows<T>(string pSQL, Func<IDatabase, DbDataReader, T> pMap)
        {
            List<T> lList = new List<T>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lList.Add(pMap(lDb, lReader));
                    }
                }
            }
            return lList;
        }

        /// <summary>Runs an INSERT into a table whose key is an identity column, with its parameters added by pAddParameters; returns the new key.</summary>
        public static int InsertIdentity(string pSQL, Action<IDatabase> pAddParameters)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL + "; SELECT SCOPE_IDENTITY()", null);
                pAddParameters(lDb);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    do
                    {
                        if (lReader.FieldCount > 0 && lReader.Read())
                        {
                            return lDb.SQLGetId(lReader, 0);
                        }
                    }
                    while (lReader.NextResult());
                }
            }
            return -1;
        }

        /// <summary>
        /// Stores a row of a list (pTable, keyed by the identity pIDColumn) whose name is given and not another row's: its
        /// name and pValues (more columns' SET text) on the row of pID, else on a new row that gives pID its key.
        /// </summary>
        public static bool SaveNamedRow(string pTable, string pIDColumn, ref int pID, string pName, string pValues)
        {
            string lName = Utils.SQLString((pName ?? "").Trim(), false);
            if (lName == "''" || Utils.CountRows(pTable, "WHERE LOWER(Name) = LOWER(" + lName + ") AND " + pIDColumn + " <> " + pID) > 0)
            {
                return false;
            }
            if (pID <= 0)
            {
                pID = InsertIdentity("INSERT INTO " + pTable + " (Name) VALUES (" + lName + ")", D => { });
            }
            return pID > 0 && Execute("UPDATE " + pTable + " SET Name = " + lName + ", " + pValues + " WHERE " + pIDColumn + " = " + pID) > 0;
        }

        public static int Execute(string pSQL)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                return lDb.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Points the rows of each "Table.Column" that name one of pFromIDs at pToID; where the table's key (pKeyColumns, the
        /// other columns of a composite key) would then repeat, the row of the old ID is dropped instead.
        /// </summary>
        public static void Repoint(IEnumerable<string> pTableColumns, List<int> pFromIDs, int pToID, params string[] pKeyColumns)
        {
            string lFrom = String.Join(",", pFromIDs.Select(I => I.ToString()).ToArray());
            foreach (string lTableColumn in pTableColumns)
            {
                string lTable = lTableColumn.Substring(0, lTableColumn.LastIndexOf('.')), lColumn = lTableColumn.Substring(lTableColumn.LastIndexOf('.') + 1);
                string[] lKeys = pKeyColumns.Where(K => K.StartsWith(lTable + ".")).Select(K => K.Substring(lTable.Length + 1)).ToArray();
                if (lKeys.Length > 0)
                {
                    Execute("DELETE FROM " + lTable + " WHERE " + lColumn + " IN (" + lFrom + ") AND EXISTS (SELECT * FROM " + lTable + " K WHERE K." + lColumn + "=" + pToID +
                            String.Concat(lKeys.Select(K => " AND K." + K + "=" + lTable + "." + K)) + ")");
                }
                Execute("UPDATE " + lTable + " SET " + lColumn + "=" + pToID + " WHERE " + lColumn + " IN (" + lFrom + ")");
            }
        }

        /// <summary>
        /// Writes a row of a table keyed by one int column and returns its key: an UPDATE where the row of pID stands, else an
        /// INSERT (an identity key is given by the database; any other key is pID, or the next free one where pID is not set).
        /// </summary>
        public static int SaveRow(string pTable, string pKeyColumn, int pID, bool pIdentity, Dictionary<string, object> pValues)
        {
            Action<IDatabase> lParameters = D =>
            {
                foreach (KeyValuePair<string, object> lValue in pValues)
                {
                    // a null is an ID that is not set (an int); a date not set is a null date
                    object lObject = lValue.Value;
                    D.AddParameter("@" + lValue.Key, lObject == null || lObject is int ? DbType.Int32 : lObject is bool ? DbType.Boolean : lObject is decimal ? DbType.Decimal : lObject is double ? DbType.Double :
                                   lObject is DateTime ? DbType.DateTime : lObject is byte[] ? DbType.Binary : DbType.String,
                                   lObject is DateTime && (DateTime)lObject == DateTime.MinValue ? null : lObject, ParameterDirection.Input);
                }
            };
            if (pID > 0 && Rows("SELECT COUNT(*) FROM " + pTable + " WHERE " + pKeyColumn + "=" + pID, (D, R) => D.SQLGetId(R, 0)).First() > 0)
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("UPDATE " + pTable + " SET " + String.Join(", ", pValues.Keys.Select(C => C + "=@" + C)) + " WHERE " + pKeyColumn + "=" + pID, null);
                    lParameters(lDb);
                    lDb.ExecuteNonQuery();
                }
                return pID;
            }
            if (pIdentity)
            {
                return InsertIdentity("INSERT INTO " + pTable + " (" + String.Join(", ", pValues.Keys) + ") VALUES (" + String.Join(", ", pValues.Keys.Select(C => "@" + C)) + ")", lParameters);
            }
            int lID = pID > 0 ? pID : Rows("SELECT ISNULL(MAX(" + pKeyColumn + "), 0) + 1 FROM " + pTable, (D, R) => D.SQLGetId(R, 0)).First();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("INSERT INTO " + pTable + " (" + pKeyColumn + ", " + String.Join(", ", pValues.Keys) + ") VALUES (" + lID + ", " + String.Join(", ", pValues.Keys.Select(C => "@" + C)) + ")", null);
                lParameters(lDb);
                lDb.ExecuteNonQuery();
            }
            return lID;
        }
    }

    #region Users

    /// <summary>A user of the program (SdUsers), with the rights held (SxUserRights).</summary>
    public partial class SdlUser
    {
        public int UserID;
        public string Username = "";
        public string Firstname = "";
        public string Lastname = "";
        public string LoginPassword = "";
        public bool IsActive;
        public bool IsSuperUser;
        public AuthApp AuthApps;
        public bool FloatControl;
        public decimal FloatAmount;
        /// <summary>The user accepted the terms and conditions of use.</summary>
        public bool TCsAccepted;
        public List<int> Rights = new List<int>();

        /// <summary>Loads the user; false where there is none.</summary>
        public bool Load(int pUserID)
        {
            SdlUser lUser = SdlUsers.LoadAll("WHERE UserID=" + pUserID.ToString()).FirstOrDefault();
            if (lUser == null)
            {
                return false;
            }
            UserID = lUser.UserID;
            Username = lUser.Username;
            Firstname = lUser.Firstname;
            Lastname = lUser.Lastname;
            LoginPassword = lUser.LoginPassword;
            IsActive = lUser.IsActive;
            IsSuperUser = lUser.IsSuperUser;
            AuthApps = lUser.AuthApps;
            FloatControl = lUser.FloatControl;
            FloatAmount = lUser.FloatAmount;
            Rights = lUser.Rights;
            TCsAccepted = lUser.TCsAccepted;
            return true;
        }

        /// <summary>Writes the user's row back (its rights stay as stored); false where there is no such user.</summary>
        public bool Save()
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("UPDATE SdUsers SET Username=@Username, Firstname=@Firstname, Lastname=@Lastname, LoginPassword=@LoginPassword, IsActive=@IsActive, IsSuperUser=@IsSuperUser, " +
                                  "AuthApps=" + (int)AuthApps + ", FloatControl=@FloatControl, FloatAmount=@FloatAmount, TCsAccepted=@TCsAccepted WHERE UserID=" + UserID, null);
                lDb.AddParameter("@Username", DbType.String, Username ?? "", ParameterDirection.Input);
                lDb.AddParameter("@Firstname", DbType.String, Firstname ?? "", ParameterDirection.Input);
                lDb.AddParameter("@Lastname", DbType.String, Lastname ?? "", ParameterDirection.Input);
                lDb.AddParameter("@LoginPassword", DbType.String, LoginPassword ?? "", ParameterDirection.Input);
                lDb.AddParameter("@IsActive", DbType.Boolean, IsActive, ParameterDirection.Input);
                lDb.AddParameter("@IsSuperUser", DbType.Boolean, IsSuperUser, ParameterDirection.Input);
                lDb.AddParameter("@FloatControl", DbType.Boolean, FloatControl, ParameterDirection.Input);
                lDb.AddParameter("@FloatAmount", DbType.Decimal, FloatAmount, ParameterDirection.Input);
                lDb.AddParameter("@TCsAccepted", DbType.Boolean, TCsAccepted, ParameterDirection.Input);
                return lDb.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>Puts the reservation first in the user's recent folios (SdUserRecentFolios), which keep the latest ten; false for an unknown reservation.</summary>
        public static bool AddRecentFolio(int pReservationID, int pUserID)
        {
            if (Utils.CountRows("SdReservations", "WHERE ReservationID=" + pReservationID) == 0)
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SdUserRecentFolios WHERE UserID=" + pUserID + " AND ReservationID=" + pReservationID);
            PosDb.Execute("INSERT INTO SdUserRecentFolios (UserID, ReservationID, DateOpened) VALUES (" + pUserID + ", " + pReservationID + ", GETDATE())");
            PosDb.Execute("DELETE FROM SdUserRecentFolios WHERE UserID=" + pUserID + " AND ReservationID NOT IN (SELECT TOP 10 ReservationID FROM SdUserRecentFolios WHERE UserID=" + pUserID + " ORDER BY DateOpened DESC)");
            return true;
        }

        /// <summary>The last ten folios (reservations) that the user opened (SdUserRecentFolios), the latest first, each once.</summary>
        public static List<DbClasses.RecentFolioInfo> LoadRecentFolios(int pUserID)
        {
            return PosDb.Rows("SELECT TOP 10 F.ReservationID, MAX(F.DateOpened), MAX(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')), MAX(P.Name), MAX(R.DateArrival), MAX(R.DateDepart) " +
                              "FROM SdUserRecentFolios F WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = F.ReservationID " +
                              "LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID " +
                              "WHERE F.UserID = " + pUserID + " GROUP BY F.ReservationID ORDER BY MAX(F.DateOpened) DESC",
                (D, R) => new DbClasses.RecentFolioInfo()
                {
                    ReservationID = D.SQLGetId(R, 0), DateOpened = D.SQLGetDateTime(R, 1), GuestName = D.SQLGetString(R, 2).Trim(), RoomName = D.SQLGetString(R, 3),
                    DateArrival = D.SQLGetDateTime(R, 4), DateDepart = D.SQLGetDateTime(R, 5)
                });
        }
    }

    public partial class SdlUsers
    {
        public static List<SdlUser> LoadAll()
        {
            return LoadAll("");
        }

        public static List<SdlUser> LoadAll(string pWhere)
        {
            List<SdlUser> lUsers = PosDb.Rows("SELECT UserID, Username, Firstname, Lastname, LoginPassword, IsActive, IsSuperUser, AuthApps, FloatControl, FloatAmount, TCsAccepted FROM SdUsers WITH (NOLOCK) " + pWhere,
                (D, R) => new SdlUser()
                {
                    UserID = D.SQLGetId(R, 0), Username = D.SQLGetString(R, 1), Firstname = D.SQLGetString(R, 2), Lastname = D.SQLGetString(R, 3),
                    LoginPassword = D.SQLGetString(R, 4), IsActive = D.SQLGetBoolean(R, 5), IsSuperUser = D.SQLGetBoolean(R, 6), AuthApps = (AuthApp)D.SQLGetId(R, 7),
                    FloatControl = D.SQLGetBoolean(R, 8), FloatAmount = D.SQLGetDecimal(R, 9), TCsAccepted = D.SQLGetBoolean(R, 10)
                });
            foreach (var lRight in PosDb.Rows("SELECT UserID, RightID FROM SxUserRights WITH (NOLOCK)", (D, R) => new KeyValuePair<int, int>(D.SQLGetId(R, 0), D.SQLGetId(R, 1))))
            {
                SdlUser lUser = lUsers.FirstOrDefault(U => U.UserID == lRight.Key);
                if (lUser != null)
                {
                    lUser.Rights.Add(lRight.Value);
                }
            }
            return lUsers;
        }

        /// <summary>True where a user other than pUserID has the user name (in any case).</summary>
        public static bool UsernameExists(int pUserID, string pUserName)
        {
            return Utils.CountRows("SdUsers", "WHERE UserID<>" + pUserID + " AND LOWER(Username)=LOWER(" + Utils.SQLString(pUserName ?? "", false) + ")") > 0;
        }

        /// <summary>True where a user other than pUserID logs in with the password.</summary>
        public static bool PasswordExists(int pUserID, string pPassword)
        {
            return Utils.CountRows("SdUsers", "WHERE UserID<>" + pUserID + " AND LoginPassword=" + Utils.SQLString(pPassword ?? "", false)) > 0;
        }

        public static string getUserFirstLastName(int pUserID)
        {
            return SdlCache.UserDisplayName(pUserID);
        }

        /// <summary>Makes the user a super user (one with every right) or an ordinary one, logged as done by the active user; false where there is no such user.</summary>
        public static bool SetSuperUser(int pUserID, bool pSuperUser, int pActiveUserID)
        {
            if (PosDb.Execute("UPDATE SdUsers SET IsSuperUser=" + DatabaseHandler.SQLBoolean(pSuperUser) + " WHERE UserID=" + pUserID) <= 0)
            {
                return false;
            }
            SdlActivityLog.AddActivity("User " + getUserFirstLastName(pUserID) + (pSuperUser ? " made a super user" : " no longer a super user"), ActivityCategory.Admin, pUserID, pActiveUserID);
            return true;
        }
    }

    #endregion

    #region Accounts and contacts

    /// <summary>Debtor and house accounts (SdAccounts).</summary>
    public partial class SdlAccount
    {
        public static List<AccountsStruct> LoadAll()
        {
            return PosDb.Rows("SELECT AccountID, AccountNumber, Name, AccountTypeID, IsActive FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ORDER BY Name",
                (D, R) => new AccountsStruct() { mAccountID = D.SQLGetId(R, 0), mAccountNumber = D.SQLGetString(R, 1), mName = D.SQLGetString(R, 2), mAccountTypeID = D.SQLGetId(R, 3), mIsActive = D.SQLGetBoolean(R, 4) });
        }

        public static string GetName(int pAccountID)
        {
            return PosDb.Rows("SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE AccountID=" + pAccountID.ToString(), (D, R) => D.SQLGetString(R, 0)).FirstOrDefault() ?? "";
        }

        /// <summary>The rate name that the account's reservations are made at (SdAccounts.DefaultReservationRateNameID; -1 where it has none).</summary>
        public static int GetDefaultReservationRateNameID(int pAccountID)
        {
            return PosDb.Rows("SELECT DefaultReservationRateNameID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE AccountID=" + pAccountID.ToString(),
                              (D, R) => R.IsDBNull(0) ? -1 : D.SQLGetId(R, 0)).DefaultIfEmpty(-1).First();
        }

        /// <summary>True where the account has a credit limit that its balance plus pTotal would pass.</summary>
        public static bool CreditLimitExceeded(int pAccountID, decimal pTotal)
        {
            var lLimit = PosDb.Rows("SELECT HasCreditLimit, CreditLimit FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE AccountID=" + pAccountID.ToString(),
                                    (D, R) => new KeyValuePair<bool, decimal>(D.SQLGetBoolean(R, 0), D.SQLGetDecimal(R, 1))).FirstOrDefault();
            if (!lLimit.Key)
            {
                return false;
            }
            DebtorAgeing lAgeing = SdhDebtor.GetDebtorAgeingDebtors().FirstOrDefault(A => A.accountID == pAccountID);
            return lAgeing.balance + pTotal > lLimit.Value;
        }

        /// <summary>Merges accounts into a main account: whatever names them names the main one, and they are deleted.</summary>
        public static bool MergeAccountInfo(List<int> pAccountIDs, int pMainAccount, int pActiveUserID)
        {
            List<int> lIDs = (pAccountIDs ?? new List<int>()).Where(A => A > 0 && A != pMainAccount).Distinct().ToList();
            if (pMainAccount <= 0 || lIDs.Count <= 0 || Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"), "WHERE AccountID=" + pMainAccount) <= 0)
            {
                return false;
            }
            PosDb.Repoint(new[] { "SdTransactions.AccountID", "SdTransactions.Tip_AccountID", SdlCache.GetSharedTableName("SdContacts") + ".AccountID", "SdReservations.Other_AccountID",
                                  "SdReservations.Agent_AccountID", "SdReservations.Agent2_AccountID", "SdInvoices.AccountID", "SxReservationBillAccounts.AccountID", "SdPosTabs.AccountID",
                                  "SdlGoodsReceivedHeader.SupplierID" }, lIDs, pMainAccount);
            PosDb.Execute("DELETE FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE AccountID IN (" + String.Join(",", lIDs.Select(I => I.ToString()).ToArray()) + ")");
            SdlActivityLog.AddActivity("Accounts " + String.Join(",", lIDs.Select(I => I.ToString()).ToArray()) + " merged into account " + pMainAccount, ActivityCategory.Admin, pMainAccount, pActiveUserID);
            return true;
        }

        /// <summary>The active companies and agents (the accounts that book or pay for a reservation) whose name holds pAccountName.</summary>
        public static List<AccountsStruct> LoadBookedByPayByAccounts(string pAccountName)
        {
            return SdlCache.Accounts.Where(A => A.mIsActive && (A.mAccountTypeID == (int)AccountTypeConsts.Company || A.mAccountTypeID == (int)AccountTypeConsts.Agent)
                                               && (String.IsNullOrEmpty(pAccountName) || (A.mName ?? "").IndexOf(pAccountName, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }

        /// <summary>The contacts of the account (SdContacts.AccountID), by name.</summary>
        public static List<SdlContact> GetContacts(int pAccountID)
        {
            return PosDb.Rows("SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE AccountID = " + pAccountID + " ORDER BY Lastname, Firstname",
                              (D, R) => new SdlContact(D.SQLGetId(R, 0)));
        }

        /// <summary>The account's contacts as the account screen lists them.</summary>
        public static List<AccountContactDetails> GetContactDetails(int pAccountID)
        {
            return GetContacts(pAccountID).Select(C => new AccountContactDetails()
            {
                AccountID = pAccountID, ContactID = C.ContactID, Name = (C.Firstname + " " + C.Lastname).Trim(), EmailAddress = C.EmailAddress,
                TelNumberWork = C.TelNumberWork, TelNumberCell = C.TelNumberCell, IsActive = C.IsActive
            }).ToList();
        }

        /// <summary>One contact of the account; null where the contact is not the account's.</summary>
        public static AccountContactDetails GetContactDetails(int pAccountID, int pContactID)
        {
            return GetContactDetails(pAccountID).FirstOrDefault(C => C.ContactID == pContactID);
        }

        /// <summary>True where goods have been received from the supplier (SdlGoodsReceivedHeader.SupplierID).</summary>
        public static bool SupplierHasGRVRecorded(int pAccountID)
        {
            return Utils.CountRows("SdlGoodsReceivedHeader", "WHERE SupplierID = " + pAccountID) > 0;
        }

        /// <summary>The account numbers that more than one account holds (a month-end posts per account number).</summary>
        /// <summary>
        /// The accounts that the lines of a day-end (a month-end where pIsDayEnd is false) are charged to that the accounting
        /// package cannot take: without an account number, or with one that another account holds too.
        /// </summary>
        public static List<string> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
        {
            List<string> lDuplicates = GetDuplicateAccNumbers();
            return PosDb.Rows("SELECT DISTINCT A.Name, A.AccountNumber FROM SdTransactions T WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = T.AccountID " +
                              "WHERE T." + (pIsDayEnd ? "SalesReconID" : "MonthEndID") + " = " + pReconID + " ORDER BY A.Name", (D, R) => new[] { D.SQLGetString(R, 0), D.SQLGetString(R, 1) })
                         .Where(A => A[1] == "" || lDuplicates.Contains(A[1])).Select(A => A[0] + (A[1] == "" ? " (no account number)" : " (account number " + A[1] + " held twice)")).ToList();
        }

        public static List<string> GetDuplicateAccNumbers()
        {
            return PosDb.Rows("SELECT AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountNumber IS NOT NULL AND AccountNumber <> '' " +
                              "GROUP BY AccountNumber HAVING COUNT(*) > 1 ORDER BY AccountNumber", (D, R) => D.SQLGetString(R, 0));
        }

        /// <summary>True where an account other than pAccountID holds the account number (a number is one account's).</summary>
        public static bool CheckAccountExists(int pAccountID, string pAccountNumber)
        {
            return !String.IsNullOrEmpty((pAccountNumber ?? "").Trim()) && Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"),
                   "WHERE AccountNumber = " + Utils.SQLString(pAccountNumber.Trim(), false) + " AND AccountID <> " + pAccountID) > 0;
        }

        /// <summary>The account's number; "" for an unknown account.</summary>
        public static string GetAccountNumber(int pAccountID)
        {
            return PosDb.Rows("SELECT AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = " + pAccountID, (D, R) => D.SQLGetString(R, 0)).FirstOrDefault() ?? "";
        }

        /// <summary>Makes the contact one of the account's (SdContacts.AccountID); false where the account or the contact is unknown.</summary>
        public static bool AddContact(int pAccountID, int pContactID)
        {
            return Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"), "WHERE AccountID = " + pAccountID) > 0 &&
                   PosDb.Execute("UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET AccountID = " + pAccountID + " WHERE ContactID = " + pContactID) > 0;
        }

        /// <summary>Takes the contact off the account; false where the contact is not the account's.</summary>
        public static bool RemoveContact(int pAccountID, int pContactID)
        {
            return PosDb.Execute("UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET AccountID = NULL WHERE ContactID = " + pContactID + " AND AccountID = " + pAccountID) > 0;
        }

        /// <summary>The accounts that may be merged (the active ones only where pHideInactives), by name, each with its type and the transactions on it.</summary>
        public static List<MergableAccounts> GetMergableAccounts(bool pHideInactives)
        {
            return PosDb.Rows("SELECT A.AccountID, A.AccountNumber, A.Name, T.Name, A.IsActive, (SELECT COUNT(*) FROM SdTransactions X WITH (NOLOCK) WHERE X.AccountID = A.AccountID) FROM " +
                              SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) LEFT JOIN SdlAccountTypes T WITH (NOLOCK) ON T.AccountTypeID = A.AccountTypeID" +
                              (pHideInactives ? " WHERE A.IsActive = " + DatabaseHandler.SQLBoolean(true) : "") + " ORDER BY A.Name, A.AccountID",
                (D, R) => new MergableAccounts()
                {
                    AccountID = D.SQLGetId(R, 0), AccountNumber = D.SQLGetString(R, 1), Name = D.SQLGetString(R, 2), AccountType = D.SQLGetString(R, 3), IsActive = D.SQLGetBoolean(R, 4),
                    Transactions = D.SQLGetId(R, 5)
                });
        }
    }

    /// <summary>A contact (SdContacts).</summary>
    public partial class SdlContact
    {
        public int ContactID;
        public string Firstname = "";
        public string Lastname = "";
        public bool IsActive;

        static readonly string[] mContactColumns = { "SdTransactions.ContactID", "SdReservations.ContactID", "SdReservations.Account_ContactID", "SxReservationContacts.ContactID",
                                                     "SxReservationBillAccounts.ContactID", "SdInvoices.ContactID", "SxContactProfileInstance.ContactID", "SdPosTabs.ContactID" };

        /// <summary>Merges contacts into a main contact: their reservations, transactions, invoices and profile name the main one, and they are deleted.</summary>
        public static bool MergeContactInfo(List<int> pContactIDs, int pMainContactID, int pActiveUserID)
        {
            List<int> lIDs = (pContactIDs ?? new List<int>()).Where(C => C > 0 && C != pMainContactID).Distinct().ToList();
            if (pMainContactID <= 0 || lIDs.Count <= 0 || getContact(pMainContactID) == null)
            {
                return false;
            }
            PosDb.Repoint(mContactColumns, lIDs, pMainContactID, "SxReservationContacts.ReservationID", "SxContactProfileInstance.ProfileInstanceID");
            PosDb.Execute("DELETE FROM " + SdlCache.GetSharedTableName("SdContacts") + " WHERE ContactID IN (" + String.Join(",", lIDs.Select(I => I.ToString()).ToArray()) + ")");
            SdlActivityLog.AddActivity("Contacts " + String.Join(",", lIDs.Select(I => I.ToString()).ToArray()) + " merged into contact " + pMainContactID, ActivityCategory.Contact, pMainContactID, pActiveUserID);
            return true;
        }

        /// <summary>Deletes contacts (with their profile values); one that a reservation, transaction or invoice names stays. True where all were deleted.</summary>
        public static bool DeleteDatabaseContacts(List<int> pContactIDs, int pActiveUserID)
        {
            bool lAll = true;
            foreach (int lID in (pContactIDs ?? new List<int>()).Distinct())
            {
                if (mContactColumns.Where(C => !C.StartsWith("SxContactProfileInstance")).Any(C => Utils.CountRows(C.Split('.')[0], "WHERE " + C.Split('.')[1] + "=" + lID) > 0))
                {
                    lAll = false;
                    continue;
                }
                PosDb.Execute("DELETE FROM SxContactProfileInstance WHERE ContactID=" + lID);
                lAll = PosDb.Execute("DELETE FROM " + SdlCache.GetSharedTableName("SdContacts") + " WHERE ContactID=" + lID) > 0 && lAll;
                SdlActivityLog.AddActivity("Contact " + lID + " deleted", ActivityCategory.Contact, lID, pActiveUserID);
            }
            return lAll;
        }

        public static SdlContact getContact(int pContactID)
        {
            return PosDb.Rows("SELECT ContactID, Firstname, Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " WHERE ContactID=" + pContactID.ToString(),
                (D, R) => new SdlContact() { ContactID = D.SQLGetId(R, 0), Firstname = D.SQLGetString(R, 1), Lastname = D.SQLGetString(R, 2) }).FirstOrDefault();
        }
    }

    /// <summary>Debtors' balances.</summary>
    public partial class SdhDebtor
    {
        /// <summary>Each account's balance: its lines not paid in cash and not cancelled.</summary>
        public static List<DebtorAgeing> GetDebtorAgeingDebtors()
        {
            return PosDb.Rows("SELECT AccountID, SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE AccountID IS NOT NULL AND Cancel_TransactionID IS NULL GROUP BY AccountID",
                (D, R) => new DebtorAgeing() { accountID = D.SQLGetId(R, 0), balance = D.SQLGetDecimal(R, 1) });
        }

        /// <summary>What of the reservation is allocated to the account (billed to it): the sum of the reservation's lines on the account that stand.</summary>
        public static decimal GetDebtorAlloctions(int pAccountID, int pResID)
        {
            return PosDb.Rows("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND AccountID = " + pAccountID + " AND ReservationID = " + pResID,
                              (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
        }
    }

    /// <summary>Reservations (SdReservations).</summary>
    public partial class SdhReservation
    {
        /// <summary>The guest's name of a reservation (its group's name where it has no guest).</summary>
        public static string GetGuestName(int pReservationID)
        {
            return PosDb.Rows("SELECT ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''), ISNULL(R.GroupName,'') FROM SdReservations R LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") +
                              " C ON C.ContactID=R.ContactID WHERE R.ReservationID=" + pReservationID.ToString(),
                              (D, R) => D.SQLGetString(R, 0).Trim().Length > 0 ? D.SQLGetString(R, 0).Trim() : D.SQLGetString(R, 1)).FirstOrDefault() ?? "";
        }
    }

    #endregion

    #region Payment and expense types, devices, levies, taxes

    /// <summary>A reason a payout is made (SdlPayoutReasons).</summary>
    public partial class SdlPayoutReason
    {
        public int PayoutReasonID;
        public string Reason;
    }

    public partial class SdlPayoutReasons
    {
        public static List<SdlPayoutReason> GetPayoutReasons()
        {
            return PosDb.Rows("SELECT PayoutReasonID, Reason FROM SdlPayoutReasons WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY Reason",
                (D, R) => new SdlPayoutReason() { PayoutReasonID = D.SQLGetId(R, 0), Reason = D.SQLGetString(R, 1) });
        }
    }

    /// <summary>An expense type (SdlExpenseTypes): discounts, gratuities, refunds.</summary>
    public partial class SdlExpenseType
    {
        public int ExpenseTypeID;
        public string Description;
        public bool IsTaxable;
        public int TaxID;

        /// <summary>Saves the expense type (a new one gets its ID).</summary>
        public bool Save()
        {
            ExpenseTypeID = PosDb.SaveRow("SdlExpenseTypes", "ExpenseTypeID", ExpenseTypeID, true, new Dictionary<string, object>()
            {
                { "Description", Description ?? "" }, { "IsTaxable", IsTaxable }, { "TaxID", TaxID > 0 ? (object)TaxID : null }, { "IsActive", IsActive }
            });
            return ExpenseTypeID > 0;
        }
    }

    public partial class SdlExpenseTypes
    {
        public static List<SdlExpenseType> LoadAll()
        {
            return PosDb.Rows("SELECT ExpenseTypeID, Description, IsTaxable, TaxID, IsActive FROM SdlExpenseTypes WITH (NOLOCK)",
                (D, R) => new SdlExpenseType() { ExpenseTypeID = D.SQLGetId(R, 0), Description = D.SQLGetString(R, 1), IsTaxable = D.SQLGetBoolean(R, 2), TaxID = D.SQLGetId(R, 3), IsActive = R.IsDBNull(4) || D.SQLGetBoolean(R, 4) });
        }

        public static string GetExpenseTypeDescription(int pExpenseTypeID)
        {
            return SdlCache.GetExpenseTypeDescription(pExpenseTypeID);
        }

        /// <summary>The reasons a discount is given, in name order (the inactive ones too where pInclInActive).</summary>
        public static List<DiscountReasons> loadDiscountReasons(bool pInclInActive)
        {
            return PosDb.Rows("SELECT DiscountReasonID, DiscountReason, IsActive FROM SdlDiscountReasons WITH (NOLOCK)" + (pInclInActive ? "" : " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true)) +
                              " ORDER BY DiscountReason", (D, R) => new DiscountReasons() { DiscountReasonID = D.SQLGetId(R, 0), DiscountReason = D.SQLGetString(R, 1), IsActive = D.SQLGetBoolean(R, 2) });
        }
    }

    /// <summary>A payment type (SdlPaymentTypes).</summary>
    public partial class SdlPaymentType
    {
        public int PaymentTypeID;
        public string Description;
        public bool IsActive;

        /// <summary>Saves the payment type (a new one gets its ID).</summary>
        public bool Save()
        {
            PaymentTypeID = PosDb.SaveRow("SdlPaymentTypes", "PaymentTypeID", PaymentTypeID, true, new Dictionary<string, object>() { { "Description", Description ?? "" }, { "IsActive", IsActive } });
            return PaymentTypeID > 0;
        }

        public static List<SdlPaymentType> LoadAll()
        {
            return PosDb.Rows("SELECT PaymentTypeID, Description, IsActive FROM SdlPaymentTypes WITH (NOLOCK)",
                (D, R) => new SdlPaymentType() { PaymentTypeID = D.SQLGetId(R, 0), Description = D.SQLGetString(R, 1), IsActive = D.SQLGetBoolean(R, 2) });
        }
    }

    /// <summary>A card payment device (SdlPaymentDevices): its kind and where it listens.</summary>
    public partial class SdlPaymentDevices
    {
        public int PaymentDeviceID;
        public string Name;
        public int DeviceType;
        public string IPAddress;
        public int IPPort;

        /// <summary>The device's model: its DeviceType (PayBayDeviceType).</summary>
        public int ModelID
        {
            get { return DeviceType; }
            set { DeviceType = value; }
        }

        /// <summary>The port the device listens on: its IPPort.</summary>
        public int PortNumber
        {
            get { return IPPort; }
            set { IPPort = value; }
        }

        /// <summary>Saves the device as active (a new one gets the next free ID).</summary>
        public bool Save()
        {
            PaymentDeviceID = PosDb.SaveRow("SdlPaymentDevices", "PaymentDeviceID", PaymentDeviceID, false, new Dictionary<string, object>()
            {
                { "Name", Name ?? "" }, { "DeviceType", DeviceType }, { "IPAddress", IPAddress ?? "" }, { "IPPort", IPPort }, { "IsActive", true }
            });
            return PaymentDeviceID > 0;
        }

        public static List<SdlPaymentDevices> LoadAll()
        {
            return PosDb.Rows("SELECT PaymentDeviceID, Name, DeviceType, IPAddress, IPPort FROM SdlPaymentDevices WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true),
                (D, R) => new SdlPaymentDevices() { PaymentDeviceID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1), DeviceType = D.SQLGetId(R, 2), IPAddress = D.SQLGetString(R, 3), IPPort = D.SQLGetId(R, 4) });
        }

        /// <summary>The active devices other than pPaymentDeviceID that listen on the port.</summary>
        public static int CountDevicePort(int pPortNumber, int pPaymentDeviceID)
        {
            return Utils.CountRows("SdlPaymentDevices", "WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND IPPort = " + pPortNumber + " AND PaymentDeviceID <> " + pPaymentDeviceID);
        }
    }

    /// <summary>Levies (SdlLevies).</summary>
    public partial class SdlLevies
    {
        public static List<LevyInfo> LoadAll()
        {
            return PosDb.Rows("SELECT LevyID, Name, Percentage, IsActive, AccomOnly, Description FROM SdlLevies WITH (NOLOCK)",
                (D, R) => new LevyInfo() { mLevyID = D.SQLGetId(R, 0), mName = D.SQLGetString(R, 1), mPercentage = D.SQLGetDecimal(R, 2), mIsActive = D.SQLGetBoolean(R, 3), mAccomOnly = D.SQLGetBoolean(R, 4), mDescription = D.SQLGetString(R, 5) });
        }
    }

    /// <summary>Taxes (SdlTaxes) and the taxes of a category.</summary>
    public partial class SdhTaxes
    {
        /// <summary>The taxes that a levy is charged with (SxLevyTaxes).</summary>
        public static List<int> GetLevyTaxIDs(int pLevyID)
        {
            return PosDb.Rows("SELECT TaxID FROM SxLevyTaxes WITH (NOLOCK) WHERE LevyID = " + pLevyID + " ORDER BY TaxID", (D, R) => D.SQLGetId(R, 0));
        }

        public static List<TaxInfo> LoadAll()
        {
            return SdlCache.Taxes;
        }

        /// <summary>Saves a tax under its ID (a new one where pTaxID is not set).</summary>
        public static bool Save(int pTaxID, TaxInfo pTaxInfo)
        {
            return PosDb.SaveRow("SdlTaxes", "TaxID", pTaxID, true, new Dictionary<string, object>()
            {
                { "Name", pTaxInfo.mName ?? "" }, { "Percentage", (decimal)pTaxInfo.mPercentage }, { "IsActive", pTaxInfo.mIsActive }
            }) > 0;
        }

        internal static List<TaxInfo> load()
        {
            return PosDb.Rows("SELECT TaxID, Name, Percentage, IsActive FROM SdlTaxes WITH (NOLOCK)",
                (D, R) => new TaxInfo() { mTaxID = D.SQLGetId(R, 0), mName = D.SQLGetString(R, 1), mPercentage = (double)D.SQLGetDecimal(R, 2), mIsActive = D.SQLGetBoolean(R, 3) });
        }

        /// <summary>The taxes on an expense type (none where it is not taxable).</summary>
        public static List<TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
        {
            return SdlCache.GetExpenseTaxInfos(pExpenseTypeID);
        }

        /// <summary>
        /// The taxes on a category (SdlProductTypes.TaxID); on a taxed category the taxes of the reservation the line is for
        /// (pReservationID, SxReservationTaxes) where it has its own.
        /// </summary>
        public static List<TaxInfo> GetTaxInfos(int pProductTypeID, int pReservationID)
        {
            SdhProductType lType = SdlCache.GetProductType(pProductTypeID);
            if (lType == null || lType.TaxID <= 0)
            {
                return new List<TaxInfo>();
            }
            List<int> lOwn = pReservationID > 0 ? PosDb.Rows("SELECT TaxID FROM SxReservationTaxes WITH (NOLOCK) WHERE ReservationID=" + pReservationID, (D, R) => D.SQLGetId(R, 0)) : new List<int>();
            return LoadAll().Where(T => lOwn.Count > 0 ? lOwn.Contains(T.mTaxID) : T.mTaxID == lType.TaxID).ToList();
        }

        /// <summary>
        /// The taxes a category is charged (SxProductTypeTax); its first is the tax its lines take (SdlProductTypes.TaxID, none
        /// where none is given). False for an unknown category or tax.
        /// </summary>
        public static bool PutTaxes(int pProductTypeID, List<int> pTaxIDs)
        {
            List<int> lTaxIDs = (pTaxIDs ?? new List<int>()).Distinct().ToList();
            if (SdlCache.GetProductType(pProductTypeID) == null || !knownTaxes(lTaxIDs))
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SxProductTypeTax WHERE ProductTypeID=" + pProductTypeID);
            lTaxIDs.ForEach(T => PosDb.Execute("INSERT INTO SxProductTypeTax (ProductTypeID, TaxID) VALUES (" + pProductTypeID + ", " + T + ")"));
            PosDb.Execute("UPDATE SdlProductTypes SET TaxID=" + (lTaxIDs.Count > 0 ? lTaxIDs[0].ToString() : "NULL") + " WHERE ProductTypeID=" + pProductTypeID);
            return true;
        }

        /// <summary>
        /// The reservation's own taxes (SxReservationTaxes), which its taxed lines take in place of their category's; with
        /// pIsGroup those of every reservation of its group. None given: its categories' again. False for an unknown reservation or tax.
        /// </summary>
        public static bool SaveReservationTaxes(int pResID, List<int> pTaxIDs, bool pIsGroup)
        {
            List<int> lTaxIDs = (pTaxIDs ?? new List<int>()).Distinct().ToList();
            int lGroupID = PosDb.Rows("SELECT ISNULL(Group_ReservationID, ReservationID) FROM SdReservations WHERE ReservationID=" + pResID, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
            if (lGroupID <= 0 || !knownTaxes(lTaxIDs))
            {
                return false;
            }
            List<int> lReservations = pIsGroup ? PosDb.Rows("SELECT ReservationID FROM SdReservations WHERE ReservationID=" + lGroupID + " OR Group_ReservationID=" + lGroupID, (D, R) => D.SQLGetId(R, 0))
                                               : new List<int>() { pResID };
            foreach (int lReservationID in lReservations)
            {
                PosDb.Execute("DELETE FROM SxReservationTaxes WHERE ReservationID=" + lReservationID);
                lTaxIDs.ForEach(T => PosDb.Execute("INSERT INTO SxReservationTaxes (ReservationID, TaxID) VALUES (" + lReservationID + ", " + T + ")"));
            }
            return true;
        }

        /// <summary>
        /// The taxes a product of a quote is charged (SxQuoteTaxes), with pSaveForGroup for every product of the quote. False
        /// for an unknown quote, a product not on it, or an unknown tax.
        /// </summary>
        public static bool SaveQuoteTaxes(int pQuoteID, int pProdID, List<int> pTaxIDs, bool pSaveForGroup)
        {
            SdhQuote lQuote = new SdhQuote(pQuoteID);
            List<int> lTaxIDs = (pTaxIDs ?? new List<int>()).Distinct().ToList();
            if (lQuote.QuoteID <= 0 || (!pSaveForGroup && !lQuote.ProductIDs.Contains(pProdID)) || !knownTaxes(lTaxIDs))
            {
                return false;
            }
            foreach (int lProductID in pSaveForGroup ? lQuote.ProductIDs : new List<int>() { pProdID })
            {
                PosDb.Execute("DELETE FROM SxQuoteTaxes WHERE QuoteID=" + pQuoteID + " AND ProductID=" + lProductID);
                lTaxIDs.ForEach(T => PosDb.Execute("INSERT INTO SxQuoteTaxes (QuoteID, ProductID, TaxID) VALUES (" + pQuoteID + ", " + lProductID + ", " + T + ")"));
            }
            return true;
        }

        static bool knownTaxes(List<int> pTaxIDs)
        {
            return pTaxIDs.All(T => LoadAll().Any(L => L.mTaxID == T));
        }

        /// <summary>
        /// A change of tax rates from a date: the taxes at the old percentage go to the new one, those at the old long-stay
        /// percentage to the new long-stay one (a pair that is empty or alike changes nothing), and the lines from the date on
        /// with those taxes that no day-end or invoice holds yet (and that are no long stays) take their tax at the new
        /// percentage. False where a percentage given is no number or no tax had an old percentage.
        /// </summary>
        public static bool UpdateTaxPercentages(DateTime pDate, string pOldTaxPercentage, string pNewTaxPercentage, string pOldLongTaxPercentage, string pNewLongTaxPercentage, int pActiveUserID)
        {
            List<TaxInfo> lChanged = new List<TaxInfo>();
            foreach (string[] lPair in new[] { new[] { pOldTaxPercentage, pNewTaxPercentage }, new[] { pOldLongTaxPercentage, pNewLongTaxPercentage } })
            {
                decimal lOld, lNew;
                if (String.IsNullOrEmpty(lPair[0]) && String.IsNullOrEmpty(lPair[1]))
                {
                    continue;
                }
                if (!Decimal.TryParse(lPair[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out lOld) ||
                    !Decimal.TryParse(lPair[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out lNew) || lNew < 0)
                {
                    return false;
                }
                foreach (TaxInfo lTax in load().Where(T => (decimal)T.mPercentage == lOld && lOld != lNew))
                {
                    string lPercentage = lNew.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    PosDb.Execute("UPDATE SdlTaxes SET Percentage=" + lPercentage + " WHERE TaxID=" + lTax.mTaxID);
                    PosDb.Execute("UPDATE SdTransactions SET Tax1=ROUND(Amount*" + lPercentage + "/(100+" + lPercentage + "),2), Tax1Perc=" + lPercentage + " WHERE Tax1ID=" + lTax.mTaxID +
                                  " AND DateEffective>=" + DatabaseHandler.SQLDate(pDate.Date) + " AND Cancel_TransactionID IS NULL AND SalesReconID IS NULL AND InvoiceID IS NULL AND IsLongStay=" +
                                  DatabaseHandler.SQLBoolean(false) + " AND Tax1 <> 0");
                    SdlActivityLog.AddActivity("Tax " + lTax.mName + " changed from " + lOld + "% to " + lPercentage + "% from " + pDate.ToString("yyyy-MM-dd"), ActivityCategory.Rates, lTax.mTaxID, pActiveUserID);
                    lChanged.Add(lTax);
                }
            }
            return lChanged.Count > 0;
        }
    }

    #endregion

    #region POS lists

    /// <summary>A comment the POS offers for a product (a modifier option, SdlSellingOptions).</summary>
    public partial class SellingOptions
    {
        public int CommentID;
        public string Comment;

        /// <summary>Saves the comment (a new one gets the next free ID).</summary>
        public bool Save()
        {
            CommentID = PosDb.SaveRow("SdlSellingOptions", "CommentID", CommentID, false, new Dictionary<string, object>() { { "Comment", Comment ?? "" } });
            return CommentID > 0;
        }

        public static List<SellingOptions> LoadAll()
        {
            return PosDb.Rows("SELECT CommentID, Comment FROM SdlSellingOptions WITH (NOLOCK) ORDER BY Comment", (D, R) => new SellingOptions() { CommentID = D.SQLGetId(R, 0), Comment = D.SQLGetString(R, 1) });
        }
    }

    /// <summary>A table name the POS offers (SdlPredefinedTables).</summary>
    public partial class PredefinedTable
    {
        public int PredefinedTableID;
        public string Name;

        /// <summary>Stores the table name (a new one takes the next ID); false for an empty name or one another table has.</summary>
        public bool Save()
        {
            string lName = (Name ?? "").Trim();
            if (lName.Length == 0 || Utils.CountRows("SdlPredefinedTables", "WHERE Name=" + Utils.SQLString(lName, false) + " AND PredefinedTableID<>" + PredefinedTableID) > 0)
            {
                return false;
            }
            if (PredefinedTableID > 0 && PosDb.Execute("UPDATE SdlPredefinedTables SET Name=" + Utils.SQLString(lName, false) + " WHERE PredefinedTableID=" + PredefinedTableID) > 0)
            {
                return true;
            }
            PredefinedTableID = PosDb.Rows("SELECT ISNULL(MAX(PredefinedTableID), 0) + 1 FROM SdlPredefinedTables", (D, R) => D.SQLGetId(R, 0)).First();
            return PosDb.Execute("INSERT INTO SdlPredefinedTables (PredefinedTableID, Name) VALUES (" + PredefinedTableID + ", " + Utils.SQLString(lName, false) + ")") == 1;
        }
    }

    public partial class PredefinedTables
    {
        public static List<PredefinedTable> LoadAll()
        {
            return PosDb.Rows("SELECT PredefinedTableID, Name FROM SdlPredefinedTables WITH (NOLOCK) ORDER BY Name", (D, R) => new PredefinedTable() { PredefinedTableID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1) });
        }
    }

    /// <summary>A sub-category of products (SdlSubCategories).</summary>
    public partial class SubCategory
    {
        public int SubCategoryID;
        public int ProductTypeID;
        public string Name;
        public string Description;
        public int OnlineOrderingDisplayIndex;
        public bool IsActive;

        public static List<SubCategory> LoadAll()
        {
            return PosDb.Rows("SELECT SubCategoryID, ProductTypeID, Name, Description, OnlineOrderingDisplayIndex, IsActive FROM SdlSubCategories WITH (NOLOCK)",
                (D, R) => new SubCategory() { SubCategoryID = D.SQLGetId(R, 0), ProductTypeID = D.SQLGetId(R, 1), Name = D.SQLGetString(R, 2), Description = D.SQLGetString(R, 3), OnlineOrderingDisplayIndex = D.SQLGetId(R, 4), IsActive = D.SQLGetBoolean(R, 5) });
        }
    }

    /// <summary>The interfaces the venue runs: the fiscal device (ESD) from SdVenue.ESDDeviceID.</summary>
    public partial class SdlInterfaces
    {
        public int ESDDeviceID;

        public bool ESDActive
        {
            get { return ESDDeviceID > 0; }
        }

        public static SdlInterfaces Load()
        {
            return new SdlInterfaces() { ESDDeviceID = SdlCache.ActiveVenue.ESDDeviceID };
        }
    }

    /// <summary>The programs this site's licence lets it run (SdVenue.LicensedApps, a set of ProgramTypes bits).</summary>
    public partial class Devices
    {
        /// <summary>A computer or tablet that runs one of the programs: its own key, its name and the program (ProgramTypes).</summary>
        public class DeviceInfo
        {
            public int DeviceID = -1;
            public string DeviceName = "";
            public string MachineKey = "";
            public int ProgramType;
        }

        /// <summary>The device as registered (SdDevices), and whether the licence lets it run its program.</summary>
        public class DeviceExecuteInfo
        {
            public int DeviceID = -1;
            public bool MayExecute;
            public string Message = "";
        }

        public static bool MayExecuteApp(int pProgramType)
        {
            return (SdlCache.ActiveVenue.LicensedApps & pProgramType) != 0;
        }

        /// <summary>Registers the device under its key (or notes that it is seen again) and answers whether it may run its program.</summary>
        public static DeviceExecuteInfo Save(DeviceInfo pDevice)
        {
            string lKey = (pDevice.MachineKey ?? "").Trim();
            if (lKey.Length == 0)
            {
                return new DeviceExecuteInfo() { Message = "The device has no key." };
            }
            int lDeviceID = PosDb.Rows("SELECT DeviceID FROM SdDevices WHERE MachineKey=" + Utils.SQLString(lKey, false), (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
            string lName = Utils.SQLString(pDevice.DeviceName ?? "", false);
            if (lDeviceID > 0)
            {
                PosDb.Execute("UPDATE SdDevices SET DeviceName=" + lName + ", ProgramType=" + pDevice.ProgramType + ", LastSeen=GETDATE() WHERE DeviceID=" + lDeviceID);
            }
            else
            {
                lDeviceID = PosDb.InsertIdentity("INSERT INTO SdDevices (DeviceName, MachineKey, ProgramType, LastSeen) VALUES (" + lName + ", " + Utils.SQLString(lKey, false) + ", " + pDevice.ProgramType + ", GETDATE())", D => { });
            }
            bool lMay = MayExecuteApp(pDevice.ProgramType);
            return new DeviceExecuteInfo() { DeviceID = lDeviceID, MayExecute = lMay, Message = lMay ? "" : "This site's licence does not cover the program on this device." };
        }
    }

    #endregion

    #region Activity log, sequences, SQL text

    /// <summary>The activity log (SdActivityLog).</summary>
    public partial class SdlActivityLog
    {
        /// <summary>An activity a screen logs: what was done, its category, the item it was done to (a reservation's ID, …) and by whom.</summary>
        public class AddActivityData
        {
            public string Description = "";
            public ActivityCategory Category;
            public int Tag = -1;
            public int ActiveUserID = -1;
        }

        /// <summary>Logs an activity on a group: once on the group's reservation (pLinkID, a member's names its group) and once on each of its members.</summary>
        public static void AddGroupActivity(string pActivity, ActivityCategory pCategory, int pLinkID, int pUserID)
        {
            int lGroupID = PosDb.Rows("SELECT ISNULL(Group_ReservationID, ReservationID) FROM SdReservations WHERE ReservationID=" + pLinkID, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
            foreach (int lReservationID in PosDb.Rows("SELECT ReservationID FROM SdReservations WHERE ReservationID=" + lGroupID + " OR Group_ReservationID=" + lGroupID, (D, R) => D.SQLGetId(R, 0)))
            {
                AddActivity(pActivity, pCategory, lReservationID, pUserID);
            }
        }

        public static void AddActivity(string pActivity, ActivityCategory pCategory, int pLinkID, int pUserID)
        {
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("INSERT INTO SdActivityLog (Activity, CategoryID, LinkID, UserID, DateCreated) VALUES (@Activity, @CategoryID, @LinkID, @UserID, GETDATE())", null);
                    lDb.AddParameter("@Activity", DbType.String, pActivity ?? "", ParameterDirection.Input);
                    lDb.AddParameter("@CategoryID", DbType.Int32, (int)pCategory, ParameterDirection.Input);
                    lDb.AddParameter("@LinkID", DbType.Int32, pLinkID, ParameterDirection.Input);
                    lDb.AddParameter("@UserID", DbType.Int32, pUserID, ParameterDirection.Input);
                    lDb.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
            }
        }
    }

    /// <summary>Named counters (SdSequences) that give new IDs.</summary>
    public partial class SdlSequence
    {
        static readonly object mLock = new object();

        /// <summary>The next value of the named counter (1 for a new counter).</summary>
        public static int GetNextValue(string pName)
        {
            lock (mLock)
            {
                string lName = pName.Replace("'", "''");
                if (PosDb.Execute("UPDATE SdSequences SET Value=Value+1 WHERE Name='" + lName + "'") <= 0)
                {
                    PosDb.Execute("INSERT INTO SdSequences (Name, Value) VALUES ('" + lName + "', 1)");
                }
                return PosDb.Rows("SELECT Value FROM SdSequences WHERE Name='" + lName + "'", (D, R) => D.SQLGetId(R, 0)).First();
            }
        }
    }

    /// <summary>SQL text for values of a table's columns.</summary>
    public partial class Tables
    {
        /// <summary>
        /// Merges products into a main product: their sales, stock, recipes and goods received (for rooms, pIsAccomodation, also
        /// their reservations) name the main one; their rates and GL codes go, and they are deleted.
        /// </summary>
        public static bool MergeProducts(List<MergedProducts> pProducts, int pMainProductID, bool pIsAccomodation, int pActiveUserID)
        {
            List<int> lIDs = (pProducts ?? new List<MergedProducts>()).Select(P => P.ProductID).Where(P => P > 0 && P != pMainProductID).Distinct().ToList();
            if (pMainProductID <= 0 || lIDs.Count <= 0 || SdlCache.GetProduct(pMainProductID) == null)
            {
                return false;
            }
            string lIDList = String.Join(",", lIDs.Select(I => I.ToString()).ToArray());
            List<string> lColumns = new List<string>() { "SdTransactions.ProductID", "SdRecipeProducts.ProductID", "SdRecipeProducts.RecipeID", "SdlGoodsOnHand.ProductID", "SdlGoodsReceivedDetail.ProductID",
                                                         "SdlGoodsReturnedDetail.ProductID", "SdlIssuedStock.ProductID", "SdlStockTake.ProductID", "SdlStockLoss.ProductID", "SdlStockTransfers.ProductID" };
            if (pIsAccomodation)
            {
                lColumns.AddRange(new[] { "SdTransactions.Room_ProductID", "SdReservations.ProductID" });
            }
            PosDb.Repoint(lColumns, lIDs, pMainProductID);
            PosDb.Execute("DELETE FROM SdRateValues WHERE ProductID IN (" + lIDList + ")");
            PosDb.Execute("DELETE FROM SdlGLCodes WHERE ProductID IN (" + lIDList + ")");
            PosDb.Execute("DELETE FROM SdlProducts WHERE ProductID IN (" + lIDList + ")");
            SdlActivityLog.AddActivity("Products " + String.Join(", ", pProducts.Where(P => lIDs.Contains(P.ProductID)).Select(P => P.Name ?? P.ProductID.ToString()).ToArray()) +
                                       " merged into product " + pMainProductID, ActivityCategory.Stock, pMainProductID, pActiveUserID);
            return true;
        }

        /// <summary>A text value for a column, cut to the column's length; NULL for an empty value where pNullIfEmpty.</summary>
        public static string SQLString(string pTable, string pColumn, string pValue, bool pNullIfEmpty)
        {
            int lLength = PosDb.Rows("SELECT CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE LOWER(TABLE_NAME)='" + pTable.ToLowerInvariant() +
                                     "' AND LOWER(COLUMN_NAME)='" + pColumn.ToLowerInvariant() + "'", (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
            string lValue = pValue ?? "";
            if (lLength > 0 && lValue.Length > lLength)
            {
                lValue = lValue.Substring(0, lLength);
            }
            return Utils.SQLString(lValue, pNullIfEmpty);
        }
    }

    #endregion
}
