/*
 * Covers the reservation lifecycle through the service: saving with checks and automatic night
 * charges, moving, counting by room and recent folios. It also covers guest and enforced-field
 * checks, deposits and cancellation, quotes converted into groups, and the calendar. Venue
 * settings are changed in SdVenue only around the call that needs them. The SQL returned by
 * VenueSettings is run right after that call, before any assert, so a failing assert cannot leave
 * the venue changed for other tests. Most tests post charges and then read the folio back through
 * Lines.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservations.WebReservationsData;

namespace Lordalia.Tests.WebReservations
{
    /// <summary>reservations, their checks, moves, deposits and cancelling; quotes and groups; the calendar.</summary>
    [Collection("Program")]
    public class ReservationTests
    {
        [Fact]
        public void ReservationSavedWithItsNightsChargedThenMoved()
        {
            Ready();
            string lWere = VenueSettings(new[] { "DefaultReservationRateNameID" });
            Db.Execute("UPDATE SdVenue SET DefaultReservationRateNameID = " + kRate);
            // pDoAutomatedEntries=true charges the nights as the reservation is saved, which is
            // why two 1000 lines exist for 1 to 3. The default rate set just above supplies that
            // price.
            JToken lSaved = Post("SaveReservation", kBy + "&pDoChecks=true&pDoAutomatedEntries=true", Stay(Room(1), Mar(1), Mar(3)));
            Db.Execute(lWere);
            int lRes = (int)lSaved["ID"];
            Assert.True((bool)lSaved["Result"], (string)lSaved["MessageText"]);
            Assert.Equal(new[] { 1000m, 1000m }, Lines("ReservationID = " + lRes).Select(L => (decimal)L[3]));
            // A stay from 2 to 4 on the same room overlaps the one ending on 3 and is refused with
            // this message.
            Assert.Equal("Twin 1 is booked for these dates.", (string)Post("SaveReservation", kBy + "&pDoChecks=true&pDoAutomatedEntries=false", Stay(Room(1), Mar(2), Mar(4)))["MessageText"]);

            JToken lMoved = Post("MoveReservation", kBy, Obj("ReservationID", lRes, "NewProductID", Room(2), "NewDateDeparture", M(4)));
            Assert.True((bool)lMoved["Result"], (string)lMoved["MessageText"]);
            // Moving to Room(2) moves every folio line too, and the new departure becomes 4.
            Assert.All(Lines("ReservationID = " + lRes), L => Assert.Equal(Room(2), Convert.ToInt32(L[1])));
            Assert.Equal(Mar(4), Convert.ToDateTime(Scalar("SELECT DateDepart FROM SdReservations WHERE ReservationID = " + lRes)));
            int lOther = Reservation(Room(1), Mar(5), Mar(6));
            // The other reservation would arrive on 3 in Room(2), which is now held until 4, so
            // the move is refused.
            Assert.False(Bool("MoveReservation", kBy, Obj("ReservationID", lOther, "NewProductID", Room(2), "NewDateArrival", M(3))));

            // From 3 to 6, each room holds one overlapping stay: Room(1) has the 5–6 one, and
            // Room(2) has the moved 1–4 one.
            JToken lCounts = Post("CountReservationsOnProduct", "pDateArrival=" + M(3) + "&pDateDeparture=" + M(6), new[] { Room(1), Room(2) });
            Assert.Equal(1, (int)lCounts[Room(1).ToString()]);
            Assert.Equal(1, (int)lCounts[Room(2).ToString()]);
            Assert.True(Bool("AddRecentFolio", "pReservationID=" + lRes + "&pUserID=" + kClerk, ""));
            // An unknown reservation ID cannot be added to a user's recent folios.
            Assert.False(Bool("AddRecentFolio", "pReservationID=-5&pUserID=" + kClerk, ""));
            Assert.Equal(lRes, Int("SELECT ReservationID FROM SdUserRecentFolios WHERE UserID = " + kClerk));
        }

        [Fact]
        public void ChecksRefuseTooManyGuestsAndMissingEnforcedDetails()
        {
            Ready();
            JObject lStay = Stay(Room(3), Mar(20), Mar(22), kCal, 3);
            // Three adults exceed the room's limit, and the message gives the allowed range.
            Assert.Equal("Twin 3 takes 1 to 2 guests.", (string)Post("ReservationDoAllChecks", "", lStay)["MessageText"]);
            lStay["Adults"] = 2;
            lStay["DateDeparture"] = M(19);
            // With the guests fixed, a departure on 19 before the arrival on 20 still fails.
            Assert.False(Bool("ReservationDoAllChecks", "", lStay));

            string[] lFlags = "EnforceBussinessSource,EnforceOnlineBusinessSource,EnforceOnlineTelNo,EnforceOnlineMobileNo,EnforceOnlineAddress,EnforceOnlineNationality,EnforceOnlineIDPassport".Split(',');
            string lWere = VenueSettings(lFlags);
            // Every listed flag is switched off except EnforceOnlineMobileNo, so only the mobile
            // number is required.
            Db.Execute("UPDATE SdVenue SET " + String.Join(", ", lFlags.Select(F => F + " = " + (F == "EnforceOnlineMobileNo" ? 1 : 0)).ToArray()));
            JToken lMissing = Post("CheckEnforcedFields", "", lStay);
            lStay["ContactID"] = kBob;
            JToken lGiven = Post("CheckEnforcedFields", "", lStay);
            Db.Execute(lWere);
            Assert.False((bool)lMissing["Result"]);
            // The kCal contact fails the check, and ID 3 is reported. The kBob contact passes.
            Assert.Equal(3, (int)lMissing["ID"]);
            Assert.True((bool)lGiven["Result"]);
        }

        [Fact]
        public void DepositSetAndKeptWhenTheReservationIsCancelled()
        {
            int lRes = Reservation(Room(4), Mar(10), Mar(12));
            Assert.True(Bool("SaveReservationDepositValues", "", Obj("ReservationID", lRes, "DepositAmount", 500, "DepositDueDate", M(0))));
            // A negative deposit is refused, and the stored deposit stays 500.
            Assert.False(Bool("SaveReservationDepositValues", "", Obj("ReservationID", lRes, "DepositAmount", -1)));
            Assert.Equal(500m, Dec("SELECT DepositAmount FROM SdReservations WHERE ReservationID = " + lRes));
            Post("ChargeReservation", "pActiveTerminalID=DESK&" + kBy + "&pCheckTranExist=true&pNoLongStay=false", Obj("ReservationID", lRes, "RateNameID", kRate));
            Post("ChargeProduct", "pActiveTerminalID=DESK", Obj("ReservationID", lRes, "ProductID", kBreakfast, "RateNameID", kRate, "DateFrom", M(10), "Adults", 1, "ActiveUserID", kClerk));
            Post("SaveNewTransaction", "pAccountID=-1&pResID=" + lRes + "&pProductID=-1&pPaymentID=" + kPayment + "&pIsCashSale=false&" + kBy, Obj("Amount", 500));

            string lCancel = "pReason=Ill&pProcessGuestPayment=true&pReverseAll=false&" + kBy;
            // The cancel with guest payment processing removes the night charges and keeps the 120
            // breakfast and the -500 payment. A 500 line offsets the payment, and the reservation
            // status becomes 5.
            Assert.True(Bool("ProcessDeductDepositReservationCancelation", lCancel, Obj("ReservationID", lRes)));
            // A reservation already cancelled cannot be cancelled again.
            Assert.False(Bool("ProcessDeductDepositReservationCancelation", lCancel, Obj("ReservationID", lRes)));
            Assert.Equal(new[] { 120m, -500m, 500m }, Lines("ReservationID = " + lRes).Select(L => (decimal)L[3]));
            Assert.Equal(5, Int("SELECT ReservationStatusID FROM SdReservations WHERE ReservationID = " + lRes));

            int lKept = Reservation(Room(4), Mar(10), Mar(12));
            Post("SaveNewTransaction", "pAccountID=-1&pResID=" + lKept + "&pProductID=-1&pPaymentID=" + kPayment + "&pIsCashSale=false&" + kBy, Obj("Amount", 300));
            Assert.True(Bool("ProcessDeductDepositReservationCancelation", "pReason=Ill&pProcessGuestPayment=false&pReverseAll=true&" + kBy, Obj("ReservationID", lKept)));
            // With pReverseAll=true and no guest payment processing, the folio nets to -300, the
            // payment taken.
            Assert.Equal(-300m, Lines("ReservationID = " + lKept).Sum(L => (decimal)L[3]));
        }

        [Fact]
        public void QuoteChargedChangedAndConvertedToAGroupOnItsMaster()
        {
            Ready();
            JObject lQuote = Obj("ContactID", kAnn, "RateNameID", kRate, "DateArrival", M(14), "DateDeparture", M(16), "Adults", 1, "ProductIDs", new JArray(Room(5)), "GroupName", "Guest family");
            int lQuoteID = (int)Post("SaveQuote", kBy, lQuote);
            Assert.True(lQuoteID > 0);
            // A quote with no rooms is refused with -1.
            Assert.Equal(-1, (int)Post("SaveQuote", kBy, Obj("ContactID", kAnn, "ProductIDs", new JArray())));
            Assert.Equal(new[] { 1000m, 1000m }, Post("ChargeQuote", kBy + "&pActiveTerminalID=DESK", Obj("QuoteID", lQuoteID)).Select(T => (decimal)T["Amount"]));
            Assert.True(Bool("ChangeQuoteTransactionID", "pQuoteID=" + lQuoteID + "&pOldProductID=" + Room(5) + "&pNewProductID=" + Room(6), ""));
            // After the first change, no Room(5) lines remain, so repeating it fails.
            Assert.False(Bool("ChangeQuoteTransactionID", "pQuoteID=" + lQuoteID + "&pOldProductID=" + Room(5) + "&pNewProductID=" + Room(6), ""));
            lQuote["QuoteID"] = lQuoteID;
            lQuote["ProductIDs"] = new JArray(Room(6), Room(7));
            // Saving with its QuoteID updates the existing quote and returns the same ID.
            Assert.Equal(lQuoteID, (int)Post("SaveQuote", kBy, lQuote));

            int lMaster = (int)Post("ConvertQuoteToReservation", kBy + "&pActiveTerminalID=DESK&pChargeMaster=true", Obj("QuoteID", lQuoteID));
            // A quote converts only once, and the second try gives -1.
            Assert.Equal(-1, (int)Post("ConvertQuoteToReservation", kBy + "&pActiveTerminalID=DESK&pChargeMaster=true", Obj("QuoteID", lQuoteID)));
            int lMember = Int("SELECT ReservationID FROM SdReservations WHERE Group_ReservationID = " + lMaster + " AND ProductID = " + Room(7));
            // The master reservation is its own group reservation.
            Assert.Equal(lMaster, Int("SELECT Group_ReservationID FROM SdReservations WHERE ReservationID = " + lMaster));
            Assert.Equal(4, Lines("ReservationID = " + lMaster).Count);
            // With pChargeMaster=true, both rooms' two nights (4 lines) sit on the master. The
            // member's lines keep it as OriginalReservationID.
            Assert.Equal(2, Lines("ReservationID = " + lMaster + " AND OriginalReservationID = " + lMember + " AND ProductID = " + Room(7)).Count);

            Assert.True(Bool("ChangeGroupAllocation", "pGroupResID=" + lMaster + "&pChargeMaster=false&" + kBy, ""));
            // Turning pChargeMaster off moves the member's two lines back to it, and turning it on
            // again empties the member.
            Assert.Equal(2, Lines("ReservationID = " + lMember).Count);
            Assert.True(Bool("ChangeGroupAllocation", "pGroupResID=" + lMaster + "&pChargeMaster=true&" + kBy, ""));
            Assert.Empty(Lines("ReservationID = " + lMember));
        }

        [Fact]
        public void CalendarShowsTheRoomsStaysAndKeepsEachUsersView()
        {
            int lRes = Reservation(Room(8), Mar(24), Mar(26), kBob, 1);
            JToken lStays = Post("LoadAllCalendarReservations", "pStartDate=" + M(25) + "&pEndDate=" + M(27) + "&pCalendarType=0", new[] { Room(8) });
            JToken lStay = Assert.Single(lStays);
            Assert.Equal(lRes, (int)lStay["ReservationID"]);
            Assert.Equal("Bob Payer", (string)lStay["GuestName"]);
            // The stay from 24 to 26 overlaps the 25–27 window for calendar type 0, but type 1
            // lists nothing for the room.
            Assert.Empty(Post("LoadAllCalendarReservations", "pStartDate=" + M(25) + "&pEndDate=" + M(27) + "&pCalendarType=1", new[] { Room(8) }));

            Assert.True(Bool("UpdateUsersCalendarProperties", "", Obj("UserID", kClerk, "DaysShown", 21, "CellWidth", 50, "ShowRoomTypes", false)));
            // A save that leaves out ShowRoomTypes is still accepted, and it replaces DaysShown
            // with 28.
            Assert.True(Bool("UpdateUsersCalendarProperties", "", Obj("UserID", kClerk, "DaysShown", 28, "CellWidth", 50)));
            // DaysShown 0 is refused, so the stored value stays 28.
            Assert.False(Bool("UpdateUsersCalendarProperties", "", Obj("UserID", kClerk, "DaysShown", 0)));
            Assert.Equal(28, Int("SELECT DaysShown FROM SdUserCalendarProperties WHERE UserID = " + kClerk));
        }
    }
}
