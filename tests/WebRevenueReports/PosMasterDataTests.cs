/*
 * Checks what a POS terminal loads from the program against the rows that Basics and
 * WebRevenueReportsData.Seed put in. It then checks that a process message posted for a line is
 * written to that line.
 */
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebRevenueReports
{
    /// <summary>What a POS terminal loads from WEBController.RevenueReports.cs, and the messages it keeps on lines.</summary>
    [Collection("Program")]
    public class PosMasterDataTests
    {
        [Fact]
        public void TerminalLoadsItsCategoriesProductsReasonsVenueTerminalsRatesDevicesAndPrices()
        {
            Basics();
            WebRevenueReportsData.Seed();
            Assert.Contains(Get("GetPOSCategories", "pTerminalID=" + kTerminal), C => (int)C["ProductTypeID"] == kDrinks);
            Assert.IsType<JArray>(Get("GetPOSSubCategories", "pTerminalID=" + kTerminal + "&pCategoryID=" + kDrinks));
            Assert.Contains(Get("GetPOSProducts", "pTerminalID=" + kTerminal + "&pCategoryID=" + kDrinks + "&pSubCategoryID=-1&pStorageAreaID=-1&pRateNameID=-1"), P => (int)P["ProductID"] == kCola);
            Assert.Contains(Get("GetPOSReasons", "pVoidReason=true"), R => (string)R["ReasonName"] == "Hill spill");
            Assert.Equal(SdlCache.ActiveVenue.VenueID, (int)Get("GetPOSActiveVenue")["VenueID"]);
            Assert.Contains(Get("GetPOSTerminals"), T => (string)T["TermNo"] == "H15");
            Assert.IsType<JArray>(Get("GetPOSRates"));
            Assert.IsType<JArray>(Get("GetPOSPaymentDevices"));
            // The seeded rate gives product 1500001 a unit price of 900 on 2067-11-10 when
            // pRepeatPrice is -1. A repeat price of 5 comes back as the price instead.
            Assert.Equal(900m, (decimal)Get("GetPosPerUnitPrice", "pRateNameID=1500001&pProductID=1500001&pEffectiveDate=2067-11-10&pRepeatPrice=-1"));
            Assert.Equal(5m, (decimal)Get("GetPosPerUnitPrice", "pRateNameID=1500001&pProductID=1500001&pEffectiveDate=2067-11-10&pRepeatPrice=5"));
        }

        [Fact]
        public void ProcessMessagesAreKeptOnTheLines()
        {
            WebRevenueReportsData.Seed();
            Assert.True((bool)Post("UpdatePOSTransProcessMessage", "", new JArray(new JObject() { { "TransactionID", 1500103 }, { "Message", "sent 15" } })));
            Assert.Equal("sent 15", Db.Rows("SELECT ProcessMessage FROM SdTransactions WHERE TransactionID = 1500103")[0][0]);
        }
    }
}
