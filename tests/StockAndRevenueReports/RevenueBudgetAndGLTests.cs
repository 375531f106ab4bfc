/*
 * Seeds one bar sale and one room sale on a report day, plus a bar sale the day before, together
 * with monthly budgets. It then checks the revenue-against-budget sheet built for the later
 * reconciliation. A second test checks the GL code export against a chart of accounts held in
 * memory.
 */
using System;
using System.Collections.Generic;
using Lordalia.Tests.FinanceReports;
using SdlUtils;
using TorteBex.Other;
using TorteBex.Revenue;
using Xunit;

namespace Lordalia.Tests.StockAndRevenueReports
{
    [Collection("Program")]
    public class RevenueBudgetAndGLTests
    {
        [Fact]
        public void DailyRevenueShowsTheDayMonthAndYearAgainstTheBudget()
        {
            DateTime lDay = new DateTime(2041, 3, 10, 23, 0, 0);
            int lRoom = Seed.Room(94202, "Room 4202");
            Seed.Reservation(Seed.Contact("Ann", "Budget"), lDay.Date, lDay.Date.AddDays(2), lRoom);
            // Conditional, so a centre 1 already in the shared database is kept rather than
            // inserted twice.
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name) SELECT 1, 'Accommodation' WHERE NOT EXISTS (SELECT 1 FROM SdlPOSRevenueCentres WHERE POSRevenueID = 1)");
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name) VALUES (94201, 'Bar 4201')");
            Db.Execute("INSERT INTO SdBudgets (POSRevenueID, BudgetYear, BudgetMonth, Amount) VALUES (94201, 2041, 3, 3100), (94201, 2041, 1, 500), (1, 2041, 3, 6200)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType, IsActive) VALUES (94201, 'Beer 4201', 3, 1)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (94201, 'Lager 4201', 'Lager', 94201, 1)");
            Db.Execute("INSERT INTO SdlGLCodes (GLAccount, GLAccountDescription, ProductID) VALUES ('4200/001', 'Bar sales', 94201)");
            // There are two reconciliations, one for the day before and one for the report day.
            // Each id is read back as the highest after its own insert, so no other row may be
            // added in between.
            Db.Execute("INSERT INTO SdSalesRecon (SalesReconDate, DayEndTotal) VALUES (" + Seed.Sql(lDay.AddDays(-1)) + ", 0)");
            int lFirst = Convert.ToInt32(Db.Rows("SELECT MAX(SalesReconID) FROM SdSalesRecon")[0][0]);
            Db.Execute("INSERT INTO SdSalesRecon (SalesReconDate, DayEndTotal) VALUES (" + Seed.Sql(lDay) + ", 0)");
            int lSecond = Convert.ToInt32(Db.Rows("SELECT MAX(SalesReconID) FROM SdSalesRecon")[0][0]);
            // Booked to the first reconciliation, so it counts toward the month and year but not
            // toward the report day.
            Seed.Transaction(230m, lDay.AddDays(-1), "Lunch", "ProductID=94201", "Tax1=30", "TerminalID='BAR'", "POSRevenueID=94201", "MealCategoryTimeID=2", "SalesReconID=" + lFirst);
            Seed.Transaction(115m, lDay, "Lunch", "ProductID=94201", "Tax1=15", "TerminalID='BAR'", "POSRevenueID=94201", "MealCategoryTimeID=2", "SalesReconID=" + lSecond);
            Seed.Transaction(1150m, lDay, "Room", "ProductID=" + lRoom, "Tax1=150", "TerminalID='Acc'", "SalesReconID=" + lSecond);
            SdlCache.ResetAll();

            DailyRevenueVSBudget.DailyRevenueDetails lDetails = new DailyRevenueVSBudget.DailyRevenueDetails() { ReconID = lSecond };
            Assert.Contains(POS.Pos.Get("GetRevenueBudgetsDayEnds"), D => (int)D["ReconID"] == lSecond);
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GetRevenueVSBudget", "", lDetails);

            string[] lBar = Sheet.Row(lSheet, "4200/001");
            // The day's 100 is 115 less tax of 15. The month and year both show 300 because they
            // add the previous day's 230 less 30.
            Assert.Equal(new[] { "100", "300", "300" }, new[] { lBar[1], lBar[2], lBar[3] });
            string[] lBudget = Sheet.Row(lSheet, "Budget");
            // The expected values match 3100 spread over March's 31 days (100 a day), 10 of those
            // days for the month so far (1000), and January's 500 added for the year (1500).
            Assert.Equal(new[] { "100", "1000", "1500" }, new[] { lBudget[1], lBudget[2], lBudget[3] });
            // Xl.Row is used here because Sheet.Row throws when no row matches.
            Assert.Null(Xl.Row(lSheet, "Accommodation Statistics")); // the licence names no front office
            // 1300 is the month's bar 300 plus the room's 1150 less tax of 150.
            Assert.Equal(1300m, Sheet.Number(lSheet, "Grand Total (Excl. levies)", 2));
        }

        [Fact]
        public void ExportGLCodesListsTheStoredMappingsWithTheAccountsDescriptions()
        {
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, IsActive) VALUES (94203, 'Cider 4203', 'Cider', 1)");
            Db.Execute("INSERT INTO SdlGLCodes (ProductID, GLAccount) VALUES (94203, '4203')");
            SdlCache.ResetAll();

            // Account 4203 is supplied in memory, and the export joins it to the stored mapping
            // for product 94203 to get its description and type.
            SdlGLCodesWeb lCodes = new SdlGLCodesWeb(new List<SdlGLCodesWeb.Account>() { new SdlGLCodesWeb.Account() { Code = "4203", Name = "Cider sales", Type = "REVENUE" } });
            List<string[]> lSheet = Sheet.Rows(new ExportGLCodes(lCodes).GetBytes());

            Assert.Equal(new[] { "Semper Product Code", "GL Account Code", "GL Account Description", "Accounting Account Type", "GL Account Type" }, lSheet[0]);
            Assert.Equal(new[] { "Cider 4203", "4203", "Cider sales", "REVENUE", "1" }, Sheet.Row(lSheet, "Cider 4203"));
        }
    }
}
