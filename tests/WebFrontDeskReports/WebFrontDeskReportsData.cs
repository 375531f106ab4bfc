/*
 * Holds the seed rows and the helpers shared by the front-desk, invoice and statistics report
 * tests. Sheet calls Seed before every request, so tests need not seed themselves unless they post
 * directly. It then sends a GET or a POST through POS.Pos, converts the JSON answer to a Report
 * and hands it to FinanceReports.Xl.Rows for the cells. Row delegates to
 * StockAndRevenueReports.Sheet.Row. The lock and flag make one process insert the rows once,
 * whatever test runs first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TorteBex;

namespace Lordalia.Tests.WebFrontDeskReports
{
    /// <summary>
    /// The rows that the report actions of WEBController.FrontDeskReports.cs read, in March 2047 (day 10 the housekeeping day): a room
    /// type of three rooms, four stays (one cancelled), charges, a meal plan, payments, invoices (one cancelled), a
    /// month-end, the lines of day-end 1300001 (no SdSalesRecon row: it would be the newest day-end of other tests),
    /// quotes, a comment, an SMS, a patron and a booking company.
    /// </summary>
    public static class WebFrontDeskReportsData
    {
        /// <summary>
        /// Serialises Seed, so tests calling it at the same time cannot both run the inserts.
        /// </summary>
        static readonly object mLock = new object();
        /// <summary>
        /// Becomes true only after every statement has run. If one throws, a later call starts
        /// again from the first statement.
        /// </summary>
        static bool mSeeded;

        /// <summary>
        /// A venue is inserted only when none exists. The last two UPDATEs move every seeded
        /// reservation and transaction (keys 1300001–1399999) to the lowest VenueID. Sums the tests
        /// rely on: reservation 1300001 is charged 1150 + 300 = 1450 and pays -1000, leaving 450.
        /// Breakfasts 1300006 and 1300007 (+50, -50) point at each other through
        /// Cancel_TransactionID. Payment 1300010 has a bank date of 20 March but takes effect on 15
        /// April. Every statement but the last ends in a semicolon and a line break, which Seed
        /// splits on.
        /// </summary>
        public const string kSQL = @"
IF NOT EXISTS (SELECT * FROM SdVenue) INSERT INTO SdVenue (Name, CurrencySymbol) VALUES ('Lake Lodge', 'R');
INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (1300001, 'tess', 'Tess', 'Tracker', 1);
INSERT INTO SlCountries (CountryID, Name) VALUES (1300001, 'Kenya');
INSERT INTO SdAccounts (AccountID, Name, AccountTypeID, CountryID, IsActive) VALUES (1300001, 'Safari Tours', 1, 1300001, 1);
INSERT INTO SdAccounts (AccountID, Name, AccountTypeID, IsActive) VALUES (1300002, 'Pat Patron', 2, 1);
INSERT INTO SdContacts (ContactID, Firstname, Lastname, EmailAddress, CountryID) VALUES (1300001, 'Ann', 'Arrive', 'ann@lake.test', 1300001);
INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (1300002, 'Sam', 'Stay');
INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (1300003, 'Dee', 'Depart');
INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (1300004, 'Cal', 'Cancel');
INSERT INTO SdlProductTypes (ProductTypeID, Name, IsActive, IsAccommodation, Is24Hours, MaxPax) VALUES (1300001, 'Lake Suites', 1, 1, 1, 2);
INSERT INTO SdlProductTypes (ProductTypeID, Name, IsActive) VALUES (1300002, 'Lake Kitchen', 1);
INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (1300001, 'Lake 1', 'Lake 1', 1300001, 1);
INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (1300002, 'Lake 2', 'Lake 2', 1300001, 1);
INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (1300003, 'Lake 3', 'Lake 3', 1300001, 1);
INSERT INTO SdlMealCategories (MealCategoryID, Name) VALUES (26500, 'Lake Breakfast');
INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, MealCategoryID) VALUES (1300010, 'Full breakfast', 'Full breakfast', 1300002, 1, 26500);
INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, Description, IsActive) VALUES (26500, 'Lake Card', 'Lake Card', 1);
INSERT INTO SdlRateNames (RateNameID, Name, IsActive) VALUES (26500, 'Lake Rack', 1);
INSERT INTO SdlGLCodes (GLAccount, GLAccountDescription, ProductID) VALUES ('4700/001', 'Lake rooms', 1300001);
INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, Child1, ReservationStatusID, DateCreated, Agent_AccountID, GroupName, CreatedUserID, Remarks) VALUES (1300001, 1300001, 1300001, '2047-03-10', '2047-03-12', 2, 1, 2, '2047-03-01', 1300001, 'Lake Rally', 1300001, 'Late arrival');
INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, ReservationStatusID, DateCreated, GroupName) VALUES (1300002, 1300002, 1300002, '2047-03-08', '2047-03-11', 1, 3, '2047-02-20', 'Lake Rally');
INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, ReservationStatusID, DateCreated) VALUES (1300003, 1300003, 1300003, '2047-03-07', '2047-03-10', 2, 3, '2047-02-21');
INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, ReservationStatusID, DateCreated, CancelDate, Cancel_UserID) VALUES (1300004, 1300004, 1300003, '2047-03-11', '2047-03-13', 2, 5, '2047-03-02', '2047-03-05', 1300001);
INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance) VALUES (1300001, '2047-03-31 23:59:59', 0);
INSERT INTO SdTransactions (TransferedFrom_ReservationID, TransactionID, ReservationID, ProductID, Amount, Tax1, Quantity, CostPrice, DateCreated, DateEffective, RateNameID, UserID, MonthEndID, SalesReconID, Comments) VALUES (1300001, 1300001, 1300001, 1300001, 1150, 150, 1, 0, '2047-03-10 09:00', '2047-03-10', 26500, 1300001, 1300001, 1300001, 'Lake 1 night');
INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Amount, Quantity, CostPrice, DateCreated, DateEffective, MonthEndID, Comments) VALUES (1300002, 1300001, 1300010, 300, 3, 40, '2047-03-10 09:00', '2047-03-11', 1300001, 'Breakfasts');
INSERT INTO SdTransactions (TransactionID, ReservationID, PaymentTypeID, Amount, DateCreated, DateEffective, BankDate, MonthEndID, SalesReconID) VALUES (1300003, 1300001, 26500, -1000, '2047-03-10 10:00', '2047-03-10', '2047-03-10', 1300001, 1300001);
INSERT INTO SdTransactions (TransactionID, AccountID, PaymentTypeID, Amount, DateCreated, DateEffective, BankDate) VALUES (1300004, 1300002, 26500, -200, '2047-03-05 10:00', '2047-03-20', '2047-03-05');
INSERT INTO SdTransactions (TransactionID, AccountID, PaymentTypeID, Amount, DateCreated, DateEffective, BankDate) VALUES (1300005, 1300001, 26500, -500, '2047-03-12 10:00', '2047-03-12', '2047-03-12');
INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Amount, Quantity, DateCreated, DateEffective, UserID, Cancel_TransactionID, Comments) VALUES (1300006, 1300002, 1300010, 50, 1, '2047-03-09 08:00', '2047-03-09', 1300001, 1300007, 'Breakfast');
INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Amount, Quantity, DateCreated, DateEffective, UserID, Cancel_TransactionID, Comments) VALUES (1300007, 1300002, 1300010, -50, -1, '2047-03-09 08:30', '2047-03-09', 1300001, 1300006, 'Cancelled : Breakfast - wrong room');
INSERT INTO SdTransactions (TransactionID, AccountID, ProductID, Amount, Quantity, DateCreated, DateEffective) VALUES (1300008, 1300002, 1300010, 100, 1, '2047-03-14 08:00', '2047-03-14');
INSERT INTO SdTransactions (TransactionID, AccountID, ProductID, Amount, Quantity, DateCreated, DateEffective) VALUES (1300009, 1300002, 1300010, 80, 1, '2047-03-16 08:00', '2047-03-16');
INSERT INTO SdTransactions (TransactionID, ReservationID, PaymentTypeID, Amount, DateCreated, DateEffective, BankDate, MonthEndID) VALUES (1300010, 1300001, 26500, -400, '2047-03-20 10:00', '2047-04-15', '2047-03-20', 1300001);
INSERT INTO SdInvoices (InvoiceID, ReservationID, UserID, IssueDate, DateCreated, IsCancelled, Comments) VALUES (1300001, 1300001, 1300001, '2047-03-12', '2047-03-12', 0, 'Stay');
INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (1300001, 1300001, 1150, 0);
INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (1300001, 1300002, 300, 0);
INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (1300001, 1300003, -1000, 0);
INSERT INTO SdInvoices (InvoiceID, AccountID, UserID, IssueDate, DateCreated, IsCancelled, CancelDate, Cancel_UserID, CancelReason) VALUES (1300002, 1300002, 1300001, '2047-03-14', '2047-03-14', 1, '2047-03-15', 1300001, 'Wrong account');
INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (1300002, 1300008, 100, 1);
INSERT INTO SdInvoices (InvoiceID, AccountID, UserID, IssueDate, DateCreated, IsCancelled) VALUES (1300003, 1300002, 1300001, '2047-03-16', '2047-03-16', 0);
INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (1300003, 1300009, 80, 0);
INSERT INTO SdQuotes (QuoteID, ContactID, AccountID, UserID, DateArrival, DateDepart, Adults, Amount, IsActive, DateCreated) VALUES (1300001, 1300001, 1300001, 1300001, '2047-05-01', '2047-05-04', 2, 2500, 1, '2047-03-03');
INSERT INTO SdQuotes (QuoteID, ContactID, Adults, Amount, IsActive, DateCreated) VALUES (1300002, 1300002, 1, 999, 0, '2047-03-04');
INSERT INTO SdGuestOnlineComments (CommentID, ReservationID, ContactID, Comment, DateCreated) VALUES (1300001, 1300001, 1300001, 'Lovely lake view', '2047-03-11 18:00');
INSERT INTO SdSMSMessages (SMSID, ContactID, ReservationID, UserID, Name, Number, Message, DateSent) VALUES (1300001, 1300001, 1300001, 1300001, 'Ann Arrive', '0821234567', 'Welcome to the lake', '2047-03-09 12:00');
UPDATE SdReservations SET VenueID = (SELECT MIN(VenueID) FROM SdVenue) WHERE ReservationID BETWEEN 1300001 AND 1399999;
UPDATE SdTransactions SET VenueID = (SELECT MIN(VenueID) FROM SdVenue) WHERE TransactionID BETWEEN 1300001 AND 1399999";

        /// <summary>Puts the rows in once.</summary>
        public static void Seed()
        {
            // The check and the inserts happen under one lock, so a second caller waits and then
            // sees mSeeded set.
            lock (mLock)
            {
                if (!mSeeded)
                {
                    // Splitting on both line-break forms works whichever line endings the source
                    // file has. RemoveEmptyEntries drops any empty piece. The first piece starts
                    // with the literal's leading line break.
                    foreach (string lStatement in kSQL.Split(new[] { ";\r\n", ";\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Statements run one at a time, each in its own Db.Execute call.
                        Db.Execute(lStatement);
                    }
                    mSeeded = true;
                }
            }
        }

        /// <summary>
        /// Calls a report action on the seeded rows (a GET without pBody, else a POST of it) and answers the cells of the
        /// workbook that the program makes of the report (FinanceReports' reader: numbers and dates invariant).
        /// </summary>
        public static List<string[]> Sheet(string pAction, string pQuery, string pBody = null, string pSheet = null)
        {
            // Seeding first means any test can call Sheet without seeding itself.
            Seed();
            // Only a null pBody selects GET; any other text is parsed as JSON and posted, "{}" and
            // "[]" included.
            JToken lReport = pBody == null ? POS.Pos.Get(pAction, pQuery) : POS.Pos.Post(pAction, pQuery, JToken.Parse(pBody));
            // pSheet names the sheet to read, for reports that spread their lists over several
            // sheets.
            return FinanceReports.Xl.Rows(lReport.ToObject<Report>(), pSheet);
        }

        /// <summary>The first row with a cell pText (failing with the sheet where none has).</summary>
        public static string[] Row(List<string[]> pRows, string pText)
        {
            return StockAndRevenueReports.Sheet.Row(pRows, pText);
        }
    }
}
