/*
 * Seeds, once and all in the static constructor, the rows the MastersAndBilling tests read but no
 * action creates. These include a clerk, two guests, a debtor and a non-debtor account, suites, a
 * ghost room, a deli with stock, a terminal, the payment, expense and tax masters, twelve
 * reservations in 1983 and their transactions. Rows get fixed IDs and are written as SQL through
 * Db, after which the cache is reset. Tests call Ready to make sure this has run, and use Query to
 * format dates for query strings.
 */
using System;
using System.Globalization;
using System.Linq;
using SdlUtils;

namespace Lordalia.Tests.WebMastersAndBilling
{
    /// <summary>
    /// The rows that no action of WEBController.MastersAndBilling makes, put in by SQL (IDs 1200000–1299999) all at once, before the identities
    /// that other tests take climb past them; the stays are in 1983.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Fixed IDs shared by the seed and by the tests' expectations. Each must stay within
        /// 1200000–1299999, the range the tests filter on.
        /// </summary>
        public const int kClerk = 1200001, kGuest = 1200002, kGuest2 = 1200003, kDebtor = 1200004, kCompany = 1200005, kRate = 1200006;
        public const int kSuites = 1200010, kSuite1 = 1200011, kSuite2 = 1200012, kGhosts = 1200013, kGhost = 1200014;
        public const int kDeli = 1200020, kHam = 1200021, kCheese = 1200022, kColdRoom = 1200023, kTerminal = 1200024, kDeliCentre = 1200025;
        public const int kCash = 1200030, kEuroCash = 1200031, kRefund = 1200032, kTaxedExpense = 1200033, kOldExpense = 1200034, kTax = 1200035, kDevice = 1200036;
        public const int kReasonActive = 1200040, kReasonOld = 1200041, kDayEnd = 1200050, kInvoice = 1200060, kNote = 1200070;
        // reservations: a stay with charges and a payment, a block, a stay on account, a group, a conference, a checked-out stay
        public const int kStay = 1200100, kBlock = 1200101, kAccountStay = 1200102, kGroup = 1200103, kMember = 1200104, kConference = 1200105, kConfRoom = 1200106,
                         kConfRoomCancelled = 1200107, kCheckedOut = 1200108, kMoved = 1200109, kPlainStay = 1200110, kCancelStay = 1200111;
        /// <summary>
        /// Every stay date is an offset from 1 March 1983.
        /// </summary>
        public static readonly DateTime kArrival = new DateTime(1983, 3, 1);

