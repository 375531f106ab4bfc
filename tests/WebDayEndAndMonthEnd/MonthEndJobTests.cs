/*
 * Tests the month-end checks and a month-end run through the program's actions. The first test
 * puts in 1989 rows that should block a month-end: a duplicated account number, an unallocated
 * payment and an open tab. It checks each refusal, and that preCheck=true lets the tab pass. The
 * second test runs the month-end for January 1990, checks which transactions were stamped, and
 * sets an opening balance of 1000 so the closing balance becomes 1030. It then reads the summary
 * and the last and current month-end dates.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebDayEndAndMonthEnd
{
    /// <summary>The month-end's checks, the month-end itself and its balances, through the program's actions.</summary>
    [Collection("Program")]
    public class MonthEndJobTests
    {
        [Fact]
        public void MonthEndChecksFindWhatStopsIt()
        {
            // Two active accounts share the number W6DUP so the duplicate check has one to report.
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive) VALUES (600501, 'W6DUP', 'W6 Month Co', 1, 1), (600502, 'W6DUP', 'W6 Other Co', 1, 1)");
            Assert.Contains("W6DUP", Get("GetDuplicateAccNumbers").Select(N => (string)N));
            // A payment with no InvoiceID, dated before the 31 Dec 1989 month-end, counts as
            // unallocated; pAccID is left empty.
            Data.Transaction(600503, -200, new DateTime(1989, 12, 20), "AccountID=600501", "PaymentTypeID=2");
            Assert.True((bool)Get("UnallocatedPaymentsOrExpensesExist", "pMonthEndDate=1989-12-31&pAccID="));
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Closed, DateCreated) VALUES (600504, 'W6 old tab', 0, '1989-12-10')");
            Assert.True((bool)Get("AllowMontEndNotPreCheck", "pCompareMonthDate=1989-12-01"));
            // With preCheck=false the open tab refuses the month-end with "still open"; with
            // preCheck=true the same date passes.
            JToken lRefused = Get("allowMonthEndNotPreCheckLoadData", "pCompareMonthDate=1989-12-15&preCheck=false");
            Assert.False((bool)lRefused["Result"]);
            Assert.Contains("still open", (string)lRefused["MessageText"]);
            Assert.True((bool)Get("allowMonthEndNotPreCheckLoadData", "pCompareMonthDate=1989-12-15&preCheck=true")["Result"]);
            Db.Execute("UPDATE SdPosTabs SET Closed=1 WHERE PosTabID=600504");
            // Once the tab is closed, the refusal names the account of the unallocated payment
            // instead.
            Assert.Contains("W6 Month Co", (string)Get("allowMonthEndNotPreCheckLoadData", "pCompareMonthDate=1989-12-15&preCheck=false")["MessageText"]);
            Db.Execute("DELETE FROM SdTransactions WHERE TransactionID=600503");

            DateTime lNextMonth = DateTime.Today.AddMonths(1);
            // A date a month after today lies in a month that has not ended yet.
            Assert.Contains("has not ended", (string)Get("allowMonthEndPreCheckLoadData", "pCompareMonthDate=" + Data.Query(lNextMonth) + "&preCheck=false")["MessageText"]);
            // The month-end is the last second of the month; 1990 is not a leap year, so February
            // ends on the 28th.
            Assert.Equal(new DateTime(1990, 2, 28, 23, 59, 59), (DateTime)Get("getMonthEndDateTime", "pDate=1990-02-10"));
        }

        [Fact]
        public void MonthEndTakesTheMonthsTransactionsAndKeepsItsBalances()
        {
            Data.User(600511, "Accountant");
            Data.Transaction(600512, 230, new DateTime(1990, 1, 15), "ProductID=" + Data.kCola, "Tax1=30");
            Data.Transaction(600513, -200, new DateTime(1990, 1, 20), "PaymentTypeID=1");
            // Dated 1 Feb 1990, outside January, so the month-end must leave it unstamped.
            Data.Transaction(600514, 99, new DateTime(1990, 2, 1), "ProductID=" + Data.kCola);
            // pMonthEndID=0 with any date in January (here the 15th) creates the month-end, stored
            // at 31 Jan 23:59:59.
            Assert.True((bool)Get("doMonthEnd", "pMonthEndID=0&pMonthEndDate=1990-01-15&pDetailedRadioButton=false&pMonthEndFilter=All&pAccountSummaryButton=false&pActiveUserID=600511"));
            int lMonthEndID = Convert.ToInt32(Data.Scalar("SELECT MonthEndID FROM SdlMonthEnds WHERE MonthEndDate='1990-01-31 23:59:59'"));
            Assert.Equal(new object[] { lMonthEndID, lMonthEndID, DBNull.Value }, Db.Rows("SELECT MonthEndID FROM SdTransactions WHERE TransactionID BETWEEN 600512 AND 600514 ORDER BY TransactionID")
                                                                                        .Select(R => R[0] is DBNull ? R[0] : Convert.ToInt32(R[0])).ToArray());
            // 230 + (-200) = 30, the movement of the two January rows.
            decimal lMovement = Convert.ToDecimal(Data.Scalar("SELECT SUM(Amount) FROM SdTransactions WHERE MonthEndID=" + lMonthEndID));
            JToken lMonthEnd = Get("loadMonthEnds", "pFrom=" + lMonthEndID).Single(M => (int)M["MonthEndID"] == lMonthEndID);
            Assert.Equal(lMovement, (decimal)lMonthEnd["ClosingBalance"] - (decimal)lMonthEnd["OpenBalance"]);
            // An unknown month-end ID returns false.
            Assert.False((bool)Get("doMonthEnd", "pMonthEndID=699999&pMonthEndDate=1990-01-15&pDetailedRadioButton=true&pMonthEndFilter=Payments&pAccountSummaryButton=false&pActiveUserID=600511"));

            // Sets the opening balance to 1000; GenerateBalances then recomputes the closing
            // balance as 1000 + 30 = 1030.
            Assert.True((bool)Get("GenerateBalances1", "pMonthEndID=" + lMonthEndID + "&pBalance=1000&pIsOpenBalance=true"));
            Assert.True((bool)Get("GenerateBalances", "pMonthEndID=" + lMonthEndID));
            Assert.Equal(1000m + lMovement, (decimal)Get("loadMonthEnds", "pFrom=" + lMonthEndID).Single(M => (int)M["MonthEndID"] == lMonthEndID)["ClosingBalance"]);
            JToken lSummary = Get("GetAcountingSummaryData", "pType=MonthEnd&pReconID=" + lMonthEndID);
            // Assert.Subset takes the superset first, so both January rows must be among the
            // summary's lines.
            Assert.Subset(lSummary["Lines"].Select(L => (int)L["TransactionID"]).ToHashSet(), new[] { 600512, 600513 }.ToHashSet());
            Assert.Equal(1000m + lMovement, (decimal)lSummary["Balances"]["ClosingBalance"]);

            // The check is false before GLDateCreated is set and true after it.
            Assert.False((bool)Get("GenerateMonthEndCheck"));
            Db.Execute("UPDATE SdlMonthEnds SET GLDateCreated='1990-02-02' WHERE MonthEndID=" + lMonthEndID);
            Assert.True((bool)Get("AllowMonthEndPreCheck"));
            Assert.Contains("has been done", (string)Get("allowMonthEndPreCheckLoadData", "pCompareMonthDate=1990-01-15&preCheck=false")["MessageText"]);
            DateTime lLast = Convert.ToDateTime(Data.Scalar("SELECT MAX(MonthEndDate) FROM SdlMonthEnds"));
            Assert.Equal(lLast, (DateTime)Get("GetLastMonthEndDate"));
            // One month past the last month-end's month, minus a second. If January 1990 is the
            // latest, 1 Jan plus 2 months minus 1 s gives 28 Feb 1990 23:59:59.
            Assert.Equal(new DateTime(lLast.Year, lLast.Month, 1).AddMonths(2).AddSeconds(-1), (DateTime)Get("getCurrentMonthEndDate"));
            Db.Execute("DELETE FROM SdTransactions WHERE TransactionID=600514");
        }
    }
}
