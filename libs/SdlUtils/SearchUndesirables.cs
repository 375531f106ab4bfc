using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The venue's undesirable guests: the contacts flagged red (SdContacts.RedFlag), searched by name, identity, number or
    /// e-mail, with the details (the reason is the contact's comment) that the screen shows of one.
    /// </summary>
    public class SearchUndesirables
    {
        /// <summary>What to search for; an empty field matches all, a given one matches where the contact's field holds it.</summary>
        public class UndersirablesModel
        {
            public string Firstname = "";
            public string Lastname = "";
            public string IDNo = "";
            public string TelNumber = "";
            public string EmailAddress = "";
        }

        /// <summary>An undesirable guest as the search lists it.</summary>
        public class UndersiablesTable
        {
            public int ContactID;
            public string Name = "";
            public string IDNo = "";
            public string TelNumberCell = "";
            public string EmailAddress = "";
            public string Reason = "";
        }

        /// <summary>
        /// An undesirable guest in full: who, where from, why, and the stays and balance the venue had of them; as reported to
        /// the register that venues share, by which venue and when, with RegisterID the register's ID of the entry.
        /// </summary>
        public class DisplayUndesirableMoreInfo
        {
            public int RegisterID = -1;
            public int ContactID = -1;
            public int VenueID = -1;
            public string VenueName = "";
            public DateTime DateReported;
            public string Firstname = "";
            public string Lastname = "";
            public string IDNo = "";
            public string PassportNo = "";
            public string TelNumberCell = "";
            public string EmailAddress = "";
            public string Address = "";
            public string Country = "";
            public string Reason = "";
            public int NumberOfStays;
            public DateTime LastArrival;
            public decimal Balance;
        }

        /// <summary>The undesirable guests that the search matches, by surname and name.</summary>
        public static List<UndersiablesTable> SearchUndesirablesTable(UndersirablesModel pParams)
        {
            UndersirablesModel lParams = pParams ?? new UndersirablesModel();
            List<string> lWhere = new List<string>() { "RedFlag = 1" };
            lWhere.AddRange(new[] { like("Firstname", lParams.Firstname), like("Lastname", lParams.Lastname), like("IDNo", lParams.IDNo), like("EmailAddress", lParams.EmailAddress) }.Where(W => W != null));
            if (!String.IsNullOrEmpty(lParams.TelNumber))
            {
                lWhere.Add("(" + like("TelNumberCell", lParams.TelNumber) + " OR " + like("TelNumberHome", lParams.TelNumber) + " OR " + like("TelNumberWork", lParams.TelNumber) + ")");
            }
            return SdlData.GetTable("SELECT ContactID, Firstname, Lastname, IDNo, TelNumberCell, EmailAddress, Comment FROM " + SdlCache.GetSharedTableName("SdContacts") +
                                    " WITH (NOLOCK) WHERE " + String.Join(" AND ", lWhere.ToArray()) + " ORDER BY Lastname, Firstname").Rows.Cast<DataRow>().Select(R => new UndersiablesTable()
                                    {
                                        ContactID = SdlData.GetInt(R, "ContactID"),
                                        Name = (SdlData.GetString(R, "Firstname") + " " + SdlData.GetString(R, "Lastname")).Trim(),
                                        IDNo = SdlData.GetString(R, "IDNo"),
                                        TelNumberCell = SdlData.GetString(R, "TelNumberCell"),
                                        EmailAddress = SdlData.GetString(R, "EmailAddress"),
                                        Reason = SdlData.GetString(R, "Comment")
                                    }).ToList();
        }

        /// <summary>The details of an undesirable guest; ContactID -1 where the contact is not flagged red (or does not exist).</summary>
        public static DisplayUndesirableMoreInfo UndesirableMoreInfoLoad(int pContactID)
        {
            DataRow lRow = ContactSearch.LoadContactRow(pContactID);
            if (lRow == null || !SdlData.GetBool(lRow, "RedFlag"))
            {
                return new DisplayUndesirableMoreInfo();
            }
            return new DisplayUndesirableMoreInfo()
            {
                ContactID = pContactID,
                VenueName = SdlCache.ActiveVenue.Name,
                Firstname = SdlData.GetString(lRow, "Firstname"),
                Lastname = SdlData.GetString(lRow, "Lastname"),
                IDNo = SdlData.GetString(lRow, "IDNo"),
                PassportNo = SdlData.GetString(lRow, "PassportNo"),
                TelNumberCell = SdlData.GetString(lRow, "TelNumberCell"),
                EmailAddress = SdlData.GetString(lRow, "EmailAddress"),
                Address = SdlData.GetString(lRow, "AddressHomeAddress").Length > 0 ? SdlData.GetString(lRow, "AddressHomeAddress") : SdlData.GetString(lRow, "AddressPostalAddress"),
                Country = SdlData.GetString(lRow, "Country"),
                Reason = SdlData.GetString(lRow, "Comment"),
                NumberOfStays = SdlData.GetInt(lRow, "Stays"),
                LastArrival = SdlData.GetDate(lRow, "LastArrival"),
                Balance = SdlData.GetDecimal(SdlData.GetTable("SELECT SUM(Amount) AS Balance FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND AccountID IS NULL AND ContactID = " + pContactID).Rows[0], "Balance")
            };
        }

        /// <summary>"column LIKE '%value%'" for a value given, null for none.</summary>
        private static string like(string pColumn, string pValue)
        {
            return String.IsNullOrEmpty(pValue) ? null : pColumn + " LIKE " + Utils.SQLString("%" + pValue.Trim() + "%", false);
        }
    }
}
