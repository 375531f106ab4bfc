/*
 * Covers the desk-side services: notes and Booking.com review replies, users, groups, rights and
 * the activity log, lookup lists, search, and the calendar feeds. Each test saves through Post and
 * reads the result back through a Get service or with SQL. It then follows the success with a call
 * that must fail, such as a duplicate name, an empty body or an ID like 599999 that names no
 * record. For the groups and referrals tested here, names that differ only in case count as
 * duplicates.
 */
using System;
using System.Linq;
using ChannelHub;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebRatesAndCharging.WebRatesAndChargingData;

namespace Lordalia.Tests.WebRatesAndCharging
{
    /// <summary>notes and review replies, users and their rights, the activity log, the desk's lists, search and calendar.</summary>
    [Collection("Program")]
    public class DeskTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so Ready runs before each one.
        /// </summary>
        public DeskTests()
        {
            Ready();
        }

        [Fact]
        public void NotesKeptAndABookingComReviewRepliedToOnce()
        {
            JToken lNote = Post("SaveNote1", kBy, Obj("NoteEntity", 3, "EntityID", kAnn, "Note", "W05 allergic to nuts", "ReminderDate", "2053-04-01T09:00:00"));
            Assert.True((bool)lNote["Result"]);
            // The body names no user, yet the note is stored against kClerk, so the user comes
            // from the kBy arguments.
            Assert.Equal(kClerk, Convert.ToInt32(Scalar("SELECT UserID FROM SdNotes WHERE NoteID = " + (int)lNote["ID"])));
            // SaveNote with the returned NoteID edits that same note, so reading by that ID gives
            // the new text.
            Assert.True((bool)Post("SaveNote", kBy, Obj("NoteID", (int)lNote["ID"], "NoteEntity", 3, "EntityID", kAnn, "Note", "W05 done", "IsComplete", true)));
            Assert.Equal("W05 done", Scalar("SELECT Note FROM SdNotes WHERE NoteID = " + (int)lNote["ID"]));
            // A note of only whitespace is refused.
            Assert.False((bool)Post("SaveNote", kBy, Obj("NoteEntity", 3, "EntityID", kAnn, "Note", " ")));

            // a review that Booking.com holds for the venue, as the hub keeps it
            HubStore.Save("GuestReview", SdlCache.ActiveVenue.VenueID, 84, -1, 500090, new SPMS2CRS.BDCGuestReview() { ReviewID = "W05R1", VenueID = SdlCache.ActiveVenue.VenueID, WebResNumber = "W05-BDC-1", Comment = "Lovely" });
            // The reply lands on the hub's copy of the review, which is read back under the same
            // 500090 value it was saved with.
            Assert.True((bool)Post("ReplyToBDCReview", kBy, Obj("ReviewID", "W05R1", "Reply", "Thank you!"))["Result"]);
            Assert.Equal("Thank you!", HubStore.Values<SPMS2CRS.BDCGuestReview>("GuestReview", -1, -1, -1, 500090).Single().Reply);
            // A review can be replied to once; a second reply gets this message instead of being
            // stored.
            Assert.Equal("The review has been replied to", (string)Post("ReplyToBDCReview", kBy, Obj("ReviewID", "W05R1", "Reply", "Again"))["MessageText"]);
            // An ID the hub does not hold gives a not-found message, again without throwing.
            Assert.Equal("Review 'W05R9' not found on Booking.com", (string)Post("ReplyToBDCReview", kBy, Obj("ReviewID", "W05R9", "Reply", "Hi"))["MessageText"]);
        }

