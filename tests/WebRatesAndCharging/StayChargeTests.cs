/*
 * Drives the stay-charging endpoints over HTTP against rows that Ready seeds once. Each test saves
 * a stay through Stay, charges it through Charge where it needs to, calls one endpoint and reads
 * back the standing SdTransactions lines through Lines and nights. Each test books a room of its
 * own, so the lines it finds by ReservationID belong only to its own stay. Levy lines are told
 * apart from accommodation lines by a non-null LevyID, and nights and the levy assertions both
 * rely on that.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebRatesAndCharging.WebRatesAndChargingData;

namespace Lordalia.Tests.WebRatesAndCharging
{
    /// <summary>a stay's charges made by the venue's automation, moved with its dates, reversed and priced night by night.</summary>
    [Collection("Program")]
    public class StayChargeTests
    {
        public StayChargeTests()
        {
            Ready();
        }

        /// <summary>
        /// Renders a stay's accommodation lines, with levy lines left out, as day=amount pairs in
        /// TransactionID order: a stay charged two nights at 1000 gives "5=1000,6=1000".
        /// </summary>
        static string nights(int pReservationID)
        {
            return String.Join(",", Lines("LevyID IS NULL AND ReservationID = " + pReservationID).Select(L => ((DateTime)L[3]).Day + "=" + Convert.ToDecimal(L[4]).ToString("0")));
        }

        [Fact]
        public void VenueAutomatesChargingOnlyWhereItsSettingIsOn()
        {
            int lRes = Stay(Room(2), Day(5), Day(7));
            // The venue with the lowest ID is the one that is switched.
            int lVenue = Convert.ToInt32(Scalar("SELECT VenueID FROM SdVenue ORDER BY VenueID"));
            // Its setting is kept as "1" or "0" so the finally block can put it back; any stored
            // value but true is kept as "0".
            string lWas = Db.Rows("SELECT AutomateTransactions FROM SdVenue WHERE VenueID = " + lVenue)[0][0].Equals(true) ? "1" : "0";
            try
            {
                Db.Execute("UPDATE SdVenue SET AutomateTransactions = 0 WHERE VenueID = " + lVenue);
                // With automation off the call returns 0; once it is switched on, the same body
                // returns 1 and then 2 on a repeat call.
                Assert.Equal(0, (int)Post("AutomateVenueTransactions", "pVenueID=" + lVenue, Obj("ReservationID", lRes)));
                Db.Execute("UPDATE SdVenue SET AutomateTransactions = 1 WHERE VenueID = " + lVenue);
                Assert.Equal(1, (int)Post("AutomateVenueTransactions", "pVenueID=" + lVenue, Obj("ReservationID", lRes)));
                Assert.Equal(2, (int)Post("AutomateVenueTransactions", "pVenueID=" + lVenue, Obj("ReservationID", lRes)));
            }
            finally
            {
                Db.Execute("UPDATE SdVenue SET AutomateTransactions = " + lWas + " WHERE VenueID = " + lVenue);
            }
            // The repeated call still leaves exactly two accommodation nights, each at the rack
            // rate of 1000.
            Assert.Equal("5=1000,6=1000", nights(lRes));
        }

        [Fact]
        public void ChargesFollowTheStaysNewDatesUnlessInvoiced()
        {
            int lRes = Stay(Room(3), Day(10), Day(12));
            Charge(lRes);
            JObject lMoved = Obj("ReservationID", lRes, "DateArrival", Day(20), "DateDeparture", Day(22));
            // pOriginalArrivalDate carries the old arrival; moving the stay from day 10 to day 20
            // moves both nights and both levy lines by ten days.
            JToken lChecked = Post("CheckTransactionDates", kBy + "&pOriginalArrivalDate=" + Day(10), lMoved);
            Assert.True((bool)lChecked["Result"]);
            Assert.Equal("20=1000,21=1000", nights(lRes));
            Assert.Equal(new[] { 20, 21 }, Lines("LevyID IS NOT NULL AND ReservationID = " + lRes).Select(L => ((DateTime)L[3]).Day));

            // In TransactionID order this is night 20; an empty ErrorMessage means its invoice was
            // saved.
            int lInvoiced = (int)Lines("LevyID IS NULL AND ReservationID = " + lRes)[0][0];
            Assert.Equal("", (string)Post("SaveInvoice", kBy, Obj("AccountID", kAcme, "TransIDs", new JArray(lInvoiced)))["ErrorMessage"]);
            // the stay shortened to its second night: the first is invoiced and stays
            lChecked = Post("CheckTransactionDates", kBy + "&pOriginalArrivalDate=" + Day(20), Obj("ReservationID", lRes, "DateArrival", Day(21), "DateDeparture", Day(22)));
            // Result is false when the new dates would drop an invoiced night, and exactly one
            // message names that night.
            Assert.False((bool)lChecked["Result"]);
            Assert.Equal("The charge of 20 Apr 2053 is invoiced and stays", (string)lChecked["Messages"].Single());
        }

        [Fact]
        public void AccommodationReversedWithItsLeviesForAReason()
        {
            int lRes = Stay(Room(4), Day(1), Day(3));
            Charge(lRes);
            // A reversal with an empty reason is refused. With a reason it removes every standing
            // line of the stay, levies included, so a second reversal finds nothing and fails.
            Assert.False((bool)Post("ReverseAccommodation", "pReason=&" + kBy, Obj("ReservationID", lRes)));
            Assert.True((bool)Post("ReverseAccommodation", "pReason=Paid%20elsewhere&" + kBy, Obj("ReservationID", lRes)));
            Assert.Empty(Lines("ReservationID = " + lRes));
            Assert.False((bool)Post("ReverseAccommodation", "pReason=again&" + kBy, Obj("ReservationID", lRes)));
            // Once the lines are reversed, no group accommodation charges are reported for the
            // stay.
            Assert.False((bool)Post("GroupAccommodationChargesExist", "", Obj("ReservationID", lRes)));
        }

        [Fact]
        public void NightsPricedOneByOneWithinTheStay()
        {
            int lRes = Stay(Room(5), Day(1), Day(4));
            Charge(lRes);
            string lArgs = "pReservationID=" + lRes + "&pActiveTerminalNo=DESK&" + kBy;
            // Nights 2 and 3 are repriced, and ID comes back as 2 to match the two nights sent;
            // night 1 keeps its 1000.
            JToken lPriced = Post("DoResDayRates", lArgs, new JArray(Obj("RateDate", Day(2), "Amount", 850), Obj("RateDate", Day(3), "Amount", 900)));
            Assert.Equal(2, (int)lPriced["ID"]);
            Assert.Equal("1=1000,2=850,3=900", nights(lRes));
            // The 1% levy follows each new amount: 1000, 850 and 900 give 10, 8.5 and 9.
            Assert.Equal(new[] { 10m, 8.5m, 9m }, Lines("LevyID IS NOT NULL AND ReservationID = " + lRes).Select(L => Convert.ToDecimal(L[4])));
            // 117.39 is 900 less 900/1.15, the 15% tax taken out of a tax-inclusive amount.
            Assert.Equal(117.39m, Convert.ToDecimal(Scalar("SELECT Tax1 FROM SdTransactions WHERE Amount = 900 AND ReservationID = " + lRes)));
            // A date outside nights 1 to 3 is refused, and MessageText names that date.
            Assert.Equal("08 Apr 2053 is not a night of the stay.", (string)Post("DoResDayRates", lArgs, new JArray(Obj("RateDate", Day(8), "Amount", 1)))["MessageText"]);
        }
    }
}
