/*
 * Seeds revenue and reservation rows through SQL, then runs one revenue or income report per test
 * and checks chosen cells of the rows it returns. Some reports are built by calling the report
 * class directly and reading its bytes with Sheet.Rows. Others go through
 * WebStockReports.WebStockReportsData: GetSheet takes query-string parameters and PostSheet takes
 * a ReportParams object. Each test uses its own block of IDs (94xx, 95xx, 97xx) and its own month
 * of 2034, so the seeded rows of different tests do not share dates. Tests that add product types
 * or products call SdlCache.ResetAll after seeding and before the report runs.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex;
using TorteBex.Patron_and_Employee_Accounts;
using TorteBex.Reservations;
using TorteBex.Revenue;
using Xunit;

namespace Lordalia.Tests.StockAndRevenueReports
{
    /// <summary>
    /// xUnit runs test classes in the same "Program" collection one after another rather than in
    /// parallel. That matters here because every class in this collection writes to the same
    /// tables, such as SdTransactions.
    /// </summary>
    [Collection("Program")]
    public class AccountsAndRevenueTests
    {
        [Fact]
        public void UninvoicedTransactionsListThePatronAccountsCharges()
        {
            // Account 9401 carries the name the report is expected to show beside the charge; the
            // transaction below points to it by AccountID.
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID) VALUES (9401, 'Patron Pat', 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, IsActive) VALUES (9401, 'Wine', 'Red', 1)");
            // Amount 230 includes Tax1 of 30, and the expected total of 230 is that Amount as
            // stored. The VenueID subquery takes the lowest existing venue, or 0 when SdVenue has
            // no rows, so the insert still supplies a value on an empty venue table.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, AccountID, ProductID, Amount, Tax1, DateEffective, DateCreated, VenueID) SELECT 940101, 9401, 9401, 230, 30, '2034-01-05', '2034-01-05', ISNULL((SELECT MIN(VenueID) FROM SdVenue), 0)");

            List<string[]> lSheet = Sheet.Rows(new UninvoicedTransactionsAccounts().UninvoicedTransactionsAccountsReport(new DateTime(2034, 1, 1), new DateTime(2034, 1, 31), true, false, false));

            // The row is found by the label "Wine - Red", which joins the product's Name and
            // Description with " - ".
            string[] lRow = Sheet.Row(lSheet, "Wine - Red");
            Assert.Contains("Patron Pat", lRow);
            // Column 10 of the Totals row is expected to hold 230, the single charge's
            // tax-inclusive Amount.
            Assert.Equal(230m, Sheet.Number(lSheet, "Totals", 10));
        }

        [Fact]
        public void HistoryAndForecastCountsTheRoomsSoldAndTheirRevenue()
        {
            // Type 9501 has two rooms, S1 and S2, but only S1 is booked below, so the report also
            // sees an unbooked room of the same type.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType, IsGhostRoom, MaxPax, Is24Hours) VALUES (9501, 'Suite 9501', 0, 0, 2, 1)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (9501, 'S1', 'Suite one', 9501, 1), (9502, 'S2', 'Suite two', 9501, 1)");
            // The stay runs from 1 to 3 February, which is two nights, with 2 adults and 1 Child1.
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, ContactID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, ReservationStatusID, ReservationTypeID, IsActive, IsConference, IsConfRoom, NoShow) " +
                       "VALUES (9501, 9501, 9103, '2034-02-01', '2034-02-03', 2, 1, 0, 0, 1, 0, 1, 0, 0, 0)");
            // There is one charge of 115 per night, each including 15 Tax1, and both charges refer
            // to reservation 9501 through ReservationID and TransferedFrom_ReservationID.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, TransferedFrom_ReservationID, ContactID, ProductID, Amount, Tax1, DateEffective) " +
                       "VALUES (950101, 9501, 9501, 9103, 9501, 115, 15, '2034-02-01'), (950102, 9501, 9501, 9103, 9501, 115, 15, '2034-02-02')");
            SdlCache.ResetAll();

            // The end date of 3 February is the departure day, and the assertions check the nights
            // of 1 and 2 February.
            List<string[]> lSheet = Sheet.Rows(new RoomTypeHistoryForecast().RoomTypeHistoryForecastReport(new DateTime(2034, 2, 1), new DateTime(2034, 2, 3), 9501, false, false));

            string[] lNight = Sheet.Row(lSheet, "2034-02-01 00:00");
            // Columns 1 to 4 of the first night are expected to read 1, 0, 2 and 1; the 2 and the
            // last 1 match the reservation's Adults and Child1.
            Assert.Equal(new[] { "1", "0", "2", "1" }, new[] { lNight[1], lNight[2], lNight[3], lNight[4] });
            // Column 11 holds the night's charge with tax (115) and column 12 holds it without
            // tax: 115 − 15 = 100.
            Assert.Equal(115m, Sheet.Number(lSheet, "2034-02-01 00:00", 11));
            Assert.Equal(100m, Sheet.Number(lSheet, "2034-02-01 00:00", 12));
            // Column 17 of the second night is 3, the same as the 2 adults plus 1 child on the
            // reservation.
            Assert.Equal(3m, Sheet.Number(lSheet, "2034-02-02 00:00", 17));

            // With pTaxInclusive=false the expected Accommodation figure is tax exclusive: two
            // nights of 115 − 15 = 100 give 200.
            List<string[]> lByRoom = WebStockReports.WebStockReportsData.GetSheet("GetIncomeAnalRoomReport", "pStartDate=2034-02-01&pComplimentary=true&pGhostHouse=true&pHourly=false&pTaxInclusive=false");
            Assert.Equal(200m, Sheet.Number(lByRoom, "Accommodation", 2));
            // This check looks only for the "6 Beds Booked" row, not for its values.
            Assert.NotNull(Sheet.Row(lByRoom, "6 Beds Booked"));
        }

        [Fact]
        public void RevenueCentreIncomeIsComparedWithTheBudget()
        {
            // Revenue centre 9502 has a budget of 1000 for May 2034 and GL account 4950, and the
            // report is expected to show both with the centre.
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name) VALUES (9502, 'Spa 9502')");
            Db.Execute("INSERT INTO SdBudgets (POSRevenueID, BudgetYear, BudgetMonth, Amount) VALUES (9502, 2034, 5, 1000)");
            Db.Execute("INSERT INTO SdlGLCodes (POSRevenueID, GLAccount, GLAccountDescription) VALUES (9502, '4950', 'Spa sales')");
            // There are two sales on terminal SPA: 150 on 10 May and 50 on 2 May, so both fall on
            // or before the report date.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, POSRevenueID, TerminalID, Amount, DateEffective) VALUES (950201, 1, 9502, 'SPA', 150, '2034-05-10'), (950202, 1, 9502, 'SPA', 50, '2034-05-02')");

            // The report date of 10 May splits the two sales: only the 150 falls on that day, but
            // both fall within the month up to that date.
            List<string[]> lSheet = WebStockReports.WebStockReportsData.GetSheet("GetRevenueCompareReport", "pRevenueID=9502&pStartDate=2034-05-10");

            string[] lRow = Sheet.Row(lSheet, "Spa 9502");
            // Index 2 is not checked. The 150 is the 10 May sale alone, and each 200 is 150 + 50.
            Assert.Equal(new[] { "4950", "SPA", "150", "200", "200" }, new[] { lRow[1], lRow[3], lRow[4], lRow[5], lRow[6] });
            // Column 6 of the budget row holds the whole monthly budget of 1000, even though the
            // report date is 10 May.
            Assert.Equal(1000m, Sheet.Number(lSheet, "Month to Date Budget", 6));
        }

        [Fact]
        public void IncomeByProductShowsTheRoomIncomeAndTheStatistics()
        {
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, ProductTypeType, IsActive, IsGhostRoom, Is24Hours, MaxPax) VALUES (9701, 'Lodge 9701', 'Lodges', 0, 1, 0, 1, 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (9701, 'L1', 'Lodge one', 9701, 1)");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, ContactID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, ReservationStatusID, ReservationTypeID, IsActive, IsConference, IsConfRoom, NoShow) " +
                       "VALUES (9701, 9701, 9103, '2034-08-10', '2034-08-12', 2, 0, 0, 0, 2, 0, 1, 0, 0, 0)");
            // There are two nights at 230 each, of which 30 is Tax1, and CategoryID matches the
            // product type.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, CategoryID, Amount, Tax1, DateEffective, DateCreated) " +
                       "VALUES (970101, 9701, 9701, 9701, 230, 30, '2034-08-10', '2034-08-10'), (970102, 9701, 9701, 9701, 230, 30, '2034-08-11', '2034-08-11')");
            SdlCache.ResetAll();

            // With ShowAmountsVatIncl = true the 230 charges are expected as stored, including
            // tax; only type 9701 is selected in ProductTypes.
            IncomeCompProduct.ReportParams lParams = new IncomeCompProduct.ReportParams()
            {
                StartDate = new DateTime(2034, 8, 1), EndDate = new DateTime(2034, 8, 31), InclHourlyRooms = true, ShowAmountsVatIncl = true,
                ProductTypes = new List<SdlUtils.Structs.TypeStruct>() { new SdlUtils.Structs.TypeStruct() { TypeID = 9701 } }
            };
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GetIncomeCompProductReport", "", lParams);

            // For the room and for the total, 230 + 230 = 460; 460 spread over 2 rooms sold gives
            // an average room rate of 230.
            Assert.Equal(460m, Sheet.Number(lSheet, "L1 - Lodge one", 1));
            Assert.Equal(460m, Sheet.Number(lSheet, "Total Room income", 1));
            Assert.Equal(2m, Sheet.Number(lSheet, "No. of Accom Rooms Sold", 1));
            Assert.Equal(230m, Sheet.Number(lSheet, "Average Room Rate", 1));
        }
    

        [Fact]
        public void IncomeByCategoryShowsTheCategorysRoomIncome()
        {
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, ProductTypeType, IsActive, IsGhostRoom, Is24Hours, MaxPax) VALUES (9711, 'Chalet 9711', 'Chalets', 0, 1, 0, 1, 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (9711, 'C1', 'Chalet one', 9711, 1)");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, ContactID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, ReservationStatusID, ReservationTypeID, IsActive, IsConference, IsConfRoom, NoShow) " +
                       "VALUES (9711, 9711, 9103, '2034-09-10', '2034-09-12', 2, 0, 0, 0, 2, 0, 1, 0, 0, 0)");
            // The nights cost 230 and 115, both tax inclusive, so the type's income is 230 + 115 =
            // 345.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, CategoryID, Amount, Tax1, DateEffective, DateCreated) " +
                       "VALUES (971101, 9711, 9711, 9711, 230, 30, '2034-09-10', '2034-09-10'), (971102, 9711, 9711, 9711, 115, 15, '2034-09-11', '2034-09-11')");
            SdlCache.ResetAll();

            // The type is selected by TypeID, and the expected row label joins the type's Name and
            // Description: "Chalet 9711 - Chalets".
            IncomeCompProductType.ReportParams lParams = new IncomeCompProductType.ReportParams()
            {
                StartDate = new DateTime(2034, 9, 1), EndDate = new DateTime(2034, 9, 30), InclHourlyRooms = true, ShowAmountsVatIncl = true,
                ProductTypes = new List<SdlUtils.Structs.TypeStruct>() { new SdlUtils.Structs.TypeStruct() { TypeID = 9711 } }
            };
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GenerateIncomeCompProductTypeReport", "", lParams);

            Assert.Equal(345m, Sheet.Number(lSheet, "Chalet 9711 - Chalets", 1));
            Assert.Equal(345m, Sheet.Number(lSheet, "Total Room income", 1));
            // The two nights count as 2 rooms sold, even though their amounts differ.
            Assert.Equal(2m, Sheet.Number(lSheet, "No. of Accom Rooms Sold", 1));
        }
    

        [Fact]
        public void IncomeByProductMonthlyShowsTheMonthsRoomIncome()
        {
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, ProductTypeType, IsActive, IsGhostRoom, Is24Hours, MaxPax) VALUES (9721, 'Cabin 9721', 'Cabins', 0, 1, 0, 1, 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (9721, 'K9721', 'Cabin one', 9721, 1)");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, ContactID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, ReservationStatusID, ReservationTypeID, IsActive, IsConference, IsConfRoom, NoShow) " +
                       "VALUES (9721, 9721, 9103, '2034-10-10', '2034-10-12', 2, 0, 0, 0, 2, 0, 1, 0, 0, 0)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, CategoryID, Amount, Tax1, DateEffective, DateCreated) " +
                       "VALUES (972101, 9721, 9721, 9721, 230, 30, '2034-10-10', '2034-10-10'), (972102, 9721, 9721, 9721, 115, 15, '2034-10-11', '2034-10-11')");
            SdlCache.ResetAll();

            // The range ends on 28 October, after the nights of 10 and 11 October, so both charges
            // fall inside it: 230 + 115 = 345.
            IncomeCompProductMonthly.ReportParams lParams = new IncomeCompProductMonthly.ReportParams()
            {
                StartDate = new DateTime(2034, 10, 1), EndDate = new DateTime(2034, 10, 28), InclHourlyRooms = true, ShowAmountsVatIncl = true,
                ProductTypes = new List<SdlUtils.Structs.TypeStruct>() { new SdlUtils.Structs.TypeStruct() { TypeID = 9721 } }
            };
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GetIncomeCompProductMonthlyReport", "", lParams);

            // The row is labelled with the product's Name and Description, the same as in the
            // report that is not monthly.
            Assert.Equal(345m, Sheet.Number(lSheet, "K9721 - Cabin one", 1));
            Assert.Equal(345m, Sheet.Number(lSheet, "Total Room income", 1));
        }

        [Fact]
        public void IncomeByCategoryMonthlyShowsTheMonthsCategoryIncome()
        {
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, ProductTypeType, IsActive, IsGhostRoom, Is24Hours, MaxPax) VALUES (9731, 'Cabin 9731', 'Cabins', 0, 1, 0, 1, 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (9731, 'K9731', 'Cabin one', 9731, 1)");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, ContactID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, ReservationStatusID, ReservationTypeID, IsActive, IsConference, IsConfRoom, NoShow) " +
                       "VALUES (9731, 9731, 9103, '2034-11-10', '2034-11-12', 2, 0, 0, 0, 2, 0, 1, 0, 0, 0)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, CategoryID, Amount, Tax1, DateEffective, DateCreated) " +
                       "VALUES (973101, 9731, 9731, 9731, 230, 30, '2034-11-10', '2034-11-10'), (973102, 9731, 9731, 9731, 115, 15, '2034-11-11', '2034-11-11')");
            SdlCache.ResetAll();

            // The data has the same shape as the product-type test but is dated November; the
            // expected 345 is again 230 + 115.
            IncomeCompProductTypeMonthly.ReportParams lParams = new IncomeCompProductTypeMonthly.ReportParams()
            {
                StartDate = new DateTime(2034, 11, 1), EndDate = new DateTime(2034, 11, 28), InclHourlyRooms = true, ShowAmountsVatIncl = true,
                ProductTypes = new List<SdlUtils.Structs.TypeStruct>() { new SdlUtils.Structs.TypeStruct() { TypeID = 9731 } }
            };
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GenerateIncomeCompProductTypeMonthlyReport", "", lParams);

            // The row label is the type's Name and Description, "Cabin 9731 - Cabins", not the
            // product name.
            Assert.Equal(345m, Sheet.Number(lSheet, "Cabin 9731 - Cabins", 1));
            Assert.Equal(345m, Sheet.Number(lSheet, "Total Room income", 1));
        }
    }
}