        [Fact]
        public void UsersTheirRightsGroupsAndActivitiesKept()
        {
            Assert.True((int)Post("SaveEmployeeGroup", "", Obj("Name", "W05 Housekeeping", "Description", "Room attendants")) > 0);
            // The same name in lower case returns -1, so group names are compared without regard
            // to case.
            Assert.Equal(-1, (int)Post("SaveEmployeeGroup", "", Obj("Name", "w05 housekeeping")));

            Assert.True((bool)Post("SetSuperUser", kBy, Obj("pUserID", kSam, "pSuperUser", true)));
            // An empty body, with no user or flag, returns false.
            Assert.False((bool)Post("SetSuperUser", kBy, new JObject()));
            Assert.True((bool)Get("LoadUser", "pUserID=" + kSam)["IsSuperUser"]);
            // An unknown user loads as an object with UserID 0, not as null.
            Assert.Equal(0, (int)Get("LoadUser", "pUserID=599999")["UserID"]);
            Assert.Contains(Get("LoadAllUsers"), U => (int)U["UserID"] == kSam);
            // kSam is active, so the inactive list must leave them out.
            Assert.DoesNotContain(Get("LoadAllUsers", "pIsActive=false"), U => (int)U["UserID"] == kSam);
            Assert.Contains(Get("LoadAllAccounts"), A => (int)A["mAccountID"] == kAcme);

            Assert.True((bool)Post("PutUserSecurityIDValues", "pUserID=" + kSam, new JArray(500100, 500101)));
            // This list holds an unknown ID and is refused. The count of 2 checked below matches
            // the first call's list.
            Assert.False((bool)Post("PutUserSecurityIDValues", "pUserID=" + kSam, new JArray(500100, 599999)));
            Assert.Equal(2, Db.Rows("SELECT * FROM SxUserAppSecurity WHERE UserID = " + kSam).Count);

            int lRes = Stay(Room(2), Day(28), Day(29));
            // The second stay becomes a member of the group headed by lRes.
            Db.Execute("UPDATE SdReservations SET Group_ReservationID = " + lRes + " WHERE ReservationID = " + Stay(Room(3), Day(28), Day(29)));
            // With pIsGroup=true the activity is logged across the group, one row for the head and
            // one for the member.
            Assert.True((bool)Post("AddActivity", "pIsGroup=true", Obj("Description", "W05 welcome pack", "Category", 3, "Tag", lRes, "ActiveUserID", kClerk)));
            Assert.True((bool)Post("AddActivity", "pIsGroup=false", Obj("Description", "W05 card printed", "Category", 3, "Tag", lRes, "ActiveUserID", kClerk)));
            Assert.Equal(2, Db.Rows("SELECT * FROM SdActivityLog WHERE Activity = 'W05 welcome pack'").Count);
            // With pIsGroup=false it is logged only against the reservation given in Tag.
            Assert.Single(Db.Rows("SELECT * FROM SdActivityLog WHERE Activity = 'W05 card printed' AND LinkID = " + lRes));

            // The new account is made from the lower-case name and accountTypeID keys, and its
            // name is read back through SdlAccount.
            JToken lAccount = Post("SaveAccount", kBy, Obj("name", "W05 Gamma", "AccountNumber", "W05G", "accountTypeID", 1));
            Assert.Equal("W05 Gamma", SdlAccount.GetName((int)lAccount["AccountID"]));
            // Saving with an account ID that does not exist returns AccountID -1.
            Assert.Equal(-1, (int)Post("SaveAccount", kBy, Obj("accountID", 599999, "name", "W05 Nobody"))["AccountID"]);
        }

        [Fact]
        public void DesksListsSavedAndSearched()
        {
            JToken lReferal = Post("SaveReferal", "", Obj("ReferalID", -1, "Name", "W05 Walk-in"));
            Assert.True((int)lReferal["ReferalID"] > 0);
            // Referral names are also compared without regard to case, so the lower-case copy gets
            // -1.
            Assert.Equal(-1, (int)Post("SaveReferal", "", Obj("ReferalID", -1, "Name", "w05 walk-in"))["ReferalID"]);
            Assert.True((int)Post("SaveReservationType", "", Obj("ReservationTypeID", -1, "Name", "W05 Complimentary", "Code", "W05C", "IsComplimentary", true))["ReservationTypeID"] > 0);
            // An empty name is refused with ID -1.
            Assert.Equal(-1, (int)Post("SaveReservationType", "", Obj("ReservationTypeID", -1, "Name", ""))["ReservationTypeID"]);

            // One active and one inactive reason are inserted; only the active one may be listed.
            Db.Execute("INSERT INTO SdlPOSVoidReasons (POSVoidReason, IsActive) VALUES ('W05 Spilt', 1), ('W05 Old', 0)");
            JToken lReasons = Get("LoadAllPOSVoidReasonsNames");
            Assert.Contains(lReasons, R => (string)R == "W05 Spilt");
            Assert.DoesNotContain(lReasons, R => (string)R == "W05 Old");

            // Two favourites are saved in a set order, and SdlReportFavorites must return them in
            // that order.
            JArray lFavourites = new JArray(Obj("ReportID", 190, "Name", "All Outstanding Debtor Allocations Report", "Header", "Month-end"), Obj("ReportID", 1, "Name", "Arrivals"));
            Assert.True((bool)Post("SaveFavouriteReports", "pUserID=" + kClerk, lFavourites));
            Assert.Equal(new[] { 190, 1 }, new SdlReportFavorites(kClerk).ReportFavorites.Select(R => R.ReportID));
            // An unknown user's favourites are refused.
            Assert.False((bool)Post("SaveFavouriteReports", "pUserID=599999", lFavourites));

            int lRes = Stay(Room(4), Day(5), Day(6));
            // pType picks what is searched. With 2 the key finds kAnn; with 3 the lower-case key
            // still finds kBeta, so that match ignores case.
            Assert.Equal(kAnn, (int)Get("GeneralSearch", "pType=2&pKey=5300101&pContactID=-1&pAccountID=-1").Single()["ID"]);
            Assert.Equal(kBeta, (int)Get("GeneralSearch", "pType=3&pKey=w05b&pContactID=-1&pAccountID=-1").Single()["ID"]);
            // With pType 4 and an empty key, the contact ID selects that contact's reservations,
            // including the stay just made.
            Assert.Contains(Get("GeneralSearch", "pType=4&pKey=&pContactID=" + kAnn + "&pAccountID=-1"), R => (int)R["ID"] == lRes);
            // With neither contact nor account, the same search returns null rather than an empty
            // list.
            Assert.Equal(JTokenType.Null, Get("GeneralSearch", "pType=4&pKey=&pContactID=-1&pAccountID=-1").Type);
        }

