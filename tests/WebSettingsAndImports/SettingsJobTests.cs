using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PayBayStandIn;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebSettingsAndImports.Data;

namespace Lordalia.Tests.WebSettingsAndImports
{
    /// <summary>The settings screens of WEBController.SettingsAndImports: payment, expense, tax, levy, revenue centre and currency; reservation settings; the product catalogue; terminals and card devices.</summary>
    [Collection("Program")]
    public class SettingsJobTests
    {
        public SettingsJobTests()
        {
            Seed();
        }

        [Fact]
        public void FinancialSettingsAreSavedAndAUsedCurrencyStays()
        {
            Assert.True((bool)Post("SavePaymentType", "", new { PaymentTypeID = -1, Description = "W3 Voucher", IsActive = true }));
            Assert.True((bool)Post("SaveExpenseType", "", new { ExpenseTypeID = -1, Description = "W3 Breakage", IsTaxable = true, TaxID = 300001, IsActive = true }));
            // The join of the two tables gives a count of 1 only when each description is found
            // once and the expense type carries tax 300001.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SdlPaymentTypes P, SdlExpenseTypes E WHERE P.Description = 'W3 Voucher' AND E.Description = 'W3 Breakage' AND E.TaxID = 300001")));
            // This body uses m-prefixed field names, and the 16.5 percentage reads back exactly as
            // a decimal.
            Assert.True((bool)Post("SaveTaxInfo", "pTaxID=300002", new { mName = "W3 Old tax", mPercentage = 16.5, mIsActive = false }));
            Assert.Equal(16.5m, Convert.ToDecimal(Scalar("SELECT Percentage FROM SdlTaxes WHERE TaxID = 300002")));

            Assert.True((bool)Post("SaveLevies", "", new { mLevyID = -1, mName = "W3 Tourism", mPercentage = 1m, mIsActive = true, mAccomOnly = true, mDescription = "W3 levy" }));
            // The save returns only a flag, so the new levy's id is looked up by its name.
            int lLevy = Convert.ToInt32(Scalar("SELECT LevyID FROM SdlLevies WHERE Name = 'W3 Tourism'"));
            // The same tax id posted twice is accepted, and the link reads back as tax 300001.
            Assert.True((bool)Post("PutLeviesTaxes", "pLevyID=" + lLevy, new[] { 300001, 300001 }));
            Assert.Equal(300001, Convert.ToInt32(Scalar("SELECT TaxID FROM SxLevyTaxes WHERE LevyID = " + lLevy)));

            Assert.True((bool)Post("SaveRevenueDetails", "pAllocateID=-1", new { POSRevenueID = -1, Name = "W3 Pool bar", IsActive = true }));
            Assert.True((bool)Post("SaveRevenueDetails", "pAllocateID=-1", new { POSRevenueID = -1, Name = "W3 Main bar", IsActive = true }));
            // Both centres were created with pAllocateID -1, and their ids are found by name
            // because the save returns only a flag.
            int lPool = Convert.ToInt32(Scalar("SELECT POSRevenueID FROM SdlPOSRevenueCentres WHERE Name = 'W3 Pool bar'"));
            int lMain = Convert.ToInt32(Scalar("SELECT POSRevenueID FROM SdlPOSRevenueCentres WHERE Name = 'W3 Main bar'"));
            // Transaction 300095 is put on the pool bar so the deactivation below has a
            // transaction to move.
            Db.Execute("UPDATE SdTransactions SET POSRevenueID = " + lPool + " WHERE TransactionID = 300095");
            // Deactivating the pool bar with pAllocateID set to the main bar moves its
            // transactions to the main bar.
            Assert.True((bool)Post("SaveRevenueDetails", "pAllocateID=" + lMain, new { POSRevenueID = lPool, Name = "W3 Pool bar", IsActive = false }));
            Assert.Equal(lMain, Convert.ToInt32(Scalar("SELECT POSRevenueID FROM SdTransactions WHERE TransactionID = 300095")));

            Assert.True((bool)Post("SaveCurrency", "pActiveUserID=" + kDesk, new { CurrencyNumber = 300001, Code = "W3A", Symbol = "w" }));
            // A currency that nothing uses can be deleted.
            Assert.True((bool)Post("DeleteCurrency", "pActiveUserID=" + kDesk, new { CurrencyNumber = 300001, Code = "W3A" }));
            Post("SaveCurrency", "pActiveUserID=" + kDesk, new { CurrencyNumber = 300002, Code = "W3B", Symbol = "v" });
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, CurrencyNumber, StorageAreaID, DateTimeReceived) VALUES ('W3-CUR', 300002, 1, GETDATE())");
            // Once a goods-received header refers to currency 300002, deleting that currency is
            // refused.
            Assert.False((bool)Post("DeleteCurrency", "pActiveUserID=" + kDesk, new { CurrencyNumber = 300002, Code = "W3B" }));
            // The code is trimmed before the comparison, and of the two currencies only W3B
            // remains.
            Assert.Equal(new object[] { "W3B" }, Db.Rows("SELECT Code FROM SdlCurrencyCodes WHERE CurrencyNumber IN (300001, 300002)").Select(R => R[0].ToString().Trim()).ToArray());
        }

