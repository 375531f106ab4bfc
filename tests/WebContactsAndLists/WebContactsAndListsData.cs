/*
 * Inserts by SQL the shared rows the front-desk, list and stock tests need, under fixed IDs, and
 * offers helpers for reservations and transaction lines built on those rows. Basics does its
 * inserts only on its first call, guarded by a static flag. Reservation calls Basics first, but
 * Line does not, so Line's callers must already have made the reservation and contacts. Values are
 * concatenated straight into SQL, and dates go through Sql to get a format that does not depend on
 * culture.
 */
using System;
using System.Globalization;

namespace Lordalia.Tests.WebContactsAndLists
{
    /// <summary>The rows of WEBController.ContactsAndLists's tests that no action of the file makes, put in by SQL (IDs 700000–799999).</summary>
    public static class Data
    {
        /// <summary>
        /// Fixed IDs the tests use to name the shared rows; each test's own rows take other IDs in
        /// the 700xxx block.
        /// </summary>
        public const int kUser = 700001, kArea = 700002, kRooms = 700003, kRoom = 700004, kDrinks = 700005, kGuest = 700006, kBilker = 700007, kAgent = 700008, kShady = 700009, kEFT = 700010;
        /// <summary>
        /// Static, so once Basics has run, later calls from any class skip inserts whose rows
        /// already exist.
        /// </summary>
        static bool mReady;

        public static void Basics()
        {
            if (mReady)
            {
                return;
            }
            // Set before the inserts, so later calls skip them even if one of the inserts throws.
            mReady = true;
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kUser + ", 'nomsa', 'Nomsa', 'Seven', 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (" + kArea + ", 'W7 Bar', 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, Is24Hours) VALUES (" + kRooms + ", 'W7 Rooms', 'W7 Rooms', 1, 1, 1), (" +
                       kDrinks + ", 'W7 Drinks', 'W7 Drinks', 1, 0, 0)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kRoom + ", 'W7 Room', 'Garden room with a view', " + kRooms + ", 1)");
            // The bilker is the red-flagged contact; his Comment is what the undesirables search
            // shows as Reason.
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, EmailAddress, IDNo, TelNumberCell, RedFlag, Comment, IsActive) VALUES (" + kGuest +
                       ", 'Thandi', 'Sevenguest', 'thandi@example.org', '8001015009087', '0821234567', 0, '', 1), (" + kBilker +
                       ", 'Piet', 'Sevenskelm', 'piet@example.org', '7502025009088', '0839997777', 1, 'Left without paying', 1)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountNumber, IsActive, RedFlag) VALUES (" + kAgent + ", 'W7 Acme Travel', 'W7ACM', 1, 0), (" + kShady + ", 'W7 Shady Tours', 'W7SHA', 1, 1)");
            Db.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, Description, IsActive) VALUES (" + kEFT + ", 'W7 EFT', 'Electronic transfer', 1)");
        }

        /// <summary>
        /// Quotes a date as invariant yyyy-MM-dd HH:mm:ss, whatever the machine's culture; e.g. 1
        /// March 1973 gives '1973-03-01 00:00:00'.
        /// </summary>
        public static string Sql(DateTime pDate)
        {
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>A reservation of the guest on the room; pMore adds "Column=value".</summary>
        public static void Reservation(int pID, int pStatusID, DateTime pArrival, string pMore = "")
        {
            Basics();
            // pMore is split on '=' into one column and one raw value, e.g. "IsConference=1" adds
            // IsConference with the value 1; departure is arrival plus two days, with two adults.
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, Adults, IsActive" + (pMore == "" ? "" : ", " + pMore.Split('=')[0]) +
                       ") VALUES (" + pID + ", " + kGuest + ", " + kRoom + ", " + pStatusID + ", " + Sql(pArrival) + ", " + Sql(pArrival.AddDays(2)) + ", 2, 1" + (pMore == "" ? "" : ", " + pMore.Split('=')[1]) + ")");
        }

        /// <summary>A line of a reservation billed to a contact (and an account where given), dated pDate; pMore adds "Column=value".</summary>
        public static void Line(int pID, int pResID, int pContactID, int pAccountID, decimal pAmount, DateTime pDate, string pComments, string pMore = "")
        {
            // A pResID or pAccountID of 0 or less becomes NULL. A positive amount is a sale of
            // kRoom; a zero or negative one, such as a payment, gets no product. Quantity is 1, so
            // UnitPrice equals Amount, and DateCreated and DateEffective are both pDate.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ContactID, AccountID, ProductID, Quantity, UnitPrice, Amount, Comments, DateCreated, DateEffective" +
                       (pMore == "" ? "" : ", " + pMore.Split('=')[0]) + ") VALUES (" + pID + ", " + (pResID > 0 ? pResID.ToString() : "NULL") + ", " + pContactID + ", " + (pAccountID > 0 ? pAccountID.ToString() : "NULL") + ", " +
                       (pAmount > 0 ? kRoom.ToString() : "NULL") + ", 1, " + pAmount.ToString(CultureInfo.InvariantCulture) + ", " + pAmount.ToString(CultureInfo.InvariantCulture) + ", '" + pComments + "', " +
                       Sql(pDate) + ", " + Sql(pDate) + (pMore == "" ? "" : ", " + pMore.Split('=')[1]) + ")");
        }

        public static object Scalar(string pSQL)
        {
            // The first column of the first row of the result.
            return Db.Rows(pSQL)[0][0];
        }
    }
}
