/*
 * Drives four back-office services end to end through the shared Post and Get helpers: a stock
 * transfer, a G/L code round trip, a month-end export and Booking.com content on the hub. Each
 * test seeds only the rows it needs, using IDs from WebRatesAndChargingData. It checks the answers
 * against rows read straight from the database or the hub store. IDs such as 599999, which name no
 * record, are used to reach the failure paths.
 */
using System;
using System.Linq;
using ChannelHub;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebRatesAndCharging.WebRatesAndChargingData;

namespace Lordalia.Tests.WebRatesAndCharging
{
    /// <summary>a stock transfer, the G/L codes to and from Excel, a month-end's accounting data and Booking.com content.</summary>
    [Collection("Program")]
    public class BackOfficeTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so Ready runs before each one. Classes in the
        /// same named collection do not run in parallel.
        /// </summary>
        public BackOfficeTests()
        {
            Ready();
        }

        [Fact]
        public void StockMovedBetweenAreasWhereItIsOnHand()
        {
            // Ten units of wine on hand in the store give the transfer a balance to draw from.
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + kWine + ", " + kStore + ", 10, '2053-04-01')");
            JObject lMove = Obj("ProductID", kWine, "FromStorageAreaID", kStore, "Quantity", 4, "ToStorageAreaID", kBar, "ActiveUserID", kClerk);
            // Moving 4 of the 10 must leave exactly 4 at the bar, summed over every bar row for
            // the wine.
            Assert.True((bool)Post("SaveStockTransferInfo", "", lMove));
            Assert.Equal(4m, Convert.ToDecimal(Scalar("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WHERE ProductID = " + kWine + " AND StorageAreaID = " + kBar)));
            // Only 6 are left in the store after the first move, so asking for 7 must be refused.
            lMove["Quantity"] = 7;
            Assert.False((bool)Post("SaveStockTransferInfo", "", lMove));
        }

        [Fact]
        public void GLCodesExportedToExcelAndImportedBack()
        {
            JObject lCodes = Obj("TableData", new JArray(Obj("Name", "W05 Breakfast", "GLAccount", "4005", "GLAccountDescription", "W05 Food sales", "GLType", 1, "ID", kBreakfast)), "Accounts", new JArray());
            string lExcel = (string)Post("ExportGLCodesToExcel", "", lCodes);
            // The export result goes straight back in as the Data of an import, so the round trip
            // needs no file on disk.
            JToken lRead = Post("ImportGLCodes", "", Obj("FileName", "gl.xlsx", "Data", lExcel));
            JToken lRow = lRead["TableData"].Single(R => (int)R["ID"] == kBreakfast);
            Assert.Equal("4005", (string)lRow["GLAccount"]);
            // No category name was sent with the row, yet the imported row carries kBreakfast's
            // category name.
            Assert.Equal("W05 Meals", (string)lRow["ProductTypeName"]);
            // Data that cannot be read as the exported workbook still returns a table, with as
            // many rows as LoadGLCodesData gives.
            Assert.Equal(Post("LoadGLCodesData", "", new JArray())["TableData"].Count(), Post("ImportGLCodes", "", Obj("FileName", "gl.xlsx", "Data", "AAAA"))["TableData"].Count());
        }

        [Fact]
        public void MonthEndsAccountingDataAsJson()
        {
            // One night plus its levy is what gives the two lines, 1000 and 10, expected from the
            // accounting data below.
            int lRes = Stay(Room(6), Day(20), Day(21), kBob);
            Charge(lRes);
            Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance) VALUES (500130, '2053-04-30', 0)");
            // Tying the stay's transactions to month-end 500130 puts them in that export.
            Db.Execute("UPDATE SdTransactions SET MonthEndID = 500130 WHERE ReservationID = " + lRes);
            JToken lData = Post("GetAccountingData1", "pAccountingType=0&pExportID=500130", "");
            Assert.Equal(new DateTime(2053, 4, 30), (DateTime)lData["Balances"]["CloseDate"]);
            Assert.Equal(new[] { 1000m, 10m }, lData["Lines"].Select(L => (decimal)L["Amount"]));
            // An export ID with no month-end gives an empty Lines list rather than an error.
            Assert.Empty(Post("GetAccountingData1", "pAccountingType=0&pExportID=599999", "")["Lines"]);
        }

        [Fact]
        public void BookingComOpportunityActedOnAndRoomsUploaded()
        {
            // an opportunity and the rooms under a venue of the hub that these tests keep to themselves
            int lVenue = 500150;
            // The opportunity is saved directly to the hub store, so UploadOpportunity has
            // something to act on.
            HubStore.Save("BDCOpportunity", lVenue, 84, 500140, 500140, new SPMS2CRS.BDCOpportunity() { OpportunityID = "W05OPP", VenueID = lVenue, ChannelPropertyID = 500140, Title = "Add photos" });
            Assert.True((bool)Post("UploadOpportunity", "", Obj("OpportunityID", "W05OPP", "VenueID", lVenue, "ChannelPropertyID", 500140, "Action", "ACCEPT"))["Result"]);
            // The action is read back from the store, not from the service's reply.
            Assert.Equal("ACCEPT", HubStore.Values<SPMS2CRS.BDCOpportunity>("BDCOpportunity", -1, -1, 500140).Single().Action);
            // An unknown opportunity ID comes back as MessageText rather than as an exception.
            Assert.Equal("Opportunity 'W05X' not found", (string)Post("UploadOpportunity", "", Obj("OpportunityID", "W05X", "VenueID", lVenue, "ChannelPropertyID", 500140))["MessageText"]);

            JToken lUploaded = Get("UploadRoomRoomTypes", "pVenueID=" + lVenue + "&" + kBy);
            // The message text is passed to Assert.True, so a failed upload shows the service's
            // reason.
            Assert.True((bool)lUploaded["Result"], (string)lUploaded["MessageText"]);
            Assert.Contains(HubStore.Values<SPMS2CRS.SdlRoom>("Room", lVenue), R => R.ProductID == Room(1));
        }
    }
}
