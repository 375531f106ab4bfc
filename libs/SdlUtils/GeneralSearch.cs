using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The desk's search: invoices, people, companies, reservations and groups' reservations that a key names (a number,
    /// or a part of a name, e-mail address or ID number) or that belong to a contact or an account.
    /// </summary>
    public class GeneralSearch
    {
        /// <summary>A thing found: its ID, what it is called and a line about it.</summary>
        public class SearchResult
        {
            public int ID;
            public string Name = "";
            public string Details = "";
        }

        readonly string mKey;
        readonly int mNumber;
        readonly int mContactID;
        readonly int mAccountID;

        public GeneralSearch(string pKey, int pContactID, int pAccountID)
        {
            mKey = (pKey ?? "").Trim().ToLowerInvariant();
            mNumber = Int32.TryParse(mKey, out mNumber) ? mNumber : -1;
            mContactID = pContactID;
            mAccountID = pAccountID;
        }

        /// <summary>Invoices of the number, of the contact (or its reservations) or of the account, the latest first.</summary>
        public List<SearchResult> Invoice()
        {
            return find("SELECT I.InvoiceID AS ID, I.DateCreated, I.Amount, I.IsCancelled, A.Name AS AccountName FROM SdInvoices I WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") +
                        " A ON A.AccountID = I.AccountID WHERE I.InvoiceID = " + mNumber + " OR I.ContactID = " + mContactID + " OR I.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WHERE X.ContactID = " +
                        mContactID + ") OR I.AccountID = " + mAccountID + " ORDER BY I.InvoiceID DESC",
                        R => "Invoice " + SdlData.GetInt(R, "ID"), R => SdlData.GetDate(R, "DateCreated").ToString("dd MMM yyyy") + ", " + SdlData.GetDecimal(R, "Amount").ToString("0.00") +
                                                                    (SdlData.GetBool(R, "IsCancelled") ? ", cancelled" : "") + (SdlData.GetString(R, "AccountName").Length > 0 ? ", " + SdlData.GetString(R, "AccountName") : ""));
        }

        /// <summary>People whose name, e-mail address, ID or cell number holds the key, or the contact, by name.</summary>
        public List<SearchResult> Person()
        {
            return find("SELECT ContactID AS ID, Firstname, Lastname, EmailAddress, TelNumberCell FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = " + mContactID +
                        (mKey.Length > 0 ? " OR " + like("ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '')") + " OR " + like("EmailAddress") + " OR " + like("IDNo") + " OR " + like("TelNumberCell") : "") +
                        " ORDER BY Lastname, Firstname",
                        R => (SdlData.GetString(R, "Firstname") + " " + SdlData.GetString(R, "Lastname")).Trim(),
                        R => String.Join(", ", new[] { SdlData.GetString(R, "EmailAddress"), SdlData.GetString(R, "TelNumberCell") }.Where(T => T.Length > 0).ToArray()));
        }

        /// <summary>Companies (accounts) whose name or number holds the key, or the account, by name.</summary>
        public List<SearchResult> Company()
        {
            return find("SELECT AccountID AS ID, Name, AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = " + mAccountID +
                        (mKey.Length > 0 ? " OR " + like("Name") + " OR " + like("AccountNumber") : "") + " ORDER BY Name",
                        R => SdlData.GetString(R, "Name"), R => SdlData.GetString(R, "AccountNumber"));
        }

        /// <summary>Reservations of the number, whose guest's name holds the key, of the contact, or booked by the account, the latest arrival first.</summary>
        public List<SearchResult> Reservation()
        {
            return reservations("1 = 1", (mKey.Length > 0 ? " OR " + like("ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')") : ""));
        }

        /// <summary>The group's reservations (those with members) of the number, whose group name holds the key, of the contact, or booked by the account.</summary>
        public List<SearchResult> MasterReservation()
        {
            return reservations("EXISTS (SELECT 1 FROM SdReservations M WHERE M.Group_ReservationID = R.ReservationID AND M.ReservationID <> R.ReservationID)", mKey.Length > 0 ? " OR " + like("R.GroupName") : "");
        }

        List<SearchResult> reservations(string pKind, string pNamed)
        {
            return find("SELECT R.ReservationID AS ID, R.GroupName, R.DateArrival, R.DateDepart, R.ReservationStatusID, P.Name AS Room, ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '') AS Guest " +
                        "FROM SdReservations R WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") +
                        " C WITH (NOLOCK) ON C.ContactID = R.ContactID WHERE " + pKind + " AND (R.ReservationID = " + mNumber + " OR R.Agent_AccountID = " + mAccountID +
                        " OR R.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WHERE X.ContactID = " + mContactID + ")" + pNamed + ") ORDER BY R.DateArrival DESC, R.ReservationID DESC",
                        R => "# " + SdlData.GetInt(R, "ID") + " " + (SdlData.GetString(R, "GroupName").Length > 0 ? SdlData.GetString(R, "GroupName") : SdlData.GetString(R, "Guest").Trim()),
                        R => SdlData.GetString(R, "Room") + ", " + SdlData.GetDate(R, "DateArrival").ToString("dd MMM yyyy") + " - " + SdlData.GetDate(R, "DateDepart").ToString("dd MMM yyyy") + ", " +
                             (SdlCache.ReservationStatuses.Find(S => S.ReservationStatusID == SdlData.GetInt(R, "ReservationStatusID")) ?? new SdlReservationStatus()).Description);
        }

        string like(string pColumn)
        {
            return "LOWER(" + pColumn + ") LIKE " + Utils.SQLString("%" + mKey + "%", false);
        }

        static List<SearchResult> find(string pSQL, Func<DataRow, string> pName, Func<DataRow, string> pDetails)
        {
            return SdlData.GetTable(pSQL).Rows.Cast<DataRow>().Select(R => new SearchResult() { ID = SdlData.GetInt(R, "ID"), Name = pName(R), Details = pDetails(R) }).ToList();
        }
    }
}
