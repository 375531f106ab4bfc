/*
 * Tests front-desk actions through Get: a group's tentative flag, an invoice's allocations and
 * credit note, the active venue, online ordering hours and a named sequence. Rows are put in by
 * SQL under IDs in the 600600s, and results are read back both from the action's reply and
 * straight from the tables. The invoice test walks one invoice through a fixed order: it is
 * refused while a payment is allocated, the allocation is removed, the invoice is credited, and
 * then every further step is refused.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebDayEndAndMonthEnd
{
    /// <summary>The front desk's jobs of WEBController.DayEndAndMonthEnd: group tentative status, invoice credit notes and allocations, venue, online hours, sequences.</summary>
    [Collection("Program")]
    public class FrontDeskJobTests
    {
        /// <summary>
        /// Reads the stored flag straight from the table, so the tests see what the action wrote
        /// rather than what it replied.
        /// </summary>
        static bool tentative(int pReservationID)
        {
            return Convert.ToBoolean(Data.Scalar("SELECT IsTentative FROM SdReservations WHERE ReservationID=" + pReservationID));
        }

        [Fact]
        public void GroupTentativeStatusReachesTheMembersWhenTheGroupChanges()
        {
            DateTime lArrival = new DateTime(1972, 5, 1);
            Data.Reservation(600601, 2, lArrival, lArrival.AddDays(2));
            // Both members point at 600601 through Group_ReservationID; the master itself is left
            // without the column.
            Data.Reservation(600602, 2, lArrival, lArrival.AddDays(2), "Group_ReservationID=600601");
            Data.Reservation(600603, 2, lArrival, lArrival.AddDays(2), "Group_ReservationID=600601");
            // Called for one member with pStatusChanged=true, the flag must reach the master and
            // both members.
            Assert.True((bool)Get("ChangeGroupTentative", "pResID=600602&pGroupResID=600601&pIsTentative=true&pStatusChanged=true"));
            Assert.True(tentative(600601) && tentative(600602) && tentative(600603));
            // With pStatusChanged=false, only the named reservation changes; its fellow member
            // 600602 stays tentative.
            Assert.True((bool)Get("ChangeGroupTentative", "pResID=600603&pGroupResID=600601&pIsTentative=false&pStatusChanged=false"));
            Assert.False(tentative(600603));
            Assert.True(tentative(600602));
            // An unknown reservation with group -1 returns false.
            Assert.False((bool)Get("ChangeGroupTentative", "pResID=699999&pGroupResID=-1&pIsTentative=true&pStatusChanged=false"));
        }

        [Fact]
        public void InvoiceIsCreditedOnceItsAllocationsAreRemoved()
        {
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive) VALUES (600611, 'W6INV', 'W6 Invoice Co', 1, 1)");
            Data.Transaction(600612, 300, new DateTime(1972, 6, 1), "AccountID=600611", "ProductID=" + Data.kCola, "InvoiceID=600610");
            // The payment of -300 cancels the sale of 300; both carry InvoiceID 600610 and are
            // also listed in SxInvoiceTransaction.
            Data.Transaction(600613, -300, new DateTime(1972, 6, 2), "AccountID=600611", "PaymentTypeID=2", "InvoiceID=600610");
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, AccountID, Amount, IsCancelled) VALUES (600610, 600611, 300, 0)");
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES (600610, 600612, 0), (600610, 600613, 0)");

            // While the payment is still allocated to the invoice, both cancelling it and making a
            // credit note are refused.
            Assert.False((bool)Get("AllowInvoiceCancel", "pInvoiceID=600610"));
            Assert.False((bool)Get("CreateCreditNoteOnInvoice", "pInvID=600610&pActiveUserID=600611")["Result"]);
            Assert.True((bool)Get("RemoveAllocationOnInvoice", "pInvoiceID=600610")["Result"]);
            // Removing the allocation must clear the payment's InvoiceID to NULL.
            Assert.True(Data.Scalar("SELECT InvoiceID FROM SdTransactions WHERE TransactionID=600613") is DBNull);
            Assert.True((bool)Get("AllowInvoiceCancel", "pInvoiceID=600610"));
            Assert.True((bool)Get("CreateCreditNoteOnInvoice", "pInvID=600610&pActiveUserID=600611")["Result"]);
            // pActiveUserID was 600611, so that value must land in Cancel_UserID. Non-bool values
            // are turned into int so they compare with the boxed 600611 whatever numeric type the
            // driver returns.
            Assert.Equal(new object[] { true, 600611 }, Db.Rows("SELECT IsCancelled, Cancel_UserID FROM SdInvoices WHERE InvoiceID=600610").Single().Select(V => V is bool ? V : (object)Convert.ToInt32(V)).ToArray());
            Assert.False((bool)Get("AllowInvoiceCancel", "pInvoiceID=600610"));
            // Once cancelled, the invoice can be neither cancelled nor unallocated again.
            Assert.False((bool)Get("RemoveAllocationOnInvoice", "pInvoiceID=600610")["Result"]);
        }

        [Fact]
        public void VenueOnlineHoursAndSequencesAreRead()
        {
            Assert.Equal((string)Data.Scalar("SELECT TOP 1 Name FROM SdVenue ORDER BY VenueID"), (string)Get("GetActiveVenue")["Name"]);
            // DayOfWeek 1 is the row read back at index 1 as "Monday".
            Db.Execute("INSERT INTO SdlOnlineOrderingHours (DayOfWeek, IsOpen, OpenTime, CloseTime) VALUES (1, 1, '08:00', '21:30')");
            JToken lDays = Get("LoadExistingOperatingHours")["Days"];
            // The row is deleted before any assert, so a failing assert does not leave it behind.
            Db.Execute("DELETE FROM SdlOnlineOrderingHours WHERE DayOfWeek=1");
            Assert.Equal(7, lDays.Count());
            Assert.Equal(new[] { "Monday", "08:00", "21:30" }, new[] { "Day", "OpenTime", "CloseTime" }.Select(F => (string)lDays[1][F]).ToArray());
            // Day 2 has no row and must still come back, marked closed; all seven days are
            // returned.
            Assert.False((bool)lDays[2]["IsOpen"]);
            // The start value isn't assumed; only that the next call gives one more.
            int lFirst = (int)Get("GetnextValueSequence", "pSequenceName=W6Test");
            Assert.Equal(lFirst + 1, (int)Get("GetnextValueSequence", "pSequenceName=W6Test"));
        }
    }
}
