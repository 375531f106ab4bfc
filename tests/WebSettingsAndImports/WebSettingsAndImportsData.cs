/*
 * Inserts, once per test run, the shared rows that the settings-and-imports tests read: a desk
 * user, five contacts, two accounts, taxes, drinks and rooms, four reservations, POS tabs,
 * transactions and two invoices. The static constructor does all the inserting, and Seed exists
 * only so a test can trigger it. Reservation and Tran are the helpers the constructor calls. Tran
 * and Sql are public so tests can add further rows in the same way.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Lordalia.Tests.WebSettingsAndImports
{
    /// <summary>
    /// Rows that no action of WEBController.SettingsAndImports makes, put in by SQL once (IDs 300000–399999): a user, guests, two companies,
    /// drinks and rooms, reservations (a group of two), a POS tab open and one closed, invoices and transactions.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// These fixed keys are used both by the inserts below and by the tests' assertions, so any
        /// change must keep them unique and inside the range.
        /// </summary>
        public const int kDesk = 300001, kJohn = 300010, kJon = 300011, kMary = 300012, kLoner = 300013, kGone = 300014, kAcme = 300020, kAcmeDup = 300021, kBeverages = 300030, kRooms = 300031,
                         kSoda = 300040, kLemon = 300041, kColaLemon = 300042, kRoom1 = 300043, kRoom3 = 300045, kGroup = 300050, kMember = 300051, kStay = 300052, kFuture = 300053,
                         kOpenTab = 300070, kClosedTab = 300071, kInvoice = 300080, kPosInvoice = 300081;
        /// <summary>
        /// A date in 1901, so rows dated with it sit far before the other transactions, which are
        /// dated today or 30 days ahead.
        /// </summary>
        public static readonly DateTime kOld = new DateTime(1901, 1, 10);

        /// <summary>
        /// Runs once, on the first use of any member of Data, such as a call to Seed; if it throws,
        /// that use and every later use fail with TypeInitializationException.
        /// </summary>
        static Data()
        {
            // Runs before any insert so that a venue row exists for tests that read SdVenue.
            Db.EnsureVenue();
            // a row of our range first in each table that the actions add to, so that the rows they add take keys of our range
            Db.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, Description, IsActive) VALUES (300001, 'W3 Cheque', 'W3 Cheque', 1)");
            Db.Execute("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, Description, IsActive) VALUES (300001, 'W3 Fee', 'W3 Fee', 1)");
            Db.Execute("INSERT INTO SdlLevies (LevyID, Name, Description, IsActive) VALUES (300001, 'W3 Old levy', 'W3', 1)");
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name, IsActive) VALUES (300001, 'W3 Lobby', 1)");
            Db.Execute("INSERT INTO SdlSubCategories (SubCategoryID, Name, IsActive) VALUES (300001, 'W3 Misc', 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (300001, 'W3 Store', 1)");
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, TerminalName) VALUES (300001, 'W3O', 'W3 Old till')");
            Db.Execute("INSERT INTO SdImages (ImageID, IsMain, IsGalleryImage) VALUES (300001, 0, 0)");
            // kDesk is the user the tests pass as pActiveUserID and the owner of the tabs and
            // invoices below.
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive, AuthApps) VALUES (" + kDesk + ", 'w3desk', 'Wendy', 'Desk', 1, 1)");
            // kJohn and kJon share a surname but have different email addresses; kLoner and kGone
            // have no email or phone.
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, EmailAddress, TelNumberCell, Comment, IsActive) VALUES (" + kJohn + ", 'John', 'W3smith', 'john@w3.example', '0823000010', 'Late arrival', 1), " +
                       "(" + kJon + ", 'Jon', 'W3smith', 'jon@w3.example', '0823000011', '', 1), (" + kMary + ", 'Mary', 'W3jones', 'mary@w3.example', '0823000012', '', 1), (" + kLoner + ", 'Lone', 'W3loner', '', '', '', 1), " +
                       "(" + kGone + ", 'Gone', 'W3gone', '', '', '', 1)");
            // kAcmeDup is only linked to kStay as its other account; kAcme carries kFuture, the
            // invoices, the payment and the expenses.
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive) VALUES (" + kAcme + ", 'W3A', 'W3 Acme', 1, 1), (" + kAcmeDup + ", 'W3B', 'W3 Acme dup', 1, 1)");
            // The 15% tax is given to the drinks type below; the 10% tax is inserted but no
            // product type here uses it.
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (300001, 'W3 VAT', 15, 1), (300002, 'W3 Old tax', 10, 1)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive) VALUES (300001, 'Standard Rate', 'Standard Rate', 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, TaxID, ProductTypeType) VALUES (" + kBeverages + ", 'W3 Drinks', 'W3 Drinks', 1, 300001, 3)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType) VALUES (" + kRooms + ", 'W3 Rooms', 'W3 Rooms', 1, 1, 0)");
            // Cola and lemon are stock items with cost prices of 5 and 0.5; cola-lemon is not a
            // stock item; room 2 uses key 300044, which has no constant.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, SalesQuantity, CostPrice) VALUES (" + kSoda + ", 'W3 Cola', 'W3 Cola', " + kBeverages + ", 1, 1, 1, 5), " +
                       "(" + kLemon + ", 'W3 Lemon', 'W3 Lemon', " + kBeverages + ", 1, 1, 1, 0.5), (" + kColaLemon + ", 'W3 Cola lemon', 'W3 Cola lemon', " + kBeverages + ", 1, 0, 1, 0), " +
                       "(" + kRoom1 + ", 'W3 Room 1', 'W3 Room 1', " + kRooms + ", 1, 0, 1, 0), (300044, 'W3 Room 2', 'W3 Room 2', " + kRooms + ", 1, 0, 1, 0), (" + kRoom3 + ", 'W3 Room 3', 'W3 Room 3', " + kRooms + ", 1, 0, 1, 0)");
            // kGroup leads the group because its Group_ReservationID is NULL, and kMember points
            // to it, which makes the group of two.
            Reservation(kGroup, kJohn, kRoom1, "NULL", "NULL");
            Reservation(kMember, kMary, 300044, kGroup.ToString(), "NULL");
            // kStay is linked to kAcmeDup and kFuture to kAcme through Other_AccountID.
            Reservation(kStay, kJohn, kRoom3, "NULL", kAcmeDup.ToString());
            Reservation(kFuture, kMary, kRoom1, "NULL", kAcme.ToString());
            // kGroup holds two guests, kJohn and kJon; kMember holds kMary.
            Db.Execute("INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (" + kGroup + ", " + kJohn + "), (" + kGroup + ", " + kJon + "), (" + kMember + ", " + kMary + ")");
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Closed, UserID) VALUES (" + kOpenTab + ", 'W3 Table', 0, " + kDesk + "), (" + kClosedTab + ", 'W3 Closed', 1, " + kDesk + ")");
            // Uses the same arrival as Reservation, so these charges fall on the stays' arrival
            // day.
            DateTime lArrival = DateTime.Today.AddDays(30);
            Tran(300061, 1000, lArrival, "ReservationID=" + kMember, "ProductID=300044");
            Tran(300062, 32, lArrival, "ReservationID=" + kMember, "ProductID=" + kSoda);
            Tran(300063, 40, lArrival, "ReservationID=" + kGroup, "ProductID=" + kSoda);
            Tran(300064, 16, lArrival, "ReservationID=" + kStay, "ProductID=" + kSoda);
            Tran(300065, 16, lArrival, "ReservationID=" + kStay, "ProductID=" + kSoda);
            // 1200 for the room plus 100 for cola make the 1300 of kInvoice below.
            Tran(300066, 1200, lArrival, "AccountID=" + kAcme, "ProductID=" + kRoom1, "InvoiceID=" + kInvoice);
            Tran(300067, 100, lArrival, "AccountID=" + kAcme, "ProductID=" + kSoda, "InvoiceID=" + kInvoice);
            Tran(300068, 48, lArrival, "PosTabID=" + kOpenTab, "ProductID=" + kSoda, "InvoiceID=" + kPosInvoice);
            // A payment of 500 by kAcme, dated today, with a card reference.
            Tran(300069, -500, DateTime.Today, "AccountID=" + kAcme, "PaymentTypeID=2", "CreditCardReference='W3CARD'");
            // Two negative rows of 120 and 80 on kStay, flagged as expenses and charged to kAcme.
            Tran(300090, -120, lArrival, "AccountID=" + kAcme, "ReservationID=" + kStay, "ExpenseTypeID=6", "IsExpense=1");
            Tran(300091, -80, lArrival, "AccountID=" + kAcme, "ReservationID=" + kStay, "ExpenseTypeID=6", "IsExpense=1");
            Tran(300092, -300, DateTime.Today, "ReservationID=" + kFuture, "PaymentTypeID=2", "CreditCardReference='W3DEP'");
            // A sale of 230 carrying tax of 30 at 15% (230 × 15 / 115 = 30); it is settled by the
            // -230 on the next line, so kJohn's 1901 rows net to zero.
            Tran(300093, 230, kOld, "ProductID=" + kSoda, "Tax1=30", "Tax1Perc=15", "ContactID=" + kJohn);
            Tran(300094, -230, kOld, "PaymentTypeID=2", "ContactID=" + kJohn);
            Tran(300095, 20, DateTime.Today, "ProductID=" + kSoda);
            Db.Execute("INSERT INTO SdlGLCodes (ProductID, GLAccount, GLAccountDescription, IsPurchases) VALUES (" + kSoda + ", 'W3-4000', 'W3 Beverages', 0)");
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, AccountID, Comments, Amount, IsCancelled, DateCreated, UserID) VALUES (" + kInvoice + ", " + kAcme + ", 'W3 stay', 1300, 0, GETDATE(), " + kDesk + "), " +
                       "(" + kPosInvoice + ", " + kAcme + ", 'W3 bar', 48, 0, GETDATE(), " + kDesk + ")");
            // Links each invoice to its transactions; the linked amounts repeat the transaction
            // amounts above.
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (" + kInvoice + ", 300066, 1200, 0), (" + kInvoice + ", 300067, 100, 0), (" + kPosInvoice + ", 300068, 48, 0)");
        }

        /// <summary>Makes sure the rows are in (they are put in once, at first use).</summary>
        public static void Seed()
        {
        }

        /// <summary>
        /// Inserts an active reservation with status 2, arriving 30 days from today and leaving two
        /// days later; pGroupID and pAccountID are SQL text, so "NULL" leaves the link empty.
        /// </summary>
        static void Reservation(int pID, int pContactID, int pProductID, string pGroupID, string pAccountID)
        {
            // Read from DateTime.Today on each call, so all seeded reservations share the same
            // dates unless the day changes during seeding.
            DateTime lArrival = DateTime.Today.AddDays(30);
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, IsActive, Remarks, Group_ReservationID, Other_AccountID) VALUES (" +
                       pID + ", " + pContactID + ", " + pProductID + ", 2, " + Sql(lArrival) + ", " + Sql(lArrival.AddDays(2)) + ", 1, 'Late arrival', " + pGroupID + ", " + pAccountID + ")");
        }

        /// <summary>A transaction dated pDate; pColumns adds "Column=value" pairs (values as SQL).</summary>
        public static void Tran(int pID, decimal pAmount, DateTime pDate, params string[] pColumns)
        {
            // For each "Column=value" pair, the text before the first '=' goes to the column list
            // and everything after it goes to the values, in the same order. Values go in
            // unquoted, so a string value must carry its own quotes, as 'W3CARD' does. Quantity is
            // always 1 and DateCreated is the server's GETDATE(). InvariantCulture keeps a decimal
            // point rather than a comma in the amount.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, Amount, Quantity, DateCreated, DateEffective" + String.Concat(pColumns.Select(C => ", " + C.Split('=')[0])) + ") VALUES (" +
                       pID + ", " + pAmount.ToString(CultureInfo.InvariantCulture) + ", 1, GETDATE(), " + Sql(pDate) + String.Concat(pColumns.Select(C => ", " + C.Substring(C.IndexOf('=') + 1))) + ")");
        }

        public static string Sql(DateTime pDate)
        {
            // Builds a quoted literal in the fixed invariant pattern yyyy-MM-dd HH:mm:ss, so
            // values taken from DateTime.Today end in 00:00:00.
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
    }
}
