/*
 * Checks the reservation reports of the web actions. Each test seeds reservations and transactions
 * in its own month of 2045 or 2046 with its own folio numbers, fetches a report through GetSheet,
 * PostSheet or Post, and matches rows by their first cell. Sheet.Row finds a row by that key and
 * Sheet.Number reads one of its cells as a number, so most checks compare a slice of cells after
 * the fixed columns. The expected figures follow from what Transaction posts: positive charges,
 * and payments as negative amounts against kPayment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordalia.Tests.StockAndRevenueReports;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebStockReports.WebStockReportsData;

namespace Lordalia.Tests.WebStockReports
{
    /// <summary>The reservation reports of WEBController.StockReports, each through its action over HTTP.</summary>
    [Collection("Program")]
    public class ReservationReportTests
    {
        /// <summary>
        /// True when any row's first cell is the folio number as text; other columns are not
        /// searched.
        /// </summary>
        static bool listed(List<string[]> pRows, int pReservationID)
        {
            return pRows.Any(R => R[0] == pReservationID.ToString());
        }

        [Fact]
        public void NoShowsActiveAndNewlyCreatedSelectByTheirDates()
        {
            DateTime lArrival = new DateTime(2045, 1, 5);
            // All three arrive on 5 January 2045 for two nights: Nora as a no-show, Adam plain,
            // Carl with status 5.
            Reservation(1410001, kRoom, "Nora", lArrival, lArrival.AddDays(2), ", NoShow", ", 1");
            Reservation(1410002, kRoom2, "Adam", lArrival, lArrival.AddDays(2));
            Reservation(1410003, kRoom2, "Carl", lArrival, lArrival.AddDays(2), ", ReservationStatusID", ", 5");
            string lJanuary = Period(new DateTime(2045, 1, 1), new DateTime(2045, 1, 31));

            List<string[]> lNoShows = GetSheet("GenerateNoShowsReport", lJanuary);
            // Only Nora appears as a no-show.
            Assert.True(listed(lNoShows, 1410001) && !listed(lNoShows, 1410002));
            List<string[]> lActive = GetSheet("GenerateActiveReservationsReport", lJanuary);
            // Adam's first eight cells are the folio, name, room, arrival and departure, two
            // figures of 2, and the status.
            Assert.Equal(new[] { "1410002", "Adam Guest", "Suite 14B", "2045-01-05 00:00", "2045-01-07 00:00", "2", "2", "Confirmed" }, Sheet.Row(lActive, "Adam Guest").Take(8));
            // Status 5 keeps Carl out of the active list.
            Assert.False(listed(lActive, 1410003));
            // The one-day period lies before every arrival, so this report selects by creation
            // day; it lists Nora and Carl whatever their status.
            List<string[]> lCreated = GetSheet("GenerateNewlyCreatedReport", Period(new DateTime(2044, 12, 26), new DateTime(2044, 12, 26)));
            Assert.True(listed(lCreated, 1410001) && listed(lCreated, 1410003));
            // February holds none of Nora's dates, so she drops out.
            Assert.False(listed(GetSheet("GenerateNoShowsReport", Period(new DateTime(2045, 2, 1), new DateTime(2045, 2, 2))), 1410001));
        }

        [Fact]
        public void CancellationsAreListedWithTheirReasonTransactionsAndPercentage()
        {
            DateTime lArrival = new DateTime(2045, 2, 20);
            // Cora is cancelled on 1 February with a reason and kClerk as the cancelling user;
            // Dora stays as she is.
            Reservation(1411001, kRoom, "Cora", lArrival, lArrival.AddDays(1), ", ReservationStatusID, CancelDate, CancelReason, Cancel_UserID", ", 5, '2045-02-01', 'Flight cancelled', " + kClerk);
            Reservation(1411002, kRoom2, "Dora", lArrival, lArrival.AddDays(1));
            // A charge of 100 on Cora's room, dated the cancel day.
            Transaction(1411001, 1411001, kRoom, 0, 100, new DateTime(2045, 2, 1));

            // The period is the cancel day, not the arrival day.
            string[] lCancelled = Sheet.Row(GetSheet("GenerateCancelledReservationsReport", Period(new DateTime(2045, 2, 1), new DateTime(2045, 2, 1))), "1411001");
            // From column 9 on: the reason, the cancelling user's name and the amounts 100, 0 and
            // 100.
            Assert.Equal(new[] { "Flight cancelled", "Una User", "100", "0", "100" }, lCancelled.Skip(9));
            List<string[]> lDetailed = GetSheet("GenerateDetailedCancelledTransactionsReport", Period(lArrival, lArrival) + "&pByArrival=true&pByCancelled=false");
            // The transaction line sits directly below its folio row.
            string[] lLine = lDetailed[lDetailed.IndexOf(Sheet.Row(lDetailed, "1411001")) + 1];
            // The line's date, the room name and, in column 11, the 100 charge.
            Assert.Equal(new[] { "2045-02-01 00:00", "Suite 14A", "100" }, new[] { lLine[1], lLine[2], lLine[11] });
            // The final row of the percentage report reads 1, 1 and 100 for the arrival day.
            Assert.Equal(new[] { "1", "1", "100" }, GetSheet("GenerateCancelledPercentageReservationsReport", Period(lArrival, lArrival)).Last());
        }

        [Fact]
        public void OutstandingBalancesListTheReservationsThatOweAndTheirExcelFile()
        {
            DateTime lArrival = new DateTime(2045, 3, 1);
            // Both reservations have status 3 and four nights from 1 March.
            Reservation(1412001, kRoom, "Owen", lArrival, lArrival.AddDays(4), ", ReservationStatusID", ", 3");
            Reservation(1412002, kRoom2, "Paid", lArrival, lArrival.AddDays(4), ", ReservationStatusID", ", 3");
            Transaction(1412001, 1412001, kRoom, 0, 500, lArrival);
            // Owen is charged 500 and pays 200, leaving 300 owing; Paid is charged 200 and pays
            // 200, leaving 0.
            Transaction(1412002, 1412001, 0, kPayment, -200, lArrival);
            Transaction(1412003, 1412002, kRoom2, 0, 200, lArrival);
            Transaction(1412004, 1412002, 0, kPayment, -200, lArrival);
            string lMarch = Period(lArrival, lArrival.AddDays(1));

            // Three reports must agree: the one for the period, the one across all dates and the
            // in-house one.
            foreach (List<string[]> lRows in new[] { PostSheet("GenerateOutstandingBalancesReport", lMarch + "&pReservationStatus=3", new JObject()),
                                                     GetSheet("GenerateAllOutstandingBalancesReport", "pReservationStatus=3"), GetSheet("GenerateInHouseGuestBalanceReport", "") })
            {
                // From column 8 on, Owen's row holds 500, -200 and the balance 500 - 200 = 300.
                Assert.Equal(new[] { "500", "-200", "300" }, Sheet.Row(lRows, "1412001").Skip(8));
                // Nothing is owed on Paid's folio, so it is left out.
                Assert.False(listed(lRows, 1412002));
            }
            // The Excel file comes back as Base64 and is read into rows; it uses status 0 rather
            // than 3 and still lists Owen.
            List<string[]> lExcel = FinanceReports.Xl.Rows(Convert.FromBase64String((string)Post("GetOutstandingBalancesReportExcel", lMarch + "&pReservationStatus=0", new JObject())));
            Assert.Equal("Outstanding Balances", lExcel[0][0]);
            // Column 10 of Owen's row holds the 300 owed.
            Assert.Equal(300m, Sheet.Number(lExcel, "1412001", 10));
        }

        [Fact]
        public void ContactsHospitalityGroupsChannelsAndRevenueOfTheReservations()
        {
            DateTime lArrival = new DateTime(2045, 4, 10);
            // Gus heads the group Smith Wedding and comes through channel 84; Hal joins his group
            // as a conference booking.
            Reservation(1413001, kRoom, "Gus", lArrival, lArrival.AddDays(2), ", GroupName, Group_ReservationID, ChannelID", ", 'Smith Wedding', 1413001, 84");
            Reservation(1413002, kRoom2, "Hal", lArrival, lArrival.AddDays(2), ", Group_ReservationID, IsConference", ", 1413001, 1");
            Db.Execute("UPDATE SdContacts SET EmailAddress='gus@example.com' WHERE ContactID=1413001");
            Transaction(1413001, 1413001, kRoom, 0, 100, lArrival);
            Transaction(1413002, 1413002, kRoom2, 0, 150, lArrival);
            Transaction(1413003, 1413001, 0, kPayment, -50, lArrival);
            string lApril = Period(lArrival, lArrival);

            // The email set on Gus's contact shows in column 8.
            Assert.Equal("gus@example.com", Sheet.Row(PostSheet("GenerateReservationContactReport", lApril, new JObject()), "1413001")[8]);
            List<string[]> lHospitality = GetSheet("GetHospitalityReport", lApril);
            // Hal is listed below the Conference heading.
            Assert.True(lHospitality.IndexOf(Sheet.Row(lHospitality, "Conference")) < lHospitality.IndexOf(Sheet.Row(lHospitality, "1413002")));
            List<string[]> lGroups = GetSheet("GetGroupForecastReport", Period(lArrival, lArrival.AddDays(2)));
            Assert.True(listed(lGroups, 1413001) && Sheet.Row(lGroups, "Smith Wedding") != null);
            // Gus's row shows 250, which is his 100 plus Hal's 150, then the 50 paid and 200 left.
            Assert.Equal(new[] { "250", "-50", "200" }, Sheet.Row(PostSheet("GenerateReservationRevenueReport", lApril, new[] { new { TypeID = kRoomType } }), "1413001").Skip(8));
            List<string[]> lCrs = GetSheet("GenerateCRSTransactionsReport", lApril + "&mPayments=false&mExtras=false");
            // Only Gus has a channel, so without payments the CRS total is his 100.
            Assert.Equal(100m, Sheet.Number(lCrs, "Total :", 4));
            // With payments included, the total is 100 - 50 = 50.
            Assert.Equal(50m, Sheet.Number(GetSheet("GenerateCRSTransactionsReport", lApril + "&mPayments=true&mExtras=false"), "Total :", 4));
        }

        [Fact]
        public void ActivityScheduleAndPaxListShowTheGuestsStayingEachNight()
        {
            DateTime lArrival = new DateTime(2045, 5, 10);
            Db.Execute("INSERT INTO SdlMarketCategories (MarketCategoryID, Name, IsActive) VALUES (1415000, 'Leisure 14', 1)");
            Reservation(1415001, kRoom, "Ida", lArrival, lArrival.AddDays(2), ", MarketCategoryID", ", 1415000");

            // The three days from 10 to 12 May give three sections; the body filters the report to
            // kRoomType.
            TorteBex.Report lSchedule = Post("GetActivityScheduleReport", Period(lArrival, lArrival.AddDays(2)), new[] { new { TypeID = kRoomType } }).ToObject<TorteBex.Report>();
            Assert.Equal(3, lSchedule.Sections.Count);
            // Ida stays the nights of 10 and 11 May, so she is in the 11-05 section but not in the
            // section for her departure day.
            Assert.True(listed(FinanceReports.Xl.Rows(lSchedule, "11-05-2045"), 1415001));
            Assert.False(listed(FinanceReports.Xl.Rows(lSchedule, "12-05-2045"), 1415001));
            // From column 2 on: her name, the figures 2, 0 and 2, and the name of her market
            // category.
            Assert.Equal(new[] { "Ida Guest", "2", "0", "2", "Leisure 14" }, Sheet.Row(GetSheet("GetResText1PaxList", Period(lArrival, lArrival)), "Ida Guest").Skip(2));
        }

        [Fact]
        public void CalendarsShowEachNightOfAReservationInItsRoom()
        {
            DateTime lArrival = new DateTime(2045, 6, 3);
            // Cal stays the nights of 3 and 4 June in Suite 14B.
            Reservation(1416001, kRoom2, "Cal", lArrival, lArrival.AddDays(2), ", GroupName", ", 'Tour 14'");

            // Although the start date is the 20th, cells 3 to 5 are 3 to 5 June: the two nights
            // are filled and the departure day is empty.
            string[] lMonth = Sheet.Row(GetSheet("GetReservationMonthlyReport", "pStartDate=2045-06-20"), "Suite 14B");
            Assert.Equal(new[] { "Cal Guest", "Cal Guest", "" }, lMonth.Skip(3).Take(3));
            // The week starts on 2 June, so cell 1 is the empty day before arrival; with
            // pGroupNameAndPax each night shows the group and the pax in brackets.
            string[] lWeek = Sheet.Row(GetSheet("GetReservationWeeklyReport", "pStartDate=2045-06-02&pInclRemarks=false&pGroupNameAndPax=true"), "Suite 14B");
            Assert.Equal(new[] { "", "Cal Guest Tour 14 (2)", "Cal Guest Tour 14 (2)", "" }, lWeek.Skip(1).Take(4));
        }

        [Fact]
        public void ThreeMonthForecastAndPayPercentageWorkFromTheRoomCharges()
        {
            // Fay stays the nights of 30 and 31 January and 1 February: two nights in January and
            // one in February.
            Reservation(1417001, kRoom, "Fay", new DateTime(2046, 1, 30), new DateTime(2046, 2, 2));
            // A room charge of 230 with 30 tax, inserted directly so that Tax1 can be set.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Amount, Tax1, DateEffective) VALUES (1417001, 1417001, " + kRoom + ", 230, 30, '2046-01-31')");
            // Half of the 230 is paid.
            Transaction(1417002, 1417001, 0, kPayment, -115, new DateTime(2046, 1, 31));

            List<string[]> lForecast = GetSheet("GenerateThreeMonthForecastReport", "pMonthID=1&pPackage=false&pYear=2046");
            string[] lJanuary = Sheet.Row(lForecast, "2046-01-01 00:00");
            // January shows 2 nights, then 200, the 230 less its 30 tax, and 100, which fits the
            // 50% paid of that 200.
            Assert.Equal(new[] { "2", "200", "100" }, new[] { lJanuary[2], lJanuary[5], lJanuary[6] });
            Assert.Equal("1", Sheet.Row(lForecast, "2046-02-01 00:00")[2]);
            // The pay percentage row shows the 230 charged and 50 percent paid.
            Assert.Equal(new[] { "230", "50" }, Sheet.Row(GetSheet("GenerateReservationByPayPercentageReport", Period(new DateTime(2046, 1, 30), new DateTime(2046, 1, 30)) + "&mInclConfRes=false"), "1417001").Skip(8).Take(2));
        }

        [Fact]
        public void RoomTypesForTheFiltersLeaveOutTheTypesLetByTheHour()
        {
            WebStockReportsData.Basics();
            // A second accommodation type, 1418000; the check is that it is absent from the list.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, IsActive, IsAccommodation, ProductTypeType, Is24Hours) VALUES (1418000, 'Day room 14', 1, 1, 0, 1)");
            JToken lTypes = Get("LoadRoomTypesExclHourlyConf", "pInclGhostRoom=false");
            // The reports' room type appears under its name, Suite 14.
            Assert.Equal("Suite 14", (string)lTypes.Single(T => (int)T["TypeID"] == kRoomType)["Name"]);
            Assert.DoesNotContain(lTypes, T => (int)T["TypeID"] == 1418000);
        }
    }
}
