/*
 * Tests WEBController.MaintenanceAndSettings's front-desk list actions by calling them with
 * Pos.Get and keeping only the reservation keys that Data seeds. This makes rows from other tests
 * in the same database irrelevant. Each test seeds first. Some add transactions with Data.Line,
 * and these stay in the database for the tests that follow, so later expectations hold either way.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMaintenanceAndSettings.Data;

namespace Lordalia.Tests.WebMaintenanceAndSettings
{
    /// <summary>WEBController.MaintenanceAndSettings's front-desk lists: no-shows, ready to check in and out, birthdays and anniversaries, rooms taken, web-reservation debtors.</summary>
    [Collection("Program")]
    public class FrontDeskListTests
    {
        static int[] ids(JToken pList)
        {
            // Keeps the action's order, so Assert.Equal on the result checks order as well as
            // membership.
            return pList.Select(R => (int)R["ReservationID"]).Where(I => I >= 1100000 && I < 1200000).ToArray();
        }

        [Fact]
        public void NoShowsAreTheStaysNotArrivedByTheDay()
        {
            Seed();
            // Both stays arrive on 10 March 2041. Asked by arrival date, nobody arrives on the
            // 11th, but with pByArrivalDate=false kArriving, which departs on the 12th, is still
            // listed.
            Assert.Equal(new[] { kArriving, kNoPapers }, ids(Get("LoadNoShowReservations", "pByArrivalDate=true&pByBalance=false&pArrivalDate=2041-03-10")));
            Assert.Empty(ids(Get("LoadNoShowReservations", "pByArrivalDate=true&pByBalance=false&pArrivalDate=2041-03-11")));
            Assert.Contains(kArriving, ids(Get("LoadNoShowReservations", "pByArrivalDate=false&pByBalance=false&pArrivalDate=2041-03-11")));
            Assert.Equal("Confirmed", (string)Get("LoadNoShowReservations", "pByArrivalDate=true&pByBalance=false&pArrivalDate=2041-03-10").First(R => (int)R["ReservationID"] == kArriving)["ReservationStatus"]);
            Line(kNoPapers, kRoom2, 50);
            // After a 50 charge on kNoPapers, only that stay is listed when the balance is
            // required.
            Assert.Equal(new[] { kNoPapers }, ids(Get("LoadNoShowReservations", "pByArrivalDate=true&pByBalance=true&pArrivalDate=2041-03-10")));
        }

        [Fact]
        public void OnlyGuestsWithPapersAndAFreeRoomAreReadyForCheckIn()
        {
            Seed();
            JToken lReady = Get("loadReadyForCheckInReservations", "pArrivalDate=2041-03-10&pCheckAllGuests=false");
            // kNoPapers arrives the same day but is left out: its guest Sam has no birth date or
            // ID number.
            Assert.Equal(new[] { kArriving }, ids(lReady));
            Assert.Equal("Rita Wnineteen", (string)lReady.First(R => (int)R["ReservationID"] == kArriving)["GuestName"]);
            // kInHouse departs on 20 March 2041.
            Assert.Equal(new[] { kInHouse }, ids(Get("loadReadyForCheckOutReservations", "pDepartureDate=2041-03-20&pZeroBalanceIsActive=false")));
        }

        [Fact]
        public void ABalanceKeepsAGuestFromTheZeroBalanceCheckOutList()
        {
            Seed();
            // A 120 charge with no payment leaves kInHouse owing 120.
            Line(kInHouse, kRoom2, 120);
            Assert.Empty(ids(Get("loadReadyForCheckOutReservations", "pDepartureDate=2041-03-20&pZeroBalanceIsActive=true")));
            // Without the zero-balance check, the same stay is listed again.
            Assert.Equal(new[] { kInHouse }, ids(Get("loadReadyForCheckOutReservations", "pDepartureDate=2041-03-20&pZeroBalanceIsActive=false")));
        }

        [Fact]
        public void BirthdaysAndAnniversariesFallInThePeriodWithTheirYears()
        {
            Seed();
            JToken lBirthday = Assert.Single(Get("GetBirthdays", "pStartDate=2041-03-01&pEndDate=2041-03-31"), B => (int)B["ContactID"] == kRita);
            // 2041 - 1990 = 51.
            Assert.Equal(51, (int)lBirthday["Age"]);
            Assert.DoesNotContain(Get("GetBirthdays", "pStartDate=2041-04-01&pEndDate=2041-04-30"), B => (int)B["ContactID"] == kRita);
            // 2041 - 2011 = 30, and the one-day window is the anniversary itself.
            Assert.Equal(30, (int)Assert.Single(Get("GetAnniversaries", "pStartDate=2041-03-15&pEndDate=2041-03-15"), A => (int)A["ContactID"] == kRita)["Years"]);
        }

        [Fact]
        public void RoomsTakenForAStayLeaveOutTheStayItself()
        {
            Seed();
            // Ends in "pIgnoreResID=" so each call appends a key. 0 leaves out no stay.
            string lStay = "pDateArrival=2041-03-10&pDateDeparture=2041-03-11&pStartTime=&pEndTime=&pIgnoreResID=";
            int[] lTaken = Get("CountReservationsOnAllProducts", lStay + "0").Select(P => (int)P).ToArray();
            Assert.Contains(kRoom1, lTaken);
            Assert.Contains(kRoom2, lTaken);
            // Ignoring kNoPapers frees Room 2 for 10 March, since its other stay, kInHouse, is
            // 18–20 March. Room 1 stays taken by kArriving.
            Assert.DoesNotContain(kRoom2, Get("CountReservationsOnAllProducts", lStay + kNoPapers).Select(P => (int)P));
        }

        [Fact]
        public void WebReservationDebtorsShowWhatIsNotOnTheAgentsAccount()
        {
            Seed();
            // A product of 0 makes the -900 line a payment on the agent's account.
            int lRoom = Line(kWebRes, kRoom1, 900), lOnAccount = Line(kWebRes, 0, -900, kAgent);
            JToken lNotFixed = Get("GetAllWebReservationTransactions");
            Assert.Contains(lNotFixed, T => (int)T["TransactionID"] == lRoom && (string)T["WebResNumber"] == "W19-BDC-1");
            Assert.DoesNotContain(lNotFixed, T => (int)T["TransactionID"] == lOnAccount);

            // Single means exactly one debtor on the agent's account for May 2041.
            JToken lDebtor = Assert.Single(Get("GetWebResDebtorsByResStatus", "pVerifyZeroValueAccom=false&pReservationStatusID=2&pAccountID=" + kAgent + "&pStartDate=2041-05-01&pEndDate=2041-05-31"));
            Assert.Equal(900m, (decimal)lDebtor["AccommodationValue"]);
            Assert.Equal(-900m, (decimal)lDebtor["OnAccount"]);
            Assert.Equal("W19 Booking agent", (string)lDebtor["AccountName"]);
            Assert.Empty(Get("GetWebResDebtorsByResStatus", "pVerifyZeroValueAccom=true&pReservationStatusID=2&pAccountID=" + kAgent + "&pStartDate=2041-05-01&pEndDate=2041-05-31"));
        }
    }
}