        [Fact]
        public void CalendarListsItsRoomsAllotmentsWaitListAndStatuses()
        {
            // Each calendar room carries the name of its category.
            Assert.Contains(Get("LoadAllCalendarRooms"), R => (int)R["ProductID"] == Room(1) && (string)R["ProductTypeName"] == "W05 Double");
            Assert.Contains(Get("LoadAllCalendarRoomTypes"), T => (int)T["TypeID"] == kDouble);
            // The calendar's categories leave out the meals category.
            Assert.DoesNotContain(Get("LoadAllCalendarRoomTypes"), T => (int)T["TypeID"] == kMeals);

            Assert.True((bool)Post("SaveAllocations", kBy, new JArray(Obj("ProductID", Room(5), "AccountID", kAcme, "DateFrom", "2053-08-01", "DateTo", "2053-08-10"))));
            // A query window lying inside the allocation's ten days still finds it.
            Assert.Equal(kAcme, (int)Get("LoadAllCalendarAllocations", "pStartDate=2053-08-05&pEndDate=2053-08-06").Single(A => (int)A["ProductID"] == Room(5))["AccountID"]);

            // A waitlist quote whose nights include the single day the query below covers.
            int lQuote = (int)Post("SaveQuote", kBy, Obj("IsWaitlist", true, "ContactID", kBob, "DateArrival", "2053-08-02", "DateDeparture", "2053-08-04", "Adults", 2, "ProductIDs", new JArray(Room(5))));
            JToken lWaiting = Get("LoadAllCalendarWaitlists", "pStartDate=2053-08-03&pEndDate=2053-08-03").Single(W => (int)W["QuoteID"] == lQuote);
            // The guest name is built from the booker kBob's contact.
            Assert.Equal("Bob Wbooker", (string)lWaiting["GuestName"]);

            Db.Execute("INSERT INTO SdlProductStatuses (Description) VALUES ('W05 Dirty')");
            // MAX picks the newest status with this description, even if others with the same text
            // already exist.
            Db.Execute("UPDATE SdlProducts SET ProductStatusID = (SELECT MAX(ProductStatusID) FROM SdlProductStatuses WHERE Description = 'W05 Dirty') WHERE ProductID = " + Room(6));
            Assert.Equal("W05 Dirty", (string)Get("GetCalendarRoomStatuses").Single(S => (int)S["ProductID"] == Room(6))["Status"]);

            // SaveCustomRates returns the new custom rate's ID, which is used below.
            int lRoomRate = (int)Post("SaveCustomRates", "", Obj("Description", "W05 Corporate", "ProductID", Room(1), "Unit", 800, "DateFrom", "2053-08-01", "DateTo", "2053-08-31"));
            Post("SaveCustomRates", "", Obj("Description", "W05 Corporate", "ProductID", kBreakfast, "RateType", 1, "Adultpp", 90, "DateFrom", "2053-08-01", "DateTo", "2053-08-31"));
            // The breakfast rate saved under the same description is the one extra product
            // returned for the room rate's ID, with its per-adult price of 90.
            Assert.Equal(90m, (decimal)Get("GetExtraCustomRateProducts", "pCustomRateID=" + lRoomRate).Single()["Adultpp"]);
            Assert.Empty(Get("GetExtraCustomRateProducts", "pCustomRateID=599999"));
        }
    }
}
