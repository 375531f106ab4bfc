/*
 * Runs the revenue reports over months of 2067 whose seeded lines give each figure a known sum,
 * and reads the cells back from the workbook rows. Sheet seeds the rows on first use, so no test
 * needs another to run first.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Lordalia.Tests.WebRevenueReports.WebRevenueReportsData;

namespace Lordalia.Tests.WebRevenueReports
{
    /// <summary>The revenue reports of WEBController.RevenueReports.cs over HTTP.</summary>
    [Collection("Program")]
    public class RevenueReportTests
    {
        [Fact]
        public void IncomeByRevenueCentreTakesTheTillsCentre()
        {
            string lJuly = Period("2067-07-01", "2067-07-31");
            List<string[]> lPoolBar = Sheet("GetIncomeRevCentreReport", lJuly + "&pRevenueCentreID=1500001&pCategoryID=-1&pProductID=-1");
            // Of July's lines, only 1500141 went through till H15, whose revenue group is centre
            // 1500001. It sold 2 for 60 at a cost of 2 × 10 = 20, leaving (60 - 20) / 60 = 66.67
            // percent.
            Assert.Equal(new[] { "2", "60", "20", "66.67" }, Cells(lPoolBar, "Hill Beer"));
            Assert.Equal(60m, Number(lPoolBar, "Grand Total", 2));
            List<string[]> lBeer = Sheet("GetIncomeRevCentreReport", lJuly + "&pRevenueCentreID=-1&pCategoryID=1500002&pProductID=1500011");
            // With no centre chosen, the beer sold without a till (30 on 2067-07-20 and 30 on
            // 2067-07-15) falls under No Revenue Centre, so 60 + 60 = 120.
            Assert.Equal(new[] { 60m, 60m, 120m }, new[] { Number(lBeer, "Total Hill Pool Bar", 2), Number(lBeer, "Total No Revenue Centre", 2), Number(lBeer, "Grand Total", 2) });
        }

        [Fact]
        public void RevenueOfADayBesideLastMonthAndLastYear()
        {
            Assert.Equal(new[] { "60", "30", "10" }, Cells(Sheet("GetRevByProductReport", "pStartDate=2067-08-15"), "Hill Beer"));
            Assert.Equal(new[] { "60", "30", "10" }, Cells(Sheet("GenerateRevenueByProductTypeReport", "pStartDate=2067-08-15"), "Hill Bar"));
        }

        [Fact]
        public void RoomIncomeDetailedAndSummarisedOfTheTypesChosen()
        {
            string lSeptember = Period("2067-09-01", "2067-09-30");
            List<string[]> lDetailed = Sheet("GetRoomIncomeIclResReport", lSeptember, "[{ TypeID: 1500001 }]");
            // Stay 1500007 has two room lines in Hill 1 at 1000 each, 2000 in all; its 50 beer is
            // not counted. Grand Total adds stay 1500008's 800 in Hill 2.
            Assert.Equal(new[] { "Guest G1500007", "2067-09-05 00:00", "2067-09-07 00:00", "2", "2000" }, Cells(lDetailed, "1500007", 2));
            Assert.Equal(new[] { 2000m, 2800m }, new[] { Number(lDetailed, "Total Hill 1", 6), Number(lDetailed, "Grand Total", 6) });
            Assert.Equal(new[] { "1", "2", "800" }, Cells(Sheet("GetRoomIncomeSummarisedByRoomReport", lSeptember, "[{ TypeID: 1500001 }]"), "Hill 2"));
            Assert.Equal(0m, Number(Sheet("GetRoomIncomeSummarisedByRoomReport", lSeptember, "[{ TypeID: 1500002 }]"), "Grand Total", 3));
        }

        [Fact]
        public void TotalRevenueBySourceWithPaymentsOnTheirBankDate()
        {
            string lOctober = Period("2067-10-01", "2067-10-31");
            List<string[]> lTotal = Sheet("GenerateTotalRevSelectedPeriodReport", lOctober, "{}");
            Assert.Equal(new[] { "0", "30", "40", "20", "0", "90" }, Cells(lTotal, "Hill Bar"));
            // Payment 1500175 is effective on 2067-09-28 but banked on 2067-10-02, so it counts in
            // October at -50. Reservations then total 100 - 50 = 50.
            Assert.Equal(new[] { 100m, -50m }, new[] { Number(lTotal, "Hill Suites", 1), Number(lTotal, "Hill Card", 1) });
            List<string[]> lBySource = Sheet("GetTotalRevAlternativeDisplayReport", lOctober, "{}");
            Assert.Equal(new[] { 50m, 30m, 40m, 20m }, new[] { "Reservations", "Accounts", "POS", "Casual Sales" }.Select(S => Number(lBySource, "Total " + S, 3)));
            List<string[]> lMadeInOctober = Sheet("GenerateTotalRevSelectedPeriodReport", lOctober, "{ ByCreated: true }");
            Assert.Null(FinanceReports.Xl.Row(lMadeInOctober, "Hill Suites"));
            Assert.Equal(90m, Number(lMadeInOctober, "Hill Bar", 6));
        }

        [Fact]
        public void ForecastCashFlowAndProjectionsAtTheRates()
        {
            string lNovember = Period("2067-11-01", "2067-11-30");
            List<string[]> lForecast = Sheet("GenerateRevenueForecastReport", lNovember + "&pComplimentary=false", "[]");
            // Stay 1500010, at the rates for 10 and 11 November, costs 900 + 1000 = 1900, with
            // 1150 posted and a -500 deposit. Stay 1500011 has the complimentary type and shows
            // only when pComplimentary is true.
            Assert.Equal(new[] { "1900", "1150", "0", "0", "0", "-500" }, Cells(lForecast, "1500010", 6));
            Assert.Null(FinanceReports.Xl.Row(lForecast, "1500011"));
            Assert.NotNull(FinanceReports.Xl.Row(Sheet("GenerateRevenueForecastReport", lNovember + "&pComplimentary=true", "[]"), "1500011"));
            // On 2067-11-10, 1900 less the 500 deposit leaves 1400. The projection sets the 1900
            // against November's budget of 5000, giving -3100.
            Assert.Equal(new[] { "2", "1900", "500", "1400" }, Cells(Sheet("GetCashFlowForecastReport", lNovember), "2067-11-10"));
            Assert.Equal(new[] { "1", "2", "2", "0", "2", "4", "2", "1900", "0", "0", "5000", "-3100" }, Cells(Sheet("GenerateRevenueProjectionsReport", "pStartDate=2067-11-05"), "2067-11-01 00:00"));
        }
    }
}
