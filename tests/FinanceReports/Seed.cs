/*
 * Seeds the rows that the finance report tests read. Contacts and reservations are built and saved
 * through the program's own classes as user 1, while rooms, accounts and transactions go in by
 * plain SQL inserts. The static constructor runs before the first call to any member, so every
 * seed has a venue, the 'Ms' title and contact 1 behind it. Inserts that feed cached lookups are
 * followed by SdlCache.ResetAll, so later reads see the new rows.
 */
using System;
using System.Globalization;
using SdlUtils;

namespace Lordalia.Tests.FinanceReports
{
    /// <summary>Rows for the reports: contacts and reservations through the program's own saving, the rest by plain inserts.</summary>
    public static class Seed
    {
        /// <summary>
        /// Title ID that Contact gives every contact it saves; the static constructor sets it once.
        /// </summary>
        static int mTitleID;

        /// <summary>The venue row (the test database starts without one), a title, and the house contact (ID 1) that reports leave out.</summary>
        static Seed()
        {
            if (Db.Rows("SELECT VenueID FROM SdVenue").Count == 0)
            {
                Db.Execute("INSERT INTO SdVenue (Name, CurrencySymbol) VALUES ('Test Lodge', 'R')");
            }
            // Clears cached lookups so later reads see the venue row that may have just been
            // inserted.
            SdlCache.ResetAll();
            Db.Execute("INSERT INTO SdlTitles (Name, IsActive) VALUES ('Ms', 1)");
            // MAX picks the newest 'Ms' row, since the insert above is not guarded and earlier
            // rows with that name may exist.
            mTitleID = Convert.ToInt32(Db.Rows("SELECT MAX(TitleID) FROM SdlTitles WHERE Name='Ms'")[0][0]);
            if (Db.Rows("SELECT ContactID FROM SdContacts WHERE ContactID = 1").Count == 0)
            {
                // Contact is called only after mTitleID is set on the line above, because it reads
                // that field.
                Contact("", "Out of Service");
            }
        }

        public static int Contact(string pFirstname, string pLastname)
        {
            // The returned ID is read from ContactID after Save, not from the -1 given here.
            SdlContact lContact = new SdlContact(-1) { Firstname = pFirstname, Lastname = pLastname, TitleID = mTitleID };
            if (!lContact.Save(1))
            {
                throw new Exception("contact not saved");
            }
            return lContact.ContactID;
        }

        public static int Reservation(int pContactID, DateTime pArrival, DateTime pDeparture, int pProductID = -1, short pAdults = 2)
        {
            // Status 2 is fixed; pProductID defaults to -1 when no room from Room is passed.
            SdhReservation lReservation = new SdhReservation() { DateArrival = pArrival, DateDeparture = pDeparture, ProductID = pProductID, Adults = pAdults, ReservationStatusID = 2 };
            lReservation.AddContact(pContactID);
            if (!lReservation.Save(1))
            {
                throw new Exception("reservation not saved");
            }
            return lReservation.ReservationID;
        }

        /// <summary>A room (product) of a room type of its own (accommodation, let by the night and by the hour), in the cache.</summary>
        public static int Room(int pID, string pName)
        {
            // pID is both the room type's ID and the room's ID, so each room has a type of its
            // own; for example, pID 3 and 'Blue' give type 3 'Blue type' and product 3 'Blue'.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, IsActive, IsAccommodation, ProductTypeType, Is24Hours, MaxPax) VALUES (" + pID + ", '" + pName + " type', 1, 1, 0, 1, 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + pID + ", '" + pName + "', '" + pName + "', " + pID + ", 1)");
            SdlCache.ResetAll();
            return pID;
        }

        public static int Account(string pName, int pAccountTypeID)
        {
            Db.Execute("INSERT INTO SdAccounts (Name, AccountTypeID, IsActive) VALUES ('" + pName + "', " + pAccountTypeID + ", 1)");
            SdlCache.ResetAll();
            // The new ID is read back as the largest AccountID of that name, so a repeated name
            // returns the latest account.
            return Convert.ToInt32(Db.Rows("SELECT MAX(AccountID) FROM SdAccounts WHERE Name='" + pName + "'")[0][0]);
        }

        /// <summary>A transaction of the venue; pColumns adds "Column=value" pairs (values as SQL).</summary>
        public static int Transaction(decimal pAmount, DateTime pEffective, string pComments, params string[] pColumns)
        {
            // Takes the larger of the program's next sequence value and one past the table's
            // maximum, so directly inserted rows are not collided with; for example, a sequence of
            // 40 and a MAX of 57 give 58.
            int lID = Math.Max(SdlSequence.GetNextValue("SdTransactions"), Convert.ToInt32(Db.Rows("SELECT ISNULL(MAX(TransactionID), 0) + 1 FROM SdTransactions")[0][0]));
            string lNames = "TransactionID, VenueID, Amount, Quantity, DateCreated, DateEffective, Comments";
            // Both date columns take pEffective. The amount is written in invariant culture, so
            // 12.5 stays '12.5' whatever the machine's culture.
            string lValues = lID + ", " + SdlCache.ActiveVenue.VenueID + ", " + pAmount.ToString(CultureInfo.InvariantCulture) + ", 1, " + Sql(pEffective) + ", " + Sql(pEffective) + ", '" + pComments + "'";
            foreach (string lColumn in pColumns)
            {
                // Splits at the first '=' only, so a value keeps any '=' of its own. Values go in
                // as written, so text must carry its own quotes. A pair without '=' leaves one
                // element and throws on lPair[1].
                string[] lPair = lColumn.Split(new[] { '=' }, 2);
                lNames += ", " + lPair[0];
                lValues += ", " + lPair[1];
            }
            Db.Execute("INSERT INTO SdTransactions (" + lNames + ") VALUES (" + lValues + ")");
            return lID;
        }

        public static string Sql(DateTime pDate)
        {
            // Quoted SQL literal to the second, in invariant culture, so the format does not
            // follow the machine's culture.
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
    }
}
