/*
 * Keeps guest contacts in the venue's shared contacts table, whose name
 * SdlCache.GetSharedTableName supplies to almost every query. A contact object is loaded by ID or
 * filled in by the caller, then stored by Save, which updates when ContactID is positive and
 * otherwise inserts and takes the new ID. The static methods read the same tables for other tasks:
 * display names, the guests of reservations, contacts to merge, delete or clean, guests to market
 * to, and a guest's stays and surveys. The review methods call the channel hub through
 * SdlCache.PMS2WEB for the active venue and log what it accepts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    public partial class SdlContact
    {
        #region Saving (the contact import)

        /// <summary>
        /// TitleID starts at -1. Save writes it into the SQL text through
        /// SdlBase.SdlDB.SQLSetIdStr, not as a parameter like the string fields.
        /// </summary>
        public int TitleID = -1;
        /// <summary>
        /// The string fields start as "", and addParameters also turns any null into "" before
        /// binding, so Save never sends a null text.
        /// </summary>
        public string TelNumberCell = "";
        public string TelNumberHome = "";
        public string TelNumberWork = "";
        public string EmailAddress = "";
        public string Comment = "";
        public string AddressPostalAddress = "";
        public string AddressHomeAddress = "";

        /// <summary>
        /// An empty contact for the caller to fill in. ContactID keeps its own initial value, and
        /// Save inserts only while it is not above 0.
        /// </summary>
        public SdlContact()
        {
        }

        /// <summary>The contact of the ID as stored; -1 for a new contact.</summary>
        public SdlContact(int pContactID)
        {
            // ContactID is set before any check, so a zero or negative ID leaves a new, unsaved
            // contact that Save will insert.
            ContactID = pContactID;
            if (pContactID <= 0)
            {
                return;
            }
            // Loads the row of this ID from the shared contacts table.
            DataTable lTable = SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = " + pContactID);
            if (lTable.Rows.Count == 0)
            {
                // An ID that is not stored falls back to -1, so the object acts as a new contact
                // and Save inserts instead of updating a missing row.
                ContactID = -1;
                return;
            }
            // Only the first row is read, and each stored column is copied into its field through
            // the SdlData getters.
            DataRow lRow = lTable.Rows[0];
            TitleID = SdlData.GetInt(lRow, "TitleID");
            Firstname = SdlData.GetString(lRow, "Firstname");
            Lastname = SdlData.GetString(lRow, "Lastname");
            TelNumberCell = SdlData.GetString(lRow, "TelNumberCell");
            TelNumberHome = SdlData.GetString(lRow, "TelNumberHome");
            TelNumberWork = SdlData.GetString(lRow, "TelNumberWork");
            EmailAddress = SdlData.GetString(lRow, "EmailAddress");
            Comment = SdlData.GetString(lRow, "Comment");
            AddressPostalAddress = SdlData.GetString(lRow, "AddressPostalAddress");
            AddressHomeAddress = SdlData.GetString(lRow, "AddressHomeAddress");
            IsActive = SdlData.GetBool(lRow, "IsActive");
        }

        /// <summary>The ID of the title of that name; the venue's default title where there is none.</summary>
        public static int GetTitleID(string pTitle)
        {
            // Looks the title up by exact name. A null name is searched as "", and the name goes
            // through Utils.SQLString.
            DataTable lTable = SdlData.GetTable("SELECT TitleID FROM " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) WHERE Name = " + Utils.SQLString(pTitle ?? "", false));
            // A name with no match, e.g. a spelling not in SdlTitles, gives
            // SdlCache.ActiveVenue.DefaultTitleID. Where several titles match, the first row wins.
            return lTable.Rows.Count == 0 ? SdlCache.ActiveVenue.DefaultTitleID : SdlData.GetInt(lTable.Rows[0], "TitleID");
        }

        /// <summary>True where the contact is flagged red (SdContacts.RedFlag), an undesirable guest.</summary>
        public static bool IsRedFlag(int pContactID)
        {
            // Counts the rows that have both RedFlag = 1 and this ID. Any count above zero means
            // red, so an unknown ID gives false.
            return Utils.CountRows(SdlCache.GetSharedTableName("SdContacts"), "WHERE RedFlag = 1 AND ContactID = " + pContactID) > 0;
        }

        /// <summary>Stores the contact (a new one gets its ID).</summary>
        public bool Save(int pUserID)
        {
            // Any exception, from the connection or from the command, is logged and turned into
            // false, so callers learn of failure only through the return value.
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    string lTable = SdlCache.GetSharedTableName("SdContacts");
                    // A positive ID means a stored contact and takes the UPDATE. Zero or negative
                    // takes the INSERT and gets a fresh ID.
                    if (ContactID > 0)
                    {
                        // The UPDATE leaves IsActive and DateCreated as they are and changes only
                        // the title, names, numbers, e-mail, comment and both addresses.
                        lDb.CreateCommand("UPDATE " + lTable + " SET TitleID = " + SdlBase.SdlDB.SQLSetIdStr(TitleID) + ", Firstname = @Firstname, Lastname = @Lastname, TelNumberCell = @TelNumberCell, " +
                                          "TelNumberHome = @TelNumberHome, TelNumberWork = @TelNumberWork, EmailAddress = @EmailAddress, Comment = @Comment, " +
                                          "AddressPostalAddress = @AddressPostalAddress, AddressHomeAddress = @AddressHomeAddress WHERE ContactID = " + ContactID, null);
                        // The parameters are added after CreateCommand, because that call builds
                        // the command they attach to.
                        addParameters(lDb);
                        // Success means exactly one row changed. An ID whose row is gone gives 0
                        // and so false.
                        return lDb.ExecuteNonQuery() == 1;
                    }
                    // A new contact is stored active (IsActive = 1), with the database's current
                    // time as DateCreated. addParameters is handed to InsertIdentity to bind the
                    // same nine parameters, and the call's result becomes ContactID.
                    ContactID = PosDb.InsertIdentity("INSERT INTO " + lTable + " (TitleID, Firstname, Lastname, TelNumberCell, TelNumberHome, TelNumberWork, EmailAddress, Comment, AddressPostalAddress, AddressHomeAddress, IsActive, DateCreated) " +
                                      "VALUES (" + SdlBase.SdlDB.SQLSetIdStr(TitleID) + ", @Firstname, @Lastname, @TelNumberCell, @TelNumberHome, @TelNumberWork, @EmailAddress, @Comment, @AddressPostalAddress, @AddressHomeAddress, 1, GETDATE())", addParameters);
                    // A non-positive ID from InsertIdentity counts as failure. The contact then
                    // stays new, so a later Save inserts again.
                    return ContactID > 0;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }

        /// <summary>
        /// Binds the nine string parameters that the UPDATE and the INSERT share. Each null field
        /// goes in as "", so those columns get empty strings and not NULL.
        /// </summary>
        private void addParameters(IDatabase pDb)
        {
            pDb.AddParameter("@Firstname", DbType.String, Firstname ?? "", ParameterDirection.Input);
            pDb.AddParameter("@Lastname", DbType.String, Lastname ?? "", ParameterDirection.Input);
            pDb.AddParameter("@TelNumberCell", DbType.String, TelNumberCell ?? "", ParameterDirection.Input);
            pDb.AddParameter("@TelNumberHome", DbType.String, TelNumberHome ?? "", ParameterDirection.Input);
            pDb.AddParameter("@TelNumberWork", DbType.String, TelNumberWork ?? "", ParameterDirection.Input);
            pDb.AddParameter("@EmailAddress", DbType.String, EmailAddress ?? "", ParameterDirection.Input);
            pDb.AddParameter("@Comment", DbType.String, Comment ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressPostalAddress", DbType.String, AddressPostalAddress ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressHomeAddress", DbType.String, AddressHomeAddress ?? "", ParameterDirection.Input);
        }

        #endregion

        /// <summary>The guests (the main guest and those added) of each reservation, for the pre-check-in form.</summary>
        public static List<Structs.PreCheckInGuestListStruct> GetPreCheckInContactsList(List<int> pResIDs)
        {
            // A null or empty list returns an empty list without a query, which also keeps the IN
            // () clause from being empty.
            if (pResIDs == null || pResIDs.Count <= 0)
            {
                return new List<Structs.PreCheckInGuestListStruct>();
            }
            // Joins each reservation to its main contact and to every contact listed for it in
            // SxReservationContacts. A main guest with two added guests gives three rows, and a
            // contact that is both main and listed still gives one row, because the OR matches
            // each contact row once. The mapper reads columns by position, so the select list must
            // keep the order of indexes 0 to 8.
            return PosDb.Rows("SELECT R.ReservationID, C.ContactID, C.Firstname, C.Lastname, C.EmailAddress, C.TelNumberCell, R.DateArrival, R.DateDepart, R.WebChecked FROM SdReservations R WITH (NOLOCK) " +
                              "INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID OR C.ContactID IN (SELECT X.ContactID FROM SxReservationContacts X " +
                              "WHERE X.ReservationID = R.ReservationID) WHERE R.ReservationID IN (" + String.Join(",", pResIDs.Select(R => R.ToString()).ToArray()) + ") ORDER BY R.ReservationID, C.ContactID",
                (D, R) => new Structs.PreCheckInGuestListStruct()
                {
                    ReservationID = D.SQLGetId(R, 0), ContactID = D.SQLGetId(R, 1), Firstname = D.SQLGetString(R, 2), Lastname = D.SQLGetString(R, 3), EmailAddress = D.SQLGetString(R, 4),
                    TelNumberCell = D.SQLGetString(R, 5), DateArrival = D.SQLGetDateTime(R, 6), DateDepart = D.SQLGetDateTime(R, 7), IsWebChecked = D.SQLGetBoolean(R, 8)
                });
        }

        #region Names

        /// <summary>"Title Surname" of a contact, e.g. "Mr Smith".</summary>
        public static string GetTitleSurname(int pContactID)
        {
            // Each of the three name methods costs one query through getTitleNameSurname. lName
            // holds the title, first name and surname at 0, 1 and 2.
            string[] lName = getTitleNameSurname(pContactID);
            // join drops the space where a part is empty, so a contact with no title and surname
            // Smith gives "Smith".
            return join(lName[0], lName[2]);
        }

        /// <summary>"Title Name Surname" of a contact, e.g. "Mr John Smith".</summary>
        public static string GetTitleNameSurname(int pContactID)
        {
            string[] lName = getTitleNameSurname(pContactID);
            // The joins are nested, so "Mr", "" and "Smith" give join("", "Smith") = "Smith" and
            // then "Mr Smith", with no double space.
            return join(lName[0], join(lName[1], lName[2]));
        }

        /// <summary>"Name Surname" of a contact, e.g. "John Smith".</summary>
        public static string GetNameSurname(int pContactID)
        {
            string[] lName = getTitleNameSurname(pContactID);
            return join(lName[1], lName[2]);
        }

        /// <summary>The title, first name and surname of a contact ("" each where there is none).</summary>
        private static string[] getTitleNameSurname(int pContactID)
        {
            // Starts with three empty strings, so an ID that is not stored yields "" for each
            // part.
            string[] lName = new string[] { "", "", "" };
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // The LEFT OUTER JOIN keeps a contact whose TitleID matches no title, so such a
                // contact still gets its names.
                lDb.CreateCommand("SELECT T.Name, C.Firstname, C.Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) LEFT OUTER JOIN " +
                                  SdlCache.GetSharedTableName("SdlTitles") + " T WITH (NOLOCK) ON T.TitleID = C.TitleID WHERE C.ContactID = " + pContactID.ToString(), null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        // Each part is trimmed, so leading or trailing spaces stored in the table
                        // do not reach the joined names.
                        lName[0] = lDb.SQLGetString(lReader, 0).Trim();
                        lName[1] = lDb.SQLGetString(lReader, 1).Trim();
                        lName[2] = lDb.SQLGetString(lReader, 2).Trim();
                    }
                }
            }
            return lName;
        }

        private static string join(string pFirst, string pSecond)
        {
            // Trimming the joined text removes the separating space when either part is empty. Two
            // empty parts give "".
            return (pFirst + " " + pSecond).Trim();
        }

        #endregion

        #region Reviews

        /// <summary>Sends the venue's reply to a guest's Booking.com review through the channel hub; false (with Booking.com's reason) where it is not taken.</summary>
        public static bool ReplyToBDCReview(Survey pSurvey, int pActiveUserID, out string pErrorText)
        {
            // A missing survey, or a reply that is blank after trimming, is refused before the hub
            // is called, with a message for the user.
            if (pSurvey == null || String.IsNullOrEmpty((pSurvey.Reply ?? "").Trim()))
            {
                pErrorText = "Please type the reply to the review";
                return false;
            }
            // The trimmed reply goes to the hub for the active venue. On refusal the hub's own
            // text comes back in pErrorText, and nothing is logged.
            if (!SdlCache.PMS2WEB.ReplyToBDCGuestReview(SdlCache.ActiveVenue.VenueID, pSurvey.ReviewID, pSurvey.Reply.Trim(), out pErrorText))
            {
                return false;
            }
            // Only a reply the hub accepts is written to the activity log, against the survey's
            // reservation and the acting user.
            SdlActivityLog.AddActivity("User replied to Booking.com review " + pSurvey.ReviewID, Enums.ActivityCategory.Reviews, pSurvey.ReservationID, pActiveUserID);
            return true;
        }

        #endregion

        #region Merging and cleaning

        /// <summary>The contacts that share their name (first name and surname, case and spaces aside) or e-mail address with another, those alike together.</summary>
        public static List<MergableContacts> GetMergableContacts()
        {
            // All contacts are loaded once, with their values as stored, and the grouping is done
            // in memory.
            List<MergableContacts> lContacts = loadMergable("");
            // The name key trims each part and lowercases the result, so " John " and "SMITH" give
            // "john smith". Spaces inside a part remain.
            Func<MergableContacts, string> lName = C => (C.Firstname.Trim() + " " + C.Lastname.Trim()).ToLowerInvariant();
            Func<MergableContacts, string> lEmail = C => C.EmailAddress.Trim().ToLowerInvariant();
            // A contact with neither name gives the key " ", which the extra Trim treats as empty,
            // so nameless contacts never group together. Only keys shared by two or more contacts
            // are kept.
            List<string> lNames = lContacts.Where(C => lName(C).Trim().Length > 0).GroupBy(lName).Where(G => G.Count() > 1).Select(G => G.Key).ToList();
            // Blank e-mail addresses are left out the same way, so two contacts with no address do
            // not count as alike by e-mail.
            List<string> lEmails = lContacts.Where(C => lEmail(C).Length > 0).GroupBy(lEmail).Where(G => G.Count() > 1).Select(G => G.Key).ToList();
            // A contact is listed if its name key or its e-mail key is shared. Sorting by name,
            // then e-mail, then ID puts alike contacts next to each other.
            return lContacts.Where(C => lNames.Contains(lName(C)) || lEmails.Contains(lEmail(C))).OrderBy(lName).ThenBy(lEmail).ThenBy(C => C.ContactID).ToList();
        }

        /// <summary>The contacts that nothing refers to (no reservation, transaction, invoice, tab, online account or account), which may be deleted.</summary>
        public static List<MergableContacts> GetDeletableContacts()
        {
            // Template for one NOT EXISTS check, where {0} is the table and {1} the column that
            // refers to the contact.
            string lNone = " AND NOT EXISTS (SELECT * FROM {0} X WITH (NOLOCK) WHERE X.{1} = C.ContactID)";
            // A contact is deletable only if it has no AccountID and matches none of the seven
            // checks. SdReservations is checked twice, once by ContactID and once by
            // Account_ContactID. The result is sorted by surname, then first name, then ID.
            return loadMergable(" WHERE C.AccountID IS NULL" + String.Format(lNone, "SdReservations", "ContactID") + String.Format(lNone, "SdReservations", "Account_ContactID") +
                                String.Format(lNone, "SxReservationContacts", "ContactID") + String.Format(lNone, "SdTransactions", "ContactID") + String.Format(lNone, "SdInvoices", "ContactID") +
                                String.Format(lNone, "SdPosTabs", "ContactID") + String.Format(lNone, "SdGuestOnlineAccounts", "ContactID"))
                   .OrderBy(C => C.Lastname).ThenBy(C => C.Firstname).ThenBy(C => C.ContactID).ToList();
        }

        /// <summary>
        /// The contacts whose details want cleaning: a name or e-mail address with spaces around it, no name at all, or an e-mail
        /// address that is not one; each with what is wrong.
        /// </summary>
        public static List<CleanableContacts> GetCleanableContacts()
        {
            List<CleanableContacts> lCleanable = new List<CleanableContacts>();
            // Checks every contact in memory, and one contact may collect several reasons.
            foreach (MergableContacts lContact in loadMergable(""))
            {
                List<string> lWrong = new List<string>();
                // Compares each stored value with its trimmed form, so any leading or trailing
                // whitespace flags "spaces".
                if (lContact.Firstname != lContact.Firstname.Trim() || lContact.Lastname != lContact.Lastname.Trim() || lContact.EmailAddress != lContact.EmailAddress.Trim())
                {
                    lWrong.Add("spaces");
                }
                // Both names blank, e.g. "" and "  ", flags "no name". That case can also flag
                // "spaces", giving "spaces, no name".
                if ((lContact.Firstname + lContact.Lastname).Trim().Length == 0)
                {
                    lWrong.Add("no name");
                }
                if (lContact.EmailAddress.Trim().Length > 0 && !System.Text.RegularExpressions.Regex.IsMatch(lContact.EmailAddress.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                {
                    lWrong.Add("e-mail address");
                }
                if (lWrong.Count > 0)
                {
                    // The reasons are joined in the order they were checked, separated by ", ".
                    lCleanable.Add(new CleanableContacts()
                    {
                        ContactID = lContact.ContactID, Firstname = lContact.Firstname, Lastname = lContact.Lastname, EmailAddress = lContact.EmailAddress, Reason = String.Join(", ", lWrong.ToArray())
                    });
                }
            }
            return lCleanable;
        }

        /// <summary>The contacts that pWhere (of SdContacts C) picks, with the reservations of each as guest; names and addresses as stored.</summary>
        static List<MergableContacts> loadMergable(string pWhere)
        {
            // pWhere is appended as written after the FROM clause, so it must start with a space
            // and WHERE, or be "" to select all contacts.
            List<MergableContacts> lContacts = new List<MergableContacts>();
            foreach (DataRow lRow in SdlData.GetTable("SELECT C.ContactID, C.Firstname, C.Lastname, C.EmailAddress, C.TelNumberCell, C.DateCreated, C.IsActive, " +
                                                      "(SELECT COUNT(*) FROM SdReservations R WITH (NOLOCK) WHERE R.ContactID = C.ContactID) AS Reservations FROM " +
                                                      SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK)" + pWhere).Rows)
            {
                // Names and e-mail are read with Convert.ToString, which turns DBNull into "" and
                // keeps spaces as stored, so the cleaning and grouping checks see the raw values.
                // Reservations counts only stays where the contact is the main guest.
                lContacts.Add(new MergableContacts()
                {
                    ContactID = SdlData.GetInt(lRow, "ContactID"), Firstname = Convert.ToString(lRow["Firstname"]), Lastname = Convert.ToString(lRow["Lastname"]),
                    EmailAddress = Convert.ToString(lRow["EmailAddress"]), TelNumberCell = SdlData.GetString(lRow, "TelNumberCell"), DateCreated = SdlData.GetDate(lRow, "DateCreated"),
                    IsActive = SdlData.GetBool(lRow, "IsActive"), Reservations = SdlData.GetInt(lRow, "Reservations")
                });
            }
            return lContacts;
        }

        #endregion

        #region Marketing

        /// <summary>
        /// The guests to market to: active contacts with at least the least number of stays (reservations checked in or out;
        /// those arriving in the period where it is given), filtered by the options, with their title, cell number, nationality and postal address.
        /// </summary>
        public static System.Collections.Generic.List<Structs.MarketingContact> SearchMarketingContacts(Structs.ContactsSearchOptions pSearchOptions)
        {
            // A stay is a reservation that is checked in or checked out, and no other status
            // counts.
            string lStays = "R.ReservationStatusID IN (" + (int)Enums.ResStatus.CheckedIn + ", " + (int)Enums.ResStatus.CheckedOut + ")";
            // A StayFrom at SqlDateTime.MinValue or earlier, such as default(DateTime), adds no
            // lower bound.
            if (pSearchOptions.StayFrom > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                lStays += " AND R.DateArrival >= '" + pSearchOptions.StayFrom.ToString("yyyy-MM-dd") + "'";
            }
            if (pSearchOptions.StayTo > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                // The upper bound is the day after StayTo and is exclusive, so arrivals on StayTo
                // itself count: StayTo on the 10th gives DateArrival before the 11th.
                lStays += " AND R.DateArrival < '" + pSearchOptions.StayTo.Date.AddDays(1).ToString("yyyy-MM-dd") + "'";
            }
            // Inactive contacts are always left out. Country, province, city, e-mail and consent
            // filters are added only when set, and province and city must match exactly through
            // Utils.SQLString.
            string lWhere = "C.IsActive = 1" + (pSearchOptions.CountryID > 0 ? " AND C.CountryID = " + pSearchOptions.CountryID : "") +
                            (String.IsNullOrEmpty(pSearchOptions.Province) ? "" : " AND C.AddressPostalProv = " + Utils.SQLString(pSearchOptions.Province, false)) +
                            (String.IsNullOrEmpty(pSearchOptions.City) ? "" : " AND C.AddressPostalCity = " + Utils.SQLString(pSearchOptions.City, false)) +
                            (pSearchOptions.OnlyWithEmail ? " AND ISNULL(C.EmailAddress, '') <> ''" : "") + (pSearchOptions.OnlyConsented ? " AND C.GuestConsent = 1" : "");
            // Stays are joined for the main guest or any added guest, and the stay conditions sit
            // in the ON clause of an INNER JOIN, so a contact with no qualifying stay drops out.
            // Rows are grouped per contact: MAX picks each contact column, and COUNT(DISTINCT)
            // counts a reservation once. MinNumberOfVisits below 1 is raised to 1, so 0 still
            // needs one stay.
            DataTable lTable = SdlData.GetTable("SELECT C.ContactID, MAX(T.Name) AS TitleName, MAX(C.Firstname) AS Firstname, MAX(C.Lastname) AS Lastname, MAX(C.EmailAddress) AS EmailAddress, " +
                "MAX(C.TelNumberCell) AS TelNumberCell, MAX(N.Name) AS Country, MAX(C.AddressPostalProv) AS Province, MAX(C.AddressPostalCity) AS City, MAX(C.AddressPostalCode) AS PostalCode, COUNT(DISTINCT R.ReservationID) AS Visits " +
                "FROM " + SdlCache.GetSharedTableName("SdContacts") + " C INNER JOIN SdReservations R ON (R.ContactID = C.ContactID OR R.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WHERE X.ContactID = C.ContactID)) AND " + lStays +
                " LEFT JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " T ON T.TitleID = C.TitleID LEFT JOIN SlCountries N ON N.CountryID = C.CountryID WHERE " + lWhere +
                " GROUP BY C.ContactID HAVING COUNT(DISTINCT R.ReservationID) >= " + Math.Max(1, pSearchOptions.MinNumberOfVisits) + " ORDER BY MAX(C.Lastname), MAX(C.Firstname)");
            System.Collections.Generic.List<Structs.MarketingContact> lContacts = new System.Collections.Generic.List<Structs.MarketingContact>();
            foreach (DataRow lRow in lTable.Rows)
            {
                // The rows keep the query's order, by surname and then first name.
                lContacts.Add(new Structs.MarketingContact()
                {
                    TitleName = SdlData.GetString(lRow, "TitleName"), FirstName = SdlData.GetString(lRow, "Firstname"), LastName = SdlData.GetString(lRow, "Lastname"),
                    EmailAddress = SdlData.GetString(lRow, "EmailAddress"), CellNumber = SdlData.GetString(lRow, "TelNumberCell"), NumberOfVisits = SdlData.GetInt(lRow, "Visits"),
                    AddressCountryName = SdlData.GetString(lRow, "Country"), AddressPostalProv = SdlData.GetString(lRow, "Province"), AddressPostalCity = SdlData.GetString(lRow, "City"),
                    AddressPostalCode = SdlData.GetString(lRow, "PostalCode")
                });
            }
            return lContacts;
        }

        #endregion

        #region Guest history, surveys and reviews (web host)

        /// <summary>
        /// The stays of a guest (the main guest or one added to the reservation), newest first: room, dates, nights, status,
        /// rate and what the folio's standing charges came to.
        /// </summary>
        public static List<Structs.ContactResHistory> GetContactReservationHistory(int pContactID)
        {
            // Covers reservations where the contact is the main guest or is added through
            // SxReservationContacts. Total sums only uncancelled transactions that carry a product
            // or a levy, and transactions with neither are left out.
            return SdlData.GetTable("SELECT R.ReservationID, R.DateArrival, R.DateDepart, R.ReservationStatusID, R.RateNameID, P.Name AS RoomName, " +
                                    "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)) AS Total " +
                                    "FROM SdReservations R WITH (NOLOCK) LEFT OUTER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID WHERE R.ContactID = " + pContactID +
                                    " OR R.ReservationID IN (SELECT X.ReservationID FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ContactID = " + pContactID + ") ORDER BY R.DateArrival DESC, R.ReservationID DESC")
                          .Rows.Cast<DataRow>().Select(R =>
                          {
                              // The status and rate names come from the lists cached in SdlCache.
                              // An ID with no cached entry gives "".
                              SdlReservationStatus lStatus = SdlCache.ReservationStatuses.FirstOrDefault(S => S.ReservationStatusID == SdlData.GetInt(R, "ReservationStatusID"));
                              SdhRateName lRate = SdlCache.RateNames.FirstOrDefault(N => N.RateNameID == SdlData.GetInt(R, "RateNameID"));
                              DateTime lArrival = SdlData.GetDate(R, "DateArrival"), lDeparture = SdlData.GetDate(R, "DateDepart");
                              // Nights counts calendar days between the dates, ignoring the times,
                              // and is never negative: arrival on the 3rd at 14:00 and departure
                              // on the 5th at 10:00 give 2.
                              return new Structs.ContactResHistory()
                              {
                                  ReservationID = SdlData.GetInt(R, "ReservationID"), RoomName = SdlData.GetString(R, "RoomName"), DateArrival = lArrival, DateDeparture = lDeparture,
                                  Nights = Math.Max(0, (lDeparture.Date - lArrival.Date).Days), Status = lStatus == null ? "" : lStatus.Description, RateName = lRate == null ? "" : lRate.Name,
                                  Total = SdlData.GetDecimal(R, "Total")
                              };
                          }).ToList();
        }

        /// <summary>The surveys and reviews a guest gave (SdGuestSurveys) from pFrom up to pTo (whole days), newest first, with the channel they came from.</summary>
        public static List<Structs.GuestSurveyList> GetGuestSurveysList(Int32 pContactID, DateTime pFrom, DateTime pTo)
        {
            // pFrom and pTo are taken as whole days, so SurveyDate runs from pFrom's midnight up
            // to, but not including, the midnight after pTo. Source is "Booking.com" for that
            // channel, "Channel n" for any other positive ChannelID, and "Venue" otherwise.
            return SdlData.GetTable("SELECT * FROM SdGuestSurveys WITH (NOLOCK) WHERE ContactID = " + pContactID + " AND SurveyDate >= " + DatabaseHandler.SQLDate(pFrom.Date) +
                                    " AND SurveyDate < " + DatabaseHandler.SQLDate(pTo.Date.AddDays(1)) + " ORDER BY SurveyDate DESC, SurveyID DESC").Rows.Cast<DataRow>()
                .Select(R => new Structs.GuestSurveyList()
                {
                    SurveyID = SdlData.GetInt(R, "SurveyID"), ReservationID = SdlData.GetInt(R, "ReservationID"), SurveyDate = SdlData.GetDate(R, "SurveyDate"), Score = SdlData.GetDecimal(R, "Score"),
                    Source = SdlData.GetInt(R, "ChannelID") == (int)Enums.ChannelID.BookingCom ? "Booking.com" : SdlData.GetInt(R, "ChannelID") > 0 ? "Channel " + SdlData.GetInt(R, "ChannelID") : "Venue",
                    Headline = SdlData.GetString(R, "Headline"), Positive = SdlData.GetString(R, "Positive"), Negative = SdlData.GetString(R, "Negative"), Reply = SdlData.GetString(R, "Reply")
                }).ToList();
        }

        /// <summary>
        /// Notes that the pre-check-in mail went to a guest of the reservation now (SxReservationContacts.PreCheckInSentDate);
        /// false where the contact is no guest of the reservation.
        /// </summary>
        public static bool UpdatePreCheckInSentDate(int pContactID, int pReservationID, int pActiveUserID)
        {
            // When the contact is the reservation's main guest, a link row is added to
            // SxReservationContacts if there is none, so the main guest can also carry the sent
            // date.
            if (Utils.CountRows("SdReservations", "WHERE ReservationID = " + pReservationID + " AND ContactID = " + pContactID) > 0)
            {
                PosDb.Execute("IF NOT EXISTS (SELECT * FROM SxReservationContacts WHERE ReservationID = " + pReservationID + " AND ContactID = " + pContactID + ") " +
                              "INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (" + pReservationID + ", " + pContactID + ")");
            }
            // The update touches only an existing link row, so a contact that is neither the main
            // guest nor an added guest changes nothing and gets false.
            return PosDb.Execute("UPDATE SxReservationContacts SET PreCheckInSentDate = GETDATE(), PreCheckInSent_UserID = " + pActiveUserID + " WHERE ReservationID = " + pReservationID +
                                 " AND ContactID = " + pContactID) > 0;
        }

        /// <summary>
        /// Fetches the review score of the venue's Booking.com property from the channel hub (the average of its guests'
        /// reviews); pMessage gives the score and the number of reviews, or why there is none.
        /// </summary>
        public static bool RetrieveBDCGRPropertyScores(out string pMessage)
        {
            // lData holds the hub's serialized properties. HubStore.Deserialize reads them through
            // HubTypesBinder, which refuses any type outside its allow-list with a
            // SerializationException. A failed download gives an empty array.
            byte[] lData;
            SPMS2CRS.ChannelProperty[] lProperties = SdlCache.PMS2WEB.DownloadChannelPropertyInfo(SdlCache.ActiveVenue.VenueID, (int)Enums.ChannelID.BookingCom, out lData)
                ? (SPMS2CRS.ChannelProperty[])ChannelHub.HubStore.Deserialize(lData, HubTypesBinder.Instance) : new SPMS2CRS.ChannelProperty[0];
            if (lProperties.Length == 0)
            {
                pMessage = "The venue has no Booking.com property on the channel hub";
                return false;
            }
            decimal lScore;
            int lReviews;
            // Only the first property is asked for its score. On a hub failure its message is
            // passed back and nothing is logged.
            if (!SdlCache.PMS2WEB.GetBDCGRPropertyScores(SdlCache.ActiveVenue.VenueID, lProperties[0].ChannelPropertyID, out lScore, out lReviews, out pMessage))
            {
                return false;
            }
            // The score is shown with one decimal in the invariant culture, so 8.46 from 120
            // reviews gives "Booking.com review score 8.5 from 120 reviews".
            pMessage = "Booking.com review score " + lScore.ToString("0.0", CultureInfo.InvariantCulture) + " from " + lReviews + " reviews";
            // The message is logged under Reviews against the property ID, with -1 as the user.
            SdlActivityLog.AddActivity(pMessage, Enums.ActivityCategory.Reviews, lProperties[0].ChannelPropertyID, -1);
            return true;
        }

        #endregion
    }
}
