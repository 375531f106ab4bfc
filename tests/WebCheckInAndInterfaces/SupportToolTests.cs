using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebCheckInAndInterfaces
{
    /// <summary>WEBController.CheckInAndInterfaces's support tools: reversing the last closes, invoicing the history, checking commissions, clearing history, stock history and deleted products.</summary>
    [Collection("Program")]
    public class SupportToolTests : IDisposable
    {
        public void Dispose()
        {
            Data.Tidy();
        }

        static object column(string pColumn, int pTransactionID)
        {
            return Data.Scalar("SELECT " + pColumn + " FROM SdTransactions WHERE TransactionID = " + pTransactionID);
        }

        [Fact]
        public void TheLastDayEndMonthEndItsGLFileAndStockCloseAreReversed()
        {
            Data.Basics();
            int lLine = Data.Line(1000401, -1, -1, 50, new DateTime(1904, 3, 5));
            int lReconID = 1 + Convert.ToInt32(Data.Scalar("SELECT COALESCE(MAX(SalesReconID), 0) FROM SdSalesRecon"));
            Post("UpdateDayEndID", "pReconID=" + lReconID + "&pIncludeAccomm=true&pReconDate=1904-03-05T00:00:00&pCreatedUserID=" + Data.kUser + "&pDoClosingStock=false&pActiveUserID=" + Data.kUser,
                 new { DoClosingStock = false });
            Assert.Equal(lReconID, Convert.ToInt32(column("SalesReconID", lLine)));
            Assert.Equal(lReconID, (int)Get("ReverseLastDayEnd"));
            Assert.Equal(DBNull.Value, column("SalesReconID", lLine));

            Assert.True((bool)Get("doMonthEnd", "pMonthEndID=0&pMonthEndDate=1904-03-15&pDetailedRadioButton=false&pMonthEndFilter=All&pAccountSummaryButton=false&pActiveUserID=" + Data.kUser));
            int lMonthEndID = Convert.ToInt32(column("MonthEndID", lLine));
            Db.Execute("UPDATE SdlMonthEnds SET GLDateCreated = '1904-04-02' WHERE MonthEndID = " + lMonthEndID);
            Assert.Equal(lMonthEndID, (int)Get("ReverseLastGLRecon"));
            Assert.Equal(DBNull.Value, Data.Scalar("SELECT GLDateCreated FROM SdlMonthEnds WHERE MonthEndID = " + lMonthEndID));
            Assert.Equal(lMonthEndID, (int)Get("ReverseLastMonthEnd"));
            Assert.Equal(DBNull.Value, column("MonthEndID", lLine));

            Assert.True((bool)Post("CloseStock", "pActiveUserID=" + Data.kUser, null));
            int lCloseID = Convert.ToInt32(Data.Scalar("SELECT MAX(ClosingStockListID) FROM SdClosingStockList"));
            Assert.Equal(lCloseID, (int)Get("ReverseLastStockClose"));
            Assert.Equal(0, Convert.ToInt32(Data.Scalar("SELECT COUNT(*) FROM SdClosingStockList WHERE ClosingStockListID = " + lCloseID)));
        }

        [Fact]
        public void TheHistoryAndTheCancellationFeesAreInvoicedEachAccountOnItsOwn()
        {
            Data.Reservation(1000411, 4, Data.kRoom, new DateTime(1904, 5, 1), new DateTime(1904, 5, 3));
            int lGuestLine = Data.Line(1000411, 1000411, -1, 115, new DateTime(1904, 5, 1));
            int lAccountLine = Data.Line(1000412, 1000411, Data.kAccount, 230, new DateTime(1904, 5, 2));
            Data.Reservation(1000413, 5, Data.kRoom2, new DateTime(1904, 5, 10), new DateTime(1904, 5, 12), "CancelDate='1904-05-02'");
            int lFeeLine = Data.Line(1000413, 1000413, -1, 50, new DateTime(1904, 5, 2));
            string lDay = "pInvDate=1904-05-05&pActiveUserID=" + Data.kUser;
            Assert.True((bool)Post("InvoiceAllHistoryTransactions", lDay, null)["Result"]);
            object[][] lInvoices = Db.Rows("SELECT X.TransactionID, I.AccountID, I.IssueDate FROM SxInvoiceTransaction X INNER JOIN SdInvoices I ON I.InvoiceID = X.InvoiceID WHERE X.TransactionID IN (" + lGuestLine + ", " + lAccountLine + ", " + lFeeLine + ") ORDER BY X.TransactionID").ToArray();
            Assert.Equal(lGuestLine + "::1904-05-05," + lAccountLine + ":" + Data.kAccount + ":1904-05-05", String.Join(",", lInvoices.Select(R => R[0] + ":" + R[1] + ":" + Convert.ToDateTime(R[2]).ToString("yyyy-MM-dd"))));
            Assert.True((bool)Get("InvoiceAllHistoryCancellationFees", lDay));
            Assert.Equal(1, Convert.ToInt32(Data.Scalar("SELECT COUNT(*) FROM SxInvoiceTransaction WHERE TransactionID = " + lFeeLine)));

            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountNumber, IsActive, HasCreditLimit, CreditLimit) VALUES (1000414, 'W10 Tight', 'W10T', 1, 1, 10)");
            Data.Line(1000415, 1000411, 1000414, 500, new DateTime(1904, 5, 2));
            JToken lRefused = Post("InvoiceAllHistoryTransactions", lDay, null);
            Assert.False((bool)lRefused["Result"]);
            Assert.Contains("1000411 (The account's credit limit is exceeded)", (string)lRefused["MessageText"]);
        }

        [Fact]
        public void CommissionsAreCheckedAndOldHistoryStockHistoryAndUnusedDeletedProductsCleared()
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountNumber, IsActive) VALUES (1000421, 'W10 Agent', 'W10AG', 1)");
            Db.Execute("INSERT INTO SxAccountRates (AccountID, RateNameID, CommPerc) VALUES (1000421, " + Data.kRate + ", 10)");
            Data.Reservation(1000422, 4, Data.kRoom, new DateTime(1904, 6, 1), new DateTime(1904, 6, 3), "Agent_AccountID=1000421");
            Data.Line(1000422, 1000422, -1, 200, new DateTime(1904, 6, 1), "RateNameID=" + Data.kRate);
            Assert.True((bool)Get("VerifyCommisions", "pStartDate=1904-06-01&pEndDate=1904-06-30&pActiveUser=" + Data.kUser));
            Assert.Equal(-20m, Convert.ToDecimal(Data.Scalar("SELECT SUM(Amount) FROM SdTransactions WHERE ReservationID = 1000422 AND ExpenseTypeID = 6 AND Cancel_TransactionID IS NULL")));

            Data.Reservation(1000423, 4, Data.kRoom, new DateTime(1904, 7, 1), new DateTime(1904, 7, 2));
            int lOldLine = Data.Line(1000423, 1000423, -1, 80, new DateTime(1904, 7, 1), "MonthEndID=1000424");
            Data.Reservation(1000425, 4, Data.kRoom2, new DateTime(1904, 7, 1), new DateTime(1904, 7, 2));
            Data.Line(1000425, 1000425, -1, 80, new DateTime(1904, 7, 1));
            Db.Execute("INSERT INTO SdlIssuedStock (IssuedStockID, ProductID, Quantity, DateIssued) VALUES (1000426, " + Data.kBeer + ", 2, '1904-07-01')");
            string lUser = "&pActiveUserID=" + Data.kUser;
            Assert.False((bool)Get("ClearHistory", "pHistoryDate=" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + lUser));
            Assert.True((bool)Get("ClearHistory", "pHistoryDate=1904-08-01" + lUser));
            Assert.Equal("0/1", Data.Scalar("SELECT COUNT(*) FROM SdReservations WHERE ReservationID = 1000423") + "/" + Data.Scalar("SELECT COUNT(*) FROM SdReservations WHERE ReservationID = 1000425"));
            Assert.Equal(0, Convert.ToInt32(Data.Scalar("SELECT COUNT(*) FROM SdTransactions WHERE TransactionID = " + lOldLine)));
            Assert.True((bool)Get("ClearStockHistory", "pHistoryDate=1904-08-01" + lUser));
            Assert.Equal(0, Convert.ToInt32(Data.Scalar("SELECT COUNT(*) FROM SdlIssuedStock WHERE IssuedStockID = 1000426")));

            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, ProductTypeID, IsActive) VALUES (1000427, 'W10 Gone', " + Data.kBar + ", 0), (1000428, 'W10 Sold once', " + Data.kBar + ", 0), (1000429, 'W10 Current', " + Data.kBar + ", 1)");
            Data.Line(1000428, -1, -1, 10, new DateTime(1904, 7, 1), "", 1000428);
            Get("ClearProducts");
            Assert.Equal("1000428,1000429", String.Join(",", Db.Rows("SELECT ProductID FROM SdlProducts WHERE ProductID BETWEEN 1000427 AND 1000429 ORDER BY ProductID").Select(R => R[0])));
        }
    }
}
