/*
 * Runs the transaction reports over seeded lines: March and April 2067, the May 2068 deposits and
 * the June 2067 stay. Each figure is checked against the lines that make it. The gratuity test
 * runs a cash-up for user 1500001 between its reports, so the unpaid check must come first; the
 * paid report is then read for today.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Lordalia.Tests.WebRevenueReports.WebRevenueReportsData;

namespace Lordalia.Tests.WebRevenueReports
{
    /// <summary>The transaction reports of WEBController.RevenueReports.cs over HTTP.</summary>
    [Collection("Program")]
    public class TransactionReportTests
    {
        /// <summary>
        /// March 2067 holds a stay, a casual sale, tab lines to the stay and to the firm, a
        /// cancelled sale with its reversal, and a tip.
        /// </summary>
        static readonly string kMarch = Period("2067-03-01", "2067-03-31");

        [Fact]
        public void CasualSalesAndPosPostingsListWhereTheLinesWent()
        {
            List<string[]> lCasual = Sheet("GetCasualSalesReport", kMarch);
            Assert.Equal(new[] { "Hill Beer", "", "Tina Till15", "2", "60" }, Cells(lCasual, "2067-03-10 00:00", 3));
            Assert.Equal(60m, Number(lCasual, "Grand Total", 7));
            List<string[]> lToStays = Sheet("GetPostedToReservationReport", kMarch + "&pUserID=1500001");
            Assert.Equal(new[] { "1500001", "Guest G1500001", "Hill Beer" }, Cells(lToStays, "2067-03-11 00:00", 1).Take(3));
            Assert.Equal(40m, Number(lToStays, "Grand Total", 7));
            List<string[]> lToAccounts = Sheet("GetPostedToAccountsReport", kMarch + "&pUserID=-1");
            Assert.Equal(30m, Number(lToAccounts, "Total Hill Firm", 7));
            Assert.Equal(0m, Number(Sheet("GetCasualSalesReport", Period("2067-02-01", "2067-02-28")), "Grand Total", 7));
        }

        [Fact]
        public void LogReversalsAndTheUsersSelection()
        {
            List<string[]> lLog = Sheet("GetTransactionLogReport", kMarch + "&pAccountID=-1");
            // The cancelled sale and its reversal, 20 and -20, both stay in the log. The log
            // totals 1150 - 500 + 60 + 40 + 30 + 20 - 20 + 15 = 795.
            Assert.Equal(2, lLog.Count(R => R[3] == "Hill Beer" && R[7].EndsWith("20")));
            Assert.Equal(795m, Number(lLog, "Grand Total", 7));
            Assert.Equal(30m, Number(Sheet("GetTransactionLogReport", kMarch + "&pAccountID=1500001"), "Grand Total", 7));

            List<string[]> lReversed = Sheet("GetReversedTransactionsReport", kMarch);
            // The reversed list shows the reversing line, -1 at -20 with its comment, and totals
            // -20.
            Assert.Equal(new[] { "Hill Beer", "Cancelled : wrong", "Tina Till15", "-1", "-20" }, Cells(lReversed, "2067-03-12 00:00", 3));
            Assert.Equal(-20m, Number(lReversed, "Grand Total", 7));

            List<string[]> lPayments = Sheet("GetUsersSelectedReport", kMarch, "{ mPayments: true, mUserID: 1500001 }");
            Assert.Equal(-500m, Number(lPayments, "Grand Total", 7));
            // The user's product lines total 1150 + 60 + 40 + 30 + 20 - 20 = 1280, leaving out the
            // -500 payment and the 15 tip.
            Assert.Equal(1280m, Number(Sheet("GetUsersSelectedReport", kMarch, "{ mProducts: true, mUserID: 1500001 }"), "Grand Total", 7));
        }

        [Fact]
        public void InHouseListsTheStaysLinesAndGratuitiesArePaidAtTheCashUp()
        {
            List<string[]> lInHouse = Sheet("GetInhouseReservationsReport", "pStartDate=2067-03-31");
            // Stay 1500001 shows its 1150 room line and its -500 payment. Stay 1500002 arrives in
            // April and is not listed.
            Assert.Equal(new[] { 1150m, -500m }, new[] { "2067-03-10 00:00", "2067-03-05 00:00" }.Select(D => lInHouse.Where(R => R[0] == D && R[1] == "1500001").Sum(R => Decimal.Parse(R[7]))));
            Assert.DoesNotContain(lInHouse, R => R[1] == "1500002");

            Assert.Equal(15m, Number(Sheet("GenerateGratuityReport", Period("2067-03-01", "2067-03-31") + "&pPaidGratuities=false"), "Total Tina Till15", 7));
            string lToday = DateTime.Today.ToString("yyyy-MM-dd");
            POS.Pos.Get("doCashUpCheck", "pUserID=1500001&ptotalCashOnHand=0&pCashUpID=0");
            List<string[]> lPaid = Sheet("GenerateGratuityReport", Period(lToday, lToday) + "&pPaidGratuities=true");
            Assert.Equal(15m, Number(lPaid, "Total Tina Till15", 7));
            Assert.Null(FinanceReports.Xl.Row(Sheet("GenerateGratuityReport", Period("2067-03-01", "2067-03-31") + "&pPaidGratuities=false"), "Total Tina Till15"));
        }

        [Fact]
        public void DepartmentalSummariesByProductCategoryAndDay()
        {
            string lApril = Period("2067-04-01", "2067-04-30");
            List<string[]> lByProduct = Sheet("GetSummarisedByProductReport", lApril);
            // The beer line carries no tax, while Hill 1's line of 1150 splits into 1000 and a
            // Tax1 of 150.
            Assert.Equal(new[] { "2", "60", "0", "60" }, Cells(lByProduct, "Hill Beer"));
            Assert.Equal(new[] { "1", "1000", "150", "1150" }, Cells(lByProduct, "Hill 1"));
            Assert.Equal(25m, Number(lByProduct, "Hill Old Wine", 4));
            // The -300 deposit is received on 2067-04-02 and applied to stay 1500002, which
            // arrives on 2067-04-10. Both April totals are therefore -300.
            Assert.Equal(-300m, Number(lByProduct, "Total Deposits Received", 4));
            Assert.Equal(-300m, Number(lByProduct, "Total Deposits Applied", 4));

            // By main category, the beer and the wine fall under Hill Bar: 60 + 25 = 85. By the
            // category sold under, the beer line goes to Hill Happy Hour.
            Assert.Equal(85m, Number(Sheet("GetSummarisedByProdTypeReport", lApril + "&pMainCategory=true"), "Hill Bar", 4));
            List<string[]> lSoldUnder = Sheet("GetSummarisedByProdTypeReport", lApril + "&pMainCategory=false");
            Assert.Equal(new[] { 60m, 25m }, new[] { "Hill Happy Hour", "Hill Bar" }.Select(C => Number(lSoldUnder, C, 4)));

            List<string[]> lPerDay = Sheet("GetPerDayByProductReport", lApril + "&pIncInActive=false");
            Assert.Equal(new[] { "2067-04-10 00:00", "Hill Beer", "2" }, StockAndRevenueReports.Sheet.Row(lPerDay, "Hill Beer").Take(3));
            // The old wine is an inactive product, so the per-day list shows it only when
            // pIncInActive is true.
            Assert.Null(FinanceReports.Xl.Row(lPerDay, "Hill Old Wine"));
            Assert.Equal("2067-04-11 00:00", StockAndRevenueReports.Sheet.Row(Sheet("GetPerDayByProductReport", lApril + "&pIncInActive=true"), "Hill Old Wine")[0]);
            Assert.Equal("2067-04-10 00:00", StockAndRevenueReports.Sheet.Row(Sheet("GetPerDayProdTypeReport", lApril + "&pIncludeInActive=false&pMainCategory=false"), "Hill Happy Hour")[0]);
        }

        [Fact]
        public void MonthlyAnalysisCarriesTheDepositsForward()
        {
            List<string[]> lMay = Sheet("GetMontlhyAnalysisReport", "pStartDate=2068-05-15&pHeldBF=true&pReceived=true&pApplied=true&pHeldCF=true&pAccomIncome=true");
            // May 2068 brings forward -100 paid in April for a June stay and receives -200 and
            // -50. It applies the -200 to May's stay and carries -100 - 250 + 200 = -150 forward.
            Assert.Equal(new[] { -100m, -250m, -200m, -150m, 500m, -250m }, new[] { "Total Deposits Held B/F", "Total Deposits Received", "Total Deposits Applied", "Total Deposits Held C/F", "Accommodation", "Hill Card" }
                                                                            .Select(T => Number(lMay, T, 1)));
            List<string[]> lReceivedOnly = Sheet("GetMontlhyAnalysisReport", "pStartDate=2068-05-15&pHeldBF=false&pReceived=true&pApplied=false&pHeldCF=false&pAccomIncome=false");
            Assert.Null(FinanceReports.Xl.Row(lReceivedOnly, "Total Deposits Held B/F"));
            Assert.Null(FinanceReports.Xl.Row(lReceivedOnly, "Accommodation"));
        }

        [Fact]
        public void SummarisedByReservationDateTakesTheArrivalOrTheDeparture()
        {
            // Stay 1500006 arrives on 2067-06-28 and departs on 2067-07-02, so its 200 falls in
            // June by arrival and in July by departure.
            Assert.Equal(new[] { "200", "0", "200" }, Cells(Sheet("GetSummarisedByResReport", Period("2067-06-01", "2067-06-30") + "&pDeparture=false"), "1500006", 8));
            Assert.Null(FinanceReports.Xl.Row(Sheet("GetSummarisedByResReport", Period("2067-06-01", "2067-06-30") + "&pDeparture=true"), "1500006"));
            Assert.NotNull(FinanceReports.Xl.Row(Sheet("GetSummarisedByResReport", Period("2067-07-01", "2067-07-31") + "&pDeparture=true"), "1500006"));
        }
    }
}
