/*
 * Handles three areas of a point-of-sale system: cached user lookups and float updates, choosing
 * and using a remote reservation backend, and building print slips. The user code reads the shared
 * SdlCache and writes floats straight to the SdUsers table. The remote reservation code picks one
 * of two IRemoteReservations implementations from the active venue's settings. Each slip class
 * works in two steps. Process saves a QueueItem, and GetSlips later turns the queued item, read
 * back through an interface, into SlipData for printing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using DatabaseHandlers.DatabaseInterface;
using POSSlipBuilder.Models;
using POSSlipBuilder.Unformatted;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;

using StandalonePOS.RemoteReservations;
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS
{

    /// <summary>
    /// Flat copy of a cached user's login and float fields, filled only by Users.mapToClass.
    /// </summary>
    public class User
    {
        public int UserID { get; set; }

        public string Firstname { get; set; }

        public string Lastname { get; set; }

        /// <summary>
        /// Holds the login password exactly as copied from the cached user.
        /// </summary>
        public string Password { get; set; }

        public bool IsSuperUser { get; set; }

        public bool FloatControl { get; set; }

        /// <summary>
        /// Changes to this property are not persisted; Users.UpdateUserFloat writes the float to
        /// SdUsers by user id instead.
        /// </summary>
        public decimal FloatAmount { get; set; }
    }

    /// <summary>
    /// Static helpers over the cached user list and the SdUsers table.
    /// </summary>
    public class Users
    {
        /// <summary>
        /// Keeps users who are active, whose login password is not exactly "CRS", and whose
        /// AuthApps include Accounting, then maps each to User; any failure is rethrown wrapped
        /// with a fixed message.
        /// </summary>
        public static List<User> LoadAll()
        {
            var posUsers = new List<User>();

            try {
                var users = SdlCache.Users.Where(U => U.IsActive).ToList();
                // Returning the new list here gives callers an empty list, not null, when no user
                // is active.
                if (users == null || users.Count <= 0) {
                    return posUsers;
                }

                // The compare is case-sensitive, so only the exact text "CRS" is dropped; AuthApps
                // is a flag set, so a user holding Accounting plus other apps still passes.
                users = users.Where(U => string.Compare(U.LoginPassword, "CRS", false) != 0 && (U.AuthApps & AuthApp.Accounting) != 0).ToList();

                posUsers = users.Select(U => mapToClass(U)).ToList();
            }
            catch (Exception ex) {
                throw new Exception("Could not Load User Info", ex);
            }

            return posUsers;
        }

        /// <summary>
        /// Returns false without touching the database when the amount or id is zero or negative,
        /// and true only when the update reports at least one affected row; database errors surface
        /// as a wrapped exception rather than false.
        /// </summary>
        public static bool UpdateUserFloat(decimal pFloatAmount, int pUserID)
        {
            bool success = false;

            if (pFloatAmount <= 0 || pUserID <= 0) {
                return success;
            }

            try {
                string cmdString;
                // The using block disposes the handler once the command has run, whether it
                // succeeds or throws.
                using (IDatabase Db = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Invariant culture keeps the decimal separator a period on any machine
                    // locale, so 150.5 is written as 150.5, never 150,5.
                    cmdString = "UPDATE SdUsers SET FloatAmount =" + pFloatAmount.ToString(CultureInfo.InvariantCulture) + " WHERE UserID =" + pUserID.ToString(CultureInfo.InvariantCulture);
                    Db.CreateCommand(cmdString, null);
                    if (Db.ExecuteNonQuery() > 0) {
                        success = true;
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("Could not update user float", ex);
            }

            return success;
        }

        /// <summary>
        /// One entry in a tip pick list; a user entry sets UserID and leaves AccountID at -1, an
        /// account entry does the reverse, and the "&lt;None&gt;" entry has both at -1.
        /// </summary>
        public struct TipUserAccountStruct
        {
            public int UserID;

            public string Name;

            public int AccountID;
        }

        /// <summary>
        /// Builds the list in a fixed order: the "&lt;None&gt;" entry, then every active user under
        /// its display name, then every active employee-type account; two active users and one
        /// employee account give four entries.
        /// </summary>
        public static List<TipUserAccountStruct> GetTipUsersAccounts()
        {
            List<TipUserAccountStruct> retList = new List<TipUserAccountStruct>();

            TipUserAccountStruct nullItem = new TipUserAccountStruct() {
                    UserID = -1, Name = "<None>", AccountID = -1
            };

            retList.Add(nullItem);

            var tmpUsers = SdlCache.Users.Where(a => a.IsActive).ToList();
            foreach (SdlUser user in tmpUsers) {
                TipUserAccountStruct userWithNoneItem = new TipUserAccountStruct() {
                        UserID = user.UserID, Name = SdlCache.UserDisplayName(user.UserID), AccountID = -1
                };
                retList.Add(userWithNoneItem);
            }

            var tmpAccounts = SdlCache.Accounts.Where(a => a.mIsActive && a.mAccountTypeID == (int) AccountTypes.Employee).ToList();
            foreach (AccountsStruct acc in tmpAccounts) {
                TipUserAccountStruct userWithNoneItem = new TipUserAccountStruct() {
                        UserID = -1, Name = acc.mName, AccountID = acc.mAccountID
                };
                retList.Add(userWithNoneItem);
            }

            return retList;
        }

        /// <summary>
        /// Loads the user fresh rather than from the cache to test the super-user flag, then falls
        /// back to the RemovePlateListItems permission, so a non-super user holding that permission
        /// also counts as admin.
        /// </summary>
        public static bool IsPosAdmin(int pUserID)
        {
            SdlUser user = new SdlUser();
            user.Load(pUserID);
            if (user.IsSuperUser) {
                return true;
            }

            return SdlCache.UserMayExecute(pUserID, POSAuthApps.RemovePlateListItems);
        }

        /// <summary>
        /// Copies the cached user's fields one to one, including the login password.
        /// </summary>
        private static User mapToClass(SdlUser pUser)
        {
            return new User() {
                    UserID = pUser.UserID,
                    Firstname = pUser.Firstname,
                    Lastname = pUser.Lastname,
                    Password = pUser.LoginPassword,
                    IsSuperUser = pUser.IsSuperUser,
                    FloatControl = pUser.FloatControl,
                    FloatAmount = pUser.FloatAmount
            };
        }



    }
}

namespace StandalonePOS.RemoteReservations
{
    /// <summary>
    /// Chooses the implementation only from whether the active venue has a non-empty
    /// NightsBridgeBBID, otherwise the socket-based one; it does not call IsActive, so callers must
    /// check that themselves.
    /// </summary>
    public class RemoteReservationsWrapper
    {
        public static IRemoteReservations GetRemoteReservations()
        {
            IRemoteReservations rR = null;
            if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.NightsBridgeBBID)) {
                rR = new NightsBridgeRemoteReservations();
            }
            else {
                rR = new LordaliaRemoteReservations();
            }
            return rR;
        }
    }

    /// <summary>
    /// Supports reading in-house guests and posting a table against a booking; every
    /// account-related member throws NotImplementedException.
    /// </summary>
    public class NightsBridgeRemoteReservations : IRemoteReservations
    {
        public RemoteResTypeEnum SystemType { get { return RemoteResTypeEnum.NightsBridge; } }

        /// <summary>
        /// Uses the same venue test as the wrapper, so an instance the wrapper returns reports
        /// active while the cached venue is unchanged.
        /// </summary>
        public bool IsActive()
        {
            if (string.IsNullOrEmpty(SdlCache.ActiveVenue.NightsBridgeBBID)) {
                return false;
            }

            return true;
        }

        public bool CanAccessServer()
        {
            var nightsBridgeAPI = new NightsBridgePosAPI();

            return nightsBridgeAPI.IsOnline();
        }

        /// <summary>
        /// Returns null when the server is offline; T must be the element type the API returns,
        /// because with any other T the as-cast yields null and Cast then throws.
        /// </summary>
        public List<T> GetInHouseGuests<T>()
        {
            if (!CanAccessServer()) {
                return null;
            }

            return ((object) new NightsBridgePosAPI().GetInHouseReservations() as List<T>).Cast<T>().ToList();
        }

        /// <summary>
        /// The posting object must be a NightsBridgePostingsStruct, since the unboxing cast throws
        /// InvalidCastException for anything else, and it needs a positive BookingID.
        /// </summary>
        public bool PostTable<T>(T pPostingsObjct, int pActiveUserID, out string pErrMessage)
        {
            pErrMessage = string.Empty;

            Structs.NightsBridgePostingsStruct args = (Structs.NightsBridgePostingsStruct) (object) pPostingsObjct;

            if (args.NightsBridgeRes.BookingID <= 0) {
                pErrMessage = "There must be a NightsBridge BookingID";
                return false;
            }

            // On a successful post the tab is loaded, stamped with the booking id, logged and
            // closed, in that order.
            if (new NightsBridgePosAPI().PostTable(args.PosTabID, args.NightsBridgeRes, ref pErrMessage)) {
                SdhPosTab posTab = new SdhPosTab();
                posTab.Load(args.PosTabID);
                // Setting the id before CloseTable means the tab object handed to CloseTable
                // already carries the booking id.
                posTab.ExternalReservationID = args.NightsBridgeRes.BookingID;

                ActivityLog.AddPosActivity($"Posted Pos Table (#{args.PosTabID}) to NightsBridge with BookingID # : {args.NightsBridgeRes.BookingID}", args.PosTabID, pActiveUserID);

                Tables.CloseTable(posTab, pActiveUserID, string.Empty);
                pErrMessage = string.Empty;
                return true;
            }

            // Keeps any message the API set and uses the generic text only when it left the
            // message empty.
            if (string.IsNullOrEmpty(pErrMessage)) {
                pErrMessage = "Unknown ERROR while attempting to post table";
            }

            return false;
        }

        /// <summary>
        /// Accounts are not supported by this backend, so callers must not use account features
        /// when SystemType is NightsBridge.
        /// </summary>
        public List<T> GetRemoteAccounts<T>()
        {
            throw new NotImplementedException("NightsBridge Remote Res Does not implement accounts");
        }

        public decimal GetRemoteAccountBalance(int pAccID)
        {
            throw new NotImplementedException("NightsBridge Remote Res Does not implement accounts");
        }

        public bool CloseToAccount(SdhPosTab pPosTab, out Structs.PrintDetails pPrintDetails, ref ReserTagInfo pReserTag)
        {
            pPrintDetails = null;
            throw new NotImplementedException("NightsBridge Remote Res Does not implement accounts");
        }

        public bool ReverseBatch(ref SdhPosTab pPosTab)
        {
            throw new NotImplementedException("NightsBridge Remote Res Does not implement Reverse Batch");
        }
    }

    /// <summary>
    /// Socket-based backend used whenever the venue has no NightsBridgeBBID; it reports its
    /// SystemType as Semper.
    /// </summary>
    public class LordaliaRemoteReservations : IRemoteReservations
    {
        public RemoteResTypeEnum SystemType { get { return RemoteResTypeEnum.Semper; } }

        /// <summary>
        /// Active only with a non-empty IP address string and a positive port; a venue with an
        /// address but port 0 is inactive.
        /// </summary>
        public bool IsActive()
        {
            if (string.IsNullOrEmpty(SdlCache.ActiveVenue.POSRemoteRes.IPAddressString)) {
                return false;
            }

            if (SdlCache.ActiveVenue.POSRemoteRes.IPPort <= 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each call creates a new PosSocketAPI and reads CanBeUsed; the other methods create
        /// another instance and check CanBeUsed again.
        /// </summary>
        public bool CanAccessServer()
        {
            var lordaliaPosInterface = new PosSocketAPI();

            return lordaliaPosInterface.CanBeUsed;
        }

        /// <summary>
        /// Returns null when unreachable, but an empty list if the second CanBeUsed check fails; T
        /// must be POSRemoteResInHouseGuests or the cast chain throws.
        /// </summary>
        public List<T> GetInHouseGuests<T>()
        {
            if (!CanAccessServer()) {
                return null;
            }

            List<POSRemoteResInHouseGuests> guests = new List<POSRemoteResInHouseGuests>();

            PosSocketAPI lordaliaPosAPI = new PosSocketAPI();
            if (lordaliaPosAPI.CanBeUsed) {
                guests = lordaliaPosAPI.GetInHouseGuests();
            }

            return ((object) guests as List<T>).Cast<T>().ToList();
        }

        /// <summary>
        /// Same pattern as GetInHouseGuests; T must be POSRemoteResAccount.
        /// </summary>
        public List<T> GetRemoteAccounts<T>()
        {
            if (!CanAccessServer()) {
                return null;
            }

            List<POSRemoteResAccount> accounts = new List<POSRemoteResAccount>();

            var lordaliaPosAPI = new PosSocketAPI();
            if (lordaliaPosAPI.CanBeUsed) {
                accounts = lordaliaPosAPI.GetAccounts();
            }

            return ((object) accounts as List<T>).Cast<T>().ToList();
        }

        /// <summary>
        /// Returns 0 both when the server is unreachable and when the socket cannot be used, so a
        /// zero balance alone does not show whether the lookup ran.
        /// </summary>
        public decimal GetRemoteAccountBalance(int pAccID)
        {
            if (!CanAccessServer()) {
                return 0;
            }

            var accBal = new decimal();

            PosSocketAPI lordaliaPosAPI = new PosSocketAPI();
            if (lordaliaPosAPI.CanBeUsed) {
                accBal = lordaliaPosAPI.GetAccountBalance(pAccID);
            }

            return accBal;
        }

        /// <summary>
        /// With a usable socket, a failed remote reversal returns false and leaves the tab's
        /// external ids untouched. Without a usable socket it fails only for a tab linked to an
        /// external reservation or account, so an unlinked tab still succeeds. On success all four
        /// external ids become -1 on the caller's tab through the ref parameter; nothing is saved
        /// here.
        /// </summary>
        public bool ReverseBatch(ref SdhPosTab pPosTab)
        {
            var lordaliaPosAPI = new PosSocketAPI();
            if (lordaliaPosAPI.CanBeUsed) {
                string message = string.Empty;
                if (!lordaliaPosAPI.ReverseBatch(pPosTab, out message)) {
                    message = "Client could not connect to Remote System!";
                    return false;
                }
            }
            else if (pPosTab.ExternalReservationID > 0 || pPosTab.ExternalAccountID > 0) {
                return false;
            }

            pPosTab.ExternalAccountID = -1;
            pPosTab.ExternalReservationID = -1;
            pPosTab.ExternalResContactID = -1;
            pPosTab.ExternalResAccountID = -1;

            return true;
        }

        /// <summary>
        /// The posting object must be a SemperPostingsStruct. The error text is set first, so a
        /// non-positive PosTabID returns with "POS Table does not exist!".
        /// </summary>
        public bool PostTable<T>(T pPostingsObjct, int pActiveUserID, out string pErrMessage)
        {
            Structs.SemperPostingsStruct args = (Structs.SemperPostingsStruct) (object) pPostingsObjct;

            pErrMessage = "POS Table does not exist!";
            if (args.PosTabID <= 0) {
                return false;
            }

            PosSocketAPI lordaliaAPI = new PosSocketAPI();
            if (lordaliaAPI.CanBeUsed) {
                SdhPosTab posTable = new SdhPosTab();
                posTable.Load(args.PosTabID);
                // The reservation id and name from the arguments go onto the tab before posting,
                // so the remote call receives the tab with them.
                posTable.ExternalReservationID = args.ExternalReservationID;
                posTable.Name = args.Name;
                if (lordaliaAPI.PostTable(posTable, args.ReservationID, args.AccNumber, out pErrMessage, args.SwappedTransactions, args.ExternalResContID, args.ExternalResAccID)) {
                    string logMessage = "Posted to remote system.";
                    // A reservation wins over an account. A positive ReservationID links the
                    // reservation, contact and reservation-account ids. Otherwise a non-empty
                    // AccNumber is parsed into ExternalAccountID, so "1042" becomes 1042, and
                    // non-numeric text throws FormatException.
                    if (args.ReservationID > 0) {
                        logMessage += $" Reservation Folio # : {args.ReservationID}";

                        posTable.ExternalReservationID = args.ReservationID;
                        posTable.ExternalResContactID  = args.ExternalResContID;
                        posTable.ExternalResAccountID  = args.ExternalResAccID;
                    }
                    else if (!string.IsNullOrEmpty(args.AccNumber)) {
                        logMessage                   += " Account Number : " + args.AccNumber;
                        posTable.ExternalAccountID = Convert.ToInt32(args.AccNumber);
                    }
                    // The table is closed before the activity is logged, and the log uses the
                    // tab's own PosTabID.
                    Tables.CloseTable(posTable, pActiveUserID, string.Empty);
                    ActivityLog.AddPosActivity(logMessage, posTable.PosTabID, pActiveUserID);
                    pErrMessage = string.Empty;
                    return true;
                }
            }

            // Reached when the socket is unusable or the remote post returns false, and it
            // replaces any message the API returned.
            pErrMessage = "Client could not connect to Remote System!";
            return false;
        }
    }
}

namespace StandalonePOS.Slips
{
    /// <summary>
    /// Cash-up slips follow the shared two-step pattern: Process queues the request, and GetSlips
    /// later renders it from the ICashup view of that queue item.
    /// </summary>
    public class Cashup
    {
        /// <summary>
        /// Builds one cash-up slip for the item's terminal, copies the item's PrintRaw onto it and
        /// logs the print against the item's user.
        /// </summary>
        public static List<SlipData> GetSlips(ICashup pItem)
        {
            SdhTerminal pt = SdhTerminals.Load(pItem.POSTerminalID);
            SlipData sd = CashupSlip.GetCashUpSlip(pItem.CashupID, pItem.UserID, pt);
            sd.PrintRaw = pItem.PrintRaw;
            var retVal = new List<SlipData> {sd};
            if (retVal.Count > 0) {
                ActivityLog.AddPosActivity("User Printed POS Cash Up " + pItem.CashupID, -1, pItem.UserID);
            }

            return retVal;
        }

        /// <summary>
        /// Unlike the other slip types, a cash-up queue item is always saved with PrintRaw set to
        /// true, not with the terminal's setting; Save's result is returned unchanged.
        /// </summary>
        public static bool Process(int pCashupID, int pUserID, SdhTerminal pTerminal)
        {
            var qi = new QueueItem {
                    QueueID = -1,
                    SlipType = SlipTypes.CashUp,
                    DateQueued = DateTime.Now,
                    PrintRaw = true,
                    UserID = pUserID,
                    POSTerminalID = pTerminal.PosTerminalID,
                    CashupID = pCashupID
            };
            return qi.Save();
        }
    }

    /// <summary>
    /// Docket slips can be rendered either as unformatted SlipData (GetSlips) or as formatted
    /// construction data (GetFormattedSlipData), and both use getDocketData.
    /// </summary>
    public class Docket
    {
        /// <summary>
        /// Returns null rather than an empty list when no docket data or transactions are found,
        /// otherwise a one-slip list; the printed user name is first and last name joined by a
        /// space.
        /// </summary>
        public static List<SlipData> GetSlips(IDocket pItem)
        {
            List<SlipData> retVal = new List<SlipData>();
            try {
                SdhTerminal posTerminal = SdhTerminals.Load(pItem.POSTerminalID);
                List<SdhTransaction> tmpTrans = new List<SdhTransaction>();

                string posTableName = string.Empty;
                int invoiceID       = -1;
                if (getDocketData(pItem, out tmpTrans, out posTableName, out invoiceID) == null || tmpTrans == null || tmpTrans.Count <= 0) {
                    return null;
                }

                retVal.Add(DocketSlip.GetDocketSlip(tmpTrans, posTerminal, posTableName,
                                                    pItem.ShowDeletedTables,
                                                    pItem.UserFirstName + " " + pItem.UserLastName,
                                                    pItem.RoomName,
                                                    pItem.ReservationID, SdlCache.ActiveVenue.ZapperSiteID, invoiceID, false, posTerminal.ExcludeResSystem, pItem.SupervisorID, pItem.UserID));
            }
            catch (Exception ex) {
                throw new Exception("Could not print pos docket", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Takes transactions either from the tab's unprocessed transactions, when InvoiceID is not
        /// positive, or from that invoice, whose id it then reports. It returns null, with an empty
        /// table name, when there are no transactions.
        /// </summary>
        private static SdhPosTab getDocketData(IDocket pPrintDocketInfo, out List<SdhTransaction> pTmpTrans, out string pPosTableName, out int pInvoiceID)
        {
            pTmpTrans       = new List<SdhTransaction>();
            pPosTableName   = string.Empty;
            pInvoiceID      = -1;
            SdhInvoice inv  = new SdhInvoice();
            SdhPosTab posTab = new SdhPosTab();
            posTab.Load(pPrintDocketInfo.PosTabID);

            if (pPrintDocketInfo.InvoiceID <= 0) {
                pTmpTrans = Transactions.GetPosUnprocessedTransactions(false, pPrintDocketInfo.PosTabID);
            }
            else {
                inv           = new SdhInvoice(pPrintDocketInfo.InvoiceID);
                pTmpTrans  = inv.Transactions;
                pInvoiceID = inv.InvoiceID;
            }

            if (pTmpTrans == null || pTmpTrans.Count <= 0) {
                return null;
            }

            // For a closed tab printed with ShowDeletedTables and no invoice asked for, the first
            // transaction's invoice id is reported only when every transaction has one; invoice
            // ids 57 and 57 give 57, while 57 and 0 keep -1.
            if (pPrintDocketInfo.ShowDeletedTables && posTab.Closed && pPrintDocketInfo.InvoiceID <= 0) {
                if (pTmpTrans.All(T => T.InvoiceID > 0)) {
                    pInvoiceID = pTmpTrans.FirstOrDefault().InvoiceID;
                }
            }

            var venue = SdlCache.ActiveVenue;

            // An account name switches to a fixed layout such as "Table : 4 - Smith   Covers : 2";
            // otherwise Tables.GetTableName builds the name.
            if (!string.IsNullOrEmpty(pPrintDocketInfo.AccountName) && posTab != null) {
                pPosTableName = "Table : " + posTab.Name + " - " + pPrintDocketInfo.AccountName + "   Covers : " + posTab.Covers;
            }
            else {
                pPosTableName = Tables.GetTableName(true, true, posTab.PosTabID, posTab);
            }

            return posTab;
        }

        /// <summary>
        /// Uses the same inputs as GetSlips but ignores getDocketData's null result, so an empty
        /// transaction list goes on to the formatted builder instead of returning null.
        /// </summary>
        public static DocketConstructionData GetFormattedSlipData(IDocket pItem)
        {
            try {
                SdhTerminal posTerminal = SdhTerminals.Load(pItem.POSTerminalID);
                List<SdhTransaction> tmpTrans = new List<SdhTransaction>();

                string posTableName = string.Empty;
                int invoiceID       = -1;
                getDocketData(pItem, out tmpTrans, out posTableName, out invoiceID);

                return new POSSlipBuilder.Formatted.DocketSlip().GetDocketSlipData(tmpTrans, posTerminal, posTableName,
                                                                           pItem.ShowDeletedTables,
                                                                           pItem.UserFirstName + " " + pItem.UserLastName,
                                                                           pItem.RoomName,
                                                                           pItem.ReservationID, SdlCache.ActiveVenue.ZapperSiteID, invoiceID, false, posTerminal.ExcludeResSystem, pItem.SupervisorID, pItem.UserID);
            }
            catch (Exception ex) {
                throw new Exception("Could not print pos docket", ex);
            }
        }

        /// <summary>
        /// Copies every docket field onto the queue item so GetSlips later reads the same values
        /// back through IDocket.
        /// </summary>
        public static bool Process(IDocket pData)
        {
            var qi = new QueueItem {
                    QueueID           = -1,
                    SlipType          = SlipTypes.Docket,
                    DateQueued        = DateTime.Now,
                    PrintRaw          = pData.PrintRaw, ReservationID = pData.ReservationID, AccountName = pData.AccountName, RoomName = pData.RoomName,
                    POSTerminalID     = pData.POSTerminalID, UserID   = pData.UserID, UserFirstName     = pData.UserFirstName,
                    UserLastName      = pData.UserLastName, SupervisorID = pData.SupervisorID,
                    ShowDeletedTables = pData.ShowDeletedTables,
                    PosTabID          = pData.PosTabID, InvoiceID = pData.InvoiceID
            };

            return qi.Save();
        }
    }

    /// <summary>
    /// Kitchen or bar order slips, queued by Process and rendered per printer by GetSlips.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Both out flags start false, so the early returns report no error with an empty list.
        /// Transaction ids are joined into an IN clause, so ids 5 and 9 give "IN (5,9)".
        /// </summary>
        public static List<SlipData> GetSlips(IOrder pItem, List<String> pInstalledPrinters, out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            pPrintError = pCombinedPrinterNotFound = false;

            if (pItem.TransactionIDs == null || pItem.TransactionIDs.Count <= 0) {
                return new List<SlipData>();
            }

            SdhTerminal posTerminal   = SdhTerminals.Load(pItem.POSTerminalID);
            List<SdhTransaction> trans = new SdhTransaction(TransactionTypes.Sale).LoadTransactions(" WHERE SdTransactions.TransactionID IN (" + string.Join(",", pItem.TransactionIDs.Select(x => x.ToString()).ToArray()) + ")");
            if (trans == null || trans.Count <= 0) {
                return new List<SlipData>();
            }

            string posTableName = SdhPosTab.GetName(pItem.PosTabID);
            int userID          = SdhPosTab.GetHeldByUserID(pItem.PosTabID);

            // ProcessWithMessage is true when any products-per-printer entry has a comment; the
            // builder sets the print-error and missing-combined-printer flags.
            List<SlipData> retSlipData = ProcessOrderSlip.GetPOSOrderSlips(new POSPrintDetails {
                                                                                 PosTabId = pItem.PosTabID, IsVoid = pItem.IsVoid, PosTerminal = posTerminal, Trans = trans,
                                                                                 ProcessWithMessage = pItem.ProductsPerPrinterList.Any(P => !string.IsNullOrEmpty(P.mComment)),
                                                                                 PosProductsPerPrinterList = pItem.ProductsPerPrinterList, TableName = posTableName,
                                                                                 UserId                    = pItem.UserID, CombinedPrinter = string.Empty, TransactionListViewDetails = pItem.OrderItems, EnablePlateControl = false, UsingLocalPrinting = false,
                                                                                 ActiveUserID              = pItem.UserID, PosTerminalID = pItem.POSTerminalID, ReturnsStruct = new List<POSReturnStock>()
                                                                         }, pInstalledPrinters, out pPrintError, out pCombinedPrinterNotFound);

            foreach (SlipData sd in retSlipData) {
                sd.PrintRaw = pItem.PrintRaw;
            }

            return retSlipData;
        }

        /// <summary>
        /// The queue item takes PrintRaw from the terminal loaded from the database and the rest
        /// from the print details.
        /// </summary>
        public static bool Process(POSPrintDetails pPrintDetails)
        {
            SdhTerminal posTerminal = SdhTerminals.Load(pPrintDetails.PosTerminalID);
            QueueItem qi            = new QueueItem {
                    QueueID    = -1,
                    SlipType   = SlipTypes.SaleOrder,
                    DateQueued = DateTime.Now,
                    PrintRaw   = posTerminal.PrintRaw
            };

            // A void queues every transaction, while a normal order queues only those not yet
            // POS-printed; transactions 1 (printed), 2 and 3 give [2, 3].
            qi.TransactionIDs             = pPrintDetails.IsVoid ? pPrintDetails.Trans.Select(T => T.TransactionID).ToList() : pPrintDetails.Trans.Where(T => !T.IsPOSPrinted).Select(T => T.TransactionID).ToList();
            qi.PosTabID                   = pPrintDetails.PosTabId;
            qi.UserID                     = pPrintDetails.UserId;
            qi.POSTerminalID              = pPrintDetails.PosTerminalID;
            qi.ProductsPerPrinterList     = pPrintDetails.PosProductsPerPrinterList;
            qi.OrderItems                 = pPrintDetails.TransactionListViewDetails;
            qi.IsVoid                     = pPrintDetails.IsVoid;

            // For a normal order the tab's POS-printed update runs before the queue item is saved,
            // so it happens even if Save then fails.
            if (!pPrintDetails.IsVoid) {
                SdhTransaction.UpdatePOSPrinted(pPrintDetails.PosTabId, false);
            }

            return qi.Save();
        }
    }

    /// <summary>
    /// Pay-out slips, one per transaction, queued by Process and rendered by GetSlips.
    /// </summary>
    public class Payout
    {
        /// <summary>
        /// Loads the listed transactions and builds one slip per transaction, in load order, each
        /// showing the user's first and last name and carrying the item's PrintRaw.
        /// </summary>
        public static List<SlipData> GetSlips(IPayout pItem)
        {
            SdhTransaction trans = new SdhTransaction(TransactionTypes.Sale);
            string transIDsList  = string.Join(",", pItem.TransactionIDs);
            var tmpTrans            = trans.LoadTransactions(" WHERE TransactionID IN (" + transIDsList + ")");
            SdhTerminal posTerminal = SdhTerminals.Load(pItem.POSTerminalID);
            string userFirstLast    = SdlUsers.getUserFirstLastName(pItem.UserID);

            var retVal = new List<SlipData>();

            foreach (SdhTransaction T in tmpTrans) {
                retVal.Add(PayoutSlip.GetPayOutSlip(T, posTerminal, userFirstLast));
            }

            foreach (SlipData sd in retVal) {
                sd.PrintRaw = pItem.PrintRaw;
            }

            return retVal;
        }

        /// <summary>
        /// Queues the given transaction ids with the terminal's PrintRaw setting.
        /// </summary>
        public static bool Process(List<int> pTransactionsIDs, int pActiveUserID, int pPOSTerminalID)
        {
            SdhTerminal posTerminal = SdhTerminals.Load(pPOSTerminalID);
            var qi = new QueueItem {
                    QueueID            = -1,
                    SlipType           = SlipTypes.PayOut,
                    DateQueued         = DateTime.Now,
                    PrintRaw           = posTerminal.PrintRaw,
                    UserID             = pActiveUserID,
                    POSTerminalID      = pPOSTerminalID,
                    TransactionIDs     = pTransactionsIDs
            };

            return qi.Save();
        }
    }

    /// <summary>
    /// Plate-control slips, which print the transactions now ready to be plated on a tab.
    /// </summary>
    public class PlateControlSlip
    {
        /// <summary>
        /// Loads all of the item's transactions, then plates only requested ids that were loaded,
        /// have a positive id, are already POS-printed, are in a plate-controlled category and are
        /// not yet plated. A requested id missing from AllTransactions is skipped. The terminal
        /// comes from the cache and is null when not found.
        /// </summary>
        public static List<SlipData> GetSlips(IPlateControl pItem, List<String> pInstalledPrinters, out string outPrintError)
        {
            var retVal                    = new List<SlipData>();
            var transToPlate              = new List<SdhTransaction>();

            List<SdhTransaction> allTrans = new SdhTransaction(TransactionTypes.Sale).LoadTransactions((" WHERE SdTransactions.TransactionID IN (" + string.Join(",", pItem.AllTransactions.Select(x => x.ToString()).ToArray()) + ")"));
            foreach (int P_TransactionID in pItem.TransactionsToPlate) {
                SdhTransaction tr = allTrans.FirstOrDefault(T => T.TransactionID == P_TransactionID);
                if (tr != null && tr.TransactionID > 0 && tr.IsPOSPrinted && PlateControl.IsCategoryPlateControlled(tr.CategoryID) && !tr.HasBeenPlated) {
                    transToPlate.Add(tr);
                }
            }

            var ppsd = new PosPlateDetails {
                    PosTabID     = pItem.PosTabID,
                    TransToPlate = transToPlate,
                    AllTrans     = allTrans,
                    PosTerminal  = SdlCache.Terminals.FirstOrDefault(T => T.PosTerminalID == pItem.POSTerminalID),
                    ActiveUserID = pItem.UserID
            };

            string posTableName = string.Empty;

            retVal = POSSlipBuilder.Unformatted.PlateControlSlip.GetPlateNowSlips(ppsd, pInstalledPrinters, out outPrintError);

            foreach (SlipData sd in retVal) {
                sd.PrintRaw = pItem.PrintRaw;
            }

            return retVal;
        }

        /// <summary>
        /// Copies the tab, user, terminal and both transaction id lists from the plate-control
        /// object, with PrintRaw taken from the terminal loaded from the database.
        /// </summary>
        public static bool Process(PlateControl pPosPlateDetails)
        {
            SdhTerminal posTerminal = SdhTerminals.Load(pPosPlateDetails.PosTerminalID);
            var qi = new QueueItem {
                    QueueID           = -1,
                    SlipType          = SlipTypes.PlateControl,
                    DateQueued        = DateTime.Now,
                    PrintRaw          = posTerminal.PrintRaw,
                    PosTabID          = pPosPlateDetails.PosTabID,
                    UserID            = pPosPlateDetails.ActiveUserID,
                    POSTerminalID     = pPosPlateDetails.PosTerminalID,
                    TransactionsToPlate = pPosPlateDetails.TransactionsToPlate,
                    AllTransactions   = pPosPlateDetails.AllTransactions
            };

            return qi.Save();
        }
    }
}
