/*
 * Checks the settings actions of the web controller: the generic lookup-table editor, product
 * types and statuses, product display order, POS terminals and revenue centres, payment devices,
 * and a set of reference lists. Each test seeds the database and adds its own rows by SQL, then
 * reads them back through Get and Post, so the checks cover both what the settings screens save
 * and what they list. Many actions answer with a Result flag and a MessageText, and lookups for an
 * ID with no row return an object with a marker ID instead of null. The marker is -1 for products
 * and revenue centres and 0 for payment devices.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMaintenanceAndSettings.Data;

namespace Lordalia.Tests.WebMaintenanceAndSettings
{
    /// <summary>WEBController.MaintenanceAndSettings's settings: the generic table set-up, product types, statuses and display order, POS terminals and revenue centres, payment and reference lists.</summary>
    [Collection("Program")]
    public class SettingsTests
    {
        [Fact]
        public void ATableEntryIsRenamedListedAndMadeInactiveButNotGivenAnotherEntrysName()
        {
            Seed();
            Db.Execute("INSERT INTO SdlMarketCategories (MarketCategoryID, Name, IsActive) VALUES (1100001, 'W19 Leisure', 1), (1100002, 'W19 Business', 1)");
            // MarketCategories is chosen by table type. The same prefix is reused for saving,
            // listing and deactivating entries.
            string lTable = "pTableType=MarketCategories&pSelectedOptionID=0";
            Assert.True((bool)Get("SaveDataTableEntry", lTable + "&pItemID=1100001&pValueStr=W19 Holiday")["Result"]);
            // A name already used by another entry of the same table is refused with a message,
            // and so is an empty name. Neither refused save changes the name saved above.
            JToken lTaken = Get("SaveDataTableEntry", lTable + "&pItemID=1100001&pValueStr=W19 Business");
            Assert.False((bool)lTaken["Result"]);
            Assert.Contains("already", (string)lTaken["MessageText"]);
            Assert.False((bool)Get("SaveDataTableEntry", lTable + "&pItemID=1100001&pValueStr=")["Result"]);
            // pIsActive=true lists only active entries, so the entry deactivated below must then
            // be missing from the listing.
            string lSetup = lTable + "&pColumns=1&pFirstNameText=&pLastNameText=&pRoomTypeID=0&pIsActive=true";
            Assert.Contains(Get("DoDataTablesSetup", lSetup), R => (int)R["ID"] == 1100001 && (string)R["Name"] == "W19 Holiday");

            Assert.True((bool)Get("DoDataTablesDelete", lTable + "&pRowItemID=1100001&pIsActive=false")["Result"]);
            Assert.DoesNotContain(Get("DoDataTablesSetup", lSetup), R => (int)R["ID"] == 1100001);
            Assert.False((bool)Get("DoDataTablesDelete", lTable + "&pRowItemID=1199999&pIsActive=false")["Result"]);

            // The rooms of one room type come back by name, so the order of this array is part of
            // what is checked.
            Assert.Equal(new[] { "W19 Room 1", "W19 Room 2" }, Get("DoDataTablesSetup", "pTableType=Rooms&pSelectedOptionID=0&pColumns=1&pFirstNameText=&pLastNameText=&pIsActive=true&pRoomTypeID=" + kRooms)
                                                                  .Select(R => (string)R["Name"]).ToArray());
            // The listed name joins the room type and its description, because pIncludeDesc is
            // true.
            Assert.Contains(Get("LoadDataTableRoomTypes", "pType=Accommodation&pIncludeDesc=true&pExcludeAllConf=true"), T => (string)T["Name"] == "W19 Rooms - Garden rooms");
        }

        [Fact]
        public void ProductTypesAndStatusesAreCheckedForTheirProducts()
        {
            Seed();
            // A product type is reported as having products only when products are on it. The
            // empty type answers false.
            Assert.True((bool)Get("CheckProductsOnProductType", "pProductTypeID=" + kRooms));
            Assert.False((bool)Get("CheckProductsOnProductType", "pProductTypeID=" + kEmptyType));
            Assert.Equal("W19 Rooms", (string)Get("GetProductType", "pTypeID=" + kRooms)["Name"]);
            Assert.True((bool)Get("ReloadProductTypes"));
            Assert.Contains(Get("GetProductTypes"), T => (int)T["ProductTypeID"] == kEmptyType);
            Assert.Equal("W19 Room 1", (string)Get("LoadProduct1", "pProductTypeID=" + kRooms + "&pProductID=" + kRoom1)["Name"]);
            // An unknown product comes back as an object with ProductID -1, not as null.
            Assert.Equal(-1, (int)Get("LoadProduct1", "pProductTypeID=" + kRooms + "&pProductID=1199999")["ProductID"]);

            // A product status in use by a product may not be deactivated, while an unused status
            // may.
            Db.Execute("UPDATE SdlProducts SET ProductStatusID = 25500 WHERE ProductID = " + kRoom1);
            Assert.False((bool)Get("MayDeactivateProductStatus", "pProductStatusID=25500"));
            Assert.True((bool)Get("MayDeactivateProductStatus", "pProductStatusID=25501"));
        }

        [Fact]
        public void TheDisplayOrderIsSetOnlyForProductsThereAre()
        {
            Seed();
            // The seeded order puts room 2 before room 1. The new sequence reverses this, and a
            // sequence for a product ID with no row is refused.
            int[] lOrder = Get("GetProductDisplaySequences").Where(P => (int)P["ProductTypeID"] == kRooms).Select(P => (int)P["ProductID"]).ToArray();
            Assert.Equal(new[] { kRoom2, kRoom1 }, lOrder);
            Assert.True((bool)Post("SetProductSequence", "", new JArray(new JObject() { { "ID", kRoom1 }, { "Sequence", 1 } }, new JObject() { { "ID", kRoom2 }, { "Sequence", 2 } })));
            Assert.Equal(new[] { kRoom1, kRoom2 }, Get("GetProductDisplaySequences").Where(P => (int)P["ProductTypeID"] == kRooms).Select(P => (int)P["ProductID"]).ToArray());
            Assert.False((bool)Post("SetProductSequence", "", new JArray(new JObject() { { "ID", 1199999 }, { "Sequence", 3 } })));
        }

        [Fact]
        public void TerminalsAreCheckedForTheirNamesNumbersAndRevenueCentres()
        {
            Seed();
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name, IsActive) VALUES (1100001, 'W19 Pool bar', 1)");
            // The first terminal has no revenue centre, while the second has the new pool bar
            // centre.
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, TerminalName, RevGroup, Printer) VALUES (1100001, 'W19-1', 'W19 Bar', NULL, 'W19 Printer'), (1100002, 'W19-2', 'W19 Pool', 1100001, NULL)");
            int lLine = Line(kCancelled, kRoom1, 5);
            // Ties the first terminal to a sales reconciliation through a transaction, which is
            // what TerminalsHasRevenueCentre inspects.
            Db.Execute("UPDATE SdTransactions SET POSTerminalIDs = 'W19-1', SalesReconID = 1100001 WHERE TransactionID = " + lLine);

            Assert.Contains(Get("LoadAllTerminals"), T => (int)T["PosTerminalID"] == 1100001 && (string)T["TerminalName"] == "W19 Bar");
            Assert.Contains("W19 Printer", Get("loadTerminalPrinters").Select(P => (string)P));
            // A terminal's own name and number do not clash with itself. A new terminal (ID 0)
            // that reuses the name fails even with another number, and its message names the
            // clashing terminal.
            Assert.True((bool)Get("CountTerminalsInfoInDB", "pPosTerminalID=1100001&pTerminalName=W19 Bar&pTerminalNo=W19-1")["Result"]);
            JToken lClash = Get("CountTerminalsInfoInDB", "pPosTerminalID=0&pTerminalName=W19 Bar&pTerminalNo=W19-7");
            Assert.False((bool)lClash["Result"]);
            Assert.Contains("W19 Bar", (string)lClash["MessageText"]);
            // Passing a terminal ID leaves that terminal out of the count, so the count with ID 0
            // is one higher.
            Assert.Equal((int)Get("CountTerminalsInDB", "pTerminalID=0") - 1, (int)Get("CountTerminalsInDB", "pTerminalID=1100001"));

            // The day-end check lists the terminals in the reconciliation that have no revenue
            // centre. Once the first terminal gets one, the check passes.
            JToken lCheck = Get("TerminalsHasRevenueCentre", "pReportType=DayEnd&pReconID=1100001");
            Assert.False((bool)lCheck["Result"]);
            Assert.Equal("These terminals have no revenue centre: W19 Bar", (string)lCheck["MessageText"]);
            Db.Execute("UPDATE SdPosTerminals SET RevGroup = 1100001 WHERE PosTerminalID = 1100001");
            Assert.True((bool)Get("TerminalsHasRevenueCentre", "pReportType=DayEnd&pReconID=1100001")["Result"]);

            Assert.Contains(Get("LoadPOSRevenues"), R => (int)R["ID"] == 1100001 && (string)R["Name"] == "W19 Pool bar");
            Assert.Equal("W19 Pool bar", (string)Get("GetRevenueDetails", "pRevenueID=1100001")["Name"]);
            // An unknown revenue centre comes back with POSRevenueID -1.
            Assert.Equal(-1, (int)Get("GetRevenueDetails", "pRevenueID=1199999")["POSRevenueID"]);
        }

        [Fact]
        public void PaymentDevicesMayNotShareAPort()
        {
            Seed();
            Db.Execute("INSERT INTO SdlPaymentDevices (PaymentDeviceID, Name, DeviceType, IPAddress, IPPort, IsActive) VALUES (25500, 'W19 Card machine', 1, '127.0.0.1', 25500, 1)");
            // An unknown payment device comes back with PaymentDeviceID 0, not -1.
            Assert.Equal("W19 Card machine", (string)Get("LoadPaymentDevice", "pPaymentDeviceID=25500")["Name"]);
            Assert.Equal(0, (int)Get("LoadPaymentDevice", "pPaymentDeviceID=25999")["PaymentDeviceID"]);
            // The port count leaves out the device given, so a device does not clash with its own
            // port but a new device would.
            Assert.Equal(1, (int)Get("CountDevicePort", "pPortNumber=25500&pPaymentDeviceID=0"));
            Assert.Equal(0, (int)Get("CountDevicePort", "pPortNumber=25500&pPaymentDeviceID=25500"));
        }

        [Fact]
        public void TheReferenceListsHoldWhatTheirTablesHold()
        {
            Seed();
            Db.Execute("INSERT INTO SdlContactTypes (ContactTypeID, Name, IsActive) VALUES (25500, 'W19 Tour guide', 1)");
            Db.Execute("INSERT INTO SdlCashDenominations (DenominationID, Description, Value, IsActive) VALUES (25500, 'W19 coin', 0.25, 1)");
            // The levy taxes are inserted in descending order but expected back in ascending
            // order.
            Db.Execute("INSERT INTO SxLevyTaxes (LevyID, TaxID) VALUES (25500, 25502), (25500, 25501)");
            Db.Execute("INSERT INTO SdHTMLDocs (HTMLDocID, Name) VALUES (1100001, 'W19 Welcome')");
            // An automated entry may fall before arrival: its negative day offset must come back
            // unchanged.
            Db.Execute("INSERT INTO SdAutomateEntries (EntryID, Description, HTMLDocID, DaysFromArrival, IsActive) VALUES (1100001, 'W19 Welcome letter', 1100001, -3, 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (1100001, 'W19 Cellar', 1)");
            Db.Execute("INSERT INTO SdlPredefinedTables (PredefinedTableID, Name) VALUES (25500, 'W19 Terrace 4')");
            Db.Execute("INSERT INTO SdlMealCategories (MealCategoryID, Name) VALUES (25500, 'W19 Brunch')");

            Assert.Contains(Get("LoadAllContactTypes"), T => (string)T["Name"] == "W19 Tour guide");
            Assert.Contains(Get("LoadCashDenominations"), D => (int)D["DenominationID"] == 25500 && (decimal)D["Value"] == 0.25m);
            Assert.Equal(new[] { 25501, 25502 }, Get("GetLevyTaxIDs", "pLevyID=25500").Select(T => (int)T).ToArray());
            Assert.Equal(-3, (int)Get("LoadAutomateEntries").Single(E => (int)E["EntryID"] == 1100001)["DaysFromArrival"]);
            Assert.Contains(Get("LoadAllStorageAreas"), A => (int)A["AreaID"] == 1100001);
            Assert.Equal("W19 Cellar", (string)Get("GetStorageAreaName", "pStorageAreaID=1100001"));
            Assert.Contains(Get("LoadPreDefinedTables"), T => (string)T["Name"] == "W19 Terrace 4");
            Assert.Contains(Get("LoadAllMealCategory"), M => (string)M["Name"] == "W19 Brunch");
            Assert.Contains(Get("LoadAllProducts"), P => (int)P["ProductID"] == kRoom1);
            // This list uses a lowercase name key, unlike the other lists.
            Assert.Contains(Get("GetLookupBankAccountTypes"), T => (string)T["name"] == "Savings");
            Assert.Contains(Get("GetZapperCurrencies"), C => (string)C["Text"] == "ZAR");
        }
    }
}
