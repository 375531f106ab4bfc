/*
 * Tests for the accounting export. The first test runs the checks made on a close before it goes
 * to the accounting package: GL codes, duplicate codes, tax and revenue-centre mappings, account
 * data, zero product IDs and reservation counts. The second test makes a close-and-post, checks
 * when it may be exported, posts it to a Sage file and records the export date. Dispose calls
 * Data.Tidy after each test to remove the rows that test created. The check helper is just Get
 * under another name.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebCheckInAndInterfaces
{
    /// <summary>WEBController.CheckInAndInterfaces's accounting export: the checks of a close before it goes to the package, and a close-and-post made, written for Sage and closed.</summary>
    [Collection("Program")]
    public class AccountingExportTests : IDisposable
    {
        public void Dispose()
        {
            Data.Tidy();
        }

        /// <summary>
        /// Forwards to Get without change.
        /// </summary>
        static JToken check(string pAction, string pQuery = "")
        {
            return Get(pAction, pQuery);
        }

        [Fact]
        public void AClosesGLCodesTaxTypesRevenueCentresAndAccountsAreCheckedAndTheFrontDeskCounted()
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, IsActive) VALUES (1000306, 'W10 Nameless', 1)");
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name, IsActive) VALUES (1000305, 'W10 Restaurant', 1)");
            // The extra column list ties this line to export 1000310 and revenue centre 1000305,
            // which the checks below look up.
            Data.Line(1000301, -1, 1000306, 115, new DateTime(1903, 1, 10), "MonthEndID, POSRevenueID=1000310, 1000305", Data.kPhone);
            string lClose = "pExportID=1000310&pAccountingSystem=1000311&pReportAccountingType=0";

            // The phone product has no GL code yet, so the check names it.
            Assert.Equal("No GL code for: W10 Calls", (string)check("ValidateGLCodes", "pExportID=1000310&pAccountingType=0")["MessageText"]);
            Db.Execute("INSERT INTO SdlGLCodes (ProductID, GLAccount, GLAccountDescription) VALUES (" + Data.kPhone + ", 'W10/100', 'W10 Telephone')");
            Assert.True((bool)check("ValidateGLCodes", "pExportID=1000310&pAccountingType=0")["Result"]);
            Assert.DoesNotContain("Product " + Data.kPhone, (string)check("CheckDuplicateTypes")["MessageText"]);
            Db.Execute("INSERT INTO SdlGLCodes (ProductID, GLAccount) VALUES (" + Data.kPhone + ", 'W10/101')");
            // A second GL code for the same product is reported as a duplicate. It is deleted next
            // so that later checks see a single code.
            Assert.Contains("Product " + Data.kPhone, (string)check("CheckDuplicateTypes")["MessageText"]);
            Db.Execute("DELETE FROM SdlGLCodes WHERE GLAccount = 'W10/101'");

            Assert.Equal("No tax type for: W10 VAT", (string)check("ValidateTaxMapping", lClose)["MessageText"]);
            // Tax mappings are kept per accounting system, so the row uses the same 1000311 that
            // the close query passes.
            Db.Execute("INSERT INTO SdlTaxMappings (TaxID, AccountingSystem, TaxType) VALUES (" + Data.kTax + ", 1000311, 'W10S')");
            Assert.True((bool)check("ValidateTaxMapping", lClose)["Result"]);
            Assert.Equal("W10S", (string)check("GetTaxMappings").Single(M => (int)M["AccountingSystem"] == 1000311)["TaxType"]);
            Assert.Contains("W10 Restaurant", (string)check("ValidateRevCentreMapping", lClose)["MessageText"]);
            // A revenue centre is mapped through an SdlGLCodes row keyed by PosRevenueID rather
            // than by ProductID.
            Db.Execute("INSERT INTO SdlGLCodes (PosRevenueID, GLAccount) VALUES (1000305, 'W10/300')");
            Assert.True((bool)check("ValidateRevCentreMapping", lClose)["Result"]);

            Assert.Equal(new[] { "W10 Nameless (no account number)" }, check("GetInValidPastelAccounts", "pReconID=1000310&pIsDayEnd=false").Select(A => (string)A));
            Assert.Contains("W10 Nameless has no account number", (string)check("ValidateAccountData")["MessageText"]);
            Assert.False((bool)check("CheckPastelIDsOnProducts"));
            Assert.False((bool)check("SkipAccountingExport"));
            // Zero product IDs are counted relative to the current total, so rows left by other
            // data don't affect the test. The extra line with product 0 must raise the count by
            // one, and it is deleted afterwards.
            int lZero = (int)check("CheckZeroIDsOnProducts");
            int lZeroLine = Data.Line(1000302, -1, -1, 10, new DateTime(1903, 1, 11), "", 0);
            Assert.Equal(lZero + 1, (int)check("CheckZeroIDsOnProducts"));
            Db.Execute("DELETE FROM SdTransactions WHERE TransactionID = " + lZeroLine);

            Data.Reservation(1000303, 1, Data.kRoom, new DateTime(1903, 1, 15), new DateTime(1903, 1, 16));
            Data.Reservation(1000304, 3, Data.kRoom2, new DateTime(1903, 1, 18), new DateTime(1903, 1, 20));
            // Gives the count on a date minus the count on the day before, so only reservations
            // that change on that date show up.
            Func<string, string, int> lDelta = (A, D) => (int)check(A, "pExportDate=" + D) - (int)check(A, "pExportDate=" + DateTime.Parse(D).AddDays(-1).ToString("yyyy-MM-dd"));
            // Reservation 1000303, with status 1, is counted as a no-show on its arrival date.
            Assert.Equal(1, lDelta("CountNoshowReservations", "1903-01-15"));
            // Reservation 1000304, with status 3, is counted on its departure date.
            Assert.Equal(1, lDelta("CountCheckedInReservations", "1903-01-20"));
        }

        [Fact]
        public void ACloseAndPostIsMadeCheckedWrittenForSageAndClosedInOrder()
        {
            Data.Reservation(1000321, 4, Data.kRoom, new DateTime(1900, 1, 10), new DateTime(1900, 1, 12));
            int lFolioLine = Data.Line(1000321, 1000321, -1, 115, new DateTime(1900, 1, 10));
            int lAccountLine = Data.Line(1000322, -1, Data.kAccount, 230, new DateTime(1900, 1, 11));
            string lUser = "&pActiveUserID=" + Data.kUser;
            Assert.True((bool)Get("CreateAccountingExport", "pCreateDate=1900-12-31" + lUser));
            // A second close dated a year later is refused.
            Assert.False((bool)Get("CreateAccountingExport", "pCreateDate=1901-12-31" + lUser));
            int lExport = (int)Get("loadAccountsExported", "pFrom=0").Single(E => (DateTime)E["CloseDate"] == new DateTime(1900, 12, 31))["ExportID"];
            // Both the folio line and the account line are stamped with the new export's ID.
            Assert.Equal(new[] { lExport, lExport }, Db.Rows("SELECT Pastel_ExportID FROM SdTransactions WHERE TransactionID IN (" + lFolioLine + ", " + lAccountLine + ")").Select(R => Convert.ToInt32(R[0])));

            string lCan = "pReportAccountingType=ClosePost&pExportID=" + lExport + "&pExportDate=";
            // An export date before the close date is refused, as is an ID that does not exist.
            Assert.Contains("before the close", (string)Get("CanExport", lCan + "1900-12-30")["MessageText"]);
            Assert.True((bool)Get("CanExport", lCan + "1901-01-02")["Result"]);
            Assert.Contains("does not exist", (string)Get("CanExport", "pReportAccountingType=ClosePost&pExportID=1099999&pExportDate=1901-01-02")["MessageText"]);
            Assert.Equal("No GL code for: W10 Beer", (string)Get("ValidateGLCodes", "pExportID=" + lExport + "&pAccountingType=2")["MessageText"]);
            // Posting fails while a product still lacks a GL code, and succeeds once the code
            // exists.
            Assert.False((bool)Get("PostToSage", "pAccountingExportID=" + lExport)["Result"]);
            Db.Execute("INSERT INTO SdlGLCodes (ProductID, GLAccount, GLAccountDescription) VALUES (" + Data.kBeer + ", 'W10/110', 'W10 Bar sales')");
            Assert.True((bool)Get("PostToSage", "pAccountingExportID=" + lExport)["Result"]);
            // The Sage file is named after the report type and the export ID, and it contains the
            // GL account in quotes.
            Assert.Contains("\"W10/110\"", File.ReadAllText(Path.Combine(ProgramFixture.Folder, "sage", "ClosePost_" + lExport + ".txt")));

            // Saving follows the same date rule as CanExport, and the accepted date becomes
            // DateExported.
            Assert.False((bool)Post("SaveAccountingExport", "pExportDate=1900-12-30" + lUser, null));
            Assert.True((bool)Post("SaveAccountingExport", "pExportDate=1901-01-02" + lUser, null));
            Assert.Equal(new DateTime(1901, 1, 2), (DateTime)Get("loadAccountsExported", "pFrom=" + lExport).Single(E => (int)E["ExportID"] == lExport)["DateExported"]);
        }
    }
}
