/*
 * Seed() puts in, once per process, the rows the front-desk lookup tests read. These are users, a
 * tax, four room and extra types, six products, four rate names with a till bound to one of them,
 * daily rates for 10–13 March 2033, accounts, contacts and four reservations. The same numbers
 * (800001 and on) are reused across tables, since each table has its own keys. Seed returns at
 * once after it has completed, and VenueID reads the lowest venue key each time it is asked.
 */
using System;
using SdlUtils;

namespace Lordalia.Tests.WebFrontDeskLookups
{
    /// <summary>
    /// The front desk's rows, by plain inserts: room types (by the night, by the hour, ghost) and an extra, rooms,
    /// rates with prices in March 2033, accounts and contacts, and a guest's stay, a group (master and member) and a stay to
    /// check out. Transactions take their keys from the table's identity, which the first one (800000) puts in this range; the
    /// venue's own settings are set by the tests that read them and put back.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// kClerk and kTax are both 800001, as are kDeluxe, kRack, kAgent, kJane and kStay below:
        /// they are keys of different tables.
        /// </summary>
        public const int kClerk = 800001, kNightClerk = 800002, kTax = 800001;
        public const int kDeluxe = 800001, kDayRoom = 800002, kGhost = 800003, kSpa = 800004;
        public const int kRoom11 = 800011, kRoom12 = 800012, kRoom13 = 800013, kDay21 = 800021, kGhost31 = 800031, kMassage = 800041;
        public const int kRack = 800001, kSpaPackage = 800002, kConference = 800003, kTillRate = 800004;
        public const int kAgent = 800001, kCompany = 800002, kSupplier = 800003, kOldAgent = 800004;
        public const int kJane = 800001, kTom = 800002, kOldTom = 800003, kSam = 800004;
        public const int kStay = 800001, kGroup = 800002, kMember = 800003, kInHouse = 800004;
        /// <summary>
        /// Set only after the last step, so if an insert throws, the next Seed call starts again
        /// from the top.
        /// </summary>
        static bool mDone;

