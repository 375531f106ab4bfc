/*
 * Covers the reservation folio endpoints: charging a group's accommodation onto the master, the
 * existence checks that follow, balance totals, packed and summary layouts, and folio-side checks
 * on billing accounts, invoiced dates, activity links, notes and recently opened folios. Each test
 * inserts transactions or related rows directly, calls endpoints through Get or Post, and asserts
 * on the JSON. In GroupIsChargedOnceLaidOutAndBalanced, the balances and layouts read later depend
 * on the four accommodation lines the first charge call writes, plus a deposit and a discount
 * added by hand. The group helper fixes terminal, group and user for every charge call.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebFrontDeskLookups.Data;

namespace Lordalia.Tests.WebFrontDeskLookups
{
    /// <summary>The reservation folio: group charging, its lines laid out, balances and the checks on them (WEBController.FrontDeskLookups).</summary>
    [Collection("Program")]
    public class FolioTests
    {
        public FolioTests()
        {
            Seed();
        }

        /// <summary>
        /// Builds the ChargeGroupReservations query for the seeded group, always from terminal FD1
        /// and the clerk. Only pAllocateMaster and pOriginalDateArrival vary per call.
        /// </summary>
        static string group(bool pAllocateMaster, string pOriginalArrival)
        {
            return "pActiveTerminalID=FD1&pGroupID=" + kGroup + "&pAllocateMaster=" + pAllocateMaster + "&pActiveUserID=" + kClerk + "&pOriginalDateArrival=" + pOriginalArrival;
        }

        [Fact]
        public void GroupIsChargedOnceLaidOutAndBalanced()
        {
            // Before charging, the master has no accommodation charge.
            Assert.False((bool)Get("AccommodationChargeExist", "pReservationID=" + kGroup));
            // master: 2 adults and a child a person (950); member: 1 adult (400), both on the master's folio
            JToken lCharged = Get("ChargeGroupReservations", group(true, "2033-03-10"));
            // There are two lines per guest: 950 twice for the master and 400 twice for the
            // member. All of them are booked on the master's ReservationID, and the last one keeps
            // the member in OriginalReservationID.
            Assert.Equal(new[] { 950m, 950m, 400m, 400m }, lCharged.Select(T => (decimal)T["Amount"]));
            Assert.All(lCharged, T => Assert.Equal(kGroup, (int)T["ReservationID"]));
            Assert.Equal(kMember, (int)lCharged.Last()["OriginalReservationID"]);
            // A second call with the same arguments writes nothing more, so nights already charged
            // are not charged again.
            Assert.Empty(Get("ChargeGroupReservations", group(true, "2033-03-10")));
            Assert.True((bool)Get("AccommodationChargeExist", "pReservationID=" + kGroup));
            // The member has no charge under its own ID because its lines sit on the master.
            // AccommodationChargeExist2 with pUseOriginal=true finds them through the original ID,
            // on the 11th but not on the 12th.
            Assert.False((bool)Get("AccommodationChargeExist", "pReservationID=" + kMember));
            Assert.True((bool)Get("AccommodationChargeExist2", "pReservationID=" + kMember + "&pEffectiveDate=2033-03-11&pUseOriginal=true"));
            Assert.False((bool)Get("AccommodationChargeExist2", "pReservationID=" + kMember + "&pEffectiveDate=2033-03-12&pUseOriginal=true"));
            // Asked for the master with pUseOriginal=false and Tom as contact, no charge is found.
            Assert.False((bool)Get("AccommodationChargeExist3", "pReservationID=" + kGroup + "&pEffectiveDate=2033-03-11&pUseOriginal=false&pContactID=" + kTom));
            // Room 12 has a transaction on the 11th on the master's folio, but the same ID looked
            // up as a quote finds none.
            Assert.True((bool)Get("TransactionExist", "pProductID=" + kRoom12 + "&pQuoteResID=" + kGroup + "&pEffectiveDate=2033-03-11&pIsQuote=false"));
            Assert.False((bool)Get("TransactionExist", "pProductID=" + kRoom12 + "&pQuoteResID=" + kGroup + "&pEffectiveDate=2033-03-11&pIsQuote=true"));

            // A 1500 deposit and a 100 discount go in as negative amounts.
            Db.Execute("INSERT INTO SdTransactions (ReservationID, PaymentTypeID, Amount, Quantity, DateEffective, DateCreated, Comments) VALUES (" + kGroup + ", 1, -1500, 1, '2033-03-10', GETDATE(), 'Deposit')");
            Db.Execute("INSERT INTO SdTransactions (ReservationID, ExpenseTypeID, Amount, Quantity, DateEffective, DateCreated, Comments) VALUES (" + kGroup + ", 5, -100, 1, '2033-03-10', GETDATE(), 'Discount')");
            JToken lBalances = Get("CalculateReservationBalances", "pReservationID=" + kGroup);
            // Accommodation totals 950 × 2 + 400 × 2 = 2700. The discount lowers the amount due to
            // 2600, and the 1500 deposit taken off that leaves 1100 outstanding.
            Assert.Equal(2700m, (decimal)lBalances["TotalBeforeDeductions"]);
            Assert.Equal(2600m, (decimal)lBalances["TotalBalanceDue"]);
            Assert.Equal(1100m, (decimal)lBalances["OutstandingBalance"]);
            // Six lines in all: the four accommodation charges plus the deposit and the discount.
            Assert.Equal(6, Post("GetReservationGroupTransactions", "pReservationID=" + kGroup + "&pIsGroup=true", new JObject()).Count());

            JToken lPacked = Get("GetPackedTransactions", "pReservationID=" + kGroup);
            // Packing merges equal lines: the master's two 950 nights become one 1900 line of
            // quantity 2, and the member's two become 800. The deposit and discount pass through
            // unchanged.
            Assert.Equal(new[] { 1900m, 800m, -1500m, -100m }, lPacked.Select(L => (decimal)L["mAmount"]));
            Assert.Equal(2m, (decimal)lPacked.First()["mQuantity"]);
            // The invoice summary groups all four accommodation lines under the room type's name
            // and lists the discount; the deposit is not among its descriptions.
            JToken lSummary = Post("GetTransactionLayout", "pTranView=Summary&pReservationID=" + kGroup + "&pQuoteID=-1&pDocType=Invoice&pDoSort=true", new JObject());
            Assert.Equal(new[] { "W16 Deluxe", "Discount" }, lSummary.Select(L => (string)L["mDescription"]));
            Assert.Equal(4, lSummary.First()["mTransactionIDs"].Count());
        }

        [Fact]
        public void MovedArrivalTakesOffTheNightsBefore()
        {
            // Reservation 800005 arrives on the 20th but holds a 1000 night dated the 19th, the
            // state of an arrival moved one day later.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, IsActive, RateNameID) VALUES (800005, 1, " + kDay21 + ", " + kTom + ", 2, '2033-04-20', '2033-04-22', 1, 1, " + kRack + ")");
            Db.Execute("INSERT INTO SdTransactions (ReservationID, ProductID, Amount, UnitPrice, Quantity, DateEffective, DateCreated) VALUES (800005, " + kDay21 + ", 1000, 1000, 1, '2033-04-19', GETDATE())");
            // Pointing Group_ReservationID at itself lets ChargeGroupReservations treat the lone
            // reservation as a group of one.
            Db.Execute("UPDATE SdReservations SET Group_ReservationID = 800005 WHERE ReservationID = 800005");
            Assert.Empty(Get("ChargeGroupReservations", "pActiveTerminalID=FD1&pGroupID=800005&pAllocateMaster=false&pActiveUserID=" + kClerk + "&pOriginalDateArrival=2033-04-19"));   // the rate has no prices in April
            // The balance nets to 0, and two rows carry a cancellation link, so the 19th's night
            // is cancelled through linked rows rather than left on the folio.
            Assert.Equal(0m, (decimal)Get("CalculateReservationBalances", "pReservationID=800005")["OutstandingBalance"]);
            Assert.Equal(2, (int)Scalar("SELECT COUNT(*) FROM SdTransactions WHERE ReservationID = 800005 AND Cancel_TransactionID IS NOT NULL"));
        }

        [Fact]
        public void FolioChecksAndLinks()
        {
            // With a company linked as bill account, the list gives the guest first and the
            // company second.
            Db.Execute("INSERT INTO SxReservationBillAccounts (ReservationBillAccountID, ReservationID, AccountID) VALUES (800001, " + kStay + ", " + kCompany + ")");
            Assert.Equal(new[] { "Jane Wsixteen", "W16 Globex" }, Get("GetBillingAccounts", "pReservationID=" + kStay).Select(B => (string)B["Name"]));
            // This night carries a Pastel_ExportID. After that, the stay is reported as having
            // exported transactions while the member is not.
            Db.Execute("INSERT INTO SdTransactions (ReservationID, ProductID, Amount, UnitPrice, Quantity, DateEffective, DateCreated, Pastel_ExportID, Comments) VALUES (" + kStay + ", " + kRoom11 + ", 1000, 1000, 1, '2033-03-10', GETDATE(), 800001, 'W16 night')");
            int lNight = (int)Scalar("SELECT TransactionID FROM SdTransactions WHERE ReservationID = " + kStay + " AND Comments = 'W16 night'");
            Assert.True((bool)Get("ReservationHasExportedTransactions", "pReservationID=" + kStay));
            Assert.False((bool)Get("ReservationHasExportedTransactions", "pReservationID=" + kMember));

            // an invoiced night may not drop out of the stay
            string lDates = "pReservationID=" + kStay + "&pOldArrivalDate=2033-03-10&pOldDepartDate=2033-03-13&pNewArrivalDate=";
            // Before any invoice, a later arrival is allowed. Once the night of the 10th is on an
            // invoice, moving arrival to the 11th is flagged, while keeping the 10th and extending
            // departure is not.
            Assert.False((bool)Get("CheckInvoiceDates1", lDates + "2033-03-11&pNewDepartureDate=2033-03-13"));
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (800001, " + lNight + ", 1000, 0)");
            Assert.True((bool)Get("CheckInvoiceDates1", lDates + "2033-03-11&pNewDepartureDate=2033-03-13"));
            Assert.False((bool)Get("CheckInvoiceDates1", lDates + "2033-03-10&pNewDepartureDate=2033-03-15"));

            // The booking row links the night. The first unlink succeeds, a second finds nothing
            // left and returns false, and the booking row stays with a null TransactionID.
            Db.Execute("INSERT INTO SdActivitarBookings (BookingToken, ReservationID, TransactionID, ActivityName) VALUES ('W16-ACT', " + kStay + ", " + lNight + ", 'Massage')");
            Assert.True((bool)Get("UnlinkActivitarTransaction", "pTransactionID=" + lNight + "&pActiveUserID=" + kClerk));
            Assert.False((bool)Get("UnlinkActivitarTransaction", "pTransactionID=" + lNight + "&pActiveUserID=" + kClerk));
            Assert.Equal(DBNull.Value, Scalar("SELECT TransactionID FROM SdActivitarBookings WHERE BookingToken = 'W16-ACT'"));

            Assert.False((bool)Get("GroupMemberHasCheckedOut", "pGroupResID=" + kGroup));
            // Status 4 on the member makes the group report a checked-out member. The status is
            // put back before the assertion, so a failure does not leave it changed for other
            // tests.
            Db.Execute("UPDATE SdReservations SET ReservationStatusID = 4 WHERE ReservationID = " + kMember);
            bool lCheckedOut = (bool)Get("GroupMemberHasCheckedOut", "pGroupResID=" + kGroup);
            Db.Execute("UPDATE SdReservations SET ReservationStatusID = 2 WHERE ReservationID = " + kMember);
            Assert.True(lCheckedOut);
        }

        [Fact]
        public void NotesAndRecentFolios()
        {
            // Four notes on the stay: the clerk's past reminder, future reminder and completed
            // note, plus the night clerk's open daily reminder.
            Db.Execute("INSERT INTO SdNotes (NoteEntity, EntityID, UserID, Note, IsComplete, ReminderDate, IsDailyReminder) VALUES (1, " + kStay + ", " + kClerk + ", 'Late arrival', 0, '2020-01-01', 0), " +
                       "(1, " + kStay + ", " + kClerk + ", 'Flowers', 0, '2099-01-01', 0), (1, " + kStay + ", " + kNightClerk + ", 'Wake-up', 0, NULL, 1), (1, " + kStay + ", " + kClerk + ", 'Done', 1, '2020-01-01', 0)");
            string lNotes = "&pNoteEntityEnum=Reservation&pNoteEntityID=" + kStay;
            // Without reminders, the count is 3: the open notes on the stay from both users. With
            // reminders, only a user's due notes count: the clerk's past-dated one, and the night
            // clerk's daily one only when pDailyReminder is true.
            Assert.Equal(3, (int)Get("CountNotes", "pUserID=" + kClerk + "&pReminded=false&pDailyReminder=false" + lNotes));
            Assert.Equal(1, (int)Get("CountNotes", "pUserID=" + kClerk + "&pReminded=true&pDailyReminder=true" + lNotes));
            Assert.Equal(0, (int)Get("CountNotes", "pUserID=" + kNightClerk + "&pReminded=true&pDailyReminder=false" + lNotes));
            Assert.Equal(1, (int)Get("CountNotes", "pUserID=" + kNightClerk + "&pReminded=true&pDailyReminder=true" + lNotes));

            // The stay is opened at 9:00 and 11:00, and the group at 10:00.
            Db.Execute("INSERT INTO SdUserRecentFolios (UserID, ReservationID, DateOpened) VALUES (" + kClerk + ", " + kStay + ", '2033-03-10 09:00'), (" + kClerk + ", " + kGroup + ", '2033-03-10 10:00'), " +
                       "(" + kClerk + ", " + kStay + ", '2033-03-10 11:00')");
            JToken lFolios = Get("GetRecentFolios", "pUserID=" + kClerk);
            // Each reservation is listed once, the most recently opened first, with room 11 as the
            // stay's room name. A user with no history gets an empty list.
            Assert.Equal(new[] { kStay, kGroup }, lFolios.Select(F => (int)F["ReservationID"]));
            Assert.Equal("W16 Room 11", (string)lFolios.First()["RoomName"]);
            Assert.Empty(Get("GetRecentFolios", "pUserID=" + kNightClerk));
        }
    }
}
