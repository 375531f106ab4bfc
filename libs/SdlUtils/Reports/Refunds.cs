using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils.Structs
{
    /// <summary>A reservation to refund: its guest or paying account, and its balance.</summary>
    public class RefundReservations
    {
        public int ReservationID;
        public int ConferenceID = -1;
        public int AccountID = -1;
        public int ContactID = -1;
        public string PaymentBy = "";
        public decimal Balance;
    }
}

namespace SdlUtils
{
    public partial class SdhReservation
    {
        /// <summary>
        /// The closed reservations (no longer active) to refund: those still in credit, or with pProcessed those whose
        /// credit has been paid back (nil balance after a refund). pGuest keeps the guests' own reservations (no paying
        /// account); pCompany or pAccount with pPayBy keeps those that account pays.
        /// </summary>
        public static List<RefundReservations> GetRefundReservations(bool pProcessed, bool pGuest, bool pCompany, bool pAccount, int pPayBy)
        {
            // One row per reservation: Balance sums its lines that stand (cancelled ones are left
            // out), and Refunds counts those lines that are of a refund type (ShowRefund). Refunds
            // is a count of lines, not an amount. A negative Balance is what is owed back to the
            // guest.
            string lSQL = "SELECT R.ReservationID, CASE WHEN R.IsConference = 1 THEN R.Conf_ReservationID ELSE -1 END AS ConferenceID, R.ContactID, R.Agent_AccountID, SUM(T.Amount) AS Balance, " +
                          "SUM(CASE WHEN T.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund = 1) THEN 1 ELSE 0 END) AS Refunds " +
                          "FROM SdReservations R WITH (NOLOCK) INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = R.ReservationID " +
                          "WHERE R.IsActive = 0 AND T.Cancel_TransactionID IS NULL";
            // pGuest wins. With it set, pCompany, pAccount and pPayBy are ignored.
            if (pGuest)
            {
                lSQL += " AND R.Agent_AccountID IS NULL";
            }
            else if ((pCompany || pAccount) && pPayBy != -1)
            {
                // With pPayBy -1 no account filter is added, so the guests' reservations come as
                // well as the accounts'.
                lSQL += " AND R.Agent_AccountID = " + pPayBy;
            }
            // Every column grouped here belongs to the reservation itself, so grouping still gives
            // one row per reservation.
            lSQL += " GROUP BY R.ReservationID, R.IsConference, R.Conf_ReservationID, R.ContactID, R.Agent_AccountID";
            List<RefundReservations> lRefunds = new List<RefundReservations>();
            foreach (DataRow lRow in SdlData.GetTable(lSQL).Rows)
            {
                decimal lBalance = SdlData.GetDecimal(lRow, "Balance");
                // With pProcessed, a reservation counts where its balance is nil and at least one
                // refund line stands. Without it, the balance must be below 0 and not nil by
                // IsZero. The two tests never both hold, so a reservation is in one list or the
                // other, never both.
                bool lToRefund = pProcessed ? SdlCache.IsZero(lBalance) && SdlData.GetInt(lRow, "Refunds") > 0 : lBalance < 0 && !SdlCache.IsZero(lBalance);
                if (!lToRefund)
                {
                    continue;
                }
                // A NULL account or contact becomes -1, the same as the fields' defaults.
                int lAccountID = SdlData.Column(lRow, "Agent_AccountID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "Agent_AccountID");
                int lContactID = SdlData.Column(lRow, "ContactID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "ContactID");
                // PaymentBy is the account's name where an account pays, and otherwise the name of
                // the guest's contact.
                lRefunds.Add(new RefundReservations()
                {
                    ReservationID = SdlData.GetInt(lRow, "ReservationID"),
                    ConferenceID = SdlData.GetInt(lRow, "ConferenceID"),
                    AccountID = lAccountID,
                    ContactID = lContactID,
                    PaymentBy = lAccountID > 0 ? SdlCache.GetAccountName(lAccountID) : SdlContact.GetTitleNameSurname(lContactID),
                    Balance = lBalance
                });
            }
            return lRefunds;
        }

        /// <summary>The closed reservations to refund (or with pProcessed those refunded), of guests and accounts alike.</summary>
        public static List<RefundReservations> GetRefundReservations(bool pProcessed)
        {
            // Sets no filter, so the guests' reservations and those of every account come alike.
            return GetRefundReservations(pProcessed, false, false, false, -1);
        }

        /// <summary>True where a refund stands on the reservation (a line of a refund type that is not cancelled).</summary>
        public static bool CheckRefund(int pResID)
        {
            // Only refunds that stand count, so a reservation whose refunds were all cancelled
            // gives false.
            return SdhTransaction.GetRefundTransactions(pResID).Count > 0;
        }
    }

    public partial class SdhTransaction
    {
        /// <summary>
        /// Pays pAmount back on the reservation (on the account where pAccountID is above 0): a line of the refund type
        /// pRefundTypeID (an expense type that SdlExpenseTypes.ShowRefund marks). False for another type or an unknown reservation.
        /// </summary>
        public static bool createRefund(int pResID, int pAccountID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID)
        {
            // Both checks come before anything is written, so a false here leaves no line and no
            // log entry.
            if (!SdlCache.IsRefund(pRefundTypeID) || Utils.CountRows("SdReservations", "WHERE ReservationID = " + pResID) == 0)
            {
                return false;
            }
            // Amount and AmountInclLevies are the same, so no levy is split out. pAmount is stored
            // as given, with its sign unchanged.
            SdhTransaction lRefund = new SdhTransaction(TransactionTypes.Expense)
            {
                ExpenseTypeID = pRefundTypeID, Amount = pAmount, AmountInclLevies = pAmount, ConfResID = pConfID, TerminalID = pTerminalID ?? "",
                Comments = SdlCache.GetExpenseTypeDescription(pRefundTypeID)
            };
            // Where the save fails, nothing is logged.
            if (!lRefund.SaveNew(pAccountID, pResID, -1, -1, false, pActiveUserID))
            {
                return false;
            }
            // Logged after the save so that TransactionID is the new line's ID. The amount shows
            // two decimals, e.g. 125.5 as "125.50".
            SdlActivityLog.AddActivity("Refund of " + pAmount.ToString("0.00") + " on reservation # " + pResID, ActivityCategory.Transactions, lRefund.TransactionID, pActiveUserID);
            return true;
        }

        /// <summary>Charges a cancellation fee of pAmount on the reservation (on the account where pAccountID is above 0).</summary>
        public static void CreateCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID)
        {
            // A sale with no product: UnitPrice, Amount and AmountInclLevies all equal pAmount.
            SdhTransaction lFee = new SdhTransaction(TransactionTypes.Sale)
            {
                Amount = pAmount, AmountInclLevies = pAmount, UnitPrice = pAmount, ConfResID = pConfID, TerminalID = pTerminalID ?? "", Comments = "Cancellation fee"
            };
            lFee.SaveNew(pAccountID, pResID, -1, -1, false, pActiveUserID);
            // Carries lFee.TransactionID as it stands after SaveNew.
            SdlActivityLog.AddActivity("Cancellation fee of " + pAmount.ToString("0.00") + " on reservation # " + pResID, ActivityCategory.Transactions, lFee.TransactionID, pActiveUserID);
        }

        /// <summary>The refunds that stand on the reservation, the first first.</summary>
        public static List<RefundTransactions> GetRefundTransactions(int pResID)
        {
            // Ordered by TransactionID, so the first refund captured comes first. A NULL AccountID
            // or BPayRefundID becomes -1.
            return SdlData.GetTable("SELECT T.TransactionID, T.ReservationID, T.AccountID, T.ExpenseTypeID, T.Amount, T.DateCreated, T.UserID, T.TerminalID, T.BPayRefundID " +
                                    "FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlExpenseTypes E WITH (NOLOCK) ON E.ExpenseTypeID = T.ExpenseTypeID " +
                                    "WHERE E.ShowRefund = 1 AND T.Cancel_TransactionID IS NULL AND T.ReservationID = " + pResID + " ORDER BY T.TransactionID").Rows.Cast<DataRow>()
                          .Select(R => new RefundTransactions()
                          {
                              TransactionID = SdlData.GetInt(R, "TransactionID"), ReservationID = pResID, Amount = SdlData.GetDecimal(R, "Amount"), DateCreated = SdlData.GetDate(R, "DateCreated"),
                              AccountID = SdlData.Column(R, "AccountID") == DBNull.Value ? -1 : SdlData.GetInt(R, "AccountID"), RefundType = SdlCache.GetExpenseTypeDescription(SdlData.GetInt(R, "ExpenseTypeID")),
                              UserName = SdlCache.UserDisplayName(SdlData.GetInt(R, "UserID")), TerminalID = SdlData.GetString(R, "TerminalID"),
                              BPayRefundID = SdlData.Column(R, "BPayRefundID") == DBNull.Value ? -1 : SdlData.GetInt(R, "BPayRefundID")
                          }).ToList();
        }

        /// <summary>What the reservation owes (negative: what is owed to its guest) after its lines that stand.</summary>
        public static decimal GetRefundReservationBalance(int pResID)
        {
            return CalcReservationBalances(pResID).OutstandingBalance;
        }

        /// <summary>Notes on a refund the card gateway's (BPay's) refund that paid it (SdTransactions.BPayRefundID).</summary>
        public static void SetBPayRefundIDOnTrans(int pBPayTranID, int pTranID)
        {
            // TransactionID identifies one line, so exactly one row should change. Where none
            // does, this throws and nothing is noted.
            if (PosDb.Execute("UPDATE SdTransactions SET BPayRefundID = " + pBPayTranID + " WHERE TransactionID = " + pTranID) != 1)
            {
                throw new Exception("There is no transaction " + pTranID);
            }
        }
    }