        [Fact]
        public void ReservationSettingsAreSavedAndAnAutoCancelRuleNeedsAStatus()
        {
            // The body is parsed from JSON text, so the colours arrive as strings: a colour name
            // and an R, G, B triple.
            Assert.True((bool)Post("SaveReservationStatus", "", JObject.Parse("{ReservationStatusID: 300001, Description: 'W3 Waitlist', FontColor: 'Black', FillColor: '255, 200, 0'}")));
            // The colours are stored as signed ARGB integers with full alpha: Black is 0xFF000000,
            // or -16777216, and 255, 200, 0 is 0xFFFFC800, or -14336.
            Assert.Equal(new object[] { "W3 Waitlist", -16777216, -14336 }, Db.Rows("SELECT Description, FontColor, FillColor FROM SdlReservationStatuses WHERE ReservationStatusID = 300001").Single());
            Assert.True((bool)Post("SaveMealCategory", "", new { MealCategoryID = 300001, Name = "W3 Breakfast", ChargeOnArrival = true }));
            Assert.True((bool)Post("SaveAutoCancelReservationsData", "", new { ReservationStatusID = 300001, HoursAfterCreated = 48, CancelReason = "No deposit", IsActive = true }));
            Assert.Equal(new object[] { 48, "No deposit" }, Db.Rows("SELECT HoursAfterCreated, CancelReason FROM SdAutoCancelReservations WHERE ReservationStatusID = 300001").Single());
            // A rule without a valid status (-1) is refused.
            Assert.False((bool)Post("SaveAutoCancelReservationsData", "", new { ReservationStatusID = -1, HoursAfterCreated = 24 }));
        }

        [Fact]
        public void TheCatalogueIsSavedAndAProductWithStockMayNotBeDeactivated()
        {
            // These saves return the new row's id, which links the subcategory and then the
            // product to their type.
            int lType = (int)Post("SaveProductType", "pActiveUserID=" + kDesk, new { ProductTypeID = -1, Name = "W3 Snacks", Description = "W3 Snacks", IsActive = true, TaxID = 300001 });
            int lSub = (int)Post("SaveSubCategory", "pActiveUserID=" + kDesk, new { SubCategoryID = -1, ProductTypeID = lType, Name = "W3 Crisps", Description = "Crisps", IsActive = true });
            int lProduct = (int)Post("SaveProduct", "pActiveUserID=" + kDesk, new { ProductID = -1, Name = "W3 Chips", Description = "W3 Chips", ProductTypeID = lType, SubCategoryID = lSub, IsActive = true,
                                                                                  IsStockItem = true, SalesQuantity = 1, Price = 15.5m, CostPrice = 6.25m, SellingOptions = new[] { 1, 2 } });
            // Saving with an existing id updates that row and returns the same id, changing the
            // description and the price (15.5 to 16).
            Assert.Equal(lProduct, (int)Post("SaveProduct", "pActiveUserID=" + kDesk, new { ProductID = lProduct, Name = "W3 Chips", Description = "W3 Chips salted", ProductTypeID = lType, SubCategoryID = lSub,
                                                                                           IsActive = true, IsStockItem = true, SalesQuantity = 1, Price = 16m, CostPrice = 6.25m }));
            // StockItem is read back from the posted IsStockItem, and the price and cost come back
            // as the decimals 16 and 6.25.
            Assert.Equal(new object[] { "W3 Chips salted", lType, lSub, 16m, 6.25m, true }, Db.Rows("SELECT Description, ProductTypeID, SubCategoryID, Price, CostPrice, StockItem FROM SdlProducts WHERE ProductID = " + lProduct).Single());
            // With nothing on hand the product may be deactivated. Putting five units in storage
            // area 1 makes the next check return false.
            Assert.True((bool)Post("MayDeactivateProduct", "", new { ProductID = lProduct }));
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + lProduct + ", 1, 5, GETDATE())");
            Assert.False((bool)Post("MayDeactivateProduct", "", new { ProductID = lProduct }));

