/*
 * Checks the stock and POS actions of MastersAndBilling on Data's deli: the stock planner for
 * terminal W12T, stock on hand, saving and exporting the scale setup, and the POS rate rules. The
 * scale test changes the venue's ScaleEANCode and restores the old value before it asserts
 * anything.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMastersAndBilling.Data;

namespace Lordalia.Tests.WebMastersAndBilling
{
    /// <summary>WEBController.MastersAndBilling's stock and POS screens: the stock planner, stock on hand, the HL scale export and the POS rate rules.</summary>
    [Collection("Program")]
    public class StockAndPosJobTests
    {
        [Fact]
        public void StockPlannerAndStockOnHandOfTheDeli()
        {
            Ready();
            JToken lPlan = Get("LoadStockPlannerProducts", "pTerminalNo=W12T");
            // Each row reads name, re-order level, order quantity, stock and the negative flag.
            // Order quantity matches the level less stock: ham gives 10 - 4 = 6 and cheese gives 2
            // - (-1) = 3, and only cheese is below zero.
            Assert.Equal(new[] { "W12CHEESE 2 3 -1 True", "W12HAM 10 6 4 False" },
                         lPlan.Select(P => P["ProductName"] + " " + P["ReOrderLevel"] + " " + (decimal)P["OrderQty"] + " " + P["Stock"] + " " + P["NegativeStock"]).ToArray());
            Assert.Equal("W12 Cold room", (string)lPlan[0]["StorageAreas"]);
            Assert.Empty(Get("LoadStockPlannerProducts", "pTerminalNo=NOSUCH"));

            // Searching the cold room's deli for "ham" finds only kHam, with its 4 units.
            JToken lOnHand = Get("LoadStockOnHandListStruct", "pStorageAreaID=" + kColdRoom + "&pCategoryID=" + kDeli + "&pSubCategoryID=-1&pSearchStr=ham&pShowBulkProduct=true");
            Assert.Equal(new object[] { kHam, 4m }, new object[] { (int)Assert.Single(lOnHand)["ProductID"], (decimal)lOnHand[0]["Units"] });
        }

        [Fact]
        public void ScaleSetupIsSavedAndExportedAsCSV()
        {
            Ready();
            object lEANCode = Scalar("SELECT TOP 1 ScaleEANCode FROM SdVenue ORDER BY VenueID");
            JArray lItems = new JArray(new JObject() { { "ProductID", kHam }, { "ProductName", "W12HAM" }, { "Description", "Ham, per kg" }, { "SoldViaScale", true }, { "PLU", 11 }, { "Price", 120.5 } },
                                       new JObject() { { "ProductID", kCheese }, { "ProductName", "W12CHEESE" }, { "SoldViaScale", true }, { "PLU", 11 } });
            // Both items share PLU 11, so the first save is refused; once cheese is moved to PLU
            // 12, the save goes through.
            Assert.False((bool)Post("SaveScaleSetup", "pEANCode=21", lItems));
            lItems[1]["PLU"] = 12;
            bool lSaved = (bool)Post("SaveScaleSetup", "pEANCode=21", lItems);
            JToken lHam = Get("LoadScaleSetupStruct").First(P => (int)P["ProductID"] == kHam);
            int lVenueCode = Convert.ToInt32(Scalar("SELECT TOP 1 ScaleEANCode FROM SdVenue ORDER BY VenueID"));
            Db.Execute("UPDATE SdVenue SET ScaleEANCode = " + (lEANCode is DBNull ? "NULL" : lEANCode.ToString()));
            Assert.True(lSaved);
            Assert.Equal(new object[] { true, 11, 21 }, new object[] { (bool)lHam["SoldViaScale"], (int)lHam["PLU"], lVenueCode });

            // The CSV comes back as Base64 of UTF-8 text with CRLF line ends. Each barcode joins
            // the EAN code to the PLU padded to five digits, so 21 and 11 give 2100011. Prices
            // carry two decimals, and a missing price and description give 0.00 and an empty
            // string.
            string lCSV = Encoding.UTF8.GetString(Convert.FromBase64String((string)Post("GenerateScaleSetupCSV", "pEANCode=21&pGenerateCSV=true", lItems)));
            Assert.Equal(new[] { "PLU,Name,Description,Price,Barcode", "11,\"W12HAM\",\"Ham, per kg\",120.50,2100011", "12,\"W12CHEESE\",\"\",0.00,2100012" },
                         lCSV.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void RateRulesAreCheckedSavedAndLoaded()
        {
            Ready();
            JObject lRule = new JObject() { { "POSRateRuleLinkID", 0 }, { "POSRateRuleID", 2 }, { "Description", "W12 free roll" }, { "TerminalNo", "W12T" }, { "WeekDays", "1,1,1,1,1,1,1" },
                                            { "ProductID", kHam }, { "ProductTypeID", kDeli }, { "ReplaceValue1", 1 }, { "IsActive", true } };
            // The rule is not found before saving and is found after. With ProductID set to an ID
            // that was never seeded, the save fails.
            Assert.False((bool)Post("CheckPOSRateRuleExist", "", lRule));
            Assert.True((bool)Post("SavePOSRateRule", "pActiveUserID=" + kClerk, lRule));
            Assert.True((bool)Post("CheckPOSRateRuleExist", "", lRule));
            Assert.Contains(Get("LoadPOSRateRules"), R => (string)R["Description"] == "W12 free roll" && (int)R["ProductID"] == kHam);
            lRule["ProductID"] = 1299999;
            Assert.False((bool)Post("SavePOSRateRule", "pActiveUserID=" + kClerk, lRule));
        }
    }
}
