using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TorteBex;

namespace Lordalia.Tests.WebRevenueReports
{
    /// <summary>
    /// The rows that the reports of WEBController.RevenueReports.cs read (IDs from 1500001, a month of 2067 or 2068 a report): a user and a
    /// cashier, suites, a bar with beer and an inactive wine, a card, a tip expense, a firm, a revenue centre with its till,
    /// a rate with prices, a complimentary type, a budget, twelve stays and their lines (day-end 1500001's lines have no
    /// SdSalesRecon row: it would be the newest day-end of other tests).
    /// </summary>
    public static class WebRevenueReportsData
    {
        /// <summary>
        /// Seed may be reached from any of these test classes; the lock lets only one of them
        /// insert.
        /// </summary>
        static readonly object mLock = new object();
        static bool mSeeded;

        /// <summary>
        /// Seed splits this text on a ";" that ends a line, so a statement must not end a line
        /// within itself; the last one has no ";".
        /// </summary>
        public const string kSQL = @"
IF NOT EXISTS (SELECT * FROM SdVenue) INSERT INTO SdVenue (Name, CurrencySymbol) VALUES ('Hill Lodge', 'R');
INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive, FloatControl, FloatAmount) VALUES (1500001, 'tina', 'Tina', 'Till15', 1, 1, 100), (1500002, 'carl', 'Carl', 'Cash15', 1, 0, 0);
INSERT INTO SdlProductTypes (ProductTypeID, Name, IsActive, IsAccommodation, Is24Hours, MaxPax) VALUES (1500001, 'Hill Suites', 1, 1, 1, 2);
INSERT INTO SdlProductTypes (ProductTypeID, Name, IsActive) VALUES (1500002, 'Hill Bar', 1), (1500003, 'Hill Happy Hour', 1);
INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (1500001, 'Hill 1', 'Hill 1', 1500001, 1), (1500002, 'Hill 2', 'Hill 2', 1500001, 1), (1500011, 'Hill Beer', 'Beer', 1500002, 1), (1500012, 'Hill Old Wine', 'Wine', 1500002, 0);
INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, Description, IsActive) VALUES (1500001, 'Hill Card', 'Hill Card', 1);
INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, Description, IsActive) VALUES (1500001, 'Hill Tip', 'Hill Tip', 1);
INSERT INTO SdAccounts (AccountID, Name, AccountTypeID, IsActive) VALUES (1500001, 'Hill Firm', 1, 1);
INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name, IsActive) VALUES (1500001, 'Hill Pool Bar', 1);
INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, TerminalName, RevGroup) VALUES (1500001, 'H15', 'Hill till', 1500001);
INSERT INTO SdlRateNames (RateNameID, Name, IsActive, IsPackage) VALUES (1500001, 'Hill Rack', 1, 0);
INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (1500001, 1500001, 1500001, 0, '2067-11-10', 900), (1500001, 1500001, 1500001, 0, '2067-11-11', 1000);
INSERT INTO SdlReservationTypes (ReservationTypeID, Name, Code, IsComplimentary, IsActive) VALUES (1500001, 'Hill Comp', 'HC', 1, 1);
INSERT INTO SdBudgets (POSRevenueID, BudgetYear, BudgetMonth, Amount) VALUES (1, 2067, 11, 5000);
INSERT INTO SdlPOSVoidReasons (POSVoidReasonID, POSVoidReason, IsActive) VALUES (1500001, 'Hill spill', 1)";

        /// <summary>Stays: ID (its guest's too), room, arrival, departure, status, further columns and values.</summary>
        static readonly string[][] kStays =
        {
            new[] { "1500001", "1500001", "2067-03-10", "2067-03-12", "3", "", "" },
            new[] { "1500002", "1500001", "2067-04-10", "2067-04-12", "2", "", "" },
            new[] { "1500003", "1500001", "2068-05-20", "2068-05-22", "2", "", "" },
            new[] { "1500004", "1500002", "2068-06-05", "2068-06-07", "2", "", "" },
            new[] { "1500005", "1500002", "2068-06-10", "2068-06-12", "2", "", "" },
            new[] { "1500006", "1500002", "2067-06-28", "2067-07-02", "4", "", "" },
            new[] { "1500007", "1500001", "2067-09-05", "2067-09-07", "4", "", "" },
            new[] { "1500008", "1500002", "2067-09-06", "2067-09-07", "4", "", "" },
            new[] { "1500009", "1500001", "2067-10-05", "2067-10-06", "4", "", "" },
            new[] { "1500010", "1500001", "2067-11-10", "2067-11-12", "2", ", RateNameID", ", 1500001" },
            new[] { "1500011", "1500002", "2067-11-10", "2067-11-11", "1", ", ReservationTypeID", ", 1500001" },
            new[] { "1500012", "1500001", "2067-12-09", "2067-12-11", "3", "", "" }
        };

        /// <summary>Lines: ID, effective (and captured) date, amount, further "Column=value" pairs (UserID 1500001 unless named).</summary>
        static readonly object[][] kLines =
        {
            // March 2067: a stay in house, a casual sale, POS lines to the stay and to the firm, a cancelled sale, a tip
            new object[] { 1500101, "2067-03-10", 1150, "ReservationID=1500001, ProductID=1500001, Tax1=150" },
            new object[] { 1500102, "2067-03-05", -500, "ReservationID=1500001, PaymentTypeID=1500001" },
            new object[] { 1500103, "2067-03-10", 60, "ProductID=1500011, Quantity=2" },
            new object[] { 1500104, "2067-03-11", 40, "ProductID=1500011, PosTabID=1500001, ReservationID=1500001" },
            new object[] { 1500105, "2067-03-11", 30, "ProductID=1500011, PosTabID=1500001, AccountID=1500001" },
            new object[] { 1500106, "2067-03-12", 20, "ProductID=1500011, Cancel_TransactionID=1500107" },
            new object[] { 1500107, "2067-03-12", -20, "ProductID=1500011, Quantity=-1, Cancel_TransactionID=1500106, Comments='Cancelled : wrong'" },
            new object[] { 1500108, "2067-03-11", 15, "ExpenseTypeID=1500001, PosTabID=1500001, Tip_UserID=1500001" },
            // April 2067: a deposit and the stay it is applied to, beer sold under happy hour, the inactive wine
            new object[] { 1500111, "2067-04-10", 1150, "ReservationID=1500002, ProductID=1500001, Tax1=150" },
            new object[] { 1500112, "2067-04-02", -300, "ReservationID=1500002, PaymentTypeID=1500001" },
            new object[] { 1500113, "2067-04-10", 60, "ProductID=1500011, CategoryID=1500003, Quantity=2" },
            new object[] { 1500114, "2067-04-11", 25, "ProductID=1500012" },
            // May 2068: deposits held before May, received in May for May and for June, and May's stay
            new object[] { 1500121, "2068-04-20", -100, "ReservationID=1500004, PaymentTypeID=1500001" },
            new object[] { 1500122, "2068-05-03", -200, "ReservationID=1500003, PaymentTypeID=1500001" },
            new object[] { 1500123, "2068-05-04", -50, "ReservationID=1500005, PaymentTypeID=1500001" },
            new object[] { 1500124, "2068-05-20", 500, "ReservationID=1500003, ProductID=1500001" },
            new object[] { 1500131, "2067-06-28", 200, "ReservationID=1500006, ProductID=1500002" },
            // July and August 2067: beer at the pool bar's till and without a till; beer today, a month and a year before
            new object[] { 1500141, "2067-07-20", 60, "ProductID=1500011, Quantity=2, CostPrice=10, TerminalID='H15'" },
            new object[] { 1500142, "2067-07-20", 30, "ProductID=1500011" },
            new object[] { 1500151, "2067-08-15", 60, "ProductID=1500011" },
            new object[] { 1500152, "2067-07-15", 30, "ProductID=1500011" },
            new object[] { 1500153, "2066-08-15", 10, "ProductID=1500011" },
            // September 2067: two stays' rooms and a beer on one; October 2067: a line of each source, a payment banked in October
            new object[] { 1500161, "2067-09-05", 1000, "ReservationID=1500007, ProductID=1500001" },
            new object[] { 1500162, "2067-09-06", 1000, "ReservationID=1500007, ProductID=1500001" },
            new object[] { 1500163, "2067-09-06", 800, "ReservationID=1500008, ProductID=1500002" },
            new object[] { 1500164, "2067-09-06", 50, "ReservationID=1500007, ProductID=1500011" },
            new object[] { 1500171, "2067-10-05", 100, "ReservationID=1500009, ProductID=1500001" },
            new object[] { 1500172, "2067-10-06", 20, "ProductID=1500011" },
            new object[] { 1500173, "2067-10-06", 30, "ProductID=1500011, AccountID=1500001" },
            new object[] { 1500174, "2067-10-06", 40, "ProductID=1500011, PosTabID=1500002" },
            new object[] { 1500175, "2067-09-28", -50, "ReservationID=1500009, PaymentTypeID=1500001, BankDate='2067-10-02'" },
            // November 2067: the rated stay's deposit and first night; December 2067: day-end 1500001's lines
            new object[] { 1500181, "2067-11-01", -500, "ReservationID=1500010, PaymentTypeID=1500001" },
            new object[] { 1500182, "2067-11-10", 1150, "ReservationID=1500010, ProductID=1500001" },
            new object[] { 1500191, "2067-12-10", 1150, "ReservationID=1500012, ProductID=1500001, Tax1=150, SalesReconID=1500001" },
            new object[] { 1500192, "2067-12-10", 60, "ProductID=1500011, TerminalID='H15', SalesReconID=1500001" },
            new object[] { 1500193, "2067-12-10", 300, "Conf_ReservationID=1500012, ProductID=1500002, SalesReconID=1500001" },
            new object[] { 1500194, "2067-12-10", -500, "ReservationID=1500012, PaymentTypeID=1500001, SalesReconID=1500001" },
            // January 2069: the cashier's sale and card payment
            new object[] { 1500201, "2069-01-05", 60, "ProductID=1500011, Quantity=2, UserID=1500002" },
            new object[] { 1500202, "2069-01-05", -60, "PaymentTypeID=1500001, UserID=1500002" }
        };

        /// <summary>Puts the rows in once.</summary>
        public static void Seed()
        {
            // mSeeded is set only after every row is in, so a throw leaves it false.
            lock (mLock)
            {
                if (mSeeded)
                {
                    return;
                }
                // Both line endings are split on, and empty pieces are dropped.
                foreach (string lStatement in kSQL.Split(new[] { ";\r\n", ";\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Db.Execute(lStatement);
                }
                foreach (string[] lStay in kStays)
                {
                    // Each guest has the same ID as their stay, which the reports show as "Guest
                    // G" with that ID.
                    Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (" + lStay[0] + ", 'Guest', 'G" + lStay[0] + "')");
                    // Columns 5 and 6 each start with ", " or are empty, so they add a column and
                    // its value, or nothing. Every stay is created on 2067-01-01.
                    Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ContactID, ProductID, DateArrival, DateDepart, Adults, ReservationStatusID, DateCreated" + lStay[5] + ") VALUES (" + lStay[0] +
                               ", (SELECT MIN(VenueID) FROM SdVenue), " + lStay[0] + ", " + lStay[1] + ", '" + lStay[2] + "', '" + lStay[3] + "', 2, " + lStay[4] + ", '2067-01-01'" + lStay[6] + ")");
                }
                foreach (object[] lLine in kLines)
                {
                    // "A=b, C=d" gives {A, b} and {C, d}; a value must not contain ", " or "=".
                    string[][] lPairs = ((string)lLine[3]).Split(new[] { ", " }, StringSplitOptions.None).Select(P => P.Split('=')).ToArray();
                    string lUser = lPairs.Any(P => P[0] == "UserID") ? "" : ", 1500001";
                    // DateCreated is the same as DateEffective on every line.
                    Db.Execute("INSERT INTO SdTransactions (TransactionID, VenueID, DateEffective, DateCreated, Amount" + (lUser.Length > 0 ? ", UserID" : "") + String.Concat(lPairs.Select(P => ", " + P[0])) +
                               ") VALUES (" + lLine[0] + ", (SELECT MIN(VenueID) FROM SdVenue), '" + lLine[1] + "', '" + lLine[1] + "', " + lLine[2] + lUser + String.Concat(lPairs.Select(P => ", " + P[1])) + ")");
                }
                mSeeded = true;
            }
        }

        /// <summary>A report action's answer on the seeded rows (a GET without pBody, else a POST of it) as the cells of the workbook the program makes of it.</summary>
        public static List<string[]> Sheet(string pAction, string pQuery, string pBody = null)
        {
            Seed();
            // Newtonsoft reads the bodies' single quotes and unquoted names.
            JToken lReport = pBody == null ? POS.Pos.Get(pAction, pQuery) : POS.Pos.Post(pAction, pQuery, JToken.Parse(pBody));
            return FinanceReports.Xl.Rows(lReport.ToObject<Report>());
        }

        /// <summary>The cells from column pCol (from 0) of the first row with pText.</summary>
        public static string[] Cells(List<string[]> pRows, string pText, int pCol = 1)
        {
            // With pCol 1, the label cell is dropped.
            return StockAndRevenueReports.Sheet.Row(pRows, pText).Skip(pCol).ToArray();
        }

        /// <summary>The number in column pCol (from 0) of the first row with pText.</summary>
        public static decimal Number(List<string[]> pRows, string pText, int pCol)
        {
            return StockAndRevenueReports.Sheet.Number(pRows, pText, pCol);
        }

        public static string Period(string pStartDate, string pEndDate)
        {
            // Period("2067-03-01", "2067-03-31") gives
            // "pStartDate=2067-03-01&pEndDate=2067-03-31".
            return "pStartDate=" + pStartDate + "&pEndDate=" + pEndDate;
        }
    }
}