    public partial class SdlAccount
    {
        /// <summary>
        /// Stays -1 where no account was found, so accountID &gt; 0 tells a loaded account from an
        /// unsaved one.
        /// </summary>
        public int accountID = -1;
        public int accountTypeID = -1;
        public string name = "";

        public SdlAccount()
        {
        }

        /// <summary>The account of the ID as stored (an unsaved one where there is none).</summary>
        public SdlAccount(int pAccountID) : this(pAccountID, false)
        {
        }

        /// <summary>The account of the ID as stored with its details (an unsaved one where there is none), and its contacts where pLoadContacts.</summary>
        public SdlAccount(int pAccountID, bool pLoadContacts)
        {
            // IDs of 0 or less are not looked up, and the account is left unsaved with its
            // defaults.
            if (pAccountID <= 0)
            {
                return;
            }
            // The table's name comes from SdlCache.GetSharedTableName rather than being written
            // here.
            DataTable lTable = SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = " + pAccountID);
            if (lTable.Rows.Count > 0)
            {
                DataRow lRow = lTable.Rows[0];
                // Set only where a row was found. With no row every field keeps its default.
                accountID = pAccountID;
                accountTypeID = SdlData.GetInt(lRow, "AccountTypeID");
                name = SdlData.GetString(lRow, "Name");
                AccountNumber = SdlData.GetString(lRow, "AccountNumber");
                IsActive = SdlData.GetBool(lRow, "IsActive");
                countryID = SdlData.GetInt(lRow, "CountryID");
                VATRegNumber = SdlData.GetString(lRow, "VATRegNumber");
                Taxed = SdlData.GetBool(lRow, "Taxed");
                telNo = SdlData.GetString(lRow, "TelNo");
                faxNo = SdlData.GetString(lRow, "FaxNo");
                emailAddress = SdlData.GetString(lRow, "EmailAddress");
                AddressPostalCntryID = SdlData.GetInt(lRow, "AddressPostalCntryID");
                AddressPostalProv = SdlData.GetString(lRow, "AddressPostalProv");
                AddressPostalCity = SdlData.GetString(lRow, "AddressPostalCity");
                AddressPostalAddress = SdlData.GetString(lRow, "AddressPostalAddress");
                AddressPostalCode = SdlData.GetString(lRow, "AddressPostalCode");
                AddressWorkCntryID = SdlData.GetInt(lRow, "AddressWorkCntryID");
                AddressWorkProv = SdlData.GetString(lRow, "AddressWorkProv");
                AddressWorkCity = SdlData.GetString(lRow, "AddressWorkCity");
                AddressWorkAddress = SdlData.GetString(lRow, "AddressWorkAddress");
                AddressWorkCode = SdlData.GetString(lRow, "AddressWorkCode");
                // Contacts are read only on request, and Contacts stays as it was otherwise.
                if (pLoadContacts)
                {
                    Contacts = GetContacts(pAccountID);
                }
            }
        }
    }
}
