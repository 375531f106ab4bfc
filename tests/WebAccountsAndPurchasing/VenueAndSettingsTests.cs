/*
 * Tests that call the controller's venue, settings and cash-up actions through Get and check the
 * answers against rows read or written with Db. The tests cover the server version and backup
 * listing, the online and MOTO banking flags, cash-up and consolidated cash-up numbers, a dated
 * tax percentage change, and the POS rate-rule flag. xUnit makes a new instance of the class for
 * each test, so the constructor's Seed runs before every test. The Program collection keeps these
 * tests from running in parallel with the other classes that share the same database and folders.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebAccountsAndPurchasing.Data;

namespace Lordalia.Tests.WebAccountsAndPurchasing
{
    /// <summary>Server and venue information, payment settings, cash-up numbers, tax changes and POS rate rules (WEBController.AccountsAndPurchasing).</summary>
    [Collection("Program")]
    public class VenueAndSettingsTests
    {
        public VenueAndSettingsTests()
        {
            // Runs once per test, because xUnit builds a new instance for each test method.
            Seed();
        }

        [Fact]
        public void ServerVersionAndBackups()
        {
            // The major version the action reports must match the major version of the assembly
            // that holds WEBController.
            Assert.Equal(typeof(WEBHOST.WEBController).Assembly.GetName().Version.Major, (int)Get("GetServerVersion")["_Major"]);
            string lFolder = Path.Combine(ProgramFixture.Folder, "Backups", "900001");
            Directory.CreateDirectory(lFolder);
            File.WriteAllText(Path.Combine(lFolder, "w17_old.bak"), "old");
            // Backdates the first file by a day so that the two backups have different write
            // times.
            File.SetLastWriteTimeUtc(Path.Combine(lFolder, "w17_old.bak"), DateTime.UtcNow.AddDays(-1));
            File.WriteAllText(Path.Combine(lFolder, "w17_new.bak"), "new");
            // The file written later is expected first.
            Assert.Equal(new[] { "w17_new.bak", "w17_old.bak" }, Get("GetBackupsList", "pVenueID=900001").Select(F => (string)F));
            // No folder was made for venue 900002, so its list comes back empty rather than
            // failing.
            Assert.Empty(Get("GetBackupsList", "pVenueID=900002"));
        }

        [Fact]
        public void BankingActivation()
        {
            Assert.False((bool)Get("IsActivatedForOnlinePayments", "pVenueID=900001"));   // no row: activated for nothing
            // Online is on and MOTO is off in the same row, so the two checks below show that each
            // action reads its own column.
            Db.Execute("INSERT INTO ShdBankingVenues (VenueID, OnlineActive, MotoActive) VALUES (900001, 1, 0)");
            Assert.True((bool)Get("IsActivatedForOnlinePayments", "pVenueID=900001"));
            Assert.False((bool)Get("IsActivatedForMotoPayments", "pVenueID=900001"));
        }

        [Fact]
        public void CashUpNumbersAndTheirUsers()
        {
            // A payment line of -25 for the clerk gives doCashUp something to close.
            Db.Execute("INSERT INTO SdTransactions (UserID, PaymentTypeID, Amount, Quantity, DateEffective, DateCreated) VALUES (" + kClerk + ", 1, -25, 1, GETDATE(), GETDATE())");
            // doCashUp answers with an object, and its ID is the new cash-up's number.
            int lCashUpID = (int)Get("doCashUp", "pUserID=" + kClerk)["ID"];
            int lConsolidated = (int)Get("getNewConsolidatedCashupNumber");
            // Links the ordinary cash-up to the new consolidated number on behalf of the clerk.
            Get("addConsolidatedID", "pConsCashUpID=" + lConsolidated + "&pCashUpID=" + lCashUpID + "&pActiveUserID=" + kClerk);
            Assert.True((bool)Get("HasCashupNumber", "pCashupID=" + lCashUpID));
            Assert.True((bool)Get("HasCashupNumber", "pCashupID=" + lConsolidated));
            // A number 1000 above the consolidated one is taken to be unused, so the check gives
            // false.
            Assert.False((bool)Get("HasCashupNumber", "pCashupID=" + (lConsolidated + 1000)));
            Assert.Equal(lConsolidated, (int)Get("GetConsCashUpID", "pCashUpID=" + lCashUpID));
            // A consolidated number has no consolidated parent of its own, so the lookup gives -1.
            Assert.Equal(-1, (int)Get("GetConsCashUpID", "pCashUpID=" + lConsolidated));
            // pConsolidated chooses which kind of cash-up the ID is looked up as, and both kinds
            // lead back to the clerk.
            Assert.Equal(kClerk, (int)Get("GetCashupUserID", "pCashUpID=" + lCashUpID + "&pConsolidated=false"));
            Assert.Equal(kClerk, (int)Get("GetCashupUserID", "pCashUpID=" + lConsolidated + "&pConsolidated=true"));
            // Looking up the consolidated number as an ordinary cash-up finds nothing and gives
            // -1.
            Assert.Equal(-1, (int)Get("GetCashupUserID", "pCashUpID=" + lConsolidated + "&pConsolidated=false"));
        }

        [Fact]
        public void TaxPercentagesChangeFromADate()
        {
            // Adds three lines of 117.35 that include 17.35 tax at 17.35%: one dated after the
            // 2034-05-05 cut-off, one dated before it, and one dated after it that already carries
            // a SalesReconID.
            Db.Execute("INSERT INTO SdTransactions (ReservationID, ProductID, Amount, Tax1, Tax1ID, Tax1Perc, Quantity, DateEffective, DateCreated, SalesReconID) VALUES " +
                       "(" + kStay + ", " + kRoom + ", 117.35, 17.35, " + kTax + ", 17.35, 1, '2034-05-10', GETDATE(), NULL), (" + kStay + ", " + kRoom + ", 117.35, 17.35, " + kTax + ", 17.35, 1, '2034-05-01', GETDATE(), NULL), " +
                       "(" + kStay + ", " + kRoom + ", 117.35, 17.35, " + kTax + ", 17.35, 1, '2034-05-11', GETDATE(), 900001)");
            // A new percentage that is not a number is refused with false.
            Assert.False((bool)Get("UpdateTaxPercentages", "pDate=2034-05-05&pOldTaxPercentage=17.35&pNewTaxPercentage=abc&pOldLongTaxPercentage=&pNewLongTaxPercentage=&pActiveUserID=" + kClerk));
            Assert.True((bool)Get("UpdateTaxPercentages", "pDate=2034-05-05&pOldTaxPercentage=17.35&pNewTaxPercentage=18.35&pOldLongTaxPercentage=&pNewLongTaxPercentage=&pActiveUserID=" + kClerk));
            // Both reads happen before the percentage is restored, so a failing assert cannot
            // leave the tax at 18.35 for later tests.
            decimal lPercentage = Convert.ToDecimal(Db.Rows("SELECT Percentage FROM SdlTaxes WHERE TaxID = " + kTax)[0][0]);
            decimal[] lTaxes = Db.Rows("SELECT Tax1 FROM SdTransactions WHERE ReservationID = " + kStay + " AND Tax1ID = " + kTax + " ORDER BY DateEffective").Select(R => Convert.ToDecimal(R[0])).ToArray();
            // Running the same change a second time is refused.
            Assert.False((bool)Get("UpdateTaxPercentages", "pDate=2034-05-05&pOldTaxPercentage=17.35&pNewTaxPercentage=18.35&pOldLongTaxPercentage=&pNewLongTaxPercentage=&pActiveUserID=" + kClerk));
            Db.Execute("UPDATE SdlTaxes SET Percentage = 17.35 WHERE TaxID = " + kTax);
            Assert.Equal(18.35m, lPercentage);
            // Ordered by DateEffective: 05-01 keeps its tax, 05-10 is recalculated from the
            // tax-inclusive amount, and 05-11 keeps its tax. For 05-10 the new tax is 117.35 ×
            // 18.35 / 118.35 = 18.19495…, which rounds to 18.19.
            Assert.Equal(new[] { 17.35m, Math.Round(117.35m * 18.35m / 118.35m, 2), 17.35m }, lTaxes);   // before the date, changed, in a day-end
        }

        [Fact]
        public void PosRateRuleAppliedToTheLastLine()
        {
            // An open tab with two identical juice lines is set up.
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, UserID, Closed) VALUES (900001, 'W17 tab', " + kClerk + ", 0)");
            Db.Execute("INSERT INTO SdTransactions (PosTabID, ProductID, Amount, Quantity, DateEffective, DateCreated) VALUES (900001, " + kJuice + ", 20, 1, GETDATE(), GETDATE())");
            Db.Execute("INSERT INTO SdTransactions (PosTabID, ProductID, Amount, Quantity, DateEffective, DateCreated) VALUES (900001, " + kJuice + ", 20, 1, GETDATE(), GETDATE())");
            Assert.True((bool)Get("UpdateLastProductChargedRateRuleApplied", "pPosTabID=900001&pProductID=" + kJuice));
            // Only the later line, the one with the higher TransactionID, gets the flag.
            Assert.Equal(new[] { false, true }, Db.Rows("SELECT PosRateRuleApplied FROM SdTransactions WHERE PosTabID = 900001 ORDER BY TransactionID").Select(R => (bool)R[0]));
            // A product that is not on the tab has no line to flag, so the action returns false.
            Assert.False((bool)Get("UpdateLastProductChargedRateRuleApplied", "pPosTabID=900001&pProductID=" + kSyrup));
        }
    }
}
