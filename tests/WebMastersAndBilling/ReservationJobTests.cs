/*
 * Checks the reservation actions of MastersAndBilling on Data's seeded stays: copying a field to a
 * group, conference rooms and cancel rules, month-end lists, availability per day, the check-out
 * and room-change feeds, and the bill. Results are cut to the seeded ID range before comparing.
 * adults reads the Adults column straight from SdReservations to see what an action wrote.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMastersAndBilling.Data;

namespace Lordalia.Tests.WebMastersAndBilling
{
    /// <summary>WEBController.MastersAndBilling's reservation jobs: group values, conference rooms, cancelling, month-end lists, availability, interface feeds, the bill.</summary>
    [Collection("Program")]
    public class ReservationJobTests
    {
        static int[] reservations(JToken pList)
        {
            return pList.Select(T => (int)T["ReservationID"]).Where(I => I >= 1200000 && I < 1300000).ToArray();
        }

        static int adults(int pReservationID)
        {
            return Convert.ToInt32(Scalar("SELECT Adults FROM SdReservations WHERE ReservationID=" + pReservationID));
        }

        [Fact]
        public void GroupValuesReachTheGroupOnlyWhenAsked()
        {
            Ready();
            // Every seeded reservation starts with 2 adults. With pChange=false only the member
            // takes the value 1; with pChange=true both reservations become 3. An unknown column
            // name is refused.
            Assert.True((bool)Get("ChangeGroupVals", "pResID=" + kMember + "&pGroupResID=" + kGroup + "&pField=Adults&pVal=1&pChange=false&pActiveUserID=" + kClerk));
            Assert.Equal(new[] { 2, 1 }, new[] { adults(kGroup), adults(kMember) });
            Assert.True((bool)Get("ChangeGroupVals", "pResID=" + kMember + "&pGroupResID=" + kGroup + "&pField=Adults&pVal=3&pChange=true&pActiveUserID=" + kClerk));
            Assert.Equal(new[] { 3, 3 }, new[] { adults(kGroup), adults(kMember) });
            Assert.False((bool)Get("ChangeGroupVals", "pResID=" + kMember + "&pGroupResID=" + kGroup + "&pField=NoSuchColumn&pVal=3&pChange=true&pActiveUserID=" + kClerk));
        }

        [Fact]
        public void ConferenceRoomsAndWhetherABookingMayBeCancelled()
        {
            Ready();
            // Only kConfRoom is listed; kConfRoomCancelled, seeded inactive, is not.
            Assert.Equal(new[] { kConfRoom }, reservations(Get("GetConferenceReservations", "pConfID=" + kConference)));
            Assert.True((bool)Get("IsDisableCancelRooms", "pConfID=" + kConference));
            Assert.False((bool)Get("IsDisableCancelRooms", "pConfID=" + kGroup));
            // Cancelling is allowed for both conference rooms and refused for kAccountStay and for
            // kStay.
            Func<int, bool> lCanCancel = R => (bool)Get("CanCancelBooking", "pReservationID=" + R + "&pGroupFolio=-1&pConfResID=-1");
            Assert.True(lCanCancel(kConfRoomCancelled));
            Assert.False(lCanCancel(kAccountStay));
            Assert.False(lCanCancel(kStay));
            Assert.True(lCanCancel(kConfRoom));
        }

        [Fact]
        public void MonthEndListsTheStaysThatArrive()
        {
            Ready();
            // The window runs from 19 February to 6 March 1983. kStay arrives on 1 March and
            // kAccountStay on 5 March; both appear in the modify list, but only kStay appears
            // among the arrivals.
            string lDates = "pStartDate=" + Query(kArrival.AddDays(-10)) + "&pEndDate=" + Query(kArrival.AddDays(5));
            Assert.Equal(new[] { kStay }, reservations(Get("ListReservationsArriving", lDates)));
            Assert.Equal(new[] { kStay, kAccountStay }, reservations(Get("ListReservationsModify", lDates)));
            Assert.Equal("W12 S1", (string)Get("ListReservationsModify", lDates).First(R => (int)R["ReservationID"] == kStay)["RoomName"]);
        }

        [Fact]
        public void AvailabilityCountsBookedAndBlockedRoomsOfTheType()
        {
            Ready();
            // Each day is read as Rooms Booked Blocked Available over Suites 1 and 2. kStay holds
            // Suite 1 from 1 to 3 March and leaves on the 4th. kBlock's single night on 2 March
            // counts as blocked, and kAccountStay books Suite 2 on the 5th. So 2 March reads 2 1 1
            // 0 and 4 March reads 2 0 0 2.
            JToken lDays = Get("GetAvailability", "pStartDate=" + Query(kArrival) + "&pEndDate=" + Query(kArrival.AddDays(4)) + "&pProductTypeID=" + kSuites);
            Assert.Equal(5, lDays.Count());
            Assert.Equal(new[] { "2 1 0 1", "2 1 1 0", "2 1 0 1", "2 0 0 2", "2 1 0 1" }, lDays.Select(D => D["Rooms"] + " " + D["Booked"] + " " + D["Blocked"] + " " + D["Available"]).ToArray());
            // The ghost-room type and the non-accommodation deli type are left out of the room
            // types.
            int[] lTypes = Get("GetRoomTypes").Select(T => (int)T["ProductTypeID"]).ToArray();
            Assert.Contains(kSuites, lTypes);
            Assert.DoesNotContain(kGhosts, lTypes);
            Assert.DoesNotContain(kDeli, lTypes);
        }

        [Fact]
        public void InterfacesHearOfCheckOutsAndRoomChanges()
        {
            Ready();
            // kCheckedOut is inactive and departed on 26 February, so it shows from 19 February
            // but not from 1 March.
            JToken lOut = Get("GetCheckedOutReservations", "pFromDate=" + Query(kArrival.AddDays(-10)));
            Assert.Equal(new[] { kCheckedOut }, reservations(lOut));
            Assert.Empty(reservations(Get("GetCheckedOutReservations", "pFromDate=" + Query(kArrival))));

            // One second before now, so a change stamped within the current second still falls
            // after pFromDate.
            DateTime lBefore = DateTime.Now.AddSeconds(-1);
            JToken lMove = Post("MoveReservation", "pActiveUserID=" + kClerk, new JObject() { { "ReservationID", kMoved }, { "NewProductID", kSuite2 } });
            Assert.True((bool)lMove["Result"], (string)lMove["MessageText"]);
            JToken lChange = Assert.Single(Get("GetChangedRooms", "pFromDate=" + Query(lBefore)), C => (int)C["ReservationID"] == kMoved);
            Assert.Equal(new object[] { kSuite1, kSuite2, "Tess Dozen" }, new object[] { (int)lChange["Old_ProductID"], (int)lChange["ProductID"], (string)lChange["GuestName"] });
        }

        [Fact]
        public void TheBillHoldsTheGuestsOwnLines()
        {
            Ready();
            // With pContactID -1 the bill holds only kGuest's lines: 500 in charges and -300 in
            // payments, for a balance of 200. Asked for kGuest2, it gives her 400 night.
            JToken lBill = Get("GetReservationBill", "pReservationID=" + kStay + "&pContactID=-1");
            Assert.Equal(new[] { 1200200, 1200202 }, lBill["Lines"].Select(L => (int)L["TransactionID"]).ToArray());
            Assert.Equal(new[] { 500m, -300m, 200m }, new[] { (decimal)lBill["Charges"], (decimal)lBill["Payments"], (decimal)lBill["Balance"] });
            Assert.Equal(400m, (decimal)Get("GetReservationBill", "pReservationID=" + kStay + "&pContactID=" + kGuest2)["Balance"]);
        }
    }
}
