/*
 * Seeds the rows the maintenance-and-settings tests read, once per process, by plain inserts with
 * fixed keys, then clears SdlCache. Line adds one transaction on a reservation and answers its
 * key, which tests use to set up balances after seeding. Unlike the front-desk seed, Seed takes no
 * lock, and mDone is set only after every insert has run.
 */
using System;
using SdlUtils;

namespace Lordalia.Tests.WebMaintenanceAndSettings
{
    /// <summary>
    /// The rows of WEBController.MaintenanceAndSettings's tests (IDs 1100000–1199999; small columns 25500–25999) that no action of the file
    /// makes, by plain inserts: a clerk, a room type with two rooms and an empty one, guests with dates and papers, refund types,
    /// an agent, and stays in 2041. Transactions take their keys from the table's identity.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Values repeat because they key different tables: user, product type, product and contact
        /// may all be 1100001.
        /// </summary>
        public const int kClerk = 1100001, kRooms = 1100001, kEmptyType = 1100002, kRoom1 = 1100001, kRoom2 = 1100002, kRita = 1100001, kSam = 1100002;
        public const int kRefundType = 1100001, kParking = 1100002, kAgent = 1100001;
        /// <summary>
        /// Reservation keys. kArriving (status 2) and kNoPapers (status 1) arrive 10 March 2041.
        /// kInHouse (status 3) stays 18–20 March. kCancelled has status 5. kWebRes carries web
        /// number W19-BDC-1, agent kAgent and channel 84. kRefundRes is inactive.
        /// </summary>
        public const int kArriving = 1100001, kNoPapers = 1100002, kInHouse = 1100003, kCancelled = 1100004, kWebRes = 1100005, kRefundRes = 1100008;
        static bool mDone;

        public static void Seed()
        {
            if (mDone)
            {
                return;
            }
            // A venue is added only when the table is empty.
            if (Db.Rows("SELECT VenueID FROM SdVenue").Count == 0)
            {
                Db.Execute("INSERT INTO SdVenue (Name, CurrencySymbol) VALUES ('Test Venue', 'R')");
            }
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kClerk + ", 'w19', 'Wes', 'Nineteen', 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType) VALUES (" + kRooms + ", 'W19 Rooms', 'Garden rooms', 1, 1, 0), " +
                       "(" + kEmptyType + ", 'W19 Empty', '', 1, 0, 3)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, IsRecipe, MeasurementTypeID, DisplaySequence) VALUES (" + kRoom1 + ", 'W19 Room 1', 'Room', " + kRooms +
                       ", 1, 0, 0, 0, 2), (" + kRoom2 + ", 'W19 Room 2', 'Room', " + kRooms + ", 1, 0, 0, 0, 1)");
            // Rita has a birth date, an anniversary and an ID number, while Sam has none of them.
            // Born 1990-03-14, Rita turns 51 in March 2041, and her anniversary of 2011-03-15
            // reaches 30 years on 15 March 2041.
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, IsActive, DateCreated, Birthdate, AnniversaryDate, IDNo) VALUES (" + kRita + ", 'Rita', 'Wnineteen', 1, GETDATE(), '1990-03-14', '2011-03-15', '9003140000001'), " +
                       "(" + kSam + ", 'Sam', 'Wnineteen', 1, GETDATE(), NULL, NULL, NULL)");
            Db.Execute("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, Description, ShowRefund, IsActive) VALUES (" + kRefundType + ", 'W19 Refund', 'W19 Refund', 1, 1), (" + kParking + ", 'W19 Parking', 'W19 Parking', 0, 1)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive) VALUES (" + kAgent + ", 'W19B', 'W19 Booking agent', 4, 1)");
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, IsActive, WebResNumber, Agent_AccountID, ChannelID, CancelReason) VALUES " +
                       "(" + kArriving + ", 1, " + kRoom1 + ", " + kRita + ", 2, '2041-03-10 14:00', '2041-03-12 10:00', 2, 1, NULL, NULL, NULL, NULL), " +
                       "(" + kNoPapers + ", 1, " + kRoom2 + ", " + kSam + ", 1, '2041-03-10 14:00', '2041-03-11 10:00', 1, 1, NULL, NULL, NULL, NULL), " +
                       "(" + kInHouse + ", 1, " + kRoom2 + ", " + kRita + ", 3, '2041-03-18 14:00', '2041-03-20 10:00', 1, 1, NULL, NULL, NULL, NULL), " +
                       "(" + kCancelled + ", 1, " + kRoom1 + ", " + kSam + ", 5, '2041-04-01 14:00', '2041-04-03 10:00', 1, 1, NULL, NULL, NULL, 'W19 plans changed'), " +
                       "(" + kWebRes + ", 1, " + kRoom1 + ", " + kSam + ", 2, '2041-05-01 14:00', '2041-05-03 10:00', 1, 1, 'W19-BDC-1', " + kAgent + ", 84, NULL), " +
                       "(" + kRefundRes + ", 1, " + kRoom2 + ", " + kSam + ", 4, '2041-02-01 14:00', '2041-02-03 10:00', 1, 0, NULL, NULL, NULL, NULL)");
            // Clears SdlCache after the inserts, which went straight to the database.
            SdlCache.ResetAll();
            mDone = true;
        }

        /// <summary>A line on a reservation (pProductID sold, else a payment), its key.</summary>
        public static int Line(int pResID, int pProductID, decimal pAmount, int? pAccountID = null)
        {
            // A positive pProductID makes a sale with no payment type; otherwise ProductID is NULL
            // and PaymentTypeID is 1, making a payment. The amount is written with invariant
            // culture so its decimal point suits SQL, and the line is dated 2041-01-01 with
            // quantity 1 and the clerk as user.
            Db.Execute("INSERT INTO SdTransactions (ReservationID, ProductID, PaymentTypeID, AccountID, Amount, UnitPrice, Quantity, DateEffective, UserID) VALUES (" + pResID + ", " +
                       (pProductID > 0 ? pProductID.ToString() : "NULL") + ", " + (pProductID > 0 ? "NULL" : "1") + ", " + (pAccountID.HasValue ? pAccountID.ToString() : "NULL") + ", " +
                       pAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", 0, 1, '2041-01-01', " + kClerk + ")");
            // The key comes back as the highest TransactionID on the reservation, which is the new
            // row as long as identity keys grow.
            return Convert.ToInt32(Db.Rows("SELECT MAX(TransactionID) FROM SdTransactions WHERE ReservationID = " + pResID)[0][0]);
        }
    }
}
