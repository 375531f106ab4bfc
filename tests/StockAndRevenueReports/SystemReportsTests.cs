/*
 * Logs three activities for a seeded user and checks the employee activity log sheet, then checks
 * the employee security sheet against a posted list of allowed security ids. Both sheets come from
 * WebStockReports.WebStockReportsData.PostSheet with query-string parameters.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex;
using TorteBex.Other;
using TorteBex.SystemReports;
using Xunit;

namespace Lordalia.Tests.StockAndRevenueReports
{
    [Collection("Program")]
    public class SystemReportsTests
    {
        [Fact]
        public void EmployeeActivityLogListsWhatTheProgramLogged()
        {
            // The user row supplies the name expected in the log's first column, and the cache
            // reset lets the report find it.
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname) VALUES (9601, 'clerk', 'Cleo', 'Clerk')");
            SdlCache.ResetAll();
            SdlActivityLog.AddActivity("Stock of product 1 changed by 5", ActivityCategory.Stock, 9601, 9601);
            SdlActivityLog.AddActivity("Stock take 9601 listed", ActivityCategory.StockTakes, 9601, 9601);
            SdlActivityLog.AddActivity("Day end 9601 run", ActivityCategory.DAYEND, 9601, 9601);

            // Today is both the start and the end date, for user 9601 and category -1. Entries
            // from all three categories logged above are expected.
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GenerateEmployeeActivityLogReport", "pStartDate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&pEndDate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&pResID=&pSelectedCategory=-1&pSearchDates=true&pUserID=9601", new object());

            string[] lRow = Sheet.Row(lSheet, "Stock of product 1 changed by 5");
            Assert.Equal("Cleo Clerk", lRow[0]);
            Assert.Contains("9601", lRow);
            Assert.NotNull(Sheet.Row(lSheet, "Stock take 9601 listed"));
            Assert.NotNull(Sheet.Row(lSheet, "Day end 9601 run"));
        }

        [Fact]
        public void EmployeeSecurityShowsWhatTheEmployeeIsAllowed()
        {
            Db.Execute("INSERT INTO SdlAppSecurities (AppSecurityID, Name, Description) VALUES (9602, 'Void', 'Void a sale'), (9603, 'Refund', 'Refund a sale')");
            SdlCache.ResetAll();

            // Only 9602 is posted as allowed, so Void shows Yes and Refund shows No.
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GenerateEmployeeSettingsReport", "pUserID=9601", new List<int>() { 9602 });

            Assert.Equal(new[] { "Yes", "9602", "Void", "Void a sale" }, Sheet.Row(lSheet, "Void"));
            Assert.Equal("No", Sheet.Row(lSheet, "Refund")[0]);
        }
    }
}
