using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
            string lSQL = "SELECT R.ReservationID, CASE WHEN R.IsConference = 1 THEN R.Conf_ReservationID ELSE -1 END AS ConferenceID, R.ContactID, R.Agent_AccountID, SUM(T.Amount) AS Balance, " +
                          "SUM(CASE WHEN T.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund = 1) THEN 1 ELSE 0 END) AS Refunds " +
                          "FROM SdReservations R WITH (NOLOCK) INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = R.ReservationID " +
                          "WHERE R.IsActive = 0 AND T.Cancel_TransactionID IS NULL";
            if (pGuest)
            {
                lSQL += " AND R.Agent_AccountID IS NULL";
            }
            else if ((pCompany || pAccount) && pPayBy != -1)
            {
                lSQL += " AND R.Agent_AccountID = " + pPayBy;
            }
            lSQL += " GROUP BY R.ReservationID, R.IsConference, R.Conf_ReservationID, R.ContactID, R.Agent_AccountID";
            List<RefundReservations> lRefunds = new List<RefundReservations>();
            foreach (DataRow lRow in SdlData.GetTable(lSQL).Rows)
            {
                decimal lBalance = SdlData.GetDecimal(lRow, "Balance");
                bool lToRefund = pProcessed ? SdlCache.IsZero(lBalance) && SdlData.GetInt(lRow, "Refunds") > 0 : lBalance < 0 && !SdlCache.IsZero(lBalance);
                if (!lToRefund)
                {
                    continue;
                }
                int lAccountID = SdlData.Column(lRow, "Agent_AccountID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "Agent_AccountID");
                int lContactID = SdlData.Column(lRow, "ContactID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "ContactID");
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
    }

    public partial class SdlAccount
    {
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
            if (pAccountID <= 0)
            {
                return;
            }
            DataTable lTable = SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = " + pAccountID);
            if (lTable.Rows.Count > 0)
            {
                DataRow lRow = lTable.Rows[0];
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
                if (pLoadContacts)
                {
                    Contacts = GetContacts(pAccountID);
                }
            }
        }
    }
}
