/*
 * Exercises front-desk lookup endpoints against a seeded database: reservation locks, venue and
 * terminal details, the nightly product-status reset, the cash-up day-end list, and stock, levy
 * and supplier flags. Each test writes its own rows through Db.Execute, calls an endpoint through
 * the Get helper, and reads the returned JSON by field name. Venue values are put back between the
 * reads and the assertions, so a failing assertion does not leave them set. Sharing the "Program"
 * xUnit collection keeps these tests from running in parallel with the others in it.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebFrontDeskLookups.Data;

namespace Lordalia.Tests.WebFrontDeskLookups
{
    /// <summary>Open-reservation locking, venue and terminal info, the day-end picker, stock and levy settings (WEBController.FrontDeskLookups).</summary>
    [Collection("Program")]
    public class DeskSettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Seed runs before each one.
        /// </summary>
        public DeskSettingsTests()
        {
            Seed();
        }

        /// <summary>
        /// The first GetUserID call takes the lock for the clerk. When the night clerk asks
        /// afterwards, the clerk's ID comes back, so the lock stays with whoever opened the
        /// reservation first.
        /// </summary>
        [Fact]
        public void OpenReservationIsHeldByOneUser()
        {
            string lRes = "pReservationID=" + kInHouse;
            Assert.Equal(kClerk, (int)Get("GetUserID", lRes + "&pGroupResID=0&pActiveUserID=" + kClerk));
            Assert.Equal(kClerk, (int)Get("GetUserID", lRes + "&pGroupResID=0&pActiveUserID=" + kNightClerk));
            // ReservationExist is false for a user who does not hold the lock. Asked for the
            // holder with pResetToActive=true, it hands the lock to pActiveUserID, as the next
            // GetUserID returning the night clerk shows.
            Assert.False((bool)Get("ReservationExist", lRes + "&pUserID=" + kNightClerk + "&pResetToActive=true&pActiveUserID=" + kNightClerk));
            Assert.True((bool)Get("ReservationExist", lRes + "&pUserID=" + kClerk + "&pResetToActive=true&pActiveUserID=" + kNightClerk));
            Assert.Equal(kNightClerk, (int)Get("GetUserID", lRes + "&pGroupResID=0&pActiveUserID=" + kClerk));
            // Once the night clerk releases it, the clerk's request takes the reservation again.
            // The next line releases that lock so later steps start from an unheld reservation.
            Assert.True((bool)Get("RemoveReservation", lRes + "&pUserID=" + kNightClerk));
            Assert.Equal(kClerk, (int)Get("GetUserID", lRes + "&pGroupResID=0&pActiveUserID=" + kClerk));
            Get("RemoveReservation", lRes + "&pUserID=" + kClerk);
            // a group is held as one: the member's lock holds the master
            Assert.Equal(kClerk, (int)Get("GetUserID", "pReservationID=" + kMember + "&pGroupResID=" + kGroup + "&pActiveUserID=" + kClerk));
            // Asked by another user for the master's own ID, the answer is still the clerk who
            // locked it through the member.
            Assert.Equal(kClerk, (int)Get("GetUserID", "pReservationID=" + kGroup + "&pGroupResID=" + kGroup + "&pActiveUserID=" + kNightClerk));
            // Releases the lock the clerk took through the member.
            Get("RemoveReservation", "pReservationID=" + kMember + "&pUserID=" + kClerk);
        }

        [Fact]
        public void VenueTerminalAndServerInfo()
        {
            int lVenueID = VenueID;
            // The values are set only around the two reads and cleared before any assertion, so
            // the venue row is restored even if an assertion fails.
            Db.Execute("UPDATE SdVenue SET VATRegNo = 'W16VAT', SecurityDeposit = 1, SecurityDepositAmount = 500, WebCancellationPolicy = 'W16 policy' WHERE VenueID = " + lVenueID);
            JToken lVenue = Get("GetActiveVenueInfo", "pVenueID=" + lVenueID);
            JToken lDeposit = Get("GetVenueDepositDetails", "pVenueID=" + lVenueID);
            Db.Execute("UPDATE SdVenue SET VATRegNo = NULL, SecurityDeposit = 0, SecurityDepositAmount = NULL, WebCancellationPolicy = NULL WHERE VenueID = " + lVenueID);
            Assert.Equal("W16VAT", (string)lVenue["mVATRegNo"]);
            // An unknown venue ID yields an object whose mVenueID is 0 rather than a null
            // response.
            Assert.Equal(0, (int)Get("GetActiveVenueInfo", "pVenueID=800999")["mVenueID"]);
            Assert.True((bool)lDeposit["SecurityDeposit"]);
            Assert.Equal(500m, (decimal)lDeposit["SecurityDepositAmount"]);
            Assert.Equal("W16 policy", (string)lDeposit["CancellationPolicy"]);
            // The POS terminal belongs to the seeded venue. ServerName must equal this machine's
            // name, which holds only while the server under test runs on the same host as the
            // tests.
            JToken lTerminal = Get("GetTerminalInfo", "pTerminal=POS");
            Assert.Equal(lVenueID, (int)lTerminal["VenueID"]);
            Assert.Equal(Environment.MachineName, (string)lTerminal["ServerName"]);
            // The server's clock must lie within five minutes of the test's clock.
            Assert.True(Math.Abs(((DateTime)Get("GetServerDateTime") - DateTime.Now).TotalMinutes) < 5);

            // the night audit's daily reset: a status changed automatically gets its own status back
            Db.Execute("UPDATE SdlProducts SET ProductStatusID = 800002, Original_ProductStatusID = 800001 WHERE ProductID = " + kRoom11);
            // Room 11 gets a changed status together with an Original_ProductStatusID, while room
            // 12 gets a changed status with none. The reset must bring room 11 back to 800001 and
            // leave room 12 at 800003.
            Db.Execute("UPDATE SdlProducts SET ProductStatusID = 800003 WHERE ProductID = " + kRoom12);
            // The reset endpoint is called with a plain HttpClient and only its success status is
            // checked. Its effect is read back from the table.
            Assert.True(new HttpClient().GetAsync(ProgramFixture.Address + "/LordaliaServer/WEB/SyncDailyProductStatusReset").Result.IsSuccessStatusCode);
            Assert.Equal(800001, (int)Scalar("SELECT ProductStatusID FROM SdlProducts WHERE ProductID = " + kRoom11));
            Assert.Equal(800003, (int)Scalar("SELECT ProductStatusID FROM SdlProducts WHERE ProductID = " + kRoom12));
        }

        [Fact]
        public void DayEndPickerListsTheDaysWithCashUps()
        {
            // Two cash-ups fall on 2033-05-05 (120 and 80) and one on 2033-05-06 (50).
            Db.Execute("INSERT INTO SxCashUps (CashUpID, CashUpNumber, UserID, Total, DateCashedUp) VALUES (800001, 800001, " + kClerk + ", 120, '2033-05-05 18:00'), (800002, 800002, " + kNightClerk + ", 80, '2033-05-05 23:00'), " +
                       "(800003, 800003, " + kClerk + ", 50, '2033-05-06 08:00')");
            // Only May 2033 days are kept, so other rows cannot shift the counts. The list comes
            // newest first, which puts the 6th before the 5th.
            JToken lDays = new JArray(Get("GetCashupManagementDayEndList").Where(D => ((DateTime)D["DayEndDate"]).Year == 2033 && ((DateTime)D["DayEndDate"]).Month == 5));
            Assert.Equal(new[] { 6, 5 }, lDays.Select(D => ((DateTime)D["DayEndDate"]).Day));
            // The last entry is the 5th: two cash-ups whose totals, 120 + 80, give 200.
            Assert.Equal(2, (int)lDays.Last()["CashUps"]);
            Assert.Equal(200m, (decimal)lDays.Last()["CashUpTotal"]);
        }

        [Fact]
        public void StockLevyAndSupplierSettings()
        {
            // Three storage areas: 800001 gets stock on hand, 800002 stays empty, and 800003 is
            // tied to a POS terminal category.
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (800001, 'W16 Cellar', 1), (800002, 'W16 Store', 1), (800003, 'W16 Bar', 1)");
            Db.Execute("INSERT INTO SdlGoodsOnHand (GoodsOnHandID, ProductID, StorageAreaID, BalanceAvail) VALUES (800001, " + kMassage + ", 800001, 5)");
            Db.Execute("INSERT INTO SxPosTerminalCategories (PosTerminalID, CategoryID, StorageAreaID) VALUES (800001, " + kSpa + ", 800003)");
            // Of the three, only 800002, with neither goods on hand nor a terminal category
            // pointing at it, may be deactivated.
            Assert.False((bool)Get("MayDeactivateStorageArea", "pStorageAreaID=800001"));
            Assert.True((bool)Get("MayDeactivateStorageArea", "pStorageAreaID=800002"));
            Assert.False((bool)Get("MayDeactivateStorageArea", "pStorageAreaID=800003"));

            // Three stock-take schedules in area 800001, each with one product: 800001 has the
            // massage, 800002 room 11, and 800003 room 12.
            Db.Execute("INSERT INTO SdlStockSchedule (ScheduleID, StorageAreaID) VALUES (800001, 800001), (800002, 800001), (800003, 800001)");
            Db.Execute("INSERT INTO SdlStockTake (StockTakeID, ScheduleID, ProductID, StorageAreaID) VALUES (800001, 800001, " + kMassage + ", 800001), (800002, 800002, " + kRoom11 + ", 800001), (800003, 800003, " + kRoom12 + ", 800001)");
            // With another schedule named, the products of both come back: room 11 from 800002 and
            // the massage from 800001. With pScheduleOtherID=0, only the schedule's own product is
            // returned.
            Assert.Equal(new[] { kRoom11, kMassage }, Get("GetProductsInStockTakesRange", "pScheduleID=800002&pScheduleOtherID=800001").Select(P => (int)P));
            Assert.Equal(new[] { kRoom12 }, Get("GetProductsInStockTakesRange", "pScheduleID=800003&pScheduleOtherID=0").Select(P => (int)P));

            Db.Execute("INSERT INTO SdlLevies (LevyID, Name, Percentage, IsActive, AmountType) VALUES (800001, 'W16 Tourism levy', 1, 1, 0), (800002, 'W16 Bed levy', 25, 1, 1)");
            // AmountType comes back as its integer, and levy 800002's value of 1 maps to
            // FixedAmount in SdlUtils.Enums.LevyAmountTypes.
            Assert.Equal("FixedAmount", Enum.GetName(typeof(SdlUtils.Enums.LevyAmountTypes), (int)Get("GetLevyAmountType", "pLevyID=800002")));
            Assert.Equal(0, (int)Get("GetLevyAmountType", "pLevyID=800001"));

            Assert.False((bool)Get("SupplierHasGRVRecorded", "pAccountID=" + kSupplier));
            // Adding one goods-received header naming the supplier turns the flag from false to
            // true.
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, SupplierID, DateTimeReceived) VALUES ('W16-GRV-1', " + kSupplier + ", '2033-03-01')");
            Assert.True((bool)Get("SupplierHasGRVRecorded", "pAccountID=" + kSupplier));
        }
    }
}
