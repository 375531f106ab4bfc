/*
 * Checks front-desk report actions against the shared March 2047 rows, one figure or a few cells
 * at a time. Each test calls Sheet, which seeds the rows once, calls the action over HTTP and
 * reads the resulting workbook into rows of cells. Row then picks the first row holding a given
 * text, and a zero-based column index reads one cell. The theory covers one figure per report, and
 * the facts check several cells, a whole sheet or the absence of a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Lordalia.Tests.WebFrontDeskReports.WebFrontDeskReportsData;

namespace Lordalia.Tests.WebFrontDeskReports
{
    /// <summary>The front-desk reports of WEBController.FrontDeskReports.cs over HTTP, read back from the workbook the program makes of them.</summary>
    [Collection("Program")]
    public class FrontDeskTests
    {
        /// <summary>
        /// The whole of March 2047, which covers every seeded stay, transaction, quote, comment and
        /// SMS.
        /// </summary>
        const string kMarch = "pStartDate=2047-03-01&pEndDate=2047-03-31";
        /// <summary>
        /// Ends in "pCheckResStatus=" so that callers append "true" or "false".
        /// </summary>
        const string kHouse = "&pArrivals=true&pRoomingList=true&pDepartures=true&pAvailableProducts=true&pCheckResStatus=";
        /// <summary>
        /// Request body that names the seeded room type 1300001 (Lake Suites), the only
        /// accommodation type in the seed.
        /// </summary>
        const string kLake = "[{\"TypeID\":1300001}]";

        /// <summary>One report a row: the action, its query, its JSON body (a POST; none for a GET), a row's text, a column and the figure it shows.</summary>
        [Theory]
        [InlineData("GenerateBookingsAndCancellationsReport", kMarch + "&pFilter=false", null, "Ann Arrive", 9, "Safari Tours")]
        [InlineData("GetAvailabilityByProductReport", "pStartDate=2047-03-09&pEndDate=2047-03-12&pHighlightDate=2047-03-01&pHighlightDiff=true", null, "Lake 3", 4, "1")]
        [InlineData("GetReservationByProductType", kMarch + "&pExclude=false", null, "Lake Suites", 2, "8")]
        [InlineData("GetRoomingListCustom1Report", "pStartDate=2047-03-10", kLake, "Lake 1", 6, "Lake Rally")]
        [InlineData("GetRoomingListSummarisedReport", "pStartDate=2047-03-11", kLake, "Lake 1", 6, "Full breakfast x 3")]
        [InlineData("GetRoomingListCustom2Report", "pStartDate=2047-03-10", null, "Lake 2", 7, "3")]
        [InlineData("GenerateQuoteEmailsReport", kMarch, null, "ann@lake.test", 3, "1")]
        [InlineData("GenerateGuestOnlineCommentsReport", kMarch, null, "Lovely lake view", 1, "1300001")]
        [InlineData("GenerateMealPlanReport", kMarch + "&pDetailed=true", null, "Lake 1", 6, "3")]
        [InlineData("GenerateGroupPaxListReport", "pStartDate=2047-03-10&pEndDate=2047-03-10", null, "Lake Rally", 3, "3")]
        [InlineData("GenerateSMSReport", kMarch, null, "Welcome to the lake", 2, "0821234567")]
        [InlineData("GetPaxListReport", "pStartDate=2047-03-10&pEndDate=2047-03-11", null, "2047-03-10 00:00", 3, "1")]
        [InlineData("GenerateHousekeepDetailedReport", "pStartDate=2047-03-10" + kHouse + "false", null, "Lake 3", 3, "Dee Depart")]
        [InlineData("GenerateHousekeepDetailedCustomReport", "pStartDate=2047-03-10" + kHouse + "false", null, "Lake 1", 6, "Late arrival")]
        [InlineData("GenerateDetailedHouseKeepingRemarksReport", "pStartDate=2047-03-10" + kHouse + "false", null, "Lake 1", 9, "Late arrival")]
        public void ReportShowsTheSeededFigure(string pAction, string pQuery, string pBody, string pRowText, int pCol, string pExpected)
        {
            // pCol is zero-based within the row that Row finds. Row fails with the sheet when no
            // row holds pRowText.
            Assert.Equal(pExpected, Row(Sheet(pAction, pQuery, pBody), pRowText)[pCol]);
        }

        [Fact]
        public void AvailabilityByTypeCountsTheRoomsBookedEachNightLeavingTheCancelledStayOut()
        {
            // Traced through the seed for 9 to 12 March: Lake 2 stays 8 to 11 March, Lake 3 stays
            // 7 to 10 March and Lake 1 stays 10 to 12 March. Lake 3's stay of 11 to 13 March has
            // status 5 and carries a CancelDate.
            string[] lRow = Row(Sheet("GetAvailabilityByProductTypeReport", "pStartDate=2047-03-09&pEndDate=2047-03-12&pHighlightDate=2047-03-01&pHighlightDiff=true&pAvailable=false"), "Lake Suites");
            // The first cell checked is 3, the count of rooms of the type. The nights of the 9th
            // and 10th each have two rooms taken, the 11th has only Lake 1 because the cancelled
            // stay is left out, and the 12th has none.
            Assert.Equal(new[] { "3", "2", "2", "1", "0" }, lRow.Skip(1).Take(5));
        }

        [Fact]
        public void MealsAreForecastPerDayAndListedPerReservationByMealCategory()
        {
            List<string[]> lForecast = Sheet("GenerateCateringForecastReport", "pStartDate=2047-03-10&pEndDate=2047-03-12");
            List<string[]> lLayout = Sheet("GenerateMealPlanCustomLayout1Report", kMarch + "&pTranDate=false&pResDate=true");
            // The header row is the one with "Date" in it, and the column is wherever the meal
            // category's name falls in that header. Transaction 1300002 of 3 breakfasts takes
            // effect on 11 March, so the 11th shows 3 and the 10th shows 0.
            Assert.Equal("3", Row(lForecast, "2047-03-11 00:00")[Array.IndexOf(Row(lForecast, "Date"), "Lake Breakfast")]);
            Assert.Equal("0", Row(lForecast, "2047-03-10 00:00")[Array.IndexOf(Row(lForecast, "Date"), "Lake Breakfast")]);
            // In the layout, the header row is the one with "Folio". Ann Arrive's reservation
            // 1300001 carries those same 3 breakfasts.
            Assert.Equal("3", Row(lLayout, "Ann Arrive")[Array.IndexOf(Row(lLayout, "Folio"), "Lake Breakfast")]);
        }

        [Fact]
        public void BookingsListTheCancellationOnItsCancellingDate()
        {
            List<string[]> lSheet = Sheet("GenerateBookingsAndCancellationsReport", kMarch + "&pFilter=true");
            // Last is used because Cal Cancel may appear in more than one row. Column 8 of the
            // last such row holds the reservation's CancelDate of 5 March, not its creation date
            // of 2 March.
            Assert.Equal("2047-03-05 00:00", lSheet.Last(R => R.Contains("Cal Cancel"))[8]);
        }

        [Fact]
        public void QuotesLeaveInactiveOnesOutUnlessAsked()
        {
            // Sam Stay's quote 1300002 is seeded with IsActive 0, so it shows only when
            // pInactive=true, with "Inactive" in column 8.
            Assert.Equal("Inactive", Row(Sheet("GenerateQuotesReport", kMarch + "&pInactive=true"), "Sam Stay")[8]);
            Assert.DoesNotContain(Sheet("GenerateQuotesReport", kMarch + "&pInactive=false"), R => R.Contains("Sam Stay"));
        }

        [Fact]
        public void UserTrackingPutsEachListOnItsOwnSheet()
        {
            // The fourth argument picks the sheet by name. The -50 is transaction 1300007, which
            // reverses breakfast 1300006 and was made by user 1300001.
            Assert.Equal("-50", Row(Sheet("GenerateUserTrackingReport", kMarch + "&pEmployeeID=1300001&pNewRes=true&pNewTrans=true&pCancelledRes=true&pCancelledTrans=true", null, "Cancelled Transactions"), "Full breakfast")[4]);
            // Only cancelled reservations are switched on here. Cal Cancel's reservation has
            // Cancel_UserID 1300001, which is Tess Tracker.
            Assert.Equal("Tess Tracker", Row(Sheet("GenerateUserTrackingReport", kMarch + "&pEmployeeID=1300001&pNewRes=false&pNewTrans=false&pCancelledRes=true&pCancelledTrans=false", null, "Cancelled Reservations"), "Cal Cancel")[5]);
        }

        [Fact]
        public void CheckingStatusesMovesACheckedInArrivalToTheStayOversAndLeavesItOutOfTheArrivals()
        {
            // Lake 2's reservation 1300002 arrives on 8 March with status 3. Without the status
            // check it is listed in column 2 of the Arrivals row.
            Assert.Contains("Lake 2", Row(Sheet("GenerateHouseKeepingSummarisedReport", "pStartDate=2047-03-08" + kHouse + "false"), "Arrivals")[2]);
            // With pCheckResStatus=true the same stay is listed under Stay Overs instead.
            Assert.Contains("Lake 2", Row(Sheet("GenerateHouseKeepingSummarisedReport", "pStartDate=2047-03-08" + kHouse + "true"), "Stay Overs")[2]);
            // Single requires exactly one row to hold Sam Stay: one stay, not one row each for
            // arrival and departure.
            Assert.Single(Sheet("GenerateArrivalsDeparturesCustomReport", kMarch + "&pResStatus=true&pArrivals=true&pDepartures=true"), R => R.Contains("Sam Stay"));
        }
    }
}
