/*
 * Runs cash-ups through the program's actions and checks that the checks, history, management
 * views and reports agree on the same numbers. Each test makes its own users with Data.User and
 * gives them a sale and two payments through sell. Those IDs sit in the 6001xx block, spaced ten
 * apart, so the three lines never collide. A cash-up closes the user's open lines, so the order of
 * calls matters: a second cash-up for the same user finds nothing unless sell runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordalia.Tests.FinanceReports;
using Newtonsoft.Json.Linq;
using SdlUtils;
using TorteBex.Cashup;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebDayEndAndMonthEnd
{
    /// <summary>Cash-up and cash-up management, through the program's actions.</summary>
    [Collection("Program")]
    public class CashupJobTests
    {
        /// <summary>
        /// Today as yyyy-MM-dd, for the date parameters of the history and management actions.
        /// </summary>
        static string Today { get { return DateTime.Today.ToString("yyyy-MM-dd"); } }

        /// <summary>User pUserID sells colas for 100 and takes 60 cash and 40 by card (IDs from pFirstID).</summary>
        static void sell(int pUserID, int pFirstID)
        {
            // Sales are positive amounts and payments negative; the three lines take consecutive
            // IDs starting at pFirstID.
            Data.Transaction(pFirstID, 100, DateTime.Now, "UserID=" + pUserID, "ProductID=" + Data.kCola);
            Data.Transaction(pFirstID + 1, -60, DateTime.Now, "UserID=" + pUserID, "PaymentTypeID=1");
            Data.Transaction(pFirstID + 2, -40, DateTime.Now, "UserID=" + pUserID, "PaymentTypeID=2");
        }

        [Fact]
        public void CashUpClosesTheUsersLinesAndAgreesWithTheCashUpReports()
        {
            Data.User(600001, "Cashier", true);
            sell(600001, 600101);
            Assert.True((bool)Get("AnyOutstandingCashups", "pUserID=600001"));
            Assert.True((bool)Get("CashupButtonEnabled", "pUserID=600001"));
            // Cash is the user's cash payment as stored, so it is negative.
            Assert.Equal(-60m, (decimal)Get("LoadCashUpUsers").Single(U => (int)U["UserID"] == 600001)["Cash"]);
            // Before a cash-up (pCashUpID 0), the lines come back as the sale of 100 and the
            // payments summed: -60 + -40 = -100.
            Assert.Equal(new[] { 100m, -100m }, Get("LoadCashupTransactions", "pUserID=600001&pCashUpID=0&pExcludeCheckBox=false&pDetailRadioButton=false&pSummaryRadioButton=false")
                                                 .Select(L => (decimal)L["Amount"]).ToArray());

            // Declares 55 cash counted; the check closes the lines and returns the new cash-up's
            // ID.
            JToken lCheck = Get("doCashUpCheck", "pUserID=600001&ptotalCashOnHand=55&pCashUpID=0");
            Assert.True((bool)lCheck["doCashupChecked"]);
            int lCashUpID = (int)lCheck["cashUpID"];
            // The same call again finds no open lines and reports false.
            Assert.False((bool)Get("doCashUpCheck", "pUserID=600001&ptotalCashOnHand=55&pCashUpID=0")["doCashupChecked"]);
            Assert.False((bool)Get("AnyOutstandingCashups", "pUserID=600001"));
            // Read by cash-up ID with detail, all three lines come back.
            Assert.Equal(3, Get("LoadCashupTransactions", "pUserID=0&pCashUpID=" + lCashUpID + "&pExcludeCheckBox=true&pDetailRadioButton=true&pSummaryRadioButton=false").Count());
            // Over is counted cash minus cash taken: 55 - 60 = -5.
            Assert.Equal(-5m, (decimal)Get("LoadHistoryCashups", "pIgnore=false&pCashUpSearchID=" + lCashUpID + "&pUserIDSearch=600001&pFromDate=" + Today + "&pToDate=" + Today).Single()["Over"]);

            // what the cash-up reports read for the day: the same sales, payments and shortfall
            JToken lManaged = Post("LoadPerUserCashUp", "pUserID=-1&pUserDesc=&pDate=" + Today, new[] { 600001 }).Single();
            // The per-user row carries the same figures: sales 100, cash -60, card -40, counted
            // 55, over -5.
            Assert.Equal(new[] { 100m, -60m, -40m, 55m, -5m }, new[] { "Sales", "Cash", "CreditCard", "cashupTotal", "Over" }.Select(F => (decimal)lManaged[F]).ToArray());
            // The download arrives as base64 text of a workbook, decoded here into rows.
            List<string[]> lReport = Xl.Rows(Convert.FromBase64String((string)Post("DownloadNewCashupReport", "pUserID=600001&pCashUpID=" + lCashUpID + "&pIsConsolidated=false", new object())));
            // The report built from Cashup.LoadCashUpTransNew's rows shows the cola sale of 100,
            // as the download does.
            Assert.Equal(100m, Xl.Number(WebStockReports.WebStockReportsData.PostSheet("GetNewCashupReport", "pUserID=600001&pCashUpID=" + lCashUpID + "&pIsConsolidated=false", Cashup.LoadCashUpTransNew(600001, lCashUpID, false)), "W6 Cola", 2));
            Assert.Equal(100m, Xl.Number(lReport, "W6 Cola", 2));
            // The shortfall of -5 shows on the "Short" row.
            Assert.Equal(-5m, Xl.Number(lReport, "Short", 2));
            // The management summary report, given the per-user row, shows the same sales of 100.
            Assert.Equal(100m, Xl.Number(WebStockReports.WebStockReportsData.PostSheet("GetCashupManagementSummaryReport", "pCashupDate=" + Today + "&pIsSummarizedCashup=false&pFromDate=" + Today + "&pToDate=" + Today, new JArray(lManaged)), "Sales", 1));
        }

        [Fact]
        public void CashUpWithoutCountAndConsolidation()
        {
            Data.User(600002, "Desk");
            Data.User(600003, "Bar");
            sell(600002, 600111);
            sell(600003, 600121);
            // doCashUp closes the lines without a count; a second call has nothing left to close.
            JToken lFirst = Get("doCashUp", "pUserID=600002");
            Assert.True((bool)lFirst["Result"]);
            Assert.False((bool)Get("doCashUp", "pUserID=600002")["Result"]);
            // With no count declared, Over is 0.
            Assert.Equal(0m, (decimal)Get("LoadHistoryCashups", "pIgnore=true&pCashUpSearchID=" + lFirst["ID"] + "&pUserIDSearch=0&pFromDate=" + Today + "&pToDate=" + Today).Single()["Over"]);
            // 60 counted against 60 cash, so there is no shortfall.
            int lSecond = (int)Get("doCashUpCheck", "pUserID=600003&ptotalCashOnHand=60&pCashUpID=0")["cashUpID"];

            int lConsolidated = (int)Get("getNewConsolidatedCashupNumber");
            // The consolidated number is expected to be above the IDs of the cash-ups already
            // made.
            Assert.True(lConsolidated > lSecond);
            Assert.True((bool)Get("addConsolidatedID", "pConsCashUpID=" + lConsolidated + "&pCashUpID=" + lFirst["ID"] + "&pActiveUserID=600002"));
            Assert.True((bool)Get("addConsolidatedID", "pConsCashUpID=" + lConsolidated + "&pCashUpID=" + lSecond + "&pActiveUserID=600002"));
            // Searching by the consolidated ID returns both linked cash-ups.
            JToken lJoined = Get("LoadHistoryCashups", "pIgnore=true&pCashUpSearchID=" + lConsolidated + "&pUserIDSearch=0&pFromDate=" + Today + "&pToDate=" + Today);
            Assert.Equal(new[] { lConsolidated, lConsolidated }, lJoined.Select(C => (int)C["ConsCashUpID"]).ToArray());
            // Users are listed by first and last name; the user made with "Bar" is expected as
            // "Sam Bar".
            Assert.Contains(Get("loadCashupSearchUserComboBox"), U => (string)U["UserName"] == "Sam Bar");

            int lHanded = (int)Get("getNewConsolidatedCashupNumber");
            sell(600002, 600161);
            // A number handed out by getNewConsolidatedCashupNumber is not reused as the ID of a
            // later cash-up.
            Assert.NotEqual(lHanded, (int)Get("doCashUp", "pUserID=600002")["ID"]);
        }

        [Fact]
        public void AnOpenTabHoldsTheCashUpBack()
        {
            Data.User(600004, "Waiter");
            sell(600004, 600131);
            // An open tab of the waiter keeps the cash-up button disabled until the tab is closed.
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, UserID, Closed) VALUES (600135, 'W6 open', 600004, 0)");
            Assert.False((bool)Get("CashupButtonEnabled", "pUserID=600004"));
            Assert.True((bool)Get("ConsolidateCashupPosCheck"));
            Db.Execute("UPDATE SdPosTabs SET Closed=1 WHERE PosTabID=600135");
            Assert.True((bool)Get("CashupButtonEnabled", "pUserID=600004"));
        }

        [Fact]
        public void CashUpManagementSummarisesAndDetailsTheUsersCashUps()
        {
            Data.User(600005, "Manager", true);
            sell(600005, 600141);
            // First cash-up: 60 counted against 60, over 0. Second: 50 counted against 60, over
            // -10.
            int lFirst = (int)Get("doCashUpCheck", "pUserID=600005&ptotalCashOnHand=60&pCashUpID=0")["cashUpID"];
            sell(600005, 600151);
            int lSecond = (int)Get("doCashUpCheck", "pUserID=600005&ptotalCashOnHand=50&pCashUpID=0")["cashUpID"];

            JToken lRows = Post("LoadSummarizedUserCashUps", "pUserID=600005&pUserDesc=Sam&pFromDate=" + Today + "&pToDate=" + Today, new int[0]);
            // One total row followed by one sub-row for each cash-up.
            Assert.Equal(new[] { false, true, true }, lRows.Select(R => (bool)R["SubRow"]).ToArray());
            Assert.Equal(lFirst + "," + lSecond, (string)lRows[0]["CashupNumberIDs"]);
            // Totals: sales 100 + 100 = 200, and over 0 + -10 = -10.
            Assert.Equal(new[] { 200m, -10m }, new[] { "Sales", "Over" }.Select(F => (decimal)lRows[0][F]).ToArray());

            JToken lDetail = Get("loadDetailedCashUpManagement", "pcashUpID=" + lSecond);
            // The detail of the second cash-up holds only its own sale of 100.
            Assert.Equal(100m, (decimal)lDetail.Single(L => (string)L["Category"] == "Sales")["Amount"]);
            Assert.Equal(new[] { -50m, -200m }, lDetail.Where(L => (string)L["Category"] == "Declared").Select(L => (decimal)L["Amount"]).ToArray());
            Assert.Contains(Get("loadCashupManagementUsers"), U => (int)U["UserID"] == 600005);
        }

        [Fact]
        public void CashCountListsTheDenominationsAndTheUserIsNamed()
        {
            // Adds a denomination, expects it listed with quantity 0, then deletes it so later
            // lists do not show it.
            Db.Execute("INSERT INTO SdlCashDenominations (Description, Value) VALUES ('W6 R200', 200)");
            Assert.Equal(0, (int)Get("PopulateCashOnHand").First(D => (string)D["Description"] == "W6 R200")["Quantity"]);
            Db.Execute("DELETE FROM SdlCashDenominations WHERE Description='W6 R200'");
            Data.User(600006, "Named");
            Assert.Equal("Sam Named", (string)Get("getFirstandLastNameFromCache", "pUserID=600006"));
        }
    }
}
