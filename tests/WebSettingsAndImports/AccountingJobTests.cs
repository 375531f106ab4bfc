/*
 * Calls the accounting endpoints through Post and checks what they change with Db and Scalar,
 * against rows the constructor's Seed call lays down before each test. The close-and-post test
 * reads a summary and its sub-items for one GL code, posts the month, and then posts it again. The
 * commission test pays one commission, writes another off and repeats the payment. The deposit
 * test lists a debtor's deposits, then flags one as verified and checks that it leaves the card
 * verification list.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebSettingsAndImports.Data;

namespace Lordalia.Tests.WebSettingsAndImports
{
    /// <summary>The close-and-post of 1901 (only this file's transactions are that old), agents' commissions, debtors' deposits and card payments to verify.</summary>
    [Collection("Program")]
    public class AccountingJobTests
    {
        public AccountingJobTests()
        {
            Seed();
        }

        [Fact]
        public void TheCloseAndPostSummarisesItsTransactionsAndPostsThemOnce()
        {
            // The report, the sub-items and both posts share this export date of tomorrow, so all
            // four calls work on the same export day.
            string lDates = "pDateExported=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + "&pDisplayRevCentres=false";
            JToken lSummary = Post("GetCloseAndPostAccountingSummaryReport", "pReconID=-1&" + lDates, new { CloseDate = "1901-01-31" });
            JToken lSales = lSummary["Rows"].Single(R => (string)R["GLCode"] == "W3-4000");
            // The sales GL line is 200 excluding tax plus 30 tax, 230 including, which is the 15%
            // rate the sub-item below reports.
            Assert.Equal(new[] { 200m, 30m, 230m }, new[] { (decimal)lSales["ExclTax"], (decimal)lSales["Tax"], (decimal)lSales["InclTax"] });
            JToken lItems = Post("GetCloseAndPostAccountingSummarySubItems", "pReconID=-1&pCloseDate=1901-01-31&pClosingBalance=0&pDebtor=John W3smith&pOpeningBalance=0&pPrevCloseDate=1900-12-31&" + lDates,
                                 new { Kind = "Sales", GLCode = "W3-4000" });
            Assert.Equal("John W3smith:15%:230", String.Join(",", lItems.Select(I => I["Debtor"] + ":" + I["TaxPercentage"] + ":" + ((decimal)I["InclTax"]).ToString("0"))));

            JToken lPosted = Post("PostToSummary", "", new { CloseDate = "1901-01-31", DateExported = DateTime.Today.AddDays(1), ActiveUserID = kDesk });
            Assert.True((bool)lPosted["Result"], (string)lPosted["MessageText"]);
            // Both transactions of the close month must land under one export id: Distinct
            // collapses the values and Assert.Single fails if two ids come back.
            object[] lExports = Db.Rows("SELECT Pastel_ExportID FROM SdTransactions WHERE TransactionID IN (300093, 300094)").Select(R => R[0]).Distinct().ToArray();
            Assert.StartsWith("Close-and-post " + Assert.Single(lExports) + ":", (string)lPosted["MessageText"]);
            // Posting the same close date a second time returns a false Result, so the month is
            // not posted twice.
            Assert.False((bool)Post("PostToSummary", "", new { CloseDate = "1901-01-31", DateExported = DateTime.Today.AddDays(1), ActiveUserID = kDesk })["Result"]);
        }

        [Fact]
        public void CommissionIsPaidOrWrittenOff()
        {
            Assert.True((bool)Post("AutoPayCommissionsList", "pReferenceText=W3 EFT&pIsWriteOff=false&pActiveUserID=" + kDesk, new[] { 300090 }));
            Assert.True((bool)Post("AutoPayCommissionsList", "pReferenceText=W3 bad debt&pIsWriteOff=true&pActiveUserID=" + kDesk, new[] { 300091 }));
            // An empty list of commissions is refused.
            Assert.False((bool)Post("AutoPayCommissionsList", "pReferenceText=none&pIsWriteOff=false&pActiveUserID=" + kDesk, new int[0]));
            object[] lPaid = Db.Rows("SELECT P.Amount, P.PaymentTypeID, P.AccountID FROM SdTransactions C INNER JOIN SdTransactions P ON P.TransactionID = C.CommissionPaid_TransactionID WHERE C.TransactionID = 300090").Single();
            Assert.Equal(new object[] { 120m, 9, kAcme }, lPaid);
            Assert.True(Convert.ToInt32(Scalar("SELECT Cancel_TransactionID FROM SdTransactions WHERE TransactionID = 300091")) > 0);
            // Paying 300090 a second time must not add another payment, so the count of
            // 'Commission paid: %' rows on the account stays at 1.
            Post("AutoPayCommissionsList", "pReferenceText=again&pIsWriteOff=false&pActiveUserID=" + kDesk, new[] { 300090 });
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SdTransactions WHERE Comments LIKE 'Commission paid: %' AND AccountID = " + kAcme)));
        }

        [Fact]
        public void ADebtorsDepositsAndTheCardPaymentsToVerifyAreListed()
        {
            JToken lDeposits = Post("LoadDepositTransactions", "pAccountID=" + kAcme, new { });
            Assert.Equal("300092:-300:Mary W3jones", String.Join(",", lDeposits.Select(D => D["TransactionID"] + ":" + ((decimal)D["Amount"]).ToString("0") + ":" + D["GuestName"])));
            JToken lToVerify = Post("GetWebVerificationTransactions", "", new { DateFrom = DateTime.Today, DateTo = DateTime.Today, PaymentTypeID = 2 });
            // The query asks for payment type 2 over today only, and the deposit must be listed
            // while IsVerified is false.
            Assert.Contains(lToVerify, V => (int)V["TransactionID"] == 300092 && (string)V["CreditCardReference"] == "W3DEP" && !(bool)V["IsVerified"]);
            // Setting the flag directly in the table is enough to drop the payment from the list.
            Db.Execute("UPDATE SdTransactions SET PaymentVerified = 1 WHERE TransactionID = 300092");
            Assert.DoesNotContain(Post("GetWebVerificationTransactions", "", new { DateFrom = DateTime.Today, DateTo = DateTime.Today, PaymentTypeID = 2 }), V => (int)V["TransactionID"] == 300092);
        }
    }
}