        public static void Seed()
        {
            if (mDone)
            {
                return;
            }
            // A venue is inserted only when the table is empty.
            if (Db.Rows("SELECT VenueID FROM SdVenue").Count == 0)
            {
                Db.Execute("INSERT INTO SdVenue (Name, CurrencySymbol) VALUES ('Test Venue', 'R')");
            }
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kClerk + ", 'fred', 'Fred', 'Desk', 1), (" + kNightClerk + ", 'gina', 'Gina', 'Night', 1)");
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (" + kTax + ", 'VAT 15', 15, 1)");
            // Deluxe is 24-hour; the day room is not; the ghost type has IsGhostRoom=1 and 4
            // guests at most; the spa type is not accommodation. All four use kTax.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType, Is24Hours, IsGhostRoom, MaxPax, TaxID) VALUES " +
                       "(" + kDeluxe + ", 'W16 Deluxe', 'Deluxe rooms', 1, 1, 0, 1, 0, 2, " + kTax + "), (" + kDayRoom + ", 'W16 Day room', 'Rooms by the hour', 1, 1, 0, 0, 0, 2, " + kTax + "), " +
                       "(" + kGhost + ", 'W16 Ghost', 'Ghost rooms', 1, 1, 0, 1, 1, 4, " + kTax + "), (" + kSpa + ", 'W16 Spa', 'Spa treatments', 1, 0, 1, 0, 0, 0, " + kTax + ")");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kRoom11 + ", 'W16 Room 11', 'Deluxe 11', " + kDeluxe + ", 1), " +
                       "(" + kRoom12 + ", 'W16 Room 12', 'Deluxe 12', " + kDeluxe + ", 1), (" + kRoom13 + ", 'W16 Room 13', 'Deluxe 13', " + kDeluxe + ", 1), (" + kDay21 + ", 'W16 Day 21', 'Day room', " + kDayRoom + ", 1), " +
                       "(" + kGhost31 + ", 'W16 Ghost 31', 'Ghost', " + kGhost + ", 1), (" + kMassage + ", 'W16 Massage', 'Massage 60 min', " + kSpa + ", 1)");
            // The doubled quote in 'A till''s own rate' is SQL's escape for one quote.
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage, ShowInPOS, ConfOnlyRate) VALUES (" + kRack + ", 'W16 Rack', 'Rack rate', 1, 0, 1, 0), " +
                       "(" + kSpaPackage + ", 'W16 Spa package', 'Stay and spa', 1, 1, 0, 0), (" + kConference + ", 'W16 Conference', 'Conference only', 1, 0, 0, 1), (" + kTillRate + ", 'W16 Till', 'A till''s own rate', 1, 0, 1, 0)");
            // The till is bound to kTillRate, so a rate read through it is 990 for room 11 rather
            // than the rack's 1000.
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, TerminalName, RateNameID) VALUES (800001, 'W16', 'W16 till', " + kTillRate + ")");
            for (int lDay = 10; lDay <= 13; lDay++)
            {
                // Days 10–13 give '2033-03-10' to '2033-03-13'; both digits are always present, so
                // no padding is needed.
                string lDate = "'2033-03-" + lDay + "'";
                // Room 11 at a price a unit; the other Deluxe rooms at the category's price a person
                Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit, Adultpp, Child1pp) VALUES (" + kRack + ", " + kRoom11 + ", " + kDeluxe + ", 0, " + lDate + ", 1000, 0, 0), " +
                           "(" + kRack + ", NULL, " + kDeluxe + ", 1, " + lDate + ", 0, 400, 150), (" + kTillRate + ", " + kRoom11 + ", " + kDeluxe + ", 0, " + lDate + ", 990, 0, 0)");
            }
            // The package and conference rates exist for 10 March only.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (" + kSpaPackage + ", " + kMassage + ", " + kSpa + ", 0, '2033-03-10', 650), " +
                       "(" + kConference + ", " + kRoom11 + ", " + kDeluxe + ", 0, '2033-03-10', 900)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive) VALUES (" + kAgent + ", 'W16A', 'W16 Acme Travel', 4, 1), (" + kCompany + ", 'W16G', 'W16 Globex', 1, 1), " +
                       "(" + kSupplier + ", 'W16S', 'W16 Supplies', 3, 1), (" + kOldAgent + ", 'W16O', 'W16 Acme Old', 4, 0)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, EmailAddress, IsActive, AccountID, TelNumberCell) VALUES (" + kJane + ", 'Jane', 'Wsixteen', 'jane@w16.example', 1, NULL, '0821'), " +
                       "(" + kTom + ", 'Tom', 'Booker', 'tom@w16.example', 1, " + kAgent + ", '0822'), (" + kOldTom + ", 'Old', 'Booker', '', 0, " + kAgent + ", ''), (" + kSam + ", 'Sam', 'Sixteenson', '', 1, NULL, '')");
            // Jane's stay 10–13 March in room 11 with 2 adults. The CRS ID is passed as an SQL
            // literal, hence the inner quotes, and the other stays pass NULL.
            Reservation(kStay, kRoom11, kJane, 2, "2033-03-10", "2033-03-13", 2, 0, "'W16-BDC-777'");
            Reservation(kGroup, kRoom12, kTom, 2, "2033-03-10", "2033-03-12", 2, 1, "NULL");
            Reservation(kMember, kRoom13, kTom, 2, "2033-03-10", "2033-03-12", 1, 0, "NULL");
            // Sam is in house from 11 to 14 March in the day room, with status 3.
            Reservation(kInHouse, kDay21, kSam, 3, "2033-03-11", "2033-03-14", 1, 0, "NULL");
            // a night of the guest in house, with a key of this range: the lines that the program makes later take their keys after it
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Amount, UnitPrice, Quantity, DateEffective, DateCreated) VALUES (800000, " + kInHouse + ", " + kDay21 + ", 300, 300, 1, '2033-03-11', GETDATE())");
            // Master and member both get Group_ReservationID = kGroup, so the master points at
            // itself.
            Db.Execute("UPDATE SdReservations SET Group_ReservationID = " + kGroup + ", GroupName = 'W16 Wedding' WHERE ReservationID IN (" + kGroup + ", " + kMember + ")");
            SdlCache.ResetAll();
            mDone = true;
        }

        static void Reservation(int pID, int pRoom, int pContact, int pStatus, string pArrival, string pDepart, int pAdults, int pChild1, string pCRSID)
        {
            // VenueID is written as 1 and RateNameID as kRack for every stay; the dates are quoted
            // here, but the CRS ID is not.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, Child1, IsActive, RateNameID, CRSID) VALUES (" +
                       pID + ", 1, " + pRoom + ", " + pContact + ", " + pStatus + ", '" + pArrival + "', '" + pDepart + "', " + pAdults + ", " + pChild1 + ", 1, " + kRack + ", " + pCRSID + ")");
        }

        public static int VenueID
        {
            // MIN gives NULL on an empty table, and Convert.ToInt32 then throws, so Seed must have
            // run first.
            get { return Convert.ToInt32(Db.Rows("SELECT MIN(VenueID) FROM SdVenue")[0][0]); }
        }
    }
}