        /// <summary>
        /// A static constructor runs once, before the first use of any static member that is not
        /// const. The const IDs are inlined, so using them alone never triggers it; calling Ready
        /// does.
        /// </summary>
        static Data()
        {
            // The venue must exist first, because reservations and GL codes take MIN(VenueID) from
            // SdVenue.
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kClerk + ", 'w12', 'Wanda', 'Twelve', 1)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (" + kGuest + ", 'Tom', 'Dozen'), (" + kGuest2 + ", 'Tess', 'Dozen')");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (" + kRate + ", 'W12 Corporate', 'W12 Corporate', 1, 0)");
            // kDebtor is a debtor with kRate as its default rate; kCompany is not a debtor and has
            // no default rate.
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, IsDebtor, DefaultReservationRateNameID) VALUES (" + kDebtor + ", 'W12D', 'W12 Travel', 1, 1, 1, " + kRate +
                       "), (" + kCompany + ", 'W12C', 'W12 Supplier', 1, 1, 0, NULL)");
            // Gives kDebtor 10% commission on kRate, marked as deducted.
            Db.Execute("INSERT INTO SxAccountRates (AccountID, RateNameID, CommPerc, CommDeducted) VALUES (" + kDebtor + ", " + kRate + ", 10, 1)");
            // Suites are accommodation, Ghosts are accommodation flagged as ghost rooms, and the
            // deli is not accommodation.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, ProductTypeType, IsAccommodation, IsGhostRoom, Is24Hours) VALUES (" + kSuites + ", 'W12 Suites', 'W12 Suites', 1, 0, 1, 0, 1), (" +
                       kGhosts + ", 'W12 Ghosts', 'W12 Ghosts', 1, 0, 1, 1, 1), (" + kDeli + ", 'W12 Deli', 'W12 Deli', 1, 3, 0, 0, 0)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, ReOrderLevel) VALUES (" + kSuite1 + ", 'W12 S1', 'Suite 1', " + kSuites + ", 1, 0, 0), (" +
                       kSuite2 + ", 'W12 S2', 'Suite 2', " + kSuites + ", 1, 0, 0), (" + kGhost + ", 'W12 G1', 'Ghost 1', " + kGhosts + ", 1, 0, 0), (" +
                       kHam + ", 'W12HAM', 'Ham per kg', " + kDeli + ", 1, 1, 10), (" + kCheese + ", 'W12CHEESE', 'Cheese per kg', " + kDeli + ", 1, 1, 2)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (" + kColdRoom + ", 'W12 Cold room', 1)");
            // Ham has 4 on hand in the cold room and cheese has -1.
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + kHam + ", " + kColdRoom + ", 4, '1983-01-01'), (" + kCheese + ", " + kColdRoom + ", -1, '1983-01-01')");
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, TerminalName) VALUES (" + kTerminal + ", 'W12T', 'W12 Deli till')");
            Db.Execute("INSERT INTO SxPosTerminalCategories (PosTerminalID, CategoryID, StorageAreaID, Printer) VALUES (" + kTerminal + ", " + kDeli + ", " + kColdRoom + ", 'Deli')");
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name, IsActive) VALUES (" + kDeliCentre + ", 'W12 Deli counter', 1)");
            // Adds two GL rows on the lowest venue: one for the deli revenue centre and one for
            // the deli product type.
            Db.Execute("INSERT INTO SdlGLCodes (VenueID, POSRevenueID, ProductTypeID, GLAccount, GLAccountDescription, GLAccountType, IsPurchases) SELECT MIN(VenueID), " + kDeliCentre +
                       ", NULL, 'W12-4100', 'Deli counter', 'W12 Revenue', 0 FROM SdVenue UNION ALL SELECT MIN(VenueID), NULL, " + kDeli + ", 'W12-4200', 'Deli sales', 'W12 Revenue', 0 FROM SdVenue");
            Db.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, Description, IsActive) VALUES (" + kCash + ", 'W12 Cash', 'W12 Cash', 1), (" + kEuroCash + ", 'W12 Euro', 'W12 Euro', 1)");
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (" + kTax + ", 'W12 VAT', 15, 1)");
            Db.Execute("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, Description, ShowRefund, IsActive, IsTaxable, TaxID) VALUES (" + kRefund + ", 'W12 Refund', 'W12 Refund', 1, 1, 0, NULL), (" +
                       kTaxedExpense + ", 'W12 Breakage', 'W12 Breakage', 0, 1, 1, " + kTax + "), (" + kOldExpense + ", 'W12 Old', 'W12 Old', 0, 0, 0, NULL)");
            Db.Execute("INSERT INTO SdlPaymentDevices (PaymentDeviceID, Name, DeviceType, IPAddress, IPPort, IsActive) VALUES (" + kDevice + ", 'W12 Terminal', 1, '127.0.0.1', 1, 1)");
            Db.Execute("INSERT INTO SdlDiscountReasons (DiscountReasonID, DiscountReason, IsActive) VALUES (" + kReasonActive + ", 'W12 Loyal guest', 1), (" + kReasonOld + ", 'W12 Old reason', 0)");

            // kStay has three nights on Suite 1 from 1 March, kBlock one night on Suite 2 on 2
            // March, and kAccountStay one night on 5 March. kGroup and kConference have no room,
            // because -1 becomes NULL.
            reservation(kStay, kGuest, kSuite1, 3, kArrival, 3, "");
            reservation(kBlock, kGuest, kSuite2, 6, kArrival.AddDays(1), 1, "");
            reservation(kAccountStay, kGuest, kSuite2, 2, kArrival.AddDays(4), 1, "");
            reservation(kGroup, kGuest, -1, 2, kArrival.AddDays(10), 2, "");
            reservation(kMember, kGuest2, kSuite1, 2, kArrival.AddDays(10), 2, ", Group_ReservationID=" + kGroup);
            // kConference forbids cancelling its rooms; kConfRoom and the inactive
            // kConfRoomCancelled hang off it.
            reservation(kConference, kGuest, -1, 2, kArrival.AddDays(20), 2, ", IsConference=1, DisableCancelRooms=1");
            reservation(kConfRoom, kGuest, kSuite1, 2, kArrival.AddDays(20), 2, ", IsConference=1, Conf_ReservationID=" + kConference);
            reservation(kConfRoomCancelled, kGuest, kSuite2, 5, kArrival.AddDays(20), 2, ", IsConference=1, IsActive=0, Conf_ReservationID=" + kConference);
            reservation(kCheckedOut, kGuest2, kSuite2, 4, kArrival.AddDays(-5), 2, ", IsActive=0");
            reservation(kMoved, kGuest2, kSuite1, 2, kArrival.AddDays(30), 2, "");
            reservation(kPlainStay, kGuest2, kSuite2, 2, kArrival.AddDays(40), 1, "");
            reservation(kCancelStay, kGuest2, kSuite2, 2, kArrival.AddDays(50), 1, "");

            // the stay: two nights (one of the second guest), a payment of the guest; the account stay: a night on an invoice of the debtor
            transaction(1200200, kStay, 500, kArrival, "ContactID=" + kGuest, "ProductID=" + kSuite1);
            // The four kStay lines sum to 800: the guest's 500 and -300, the second guest's 400
            // and the debtor's 200.
            transaction(1200201, kStay, 400, kArrival.AddDays(1), "ContactID=" + kGuest2, "ProductID=" + kSuite1);
            transaction(1200202, kStay, -300, kArrival.AddDays(1), "ContactID=" + kGuest, "PaymentTypeID=" + kCash);
            transaction(1200203, kStay, 200, kArrival.AddDays(2), "AccountID=" + kDebtor, "ProductID=" + kSuite1);
            transaction(1200210, kAccountStay, 800, kArrival.AddDays(4), "AccountID=" + kDebtor, "ProductID=" + kSuite2, "InvoiceID=" + kInvoice);
            // The -80 commission line carries kRate, and the invoice below totals 800 - 80 = 720.
            transaction(1200211, kAccountStay, -80, kArrival.AddDays(4), "AccountID=" + kDebtor, "ExpenseTypeID=6", "RateNameID=" + kRate, "InvoiceID=" + kInvoice);
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, AccountID, Amount, IsCancelled) VALUES (" + kInvoice + ", " + kDebtor + ", 720, 0)");
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES (" + kInvoice + ", 1200210, 0), (" + kInvoice + ", 1200211, 0)");
            // the group: a night on the master, one on the member; the member's room charged to the master; a euro payment on the master
            transaction(1200220, kGroup, 600, kArrival.AddDays(10), "ProductID=" + kSuite1, "OriginalReservationID=" + kMember);
            transaction(1200221, kMember, 100, kArrival.AddDays(10), "ProductID=" + kSuite1);
            // The master stands at 600 - 700 = -100; adding the member's 100, the group nets 0.
            transaction(1200222, kGroup, -700, kArrival.AddDays(10), "PaymentTypeID=" + kEuroCash, "ForexAmount=40");
            // a stay to cancel (a night and a payment), a line of the moved stay to re-allocate
            transaction(1200240, kCancelStay, 300, kArrival.AddDays(50), "ProductID=" + kSuite2);
            transaction(1200241, kCancelStay, -100, kArrival.AddDays(50), "PaymentTypeID=" + kCash);
            transaction(1200250, kMoved, 150, kArrival.AddDays(30), "ProductID=" + kSuite1);
            // a day-end of its own with a night of the plain stay and its refund
            Db.Execute("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate, DayEndTotal, CreatedUserID) VALUES (" + kDayEnd + ", '1983-04-12', 150, " + kClerk + ")");
            // These two lines carry SalesReconID, so transaction leaves them in month-ends under
            // the kDayEnd recon.
            transaction(1200230, kPlainStay, 250, kArrival.AddDays(40), "ProductID=" + kSuite2, "SalesReconID=" + kDayEnd);
            transaction(1200231, kPlainStay, -100, kArrival.AddDays(40), "ExpenseTypeID=" + kRefund, "SalesReconID=" + kDayEnd);
            Db.Execute("INSERT INTO SdNotes (NoteID, NoteEntity, EntityID, UserID, Note, IsComplete, DateCreated) VALUES (" + kNote + ", 1, " + kStay + ", " + kClerk + ", 'W12 late check-out', 0, '1983-03-01')");
            // Cached lists are cleared so that actions see the rows just inserted.
            SdlCache.ResetAll();
        }

        /// <summary>Makes sure the rows are in.</summary>
        public static void Ready()
        {
        }

        public static string Query(DateTime pDate)
        {
            // Gives a date-time with a T separator in the invariant culture, for action query
            // strings; kArrival gives 1983-03-01T00:00:00.
            return pDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        static string sql(DateTime pDate)
        {
            // Gives a quoted SQL literal with a space in place of the T, for example '1983-03-01
            // 00:00:00'.
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>A reservation of pNights from pArrival; pMore adds ", Column=value" pairs (values as SQL).</summary>
        static void reservation(int pID, int pContactID, int pProductID, int pStatusID, DateTime pArrival, int pNights, string pMore)
        {
            // pMore starts with ", ", so the split drops the empty first entry. For example, ",
            // IsConference=1, Conf_ReservationID=1200105" gives the columns IsConference and
            // Conf_ReservationID with the values 1 and 1200105. A value must contain neither ", "
            // nor "=".
            string[] lPairs = pMore.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            // IsActive 1 is added unless pMore sets IsActive itself, so the column is never named
            // twice.
            bool lActive = !pMore.Contains("IsActive=");
            // INSERT ... SELECT with MIN(VenueID) yields one row on the lowest venue. A product ID
            // of 0 or less becomes NULL, departure is arrival plus pNights, and every reservation
            // gets 2 adults.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, Adults" + (lActive ? ", IsActive" : "") +
                       String.Concat(lPairs.Select(P => ", " + P.Split('=')[0])) + ") SELECT " + pID + ", MIN(VenueID), " + pContactID + ", " + (pProductID > 0 ? pProductID.ToString() : "NULL") + ", " + pStatusID + ", " +
                       sql(pArrival) + ", " + sql(pArrival.AddDays(pNights)) + ", 2" + (lActive ? ", 1" : "") + String.Concat(lPairs.Select(P => ", " + P.Split('=')[1])) + " FROM SdVenue");
            // The booking contact is also listed as a contact of the reservation.
            Db.Execute("INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (" + pID + ", " + pContactID + ")");
        }

        /// <summary>A transaction; kept out of the month-ends that other tests make, except the lines of the day-end.</summary>
        static void transaction(int pID, int pReservationID, decimal pAmount, DateTime pDate, params string[] pColumns)
        {
            // pColumns holds "Column=value" pairs, split the same way as pMore's. Lines not tied
            // to a day-end get ExcludeMonthEnds=1.
            if (!pColumns.Any(C => C.StartsWith("SalesReconID=")))
            {
                pColumns = pColumns.Concat(new[] { "ExcludeMonthEnds=1" }).ToArray();
            }
            // Quantity is always 1 and both dates are pDate. The amount is written in the
            // invariant culture, so its decimal point is always '.'.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, Amount, Quantity, DateCreated, DateEffective" + String.Concat(pColumns.Select(C => ", " + C.Split('=')[0])) + ") VALUES (" +
                       pID + ", " + pReservationID + ", " + pAmount.ToString(CultureInfo.InvariantCulture) + ", 1, " + sql(pDate) + ", " + sql(pDate) + String.Concat(pColumns.Select(C => ", " + C.Split('=')[1])) + ")");
        }
    }
}