            Assert.True((bool)Post("SaveProductStatus", "", new { ProductStatusID = -1, Description = "W3 Dirty", Colour = 255, IsActive = true }));
            Assert.True((bool)Post("SaveStorageArea", "", new { AreaID = -1, Name = "W3 Cellar", IsActive = true }));
            Assert.True((bool)Post("SaveSellingOption", "", new { CommentID = 300001, Comment = "W3 No ice" }));
            // The three counts are added up, and 3 is expected, one row for each save above.
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT (SELECT COUNT(*) FROM SdlProductStatuses WHERE Description = 'W3 Dirty') + (SELECT COUNT(*) FROM SdlStorageAreas WHERE Name = 'W3 Cellar') + " +
                                                   "(SELECT COUNT(*) FROM SdlSellingOptions WHERE CommentID = 300001 AND Comment = 'W3 No ice')")));
        }

        [Fact]
        public void ATerminalKeepsItsCategoriesAndAPayBayDeviceIsReachedOnItsPort()
        {
            Assert.True((bool)Post("SaveTerminal", "", new { PosTerminalID = -1, TermNo = "W3T", TerminalName = "W3 Pool till", Printer = "Bar", PrintRaw = true, ProductTypes = new[] { kBeverages, kRooms },
                                                             CategoryStoragePrinterList = new[] { new { CategoryID = kBeverages, StorageAreaID = 1, Printer = "Pool" } } }));
            int lTerminal = Convert.ToInt32(Scalar("SELECT PosTerminalID FROM SdPosTerminals WHERE TerminalName = 'W3 Pool till'"));
            // kBeverages keeps its own printer, Pool, from the category list. kRooms, absent from
            // that list, is stored with the terminal's printer, Bar.
            Assert.Equal(new[] { kBeverages + ":Pool", kRooms + ":Bar" }, Db.Rows("SELECT CategoryID, Printer FROM SxPosTerminalCategories WHERE PosTerminalID = " + lTerminal + " ORDER BY CategoryID").Select(R => R[0] + ":" + R[1]).ToArray());
            using (PayBayDevice lDevice = new PayBayDevice())
            {
                // ModelID 1 is stored as DeviceType 1 and the port as IPPort, as the next line
                // reads back.
                Assert.True((bool)Post("SavePaymentDevice", "", new { PaymentDeviceID = 300001, Name = "W3 PayBay", ModelID = 1, IPAddress = "127.0.0.1", PortNumber = lDevice.Port }));
                Assert.Equal(new object[] { 1, lDevice.Port }, Db.Rows("SELECT DeviceType, IPPort FROM SdlPaymentDevices WHERE PaymentDeviceID = 300001").Single());
                // Saving the device makes the program connect to the saved address and port, and
                // the fixture log records that connection.
                Assert.Contains("PayBay device 300001 connected on 127.0.0.1:" + lDevice.Port, ProgramFixture.Log());
            }
        }
    }
}
