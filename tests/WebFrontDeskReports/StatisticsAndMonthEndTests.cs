/*
 * Checks key-statistics, marketing, occupancy and month-end reports against the shared March 2047
 * rows and month-end 1300001. Most tests go through Sheet and Row, while the graphs test posts
 * directly and reads raw workbook bytes. The last test also adds a reservation dated relative to
 * today, so that a yearly report looking back from the run date has a stay to count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.WebFrontDeskReports.WebFrontDeskReportsData;

namespace Lordalia.Tests.WebFrontDeskReports
{
    /// <summary>The key-statistics, marketing and month-end reports of WEBController.FrontDeskReports.cs over HTTP.</summary>
    [Collection("Program")]
    public class StatisticsAndMonthEndTests
    {
        const string kMarch = "pStartDate=2047-03-01&pEndDate=2047-03-31";
        const string kLake = "[{\"TypeID\":1300001}]";
        /// <summary>
        /// Breakdown switches for the key-statistics reports, with only pResPax on. That is why
        /// rows read "Pax per Room = 3": reservation 1300001 has 2 adults and 1 child.
        /// </summary>
        const string kCriteria = "&pIncludeCompTypes=true&pBookedBy=false&pPayResp=false&pResPax=true&pResText1=false&pResType=false&pBusSource=false&pNationality=false";

        [Theory]
        [InlineData("GenerateKeyStatisticsReport", kMarch + "&pShowAmountVatIncl=true" + kCriteria + "&pShowGhostRooms=true", kLake, "Pax per Room = 3", 10, "1150")]
        [InlineData("GenerateReservationAnalysisReport", kMarch + "&pComplimentary=true", kLake, "Lake 1", 4, "1450")]
        [InlineData("GenerateManagementStatisticsReport", kMarch, null, "1300001", 8, "1400")]
        [InlineData("GenerateBookedByReport", kMarch + "&pComplimentary=true&pDetailed=true", "[]", "Safari Tours", 3, "1450")]
        [InlineData("GetTourOperatorReport", kMarch + "&pComplimentary=true&pDetailed=false", kLake, "Kenya", 1, "Safari Tours")]
        [InlineData("GetOccRateReport", "pStartDate=2047-03-01&pAccountID=1300001", null, "Lake Rack", 1, "1150")]
        [InlineData("GetMonthEndSummarisedByGlCodesReport", "pMonthEndID=1300001&pSummarised=true", "{}", "4700/001", 2, "1150")]
        [InlineData("GeneratePostingExportReportDayEnd", "pDayEndReconID=1300001", "{}", "DE1300001/1300001", 6, "-1000")]
        [InlineData("GenerateViewSelectedMonthEndReport", "pMonthEndID=1300001&pSummarise=true&pGroupAccounts=false&pMonthEndFilter=0", null, "4700/001", 6, "1150")]
        [InlineData("GenerateIncomeAnalysisReport", "pMonthEndID=1300001", "{}", "1300001", 7, "1180")]
        [InlineData("GenerateInvoicesForTaxReturnReport", kMarch + "&pEffective=true&pCreated=false", "{}", "1300001", 5, "1300")]
        [InlineData("GetMonthEndBalanceReport", kMarch, "{}", "1300001", 11, "50")]
        [InlineData("GetMonthEndCashflowSummaryReport", "pMonthEndID=1300001", "{}", "Total payments received", 1, "-1400")]
        [InlineData("GetMonthEndCashflowDetailedReport", "pMonthEndID=1300001", "{}", "Total Deposits received and allocated to suspense", 6, "-400")]
        [InlineData("GetMonthEndMovementReport", "pMonthEndID=1300001", "{}", "1300001", 12, "150")]
        [InlineData("GetMonthOutstandingAllocationsReport", "", "{}", "Total Safari Tours", 5, "-500")]
        public void ReportShowsTheSeededFigure(string pAction, string pQuery, string pBody, string pRowText, int pCol, string pExpected)
        {
            // pBody null sends a GET; otherwise the body is posted, even when it is only "{}" or
            // "[]".
            Assert.Equal(pExpected, Row(Sheet(pAction, pQuery, pBody), pRowText)[pCol]);
        }

        [Fact]
        public void PostingExportPostsTheRoomSaleAndNamesTheItemsWithoutGLCode()
        {
            // Month-end 1300001 holds transactions 1300001, 1300002, 1300003 and 1300010.
            List<string[]> lSheet = Sheet("GeneratePostingExportReport", "pMonthEndID=1300001", "{}");
            // Only product 1300001 has an SdlGLCodes row, so the Full breakfast product and the
            // Lake Card payment type are named as having none.
            Assert.Contains(lSheet, R => R[0] == "No GL code for: Full breakfast, Lake Card");
            // The 1150 room sale on GL code 4700/001 is posted as -1000 and -150. These sum to
            // -1150, and 150 matches the sale's Tax1.
            Assert.Equal(new[] { "-1000", "-150" }, Row(lSheet, "4700/001").Skip(6).Take(2));
        }

        [Fact]
        public void OccupancyYearlyCountsTheNightsOfEachDayAgainstTheRoomsOfTheType()
        {
            // Yearly occupancy of the Lake Suites type from 5 March.
            List<string[]> lSheet = Sheet("GenerateOccupancyYearlyReport", "pStartDate=2047-03-05&pType=0&pComplimentary=true&pGhostRoom=true&pExclProvBookings=false", kLake);
            // The row whose first cell is "10" holds the 10th: Lake 1 (10 to 12 March) and Lake 2
            // (8 to 11 March) give 2, while Lake 3's stay ended that morning.
            Assert.Equal("2", lSheet.First(R => R[0] == "10")[1]);
            // On the 11th only Lake 1 remains, because the stay of 11 to 13 March is cancelled.
            Assert.Equal("1", lSheet.First(R => R[0] == "11")[1]);
            // 3 rooms × 31 days of March = 93.
            Assert.Equal("93", Row(lSheet, "Available Room Nights")[1]);
            // March nights taken are 2 + 3 + 3 = 8, and 8 / 93 = 8.6%.
            Assert.Equal("8.6", Row(lSheet, "Occupancy %")[1]);
        }

        [Fact]
        public void KeyStatisticsByMonthGiveEachMonthItsSheet()
        {
            // The "Mar 2047" sheet is read by name. The only three-person stay, reservation
            // 1300001, spans the two nights of 10 and 11 March.
            Assert.Equal("2", Row(Sheet("GenerateKeyStatisticsYearlyMonthReport", "pStartDate=2047-03-05" + kCriteria, kLake, "Mar 2047"), "Pax per Room = 3")[2]);
        }

        [Fact]
        public void GraphsChartTheNationalitiesAndOccupancyGraphValuesTheStay()
        {
            // Seed is called directly because this test bypasses Sheet.
            Seed();
            string lQuery = kMarch + "&pIncludeCompTypes=true&pBookedBy=false&pPayResp=false&pResPax=false&pResText1=false&pResType=false&pBusSource=false&pNationality=true&pShowAmountVatIncl=true&pShowGhostRooms=true";
            // The graphs report answers the workbook as raw bytes rather than as a Report, so it
            // is read through the byte overload of Rows.
            byte[] lWorkbook = POS.Pos.Post("GenerateKeyStatisticsGraphsReport", lQuery, JToken.Parse(kLake)).ToObject<byte[]>();
            Assert.Contains(FinanceReports.Xl.Rows(lWorkbook), R => R[0] == "Nationality for 01/03/2047 to 31/03/2047");
            JToken lGraph = POS.Pos.Post("CalculateOccupancyGraph", kMarch, JToken.Parse("{\"Product\":true,\"Complimentary\":true,\"IncludingTax\":true,\"Type\":-1,\"BusSource\":-1,\"Nationality\":-1," +
                "\"ReservationStatus\":-1,\"BookedBy\":-1,\"PayResp\":-1,\"ResText1\":-1,\"Room\":-1,\"ProductTypes\":" + kLake + "}"));
            // AccValue equals the 1150 room sale on the Lake Suites type.
            Assert.Equal(1150m, (decimal)lGraph["AccValue"]);
        }

        [Fact]
        public void KeyStatisticsYearlyCountTheNightsOfThePastYearByNationality()
        {
            // The inserted row below references seeded contact 1300001 (Kenya), product 1300001
            // and SdVenue, so the seed must exist first.
            Seed();
            // Dated relative to today so the stay falls within the year before the run.
            DateTime lArrival = DateTime.Today.AddDays(-30);
            // The check keeps a rerun against the same database from inserting key 1300005 twice.
            // The stay stays dated at its first insert.
            if (Db.Rows("SELECT ReservationID FROM SdReservations WHERE ReservationID = 1300005").Count == 0)
            {
                // Two nights and 2 adults with status 4, for contact Ann Arrive, whose country is
                // Kenya.
                Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ContactID, ProductID, DateArrival, DateDepart, Adults, ReservationStatusID) VALUES (1300005, (SELECT MIN(VenueID) FROM SdVenue), 1300001, 1300001, '" +
                    lArrival.ToString("yyyy-MM-dd") + "', '" + lArrival.AddDays(2).ToString("yyyy-MM-dd") + "', 2, 4)");
            }
            string[] lKenya = Row(Sheet("GetKeyStatsYearlyReport", "pComplimentary=true&pShowAmountVatIncl=true&pShowGhostRooms=true", kLake), "Kenya");
            // Sums the Kenya row's numeric cells after the label, skipping blanks. Cells are
            // parsed as invariant numbers, matching how the reader writes them.
            Assert.Equal(6m, lKenya.Skip(1).Where(C => C != "").Sum(C => Decimal.Parse(C, System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
