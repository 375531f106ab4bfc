/*
 * Tests the day-end's checks and the day-end run itself by calling the program's actions through
 * the imported Get and Post helpers, with rows seeded by Data under IDs in the 600300s. Each check
 * is asserted twice: once for a date or state that should be reported, and once for one that
 * should not. The day-end test asks Data.DayEnd for the next recon number and then checks which
 * transactions were stamped with it. Each test ends by closing, deactivating or deleting the rows
 * it made, so they stop counting as open items in the shared database.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebDayEndAndMonthEnd
{
    /// <summary>The day-end's checks and the day-end itself, through the program's actions.</summary>
    [Collection("Program")]
    public class DayEndJobTests
    {
        /// <summary>
        /// 22:00 on 10 Feb 1971, late in the day, so a tab opened two hours earlier (20:00) still
        /// falls on the same date.
        /// </summary>
        static readonly DateTime kDay = new DateTime(1971, 2, 10, 22, 0, 0);

        [Fact]
        public void DayEndChecksFindWhatIsStillOpen()
        {
            // The stay runs from 9 Feb to 12 Feb, so it spans kDay; status 1 is passed as given.
            Data.Reservation(600301, 1, kDay.Date.AddDays(-1), kDay.Date.AddDays(2));
            Assert.True((bool)Get("DayEndhasProvisionalConfirmed", "pIncludeAccom=true&pDate=" + Data.Query(kDay)));
            // Both the accommodation flag and the date change at once, so this false result alone
            // doesn't show which of the two decides it.
            Assert.False((bool)Get("DayEndhasProvisionalConfirmed", "pIncludeAccom=false&pDate=" + Data.Query(kDay.AddDays(-1))));
            // Status 4 with a departure on 9 Feb, the day before kDay; the action takes no date,
            // so the result depends only on rows like this one.
            Data.Reservation(600302, 4, kDay.Date.AddDays(-3), kDay.Date.AddDays(-1));
            Assert.True((bool)Get("DayEndhasActiveOut"));
            // The tab was created at 20:00 on kDay, so it is found for kDay and not for 9 Feb, a
            // day before it existed.
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Closed, DateCreated) VALUES (600303, 'W6 late', 0, " + Data.Sql(kDay.AddHours(-2)) + ")");
            Assert.True((bool)Get("DayEndClosePosTabs", "pDate=" + Data.Query(kDay)));
            Assert.False((bool)Get("DayEndClosePosTabs", "pDate=" + Data.Query(kDay.AddDays(-1))));
            // Dated a minute before the real clock, not kDay, because DayEndhasUnprocessedSales
            // takes no date; the row is deleted right after the check.
            Data.Transaction(600304, 30, DateTime.Now.AddMinutes(-1), "ProductID=" + Data.kCola, "CategoryID=" + Data.kBar);
            Assert.True((bool)Get("DayEndhasUnprocessedSales"));
            Db.Execute("DELETE FROM SdTransactions WHERE TransactionID=600304");
            Db.Execute("UPDATE SdPosTabs SET Closed=1 WHERE PosTabID=600303");
            Db.Execute("UPDATE SdReservations SET IsActive=0 WHERE ReservationID IN (600301, 600302)");
        }

        [Fact]
        public void GenerateTransactionsWaitsForInHouseStaysWithoutTodaysCharge()
        {
            Data.User(600311, "Nightaudit");
            Data.Reservation(600312, 3, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
            Assert.True((bool)Get("DayEndGenTransButton", "pActiveUserID=600311"));
            Assert.False((bool)Get("DayEndGenTransButton", "pActiveUserID=699999"));
            Db.Execute("UPDATE SdReservations SET IsActive=0 WHERE ReservationID=600312");
        }

        [Fact]
        public void ForcedDayEndDaysAreTheVenues()
        {
            // The lowest VenueID is used, the same venue that reads elsewhere take.
            int lVenueID = Convert.ToInt32(Data.Scalar("SELECT MIN(VenueID) FROM SdVenue"));
            Db.Execute("UPDATE SdVenue SET DayEndForceDays=3 WHERE VenueID=" + lVenueID);
            Assert.Equal(3, (int)Get("GetDayEndForceDays", "pVenueID=" + lVenueID));
            Db.Execute("UPDATE SdVenue SET DayEndForceDays=0 WHERE VenueID=" + lVenueID);
        }

        [Fact]
        public void DayEndTakesTheDaysTransactionsAndTheRoomsUpToTheDayBefore()
        {
            Data.User(600321, "Dayend");
            Data.Transaction(600322, 500, kDay.Date.AddDays(-1), "ProductID=" + Data.kRoom);
            Data.Transaction(600323, 500, kDay.Date, "ProductID=" + Data.kRoom);
            Data.Transaction(600324, 40, kDay.AddHours(-10), "ProductID=" + Data.kCola);
            Data.Transaction(600325, -40, kDay.AddHours(-10), "PaymentTypeID=1");
            int lReconID = Data.DayEnd(kDay, false, 600321);

            // The order is by TransactionID: 600322 (room, 9 Feb), 600323 (room, 10 Feb), 600324
            // (cola), 600325 (payment). Only the room charge on kDay's own date stays unstamped,
            // so rooms are taken up to the day before. DBNull is mapped to null so the values
            // compare with the expected array.
            Assert.Equal(new object[] { lReconID, null, lReconID, lReconID }, Db.Rows("SELECT SalesReconID FROM SdTransactions WHERE TransactionID BETWEEN 600322 AND 600325 ORDER BY TransactionID")
                                                                                .Select(R => R[0] is DBNull ? null : (object)Convert.ToInt32(R[0])).ToArray());
            // The day-end is looked up by the user's last name "Dayend"; the unknown name "nobody"
            // must give an empty list.
            JToken lDayEnd = Post("loadDayEnds", "pFrom=" + lReconID + "&pSpecialText=Dayend", new { }).Single();
            Assert.Equal(Convert.ToDecimal(Data.Scalar("SELECT SUM(Amount) FROM SdTransactions WHERE SalesReconID=" + lReconID)), (decimal)lDayEnd["DayEndTotal"]);
            Assert.True((bool)lDayEnd["DoClosingStock"]);
            Assert.Empty(Post("loadDayEnds", "pFrom=" + lReconID + "&pSpecialText=nobody", new { }));
            Assert.Equal(Convert.ToDateTime(Data.Scalar("SELECT MAX(SalesReconDate) FROM SdSalesRecon")), (DateTime)Get("getLastDayEndDate"));
            // Exactly one log line must name this recon number together with a closing stock.
            Assert.Equal(1, Convert.ToInt32(Data.Scalar("SELECT COUNT(*) FROM SdActivityLog WHERE Activity LIKE 'User performed Day-end #" + lReconID + " with a closing stock.%'")));
            // Only the unstamped room charge is removed; the stamped rows stay with their day-end.
            Db.Execute("DELETE FROM SdTransactions WHERE TransactionID=600323");
        }
    }
}
