using System;
using System.Data;
using System.Linq;

namespace SdlUtils
{
    /// <summary>The person search of the front desk: the details of a contact that a search result shows.</summary>
    public class ContactSearch
    {
        /// <summary>A contact as the person search shows it: names, numbers, nationality, account, red flag and stays.</summary>
        public class ContactSearchFields
        {
            public int ContactID = -1;
            public string Title = "";
            public string Firstname = "";
            public string Lastname = "";
            public string IDNo = "";
            public string PassportNo = "";
            public string TelNumberCell = "";
            public string TelNumberHome = "";
            public string TelNumberWork = "";
            public string EmailAddress = "";
            public string Country = "";
            public string AccountName = "";
            public bool RedFlag;
            public int NumberOfStays;
            public int LastReservationID = -1;
            public DateTime LastArrival;
        }

        /// <summary>The search details of a contact; ContactID -1 where there is none.</summary>
        public static ContactSearchFields LoadPersonSearchDetails(int pContactID)
        {
            DataRow lRow = LoadContactRow(pContactID);
            ContactSearchFields lFields = new ContactSearchFields();
            if (lRow == null)
            {
                return lFields;
            }
            lFields.ContactID = pContactID;
            lFields.Title = SdlData.GetString(lRow, "Title");
            lFields.Firstname = SdlData.GetString(lRow, "Firstname");
            lFields.Lastname = SdlData.GetString(lRow, "Lastname");
            lFields.IDNo = SdlData.GetString(lRow, "IDNo");
            lFields.PassportNo = SdlData.GetString(lRow, "PassportNo");
            lFields.TelNumberCell = SdlData.GetString(lRow, "TelNumberCell");
            lFields.TelNumberHome = SdlData.GetString(lRow, "TelNumberHome");
            lFields.TelNumberWork = SdlData.GetString(lRow, "TelNumberWork");
            lFields.EmailAddress = SdlData.GetString(lRow, "EmailAddress");
            lFields.Country = SdlData.GetString(lRow, "Country");
            lFields.AccountName = SdlData.GetString(lRow, "AccountName");
            lFields.RedFlag = SdlData.GetBool(lRow, "RedFlag");
            lFields.NumberOfStays = SdlData.GetInt(lRow, "Stays");
            lFields.LastReservationID = SdlData.Column(lRow, "LastReservationID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "LastReservationID");
            lFields.LastArrival = SdlData.GetDate(lRow, "LastArrival");
            return lFields;
        }

        /// <summary>
        /// A contact's row with its title, nationality and account named, its stays counted (the active reservations it is
        /// a guest of) and its latest stay; null where there is no such contact.
        /// </summary>
        internal static DataRow LoadContactRow(int pContactID)
        {
            string lStays = "FROM SxReservationContacts X WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = X.ReservationID WHERE R.IsActive = 1 AND X.ContactID = C.ContactID";
            return SdlData.GetTable("SELECT C.*, T.Name AS Title, N.Name AS Country, A.Name AS AccountName, (SELECT COUNT(*) " + lStays + ") AS Stays, " +
                                    "(SELECT TOP 1 R.ReservationID " + lStays + " ORDER BY R.DateArrival DESC) AS LastReservationID, (SELECT MAX(R.DateArrival) " + lStays + ") AS LastArrival FROM " +
                                    SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON T.TitleID = C.TitleID LEFT JOIN " +
                                    SdlCache.GetSharedTableName("SlCountries") + " N WITH (NOLOCK) ON N.CountryID = C.CountryID LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") +
                                    " A WITH (NOLOCK) ON A.AccountID = C.AccountID WHERE C.ContactID = " + pContactID).Rows.Cast<DataRow>().FirstOrDefault();
        }
    }
}
