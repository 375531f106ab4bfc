/*
 * Drives the maintenance actions of the web controller through the same Get and Post helpers a
 * client would use, with the JSON answers checked field by field. Each test first calls Seed and
 * then builds its own rows with direct SQL or with Line, whose returned value the tests use as a
 * TransactionID. Several tests change shared rows, such as a restored ID, stock balances or month
 * ends, and put them back afterwards, in a finally block where a failed assertion must not leave
 * them changed. The Program collection makes xUnit run these tests one after another, so the
 * restores keep later tests working on the seeded state.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMaintenanceAndSettings.Data;

namespace Lordalia.Tests.WebMaintenanceAndSettings
{
    /// <summary>WEBController.MaintenanceAndSettings's maintenance tools: the support agreement, refunds, restoring, repairs, the automatic cancellation, the accounting close.</summary>
    [Collection("Program")]
    public class MaintenanceTests
    {
        /// <summary>
        /// The licence server's refusal comes back as a structured answer, not a thrown error:
        /// Result is false and MessageText carries the reason.
        /// </summary>
        [Fact]
        public void TheSupportAgreementIsRefusedByTheLicenceServer()
        {
            Seed();
            JToken lAnswer = Get("CheckSupportAgreement");
            Assert.False((bool)lAnswer["Result"]);
            Assert.Contains("refused", (string)lAnswer["MessageText"]);
        }

        [Fact]
        public void ACreditIsRefundedOnlyByARefundTypeAndThenCountsAsProcessed()
        {
            // Expected balance: a 300 charge plus a 500 payment gives 300 - 500 = -200. This is a
            // credit, so the stay is listed as an unprocessed refund and CheckRefund is still
            // false.
            Seed();
            Line(kRefundRes, kRoom2, 300);
            Line(kRefundRes, 0, -500);
            string lRes = "pResID=" + kRefundRes;
            Assert.Equal(-200m, (decimal)Get("GetRefundReservationBalance", lRes));
            Assert.Contains(Get("GetRefundReservations", "pShowProcessed=false"), R => (int)R["ReservationID"] == kRefundRes);
            Assert.False((bool)Get("CheckRefund", lRes));

            // The refund type ID is added last, so one query string can be reused with a parking
            // type, an unknown stay and the proper refund type.
            string lRefund = lRes + "&pAccountID=0&pContactID=0&pAmount=200&pActiveUserID=" + kClerk + "&pTerminalID=W19&pConfID=0&pRefundTypeID=";
            // Only a refund type may create a refund. The parking type and the unknown stay are
            // both refused, so at this point the balance is still -200.
            Assert.False((bool)Get("CreateRefund", lRefund + kParking));
            Assert.False((bool)Get("CreateRefund", lRefund.Replace(lRes, "pResID=1199999") + kRefundType));
            Assert.True((bool)Get("CreateRefund", lRefund + kRefundType));

            // The 200 refund brings the balance to -200 + 200 = 0. The stay then moves to the
            // processed list and has exactly one refund transaction, whose type text begins with
            // the terminal name.
            Assert.True((bool)Get("CheckRefund", lRes));
            JToken lLine = Assert.Single(Get("GetRefundTransactions", lRes));
            Assert.Equal("W19 Refund", (string)lLine["RefundType"]);
            Assert.Equal(0m, (decimal)Get("GetRefundReservationBalance", lRes));
            Assert.Contains(Get("GetRefundReservations", "pShowProcessed=true"), R => (int)R["ReservationID"] == kRefundRes);

            // A payment-gateway refund ID can be attached to an existing refund transaction, but a
            // transaction ID that matches no row is refused.
            Assert.True((bool)Get("SetBPayRefundIDOnTrans", "pBPayTranID=25501&pTranID=" + (int)lLine["TransactionID"]));
            Assert.Equal(25501, (int)Assert.Single(Get("GetRefundTransactions", lRes))["BPayRefundID"]);
            Assert.False((bool)Get("SetBPayRefundIDOnTrans", "pBPayTranID=25501&pTranID=-5"));

            // A 75 cancellation fee is charged on top of the settled balance of 0, so the refund
            // balance becomes 0 + 75 = 75.
            Assert.True((bool)Get("CreateCancellationFee", lRes + "&pAccountID=0&pAmount=75&pActiveUserID=" + kClerk + "&pTerminalID=W19&pConfID=0"));
            Assert.Equal(75m, (decimal)Get("GetRefundReservationBalance", lRes));
        }

        [Fact]
        public void ACancelledStayLeavesTheListOnceRestored()
        {
            Seed();
            // Single fails if the cancelled stay appears twice or not at all, so it also checks
            // that the list has no duplicates.
            JToken lCancelled = Get("GetCancelledReservationStruct", "pFutureChecked=true").Single(R => (int)R["ReservationID"] == kCancelled);
            Assert.Equal("W19 plans changed", (string)lCancelled["CancelReason"]);
            // Linking the cancelled stay to a restored stay takes it off the cancelled list, even
            // when future stays are left out of that list.
            Assert.True((bool)Get("UpdateRestoredID", "pResID=" + kCancelled + "&pRestoredID=" + kArriving));
            Assert.DoesNotContain(Get("GetCancelledReservationStruct", "pFutureChecked=false"), R => (int)R["ReservationID"] == kCancelled);
            // Clears the restored link again so other tests see the stay as cancelled. It is not
            // in a finally block, so a failed assertion above leaves the link in place.
            Db.Execute("UPDATE SdReservations SET RestoredID = NULL WHERE ReservationID = " + kCancelled);
        }

        [Fact]
        public void TransactionsAndRatesAreRepaired()
        {
            Seed();
            // Builds a charge and its reversal. Only the reversal is pointed at the charge, and
            // the charge loses its effective date, so there is at least one transaction to count
            // and repair.
            int lLine = Line(kCancelled, kRoom1, 10), lReversal = Line(kCancelled, kRoom1, -10);
            Db.Execute("UPDATE SdTransactions SET Cancel_TransactionID = " + lLine + " WHERE TransactionID = " + lReversal);
            Db.Execute("UPDATE SdTransactions SET DateEffective = NULL WHERE TransactionID = " + lLine);
            Assert.True((int)Get("CountTransactionsToFix") >= 1);
            Assert.True((bool)Get("FixTransactions", "pActiveUserID=" + kClerk));
            // After the repair the charge points back at its reversal, which makes the link
            // two-way, and it has an effective date again.
            object[] lFixed = Db.Rows("SELECT Cancel_TransactionID, DateEffective FROM SdTransactions WHERE TransactionID = " + lLine)[0];
            Assert.Equal(lReversal, Convert.ToInt32(lFixed[0]));
            Assert.NotEqual(DBNull.Value, lFixed[1]);

            // A rate row with the wrong product type for its product and a time of day on its
            // date. CheckRates is expected to set the type to kRooms and cut the date to midnight.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (1100001, " + kRoom1 + ", " + kEmptyType + ", 0, '2041-03-10 13:45', 900)");
            Get("CheckRates");
            object[] lRate = Db.Rows("SELECT ProductTypeID, RateDate FROM SdRateValues WHERE RateNameID = 1100001")[0];
            Assert.Equal(kRooms, Convert.ToInt32(lRate[0]));
            Assert.Equal(new DateTime(2041, 3, 10), Convert.ToDateTime(lRate[1]));
        }

        [Fact]
        public void TheAutomaticCancellationTakesOldStaysOfItsStatusAndLeavesThoseTakenOffIt()
        {
            Seed();
            // Both stays were created long before the cut-off. 100000 hours is about 4167 days,
            // roughly 11.4 years after their creation date, so on any run after that point both
            // stays are old enough to be cancelled automatically.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, DateCreated) VALUES " +
                       "(1100006, 1, " + kRoom1 + ", " + kSam + ", 25500, '2041-06-01', '2041-06-02', 1, '2010-01-01'), (1100007, 1, " + kRoom2 + ", " + kSam + ", 25500, '2041-06-01', '2041-06-02', 1, '2010-01-01')");
            Assert.True((bool)Post("SaveAutoCancelReservationsData", "", new JObject() { { "ReservationStatusID", 25500 }, { "HoursAfterCreated", 100000 }, { "CancelReason", "W19 unpaid" }, { "IsActive", true } }));
            // The second stay is taken off automatic cancellation before the job runs, while an
            // unknown stay ID is refused.
            Assert.True((bool)Get("CancelAutoCancelDate", "pResID=1100007&pIsAutoCancel=false"));
            Assert.False((bool)Get("CancelAutoCancelDate", "pResID=1199999&pIsAutoCancel=false"));
            Assert.True((bool)Get("AutoCancelReservation"));
            // The rule is deleted before the assertions, so a failing check does not leave it to
            // act on later tests.
            Db.Execute("DELETE FROM SdAutoCancelReservations WHERE ReservationStatusID = 25500");
            // The stay that was still under the rule has left the status the rule covers (it is
            // now 5), while the stay taken off the rule keeps that status.
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT ReservationStatusID FROM SdReservations WHERE ReservationID = 1100006")));
            Assert.Equal(25500, Convert.ToInt32(Scalar("SELECT ReservationStatusID FROM SdReservations WHERE ReservationID = 1100007")));
        }

        [Fact]
        public void TheLastCloseIsReversedAndItsExportDateRead()
        {
            Seed();
            // An export that already has an export date, and a transaction tied to it, make up the
            // last accounting close.
            Db.Execute("INSERT INTO SdAccountingExports (ExportID, CloseDate, DateExported, DateCreated) VALUES (1100001, '2041-01-31', '2041-02-01', GETDATE())");
            int lLine = Line(kCancelled, kRoom1, 20);
            Db.Execute("UPDATE SdTransactions SET Pastel_ExportID = 1100001 WHERE TransactionID = " + lLine);
            Assert.True((bool)Get("LastCloseHasExportDate"));
            // Reversing the close returns its export ID, frees its transactions by setting their
            // export ID to NULL, and deletes the export row.
            Assert.Equal(1100001, (int)Post("ReverseLastAccountingClose", "", null));
            Assert.Equal(DBNull.Value, Scalar("SELECT Pastel_ExportID FROM SdTransactions WHERE TransactionID = " + lLine));
            Assert.Empty(Db.Rows("SELECT ExportID FROM SdAccountingExports WHERE ExportID = 1100001"));
        }

        [Fact]
        public void StockAndMonthEndBalancesAreClearedAndWorkedOutAgain()
        {
            Seed();
            // Snapshots the nonzero stock balances and every month end before ClearStock and
            // ClearMBO wipe them, so the finally block can write them back.
            var lStock = Db.Rows("SELECT GoodsOnHandID, BalanceAvail FROM SdlGoodsOnHand WHERE BalanceAvail <> 0");
            var lMonths = Db.Rows("SELECT MonthEndID, OpenBalance, ClosingBalance FROM SdlMonthEnds");
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail) VALUES (" + kRoom1 + ", NULL, 7)");
            Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance, ClosingBalance) VALUES (1100001, '2041-01-31', 100, 999)");
            int lLine = Line(kCancelled, kRoom1, 40);
            Db.Execute("UPDATE SdTransactions SET MonthEndID = 1100001 WHERE TransactionID = " + lLine);
            try
            {
                Assert.True((bool)Get("ClearStock"));
                Assert.Equal(0m, Convert.ToDecimal(Scalar("SELECT BalanceAvail FROM SdlGoodsOnHand WHERE ProductID = " + kRoom1)));
                Assert.True((bool)Get("ClearMBO"));
                Assert.Equal(DBNull.Value, Scalar("SELECT ClosingBalance FROM SdlMonthEnds WHERE MonthEndID = 1100001"));
                Assert.True((bool)Get("RecalcAccountingBalances"));
                // Recalculation must give closing = opening + the 40 transaction on that month
                // end. For example, with an opening balance still at 100, the closing balance
                // becomes 140 instead of the 999 inserted. The opening balance is read after the
                // recalculation because that step may change it too.
                Assert.Equal(Convert.ToDecimal(Scalar("SELECT OpenBalance FROM SdlMonthEnds WHERE MonthEndID = 1100001")) + 40m, Convert.ToDecimal(Scalar("SELECT ClosingBalance FROM SdlMonthEnds WHERE MonthEndID = 1100001")));
            }
            finally
            {
                Db.Execute("DELETE FROM SdlGoodsOnHand WHERE ProductID = " + kRoom1);
                Db.Execute("DELETE FROM SdlMonthEnds WHERE MonthEndID = 1100001");
                Db.Execute("UPDATE SdTransactions SET MonthEndID = NULL WHERE TransactionID = " + lLine);
                // Decimals are written with the invariant culture so the SQL literal always uses a
                // dot as its decimal separator. A month end with no closing balance gets NULL
                // again, not zero.
                lStock.ForEach(R => Db.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail = " + Convert.ToDecimal(R[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + " WHERE GoodsOnHandID = " + R[0]));
                lMonths.ForEach(R => Db.Execute("UPDATE SdlMonthEnds SET OpenBalance = " + Convert.ToDecimal(R[1]).ToString(System.Globalization.CultureInfo.InvariantCulture) + ", ClosingBalance = " +
                                                (R[2] == DBNull.Value ? "NULL" : Convert.ToDecimal(R[2]).ToString(System.Globalization.CultureInfo.InvariantCulture)) + " WHERE MonthEndID = " + R[0]));
            }
        }
    }
}
