/*
 * Checks the accounting side of the masters and billing controller: day-end lists and their
 * transactions, accounting export data, GL and analysis-category mappings for revenue centres and
 * products, and the key statistics and occupancy graphs. Each test calls Ready to set up its data,
 * then reads the results through Get and Post and compares them with the values that data gives.
 * Mapping saves are checked both for success and for a refused save that leaves the stored
 * mappings unchanged.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMastersAndBilling.Data;

namespace Lordalia.Tests.WebMastersAndBilling
{
    /// <summary>WEBController.MastersAndBilling's day-end lists, accounting data and mappings, and the key statistics graphs.</summary>
    [Collection("Program")]
    public class AccountingJobTests
    {
        [Fact]
        public void DayEndsTheirTransactionsAndAccountingData()
        {
            Ready();
            // The day-end total is the sum of its transactions: 250 + (-100) = 150.
            JToken lDayEnd = Get("ListDayEnds").Single(D => (int)D["DayEndNo"] == kDayEnd);
            Assert.Equal(new object[] { 150m, "Wanda Twelve" }, new object[] { (decimal)lDayEnd["DayEndTotal"], (string)lDayEnd["CreatedUser"] });
            Assert.Equal(new[] { "W12 S2 250", "W12 Refund -100" }, Get("ListDayEndTransactions", "pDayEndNo=" + kDayEnd).Select(T => T["Description"] + " " + (decimal)T["Amount"]).ToArray());
            JToken lData = Get("GetAccountingData", "pAccountingType=1&pExportID=" + kDayEnd);
            // The accounting data for the day end returns Sales lines before Expenses lines, along
            // with the close date of its balances.
            Assert.Equal(new[] { "Sales", "Expenses" }, lData["Lines"].Select(L => (string)L["Kind"]).ToArray());
            Assert.Equal(new DateTime(1983, 4, 12), (DateTime)lData["Balances"]["CloseDate"]);
        }

        [Fact]
        public void RevenueCentresMapToGLAccountsAndAnalysisCategories()
        {
            Ready();
            JToken lCentre = Get("LoadRevCentreMapping").Single(C => (int)C["POSRevenueID"] == kDeliCentre);
            Assert.Equal("W12-4100", (string)lCentre["GLAccount"]);
            // Both GL accounts of the revenue category come back in account order.
            Assert.Equal(new[] { "W12-4100", "W12-4200" }, Get("GetAccountCategories").Single(C => (string)C["Category"] == "W12 Revenue")["GLAccounts"].Select(A => (string)A).ToArray());
            Assert.Contains(Get("GetRevCentreGLCodes"), C => (int)C["POSRevenueID"] == kDeliCentre && (string)C["GLAccount"] == "W12-4100");
            // The GL mapping for a user gives both the revenue centre's account and a product's
            // own account, which can differ.
            JToken lMapping = Get("GetGLMapping", "pUserID=" + kClerk);
            Assert.Equal("W12-4100", (string)lMapping["RevenueCentres"].Single(C => (int)C["POSRevenueID"] == kDeliCentre)["GLAccount"]);
            Assert.Equal("W12-4200", (string)lMapping["Items"].Single(I => (string)I["Type"] == "Product" && (int)I["ID"] == kHam)["GLAccount"]);

            JArray lMappings = new JArray(new JObject() { { "POSRevenueID", kDeliCentre }, { "Category", "Department" }, { "Option", "Deli" } });
            Assert.True((bool)Post("SaveAnalysisMappings", "pAccountingSystem=26012", lMappings)["Result"]);
            JToken lSaved = Assert.Single(Get("GetAnalysisMappings")["Categories"], M => (int)M["AccountingSystem"] == 26012);
            Assert.Equal(new[] { "W12 Deli counter", "Department", "Deli" }, new[] { (string)lSaved["RevenueCentre"], (string)lSaved["Category"], (string)lSaved["Option"] });
            // The same array is reused with a revenue centre ID that has no row. That save is
            // refused, and the one saved mapping for this accounting system stays as it was.
            lMappings[0]["POSRevenueID"] = 1299999;
            JToken lRefused = Post("SaveAnalysisMappings", "pAccountingSystem=26012", lMappings);
            Assert.False((bool)lRefused["Result"]);
            Assert.Single(Get("GetAnalysisMappings")["Categories"], M => (int)M["AccountingSystem"] == 26012);
        }

        [Fact]
        public void KeyStatisticsGraphsOfASuiteStay()
        {
            Ready();
            JArray lTypes = new JArray(new JObject() { { "TypeID", kSuites }, { "Name", "W12 Suites" } });
            // The range runs from the arrival date to two days later.
            string lDates = "pStartDate=" + Query(kArrival) + "&pEndDate=" + Query(kArrival.AddDays(2));
            JToken lGraph = Post("GetKeyStatsGraphData", lDates + "&pIncludeCompTypes=true&pBookedBy=false&pPayResp=false&pResPax=true&pResText1=false&pResType=false&pBusSource=false" +
                                 "&pNationality=false&pShowAmountVatIncl=true&pShowGhostRooms=true", lTypes);
            // Only one row exists for two guests per room, and it counts four room nights for the
            // suite stay.
            Assert.Equal(4, (int)Assert.Single(lGraph["TableItems"], I => (string)I["ReportType"] == "Pax per Room = 2")["RoomNights"]);
            JObject lFilter = new JObject() { { "Complimentary", true }, { "IncludingTax", true }, { "Type", -1 }, { "BusSource", -1 }, { "Nationality", -1 }, { "ReservationStatus", -1 },
                                              { "BookedBy", -1 }, { "PayResp", -1 }, { "ResText1", -1 }, { "Room", -1 }, { "ProductTypes", lTypes } };
            JToken lOccupancy = Post("GetOccGraphData", lDates, lFilter);
            // The occupancy graph returns one accommodation value per item in date order. All
            // filters are -1, and complimentary stays and tax are included.
            Assert.Equal(new[] { 500m, 400m, 200m }, lOccupancy["TableItems"].Select(I => (decimal)I["AccValue"]).ToArray());
        }
    }
}
