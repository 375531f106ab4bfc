/*
 * Checks reservation status changes, the check for open POS tabs, moving a stay to another room,
 * and splitting one over rooms into a group. The status helper sends every status change with the
 * same group flags and a default allowed value of 31. A test therefore picks only the reservation,
 * the target status, whether the user may check out with a balance and, where needed, another
 * allowed value. Each success is followed by the error the same call must give when a rule is
 * broken.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebRatesAndCharging.WebRatesAndChargingData;

namespace Lordalia.Tests.WebRatesAndCharging
{
    /// <summary>status changes with their rules, open POS tables, room moves and splits, groups' rooming lists and details.</summary>
    [Collection("Program")]
    public class StatusAndMoveTests
    {
        public StatusAndMoveTests()
        {
            Ready();
        }

        /// <summary>
        /// Passing 8 instead of the default 31 is what makes the first change below fail for lack
        /// of authority.
        /// </summary>
        static JToken status(int pReservationID, int pStatus, bool pMayCheckout, int pAllowed = 31)
        {
            return Post("ChangeReservationStatus", "pChangeToStatus=" + pStatus + "&pCheckGroup=true&pActiveUserMayCheckout=" + pMayCheckout + "&pEntireGroup=false&pAllowedStatus=" + pAllowed + "&" + kBy,
                        Obj("ReservationID", pReservationID));
        }

        [Fact]
        public void StayCheckedInAndOutAsTheRulesAndRightsAllow()
        {
            string lToday = DateTime.Today.ToString("yyyy-MM-dd");
            // The stay starts today, so its arrival day does not block checking in.
            int lRes = Stay(Room(6), lToday, DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), kBob);
            // With pAllowed 8 the change is refused. With the default, it succeeds and the status
            // reads 3.
            Assert.Equal("You do not have the authority to do this", (string)status(lRes, 3, false, 8)["ErrMessage"]);
            JToken lIn = status(lRes, 3, false);
            Assert.True((bool)lIn["Result"]);
            Assert.Equal(3, (int)lIn["Reservation"]["ReservationStatusID"]);

            // A 120 breakfast line leaves a balance outstanding on the stay.
            Post("SaveNewTransaction", "pAccountID=-1&pResID=" + lRes + "&pIsCashSale=false&" + kBy + "&pProductID=" + kBreakfast + "&pPaymentID=-1", Obj("Quantity", 1, "Amount", 120));
            // Going to status 4 with a balance and no right to check out gives both reasons in one
            // message.
            Assert.Equal("The reservation cannot be checked out with a balance outstanding. You do not have the authority to do this", (string)status(lRes, 4, false)["ErrMessage"]);
            // With pMayCheckout true the same change goes through, and the reservation becomes
            // inactive.
            JToken lOut = status(lRes, 4, true);
            Assert.True((bool)lOut["Result"]);
            Assert.False((bool)lOut["Reservation"]["IsActive"]);
            // Once out, going to status 2 is refused.
            Assert.Equal("The reservation's status cannot be changed to this one", (string)status(lRes, 2, false)["ErrMessage"]);

            int lLater = Stay(Room(6), Day(1), Day(2), kBob);
            // A stay arriving after today cannot be checked in yet.
            Assert.Equal("The reservation cannot be checked in before its day of arrival", (string)status(lLater, 3, false)["ErrMessage"]);
        }

        [Fact]
        public void OpenPosTablesOfTheStayFound()
        {
            int lRes = Stay(Room(6), Day(10), Day(11));
            // No tab is linked yet, so the answer is false.
            Assert.False((bool)Post("ReservationHasInHouseTables", "", Obj("ReservationID", lRes)));
            int lTab = Tab("W05 Room 6 bar");
            int lLine = Charge(lTab, kCola, 1, 25);
            // The tab's line is tied to the stay by setting its ReservationID.
            Db.Execute("UPDATE SdTransactions SET ReservationID = " + lRes + " WHERE TransactionID = " + lLine);
            Assert.True((bool)Post("ReservationHasInHouseTables", "", Obj("ReservationID", lRes)));
            // Closing the tab makes the check false again, so only open tabs count.
            Db.Execute("UPDATE SdPosTabs SET Closed = 1 WHERE PosTabID = " + lTab);
            Assert.False((bool)Post("ReservationHasInHouseTables", "", Obj("ReservationID", lRes)));
        }

        [Fact]
        public void StayMovedToARoomAndChargedAtItsPrice()
        {
            int lRes = Stay(Room(1), Day(20), Day(22));
            // The first night is invoiced before the move.
            Post("SaveInvoice", kBy, Obj("AccountID", kAcme, "TransIDs", new JArray((int)Charge(lRes)[0]["TransactionID"])));
            // Room 2 gets its own rate of 1400 for both nights, so applying the target rate
            // changes the price.
            for (int i = 20; i < 22; i++)
            {
                Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (" + kRack + ", " + Room(2) + ", " + kDouble + ", 0, '" + Day(i) + "', 1400)");
            }
            JToken lMoved = Post("MoveReservationTo", "pProductID=" + Room(2) + "&pDoRate=true&pApplyTargetRate=true&" + kBy, Obj("ReservationID", lRes, "DateArrival", Day(20), "DateDeparture", Day(22)));
            // After the move, the uninvoiced night is priced at Room 2's 1400, with a 14 levy.
            Assert.True((bool)lMoved["Result"], (string)lMoved["MessageText"]);
            // the invoiced first night stays on room 1 and is not charged again
            Assert.Equal(new[] { 1000m, 10m, 1400m, 14m }, Lines("ReservationID = " + lRes).Select(L => Convert.ToDecimal(L[4])));
            // Only the night lines are picked: the first is on Room(1) and the second on Room(2).
            Assert.Equal(new[] { Room(1), Room(2) }, Lines("LevyID IS NULL AND ReservationID = " + lRes).Select(L => (int)L[1]));

            // Another stay takes Room(1) on the same days, so moving back to it fails with the
            // room's name in the message.
            Stay(Room(1), Day(20), Day(22), kBob);
            Assert.Equal("W05 Room 1 is booked for these dates.", (string)Post("MoveReservationTo", "pProductID=" + Room(1) + "&pDoRate=false&pApplyTargetRate=false&" + kBy,
                                                                                 Obj("ReservationID", lRes, "DateArrival", Day(20), "DateDeparture", Day(22)))["MessageText"]);
        }

        [Fact]
        public void StaySplitOverRoomsMakesAGroupWithItsRoomingListAndDetails()
        {
            int lRes = Stay(Room(3), Day(24), Day(27), kBob);
            Charge(lRes);
            string lArgs = "pReservationID=" + lRes + "&pApplyTargetRate=false&pUseLongStay=true&" + kBy + "&pActiveTerminalNo=DESK";
            // A list covering only the first of the three nights fails.
            Assert.False((bool)Post("SplitReservation", lArgs, new JArray(Obj("ProductID", Room(4), "DateFrom", Day(24), "DateTo", Day(25))))["Result"]);
            // The split that succeeds keeps the first night on Room(3) and puts the other two on
            // Room(4).
            JToken lSplit = Post("SplitReservation", lArgs, new JArray(Obj("ProductID", Room(3), "DateFrom", Day(24), "DateTo", Day(25)), Obj("ProductID", Room(4), "DateFrom", Day(25), "DateTo", Day(27))));
            Assert.True((bool)lSplit["Result"], (string)lSplit["MessageText"]);
            // ID is the new reservation holding the moved nights, which joins the group headed by
            // lRes.
            int lPart = (int)lSplit["ID"];
            Assert.Equal(new object[] { Room(4), lRes }, Db.Rows("SELECT ProductID, Group_ReservationID FROM SdReservations WHERE ReservationID = " + lPart).Single());
            // The moved nights, days 25 and 26, are charged on the new reservation.
            Assert.Equal(new[] { 25, 26 }, Lines("LevyID IS NULL AND ReservationID = " + lPart).Select(L => ((DateTime)L[3]).Day));
            // lRes keeps one night and its levy: 1000 + 10 = 1010.
            Assert.Equal(1010m, Sum("ReservationID = " + lRes));
            Assert.True((bool)Post("GroupAccommodationChargesExist", "", Obj("ReservationID", lPart)));

            // The first item is a member of the group; the second is a separate stay that is not.
            JToken lList = Post("SaveRoomingListData", "", Obj("GroupReservationID", lRes, "ActiveUserID", kClerk, "Items", new JArray(
                Obj("ReservationID", lPart, "Firstname", "Cara", "Lastname", "Wmember"), Obj("ReservationID", Stay(Room(5), Day(24), Day(25)), "ContactID", kAnn))));
            // The bad item makes Result false with a single message, yet the good item is still
            // saved, as the contact name below shows.
            Assert.False((bool)lList["Result"]);
            Assert.EndsWith("is not in the group", (string)lList["Messages"].Single());
            Assert.Equal("Cara", Scalar("SELECT C.Firstname FROM SdReservations R INNER JOIN SdContacts C ON C.ContactID = R.ContactID WHERE R.ReservationID = " + lPart));

            // Group details are copied to the head and the split part, which gives two rows.
            Assert.True((bool)Post("SaveGroupDetailsToMembers", "pGroupResID=" + lRes + "&" + kBy, Obj("GroupName", "W05 Booker party", "AgentAccountID", kAcme)));
            Assert.Equal(2, Db.Rows("SELECT ReservationID FROM SdReservations WHERE GroupName = 'W05 Booker party' AND Agent_AccountID = " + kAcme).Count);
            // The split part is a member, not a group head, and this call with it fails.
            Assert.False((bool)Post("SaveGroupDetailsToMembers", "pGroupResID=" + lPart + "&" + kBy, Obj("GroupName", "W05 None")));
        }
    }
}
