/*
 * Tests front-desk actions of the running program against Data's seeded guest, stay, agent and
 * rate. Most tests insert their own rows directly with Db.Execute, call actions through Get and
 * assert on the returned JSON. The id helper and Db.Rows read back keys and values that the
 * actions write. Rows a test creates either take keys from the table's identity and are found
 * again by name or comment, or take fixed IDs above the seeded stay's. All tests share one
 * database and most of these rows remain afterwards, so results are narrowed to W17 names or the
 * 900 ID range.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebAccountsAndPurchasing.Data;

namespace Lordalia.Tests.WebAccountsAndPurchasing
{
    /// <summary>
    /// Guest profiles, automated correspondence, casual invoices, agents' commission, the check-in app's extras, month rates and
    /// unit prices, and the Xero deposits of a day-end (WEBController.AccountsAndPurchasing).
    /// </summary>
    [Collection("Program")]
    public class FrontDeskTests
    {
        /// <summary>
        /// Runs Seed for each test instance; only the first call inserts rows.
        /// </summary>
        public FrontDeskTests()
        {
            Seed();
        }

        /// <summary>
        /// Reads the first column of the first row as an int, so the query must return a row.
        /// Convert.ToInt32 also accepts the wider integer type that a COUNT(*) can return.
        /// </summary>
        static int id(string pSQL)
        {
            return Convert.ToInt32(Db.Rows(pSQL)[0][0]);
        }

        [Fact]
        public void ProfileClassesAndInstances()
        {
            // Class names clash regardless of case: 'w17 diet' is refused once 'W17 Diet' exists.
            Assert.True((bool)Get("InsertClass", "pName=W17 Diet"));
            Assert.False((bool)Get("InsertClass", "pName=w17 diet"));   // the name is taken
            int lClass = id("SELECT ProfileClassID FROM SdlProfileClasses WHERE Name = 'W17 Diet'");
            // Instance names must be unique within their class, and an instance needs a class that
            // exists.
            Assert.True((bool)Get("InsertInstance", "pName=Vegan&pClassID=" + lClass));
            Assert.True((bool)Get("InsertInstance", "pName=Halaal&pClassID=" + lClass));
            Assert.False((bool)Get("InsertInstance", "pName=Vegan&pClassID=" + lClass));
            Assert.False((bool)Get("InsertInstance", "pName=Kosher&pClassID=999999"));
            int lVegan = id("SELECT ProfileInstanceID FROM SdlProfileInstances WHERE Name = 'Vegan' AND ProfileClassID = " + lClass);
            int lHalaal = id("SELECT ProfileInstanceID FROM SdlProfileInstances WHERE Name = 'Halaal' AND ProfileClassID = " + lClass);
            // Renaming an instance to a sibling's name is refused; Vegetarian is free, so that
            // rename succeeds.
            Assert.False((bool)Get("Instance_Rename", "pInstanceID=" + lVegan + "&pName=Halaal"));
            Assert.True((bool)Get("Instance_Rename", "pInstanceID=" + lVegan + "&pName=Vegetarian"));
            Assert.True((bool)Get("Class_Rename", "pClassID=" + lClass + "&pName=W17 Diets"));
            Assert.True((bool)Get("Class_ChangeMulti", "pClassID=" + lClass + "&pMulti=true"));
            // Assert.Equal compares the arrays item by item, so IsMulti must come back as a
            // boolean true.
            Assert.Equal(new object[] { "W17 Diets", true }, Db.Rows("SELECT Name, IsMulti FROM SdlProfileClasses WHERE ProfileClassID = " + lClass)[0]);
            // kAnna is given both instances directly, so the counts that follow show what each
            // delete removes. One link remains after Halaal is deleted, and none remain after the
            // class is deleted along with Vegetarian.
            Db.Execute("INSERT INTO SxContactProfileInstance (ContactID, ProfileInstanceID) VALUES (" + kAnna + ", " + lVegan + "), (" + kAnna + ", " + lHalaal + ")");
            Assert.True((bool)Get("Instance_Delete", "pInstanceID=" + lHalaal));
            Assert.Equal(1, id("SELECT COUNT(*) FROM SxContactProfileInstance WHERE ContactID = " + kAnna));
            Assert.True((bool)Get("Class_Delete", "pClassID=" + lClass));
            Assert.False((bool)Get("Class_Delete", "pClassID=" + lClass));
            Assert.Equal(0, id("SELECT COUNT(*) FROM SxContactProfileInstance WHERE ContactID = " + kAnna));
        }

        [Fact]
        public void AutomatedCorrespondenceEntriesAndLog()
        {
            // Inserts two entries with different AutomatedType values. The Single call that
            // follows fails unless the list leaves out 'W17 Text'.
            Db.Execute("INSERT INTO SdAutomateWebCorrespondence (Description, AutomatedType, TriggerType, HTMLDocID) VALUES ('W17 Welcome', 1, 1, 900001), ('W17 Text', 2, 1, 900001)");
            int lEntry = id("SELECT EntryID FROM SdAutomateWebCorrespondence WHERE Description = 'W17 Welcome'");
            // The rate and the two excluded accounts come back as names, in the asserted order.
            Db.Execute("INSERT INTO SxAutomateWebCorrRates (EntryID, RateNameID) VALUES (" + lEntry + ", " + kRack + ")");
            Db.Execute("INSERT INTO SxAutomateWebCorrAccounts (EntryID, AccountID) VALUES (" + lEntry + ", " + kCompany + "), (" + lEntry + ", " + kAgent + ")");
            JToken lWelcome = Get("GetAutomatedCorrespondenceList").Single(E => ((string)E["Description"]).StartsWith("W17"));   // the e-mails only
            Assert.Equal(new[] { kRack }, lWelcome["RateNameIDs"].Select(R => (int)R));
            Assert.Equal(new[] { "W17 Rack" }, Get("GetEntryAppliedRates", "pEntryID=" + lEntry).Select(R => (string)R));
            Assert.Equal(new[] { "W17 Globex", "W17 Travel" }, Get("GetEntryExcludedCompanies", "pEntryID=" + lEntry).Select(R => (string)R));
            // A second delete returns false, and the deleted entry's excluded companies are gone
            // too.
            Assert.True((bool)Get("DeleteAutomateCorrespondenceEntry", "pEntryID=" + lEntry));
            Assert.False((bool)Get("DeleteAutomateCorrespondenceEntry", "pEntryID=" + lEntry));
            Assert.Empty(Get("GetEntryExcludedCompanies", "pEntryID=" + lEntry));

            // Inserts two log rows for kStay, sent a week apart. The later reminder must come
            // first in the list.
            Db.Execute("INSERT INTO SdReservationCorrespondence (ReservationID, DocumentName, Method, SentToEmail, DateSent) VALUES (" + kStay + ", 'W17 Confirmation', 1, 'carl@w17.example', '2034-05-01 10:00'), " +
                       "(" + kStay + ", 'W17 Reminder', 3, '0831', '2034-05-08 10:00')");
            Assert.Equal(new[] { "W17 Reminder", "W17 Confirmation" }, Get("GetReservationCorrespondenceLogs", "pReservationID=" + kStay).Select(L => (string)L["DocumentName"]));
        }

        [Fact]
        public void CasualInvoicesAndAgentsCommission()
        {
            // Builds three invoices with one transaction each: one with no account or stay, one on
            // kCompany's account, and one on kStay. The subselects link each invoice to the newest
            // transaction with the same comment.
            foreach (string lCase in new[] { "walk-in", "company", "stay" })
            {
                Db.Execute("INSERT INTO SdTransactions (ProductID, Amount, Quantity, DateEffective, DateCreated, Comments, AccountID, ReservationID) VALUES (" + kJuice + ", 40, 1, '2034-05-10', GETDATE(), 'W17 " + lCase + "', " +
                           (lCase == "company" ? kCompany.ToString() : "NULL") + ", " + (lCase == "stay" ? kStay.ToString() : "NULL") + ")");
                Db.Execute("INSERT INTO SdInvoices (AccountID, Comments, Amount, IsCancelled, DateCreated) VALUES (" + (lCase == "company" ? kCompany.ToString() : "NULL") + ", 'W17 " + lCase + "', 40, 0, '2034-05-10 12:00')");
                Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES ((SELECT MAX(InvoiceID) FROM SdInvoices WHERE Comments = 'W17 " + lCase + "'), " +
                           "(SELECT MAX(TransactionID) FROM SdTransactions WHERE Comments = 'W17 " + lCase + "'), 0)");
            }
            // Only the invoice with neither an account nor a stay counts as casual. A date window
            // after the invoice date returns none of the three.
            JToken lCasual = Get("GetCasualInvoices", "pStartDate=2034-05-10&pEndDate=2034-05-10");
            Assert.Equal(new[] { "W17 walk-in" }, lCasual.Select(I => (string)I["Comments"]).Where(C => C.StartsWith("W17")));
            Assert.DoesNotContain(Get("GetCasualInvoices", "pStartDate=2034-05-11&pEndDate=2034-05-12"), I => ((string)I["Comments"]).StartsWith("W17"));

            // Inserts commission rows for kAgent on kStay: -50 unpaid, -30 with
            // CommissionPaid_TransactionID set, and -99 with Cancel_TransactionID set. TotalDue 50
            // and TotalPaid 30 come back as positive amounts. The cancelled -99 appears in neither
            // total nor among the two Transactions, where the paid one comes first.
            Db.Execute("INSERT INTO SdTransactions (ReservationID, AccountID, ExpenseTypeID, Amount, Quantity, DateEffective, DateCreated, CommissionPaid_TransactionID, Cancel_TransactionID) VALUES " +
                       "(" + kStay + ", " + kAgent + ", 6, -50, 1, '2034-05-12', GETDATE(), NULL, NULL), (" + kStay + ", " + kAgent + ", 6, -30, 1, '2034-05-11', GETDATE(), 1, NULL), " +
                       "(" + kStay + ", " + kAgent + ", 6, -99, 1, '2034-05-11', GETDATE(), NULL, 1)");
            JToken lCommission = Get("LoadCommissions", "pAccountID=" + kAgent);
            Assert.Equal(50m, (decimal)lCommission["TotalDue"]);
            Assert.Equal(30m, (decimal)lCommission["TotalPaid"]);
            Assert.Equal(new[] { true, false }, lCommission["Transactions"].Select(T => (bool)T["IsPaid"]));
            // The guest name joins kCarl's first and last names with a space.
            Assert.Equal("Carl Wseventeenstay", (string)lCommission["Transactions"][0]["GuestName"]);
            // kCompany has no commission rows, so its list is empty.
            Assert.Empty(Get("LoadCommissions", "pAccountID=" + kCompany)["Transactions"]);
        }

        [Fact]
        public void CheckInAppExtrasOfAStay()
        {
            // kJuice and kSyrup are desk extras with DisplayOrder 1 and 2. kCocktail is marked
            // IsEGuest and also falls in the 900 range, so its absence from the result comes from
            // the action, not from the Where.
            Db.Execute("INSERT INTO SdCheckInAppProducts (ProductID, IsEGuest, Description, Price, DisplayOrder) VALUES (" + kSyrup + ", 0, 'W17 Syrup shot', 5, 2), (" + kJuice + ", 0, 'W17 Fresh juice', 25, 1), " +
                       "(" + kCocktail + ", 1, 'W17 Cocktail', 60, 1)");
            // A stay with its own ID, so kStay's transactions don't count toward the quantities
            // checked here.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, IsActive) VALUES (900004, 1, " + kRoom + ", " + kCarl +
                       ", 2, '2034-06-10', '2034-06-12', 1, 1)");
            Db.Execute("INSERT INTO SdTransactions (ReservationID, ProductID, Amount, Quantity, DateEffective, DateCreated) VALUES (900004, " + kJuice + ", 50, 2, '2034-06-10', GETDATE())");
            JToken[] lExtras = Get("GetCheckInReservationExtras", "pResID=900004").Where(E => (int)E["ProductID"] / 1000 == 900).ToArray();   // the desk's, not the e-guest form's
            Assert.Equal(new[] { kJuice, kSyrup }, lExtras.Select(E => (int)E["ProductID"]));
            // Juice reports the 2 units bought on this stay; syrup, never bought, reports 0.
            Assert.Equal(new[] { 2, 0 }, lExtras.Select(E => (int)E["Quantity"]));
        }

        [Fact]
        public void MonthRatesAndUnitPrices()
        {
            // The only seeded rate falls on the tenth of the month, and the assert reads it at
            // index 9, one less than the day.
            JToken lMonth = Get("LoadAllMonthRates1", "pMonth=5&pYear=2034&pRateNameID=" + kRack);
            Assert.Equal(30m, (decimal)lMonth["mRateVals"].Single(V => (int)V["mProductID"] == kJuice)["mUnit"][9]);
            // Shared query for two units of juice at the rack rate for kStay, with -1 as
            // pCustomRateID.
            string lPrice = "pTerminalID=W17&pRateNameID=" + kRack + "&pProductID=" + kJuice + "&pEffectiveDate=2034-05-10&pResID=" + kStay + "&pCustomRateID=-1&pQty=2";
            // Unsummarised, each unit is its own line at 30. Summarised, there is one line with
            // Quantity 2 and Amount 60, which is 2 × 30.
            Assert.Equal(new[] { 30m, 30m }, Get("GetPerUnitPrice1", lPrice + "&pSummarise=false&pRepeatPrice=0").Select(T => (decimal)T["Amount"]));
            JToken lSummarised = Get("GetPerUnitPrice1", lPrice + "&pSummarise=true&pRepeatPrice=0").Single();
            Assert.Equal(2, (int)lSummarised["Quantity"]);
            Assert.Equal(60m, (decimal)lSummarised["Amount"]);
            // With pRepeatPrice set to 25, the unit price is 25 instead of the rate's 30.
            Assert.Equal(25m, (decimal)Get("GetPerUnitPrice1", lPrice + "&pSummarise=true&pRepeatPrice=25").Single()["UnitPrice"]);
            Assert.Equal(0m, (decimal)Get("GetPerUnitPrice1", lPrice.Replace("2034-05-10", "2034-05-11") + "&pSummarise=true&pRepeatPrice=0").Single()["Amount"]);   // no price that day
        }

        [Fact]
        public void XeroDepositsAppliedAndOutstanding()
        {
            // Two stays that arrive in different months of the same year. Each is paid ahead by a
            // deposit, 300 and 120, recorded the month before the first arrival.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, IsActive) VALUES (900002, 1, " + kRoom + ", " + kCarl +
                       ", 2, '2045-01-20', '2045-01-22', 1, 1), (900003, 1, " + kRoom + ", " + kCarl + ", 2, '2045-03-01', '2045-03-02', 1, 1)");
            Db.Execute("INSERT INTO SdTransactions (ReservationID, PaymentTypeID, Amount, Quantity, DateEffective, DateCreated) VALUES (900002, 1, -300, 1, '2044-12-20', GETDATE()), (900003, 1, -120, 1, '2044-12-21', GETDATE())");
            // Recons 900001 and 900002 are dated at the start and end of the month the first stay
            // arrives in. The request asks for 900002 with a total of 500.
            Db.Execute("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate, DayEndTotal) VALUES (900001, '2045-01-01', 0), (900002, '2045-01-31', 0)");
            JToken lDeposits = Get("GetXeroDepAllocatedAndOutstanding", "pAccountingType=DayEnd&pReconID=900002&pTotal=500");
            // The recon rows are deleted before the asserts run, so a failing assert doesn't leave
            // them behind for other tests.
            Db.Execute("DELETE FROM SdSalesRecon WHERE SalesReconID IN (900001, 900002)");
            Assert.Equal(300m, (decimal)lDeposits["DepositsApplied"]);   // the stay of January began; March's is still to come
            // 200 matches pTotal 500 minus the 300 applied, not the later stay's 120.
            Assert.Equal(200m, (decimal)lDeposits["DepositsOutstanding"]);
        }
    }
}
