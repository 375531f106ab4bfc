/*
 * Checks the web controller's calendar actions against rooms and reservations inserted directly by
 * SQL: allocating a room to an account, blocked rooms, moving reservations to temporary storage,
 * the online reservations list and agent commission. Each test gets a room from Room with its own
 * number and uses its own IDs in the 1002xx range, so the tests do not see each other's rows.
 * After each action the test reads the database to confirm what changed.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebStockAndChannel.WebData;

namespace Lordalia.Tests.WebStockAndChannel
{
    /// <summary>Calendar holds, the online reservations list and agents' commissions through WEBController.cs's actions.</summary>
    [Collection("Program")]
    public class CalendarTests
    {
        /// <summary>
        /// Inserts an active reservation with status 1; pMore adds column names and pValues the
        /// matching values, each starting with a comma, for example ", ContactID" with ", 100242".
        /// </summary>
        static void Reservation(int pReservationID, int pRoom, string pArrival, string pDeparture, string pMore = "", string pValues = "")
        {
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, ReservationStatusID, DateArrival, DateDepart, IsActive" + pMore + ") VALUES (" + pReservationID + ", " + pRoom + ", 1, '" +
                       pArrival + "', '" + pDeparture + "', 1" + pValues + ")");
        }

        [Fact]
        public void RoomIsAllottedToOneAccountAtATimeAndReleased()
        {
            int lRoom = Room(100211);
            // Allocates the room to kAgent from August 1 to 15.
            JObject lAllocation = new JObject() { { "ProductID", lRoom }, { "AccountID", kAgent }, { "DateFrom", "2031-08-01" }, { "DateTo", "2031-08-15" } };
            Assert.True((bool)Post("SaveAllocations", "pActiveUserID=" + kBarman, new JArray(lAllocation)));
            JObject lOther = new JObject() { { "ProductID", lRoom }, { "AccountID", kAgent + 1 }, { "DateFrom", "2031-08-10" }, { "DateTo", "2031-08-20" } };
            // A second account asking for August 10 to 20 overlaps the first allocation, so the
            // request is refused.
            Assert.False((bool)Post("SaveAllocations", "pActiveUserID=" + kBarman, new JArray(lOther)));

            // Copies in the key of the stored allocation, because removal works by AllocationID.
            lAllocation["AllocationID"] = (int)Db.Rows("SELECT AllocationID FROM SdAllocations WHERE ProductID = " + lRoom).Single()[0];
            Assert.True((bool)Post("RemoveAllocations", "pActiveUserID=" + kBarman, new JArray(lAllocation)));
            // Removing the same allocation a second time is refused.
            Assert.False((bool)Post("RemoveAllocations", "pActiveUserID=" + kBarman, new JArray(lAllocation)));
            // Once the first allocation is removed, the overlapping allocation for the other
            // account is accepted.
            Assert.True((bool)Post("SaveAllocations", "pActiveUserID=" + kBarman, new JArray(lOther)));
        }

        [Fact]
        public void BlockHoldsAFreeRoomMovesOnlyToFreeDatesAndIsReleased()
        {
            int lRoom = Room(100221);
            Reservation(100222, lRoom, "2031-06-01", "2031-06-04");
            JObject lBlock = new JObject() { { "ProductID", lRoom }, { "DateArrival", "2031-06-02" }, { "DateDeparture", "2031-06-03" }, { "Remarks", "Painting" } };
            // The block for June 2 to 3 falls inside the June 1 to 4 reservation on the same room,
            // so it is refused.
            Assert.False((bool)Post("SaveBlockedRooms", "pCurrentApp=Conferences&pActiveUserID=" + kBarman, new JArray(lBlock)));
            lBlock["DateArrival"] = "2031-09-01";
            lBlock["DateDeparture"] = "2031-09-05";
            Assert.True((bool)Post("SaveBlockedRooms", "pCurrentApp=Conferences&pActiveUserID=" + kBarman, new JArray(lBlock)));
            // Reads the saved block back as the room's only row with status 6; posting with
            // pCurrentApp=Conferences is expected to set IsConference.
            object[] lHeld = Db.Rows("SELECT ReservationID, IsConference, Remarks FROM SdReservations WHERE ProductID = " + lRoom + " AND ReservationStatusID = 6").Single();
            // Joining the two values lets one assertion compare both; the bool prints as "True".
            Assert.Equal("True/Painting", lHeld[1] + "/" + lHeld[2]);

            JArray lBlocks = new JArray(new JObject() { { "ReservationID", (int)lHeld[0] } });
            // Moving the block to June 3 to 5 would overlap the June 1 to 4 reservation, so the
            // move is refused and the block keeps its dates.
            Assert.False((bool)Post("ChangeBlockedRoomsDates", "pFromDate=2031-06-03&pToDate=2031-06-05&pActiveUserID=" + kBarman, lBlocks));
            Assert.True((bool)Post("ChangeBlockedRoomsDates", "pFromDate=2031-10-01&pToDate=2031-10-02&pActiveUserID=" + kBarman, lBlocks));
            // The accepted move is confirmed by the block's new arrival date.
            Assert.Equal("2031-10-01", ((System.DateTime)Db.Rows("SELECT DateArrival FROM SdReservations WHERE ReservationID = " + lHeld[0])[0][0]).ToString("yyyy-MM-dd"));
            // 100222 is an ordinary reservation, not a block, so removal refuses it.
            Assert.False((bool)Post("RemoveBlockedRooms", "pActiveUserID=" + kBarman, new JArray(new JObject() { { "ReservationID", 100222 } })));
            Assert.True((bool)Post("RemoveBlockedRooms", "pActiveUserID=" + kBarman, lBlocks));
            // Removal is expected to clear IsActive on the block rather than delete the row, which
            // is why the row can still be read here.
            Assert.Equal(false, Db.Rows("SELECT IsActive FROM SdReservations WHERE ReservationID = " + lHeld[0])[0][0]);
        }

        [Fact]
        public void ActiveReservationsMoveToTemporaryStorage()
        {
            int lRoom = Room(100231);
            Reservation(100232, lRoom, "2031-06-01", "2031-06-04");
            Reservation(100233, lRoom, "2031-06-05", "2031-06-06");
            // Makes 100233 inactive so that moving it fails.
            Db.Execute("UPDATE SdReservations SET IsActive = 0 WHERE ReservationID = 100233");
            JToken lAnswer = Post("MoveReservationToTempStorage", "pActiveUserID=" + kBarman, new JArray(100232, 100233));
            // Because one reservation fails, Result is false and the message names 100233, yet
            // 100232 is still moved, as the next assertion shows.
            Assert.False((bool)lAnswer["Result"]);
            Assert.Contains("100233", (string)lAnswer["MessageText"]);
            Assert.Equal(true, Db.Rows("SELECT TempStorage FROM SdReservations WHERE ReservationID = 100232")[0][0]);
            // Asking again for 100232 alone succeeds.
            Assert.True((bool)Post("MoveReservationToTempStorage", "pActiveUserID=" + kBarman, new JArray(100232))["Result"]);
        }

        [Fact]
        public void OnlineReservationsAreFilteredByPeriodChannelAndText()
        {
            int lRoom = Room(100241);
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (100242, 'Mia', 'Olsen')");
            // Only 100243 has a contact; it has web number BDC-4711 on channel 84 and was created
            // in May.
            Reservation(100243, lRoom, "2032-07-01", "2032-07-03", ", ContactID, WebResNumber, ChannelID, DateCreated", ", 100242, 'BDC-4711', 84, '2032-05-02'");
            Reservation(100244, lRoom, "2032-07-05", "2032-07-06", ", WebResNumber, ChannelID, DateCreated", ", 'WEB-12', 3, '2032-05-03'");
            // 100245 has no web number, channel or creation date.
            Reservation(100245, lRoom, "2032-07-08", "2032-07-09");
            Db.Execute("UPDATE SdReservations SET IsActive = 0 WHERE ReservationID = 100244");
            JObject lFilter = new JObject() { { "FromDate", "2032-07-01" }, { "ToDate", "2032-07-31" }, { "ChannelID", -1 } };

            // With ChannelID -1 over July, only Mia's reservation is expected: 100244 is inactive,
            // and 100245 carries no web data.
            JToken lMia = Post("LoadOnlineReservations", "", lFilter).Single();
            Assert.Equal("BDC-4711/Mia Olsen/Room 100241", lMia["WebResNumber"] + "/" + lMia["GuestName"] + "/" + lMia["ProductName"]);
            lFilter["IncludeCancelled"] = true;
            // With cancelled reservations included, the text "web" is expected to match only
            // 100244, whose web number is WEB-12.
            lFilter["SearchText"] = "web";
            Assert.Equal(100244, (int)Post("LoadOnlineReservations", "", lFilter).Single()["ReservationID"]);
            // ByDateCreated filters on the creation date instead of the stay, so the May period on
            // channel 84 picks out 100243.
            JObject lBooked = new JObject() { { "FromDate", "2032-05-01" }, { "ToDate", "2032-05-31" }, { "ByDateCreated", true }, { "ChannelID", 84 } };
            Assert.Equal(100243, (int)Post("LoadOnlineReservations", "", lBooked).Single()["ReservationID"]);
        }

        [Fact]
        public void AgentsCommissionFollowsTheReservationsSales()
        {
            int lRoom = Room(100251);
            // Gives the agent 10% commission on kAgentRate.
            Db.Execute("INSERT INTO SxAccountRates (AccountID, RateNameID, CommPerc) VALUES (" + kAgent + ", " + kAgentRate + ", 10)");
            Reservation(100252, lRoom, "2031-06-01", "2031-06-04", ", Agent_AccountID, RateNameID", ", " + kAgent + ", " + kAgentRate);
            JObject lSale = new JObject() { { "TransactionID", 100253 }, { "ReservationID", 100252 }, { "ProductID", lRoom }, { "RateNameID", kAgentRate }, { "Amount", 3000 }, { "Quantity", 3 } };
            string lQuery = "pResID=100252&pActiveUserID=" + kBarman;
            // Selects the rows this test checks: those with ExpenseTypeID 6 on the reservation
            // that have not been cancelled.
            string lCommission = "SELECT Amount, AccountID, DateEffective FROM SdTransactions WHERE ReservationID = 100252 AND ExpenseTypeID = 6 AND Cancel_TransactionID IS NULL";

            Assert.True((bool)Post("CheckCommissionForReservation", lQuery, new JArray(lSale)));
            // Posting the same sale twice must still leave a single line, which Single checks
            // below.
            Assert.True((bool)Post("CheckCommissionForReservation", lQuery, new JArray(lSale)));
            object[] lLine = Db.Rows(lCommission).Single();
            // 10% of 3000 is 300, stored as -300.
            Assert.Equal(-300m, System.Convert.ToDecimal(lLine[0]));
            // The line goes to the agent's account and is dated 2031-06-04, the reservation's
            // departure date.
            Assert.Equal(kAgent + "/2031-06-04", lLine[1] + "/" + ((System.DateTime)lLine[2]).ToString("yyyy-MM-dd"));

            lSale["Amount"] = 3600;
            // Raising the sale to 3600 still leaves one live line, now -360.
            Assert.True((bool)Post("CheckCommissionForReservation", lQuery, new JArray(lSale)));
            Assert.Equal(-360m, System.Convert.ToDecimal(Db.Rows(lCommission).Single()[0]));

            // Without a rate name on the sale, the existing -360 line is expected to stay as it
            // was.
            lSale.Remove("RateNameID");
            Assert.True((bool)Post("CheckCommissionForReservation", lQuery, new JArray(lSale)));
            Assert.Equal(-360m, System.Convert.ToDecimal(Db.Rows(lCommission).Single()[0]));
        }
    }
}
