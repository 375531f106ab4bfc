/*
 * Exercises stock issue, recipe issue, the stock take cycle and POS display sequences through the
 * web actions, then checks each outcome in the tables. Products come from StockProduct, which puts
 * their stock in the bar, and OnHand sums what is left. The stock take test follows the order the
 * actions need: create the schedule, list, count, correct, give reasons, post. Posting before any
 * count fails, and so does posting twice.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebStockAndChannel.WebData;

namespace Lordalia.Tests.WebStockAndChannel
{
    /// <summary>Stock issue, stock take and display sequences through WEBController.cs's actions.</summary>
    [Collection("Program")]
    public class StockTests
    {
        [Fact]
        public void IssueValidatesThenTakesStockAtCostAndLogsWhatItLacked()
        {
            // Gin is sold by volume, 750 ml a bottle, with 3000 ml on hand at cost 200; lemons are
            // units, 10 on hand.
            int lGin = StockProduct(100121, "Gin 121", 750, 3000, 200), lLemon = StockProduct(100122, "Lemon 122", 0, 10, 3);
            JToken lList = Post("ValidateIssueProductsList", "", new JArray(
                new JObject() { { "ProductID", lGin }, { "StorageAreaID", kBar }, { "Quantity", 1 } },
                new JObject() { { "ProductID", lLemon }, { "StorageAreaID", kBar }, { "Quantity", 20 } }));
            // Available is counted in bottles: 3000 / 750 = 4. The 20 lemons asked for exceed the
            // 10 on hand, so the lemon lands in NoStock.
            Assert.Equal(4m, (decimal)lList["Stock"].Single()["Available"]);
            Assert.Equal(lLemon, (int)lList["NoStock"].Single()["ProductID"]);

            // The validated list goes straight back as the body; pUserID ends up as
            // ReceivingUserID in the issue log.
            Assert.True((bool)Post("IssueStock", "pUserID=" + kChef + "&pActiveUserID=" + kBarman + "&pReason=Kitchen", lList));
            // With an empty Stock list there is nothing to issue, and the call reports false.
            Assert.False((bool)Post("IssueStock", "pUserID=" + kChef + "&pActiveUserID=" + kBarman + "&pReason=Kitchen", new JObject() { { "Stock", new JArray() }, { "NoStock", lList["NoStock"] } }));

            // One bottle leaves the bar, 3000 - 750 = 2250 ml, and the lemons stay at 10.
            Assert.Equal(2250m, OnHand(lGin));
            Assert.Equal(10m, OnHand(lLemon));
            object[] lIssued = Db.Rows("SELECT ReceivingUserID, Quantity, CostPrice, Reason FROM SdlIssuedStock WHERE ProductID = " + lGin).Single();
            // The log keeps the receiver, one bottle and the cost price of 200 per bottle.
            Assert.Equal(kChef + "/1/200/Kitchen", lIssued[0] + "/" + Convert.ToDecimal(lIssued[1]).ToString("0.##") + "/" + Convert.ToDecimal(lIssued[2]).ToString("0.##") + "/" + lIssued[3]);
            // The missing lemon is logged under the receiver's name from Basics, followed by the
            // reason.
            Assert.Single(Db.Rows("SELECT Activity FROM SdActivityLog WHERE LinkID = " + lLemon + " AND Activity LIKE 'Not issued to Cleo Chef (Kitchen)%'"));
        }

        [Fact]
        public void RecipeIssuesItsIngredientsOrNothingWhereOneLacksStock()
        {
            // One bottle of gin (750 ml) and 10 lemons.
            int lGin = StockProduct(100131, "Gin 131", 750, 750, 200), lLemon = StockProduct(100132, "Lemon 132", 0, 10, 3);
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, IsRecipe) VALUES (100133, 'G and T', 'G and T', " + kSpirits + ", 1, 1)");
            // Each G and T takes 50 ml of gin and one lemon.
            Db.Execute("INSERT INTO SdRecipeProducts (RecipeID, ProductID, Units, CostPrice) VALUES (100133, " + lGin + ", 50, 0), (100133, " + lLemon + ", 1, 0)");
            Func<int, bool> lIssue = Q => (bool)Post("IssueStockRecipes", "pUserID=" + kChef + "&pActiveUserID=" + kBarman + "&pReason=Cocktails",
                new JObject() { { "Stock", new JArray(new JObject() { { "ProductID", 100133 }, { "StorageAreaID", kBar }, { "Quantity", Q } }) } });

            // Twenty drinks need 1000 ml of gin and 20 lemons, more than is on hand, so the call
            // fails and the gin balance is untouched.
            Assert.False(lIssue(20));
            Assert.Equal(750m, OnHand(lGin));
            // Two drinks take 100 ml and 2 lemons: 750 - 100 = 650 and 10 - 2 = 8.
            Assert.True(lIssue(2));
            Assert.Equal(650m, OnHand(lGin));
            Assert.Equal(8m, OnHand(lLemon));
            // One issue row for each ingredient, both tagged with the recipe.
            Assert.Equal(2, Db.Rows("SELECT RecipeID FROM SdlIssuedStock WHERE RecipeID = 100133").Count);
        }

        [Fact]
        public void StockTakeIsListedCountedCorrectedAndPostedOnce()
        {
            // Three bottles of gin (2250 ml) and 8 lemons.
            int lGin = StockProduct(100141, "Gin 141", 750, 2250, 200), lLemon = StockProduct(100142, "Lemon 142", 0, 8, 3);
            // ScheduleID -1 asks for a new schedule, and its new ID comes back.
            int lTake = (int)Post("SaveStockTakeSchedule", "", new JObject() { { "ScheduleID", -1 }, { "StorageAreaID", kBar } });
            string lQuery = "pScheduleID=" + lTake + "&pActiveUserID=" + kBarman;
            // 100143 is not a product, yet adding the list still reports true; removing it reports
            // false because it never got onto the list.
            Assert.True((bool)Post("AddProductsToStockList", lQuery, new JArray(lGin, lLemon, 100143)));
            Assert.False((bool)Post("RemoveProductsFromStockList", lQuery, new JArray(100143)));
            // Posting before any count is refused.
            Assert.False((bool)Post("StockTakeVarianceUpdateStock", "", new JObject() { { "ScheduleID", lTake }, { "StorageAreaID", kBar }, { "ActiveUserID", kBarman } }));

            // Counts are in whole units: 2 gin bottles and 7 lemons.
            Assert.True((bool)Post("SaveStockTakeRecord", lQuery + "&pStorageAreaID=" + kBar + "&pRecordDate=2031-05-01T18:00:00&pChangeRecordDate=false",
                new JArray(new JObject() { { "ProductID", lGin }, { "Units", 2 } }, new JObject() { { "ProductID", lLemon }, { "Units", 7 } })));
            // Corrects the lemon count from 7 to 6.
            Assert.True((bool)Post("AlterStockTakeVariances", lQuery + "&pStorageAreaID=" + kBar, new JArray(new JObject() { { "ProductID", lLemon }, { "UnitsRecorded", 6 } })));
            Assert.True((bool)Post("SaveStockTakeVarianceReasons", "pScheduleID=" + lTake, new JArray(new JObject() { { "ProductID", lGin }, { "Reason", "Spilt" } })));
            JObject lPost = new JObject() { { "ScheduleID", lTake }, { "StorageAreaID", kBar }, { "ActiveUserID", kBarman } };
            // Posting sets stock to the counts; posting again, or deleting the posted schedule,
            // fails.
            Assert.True((bool)Post("StockTakeVarianceUpdateStock", "", lPost));
            Assert.False((bool)Post("StockTakeVarianceUpdateStock", "", lPost));
            Assert.False((bool)Post("DeleteStockTakeSchedule", "", new JObject() { { "ScheduleID", lTake } }));

            // 2 bottles × 750 = 1500 ml, and the lemons follow the corrected count of 6.
            Assert.Equal(1500m, OnHand(lGin));
            Assert.Equal(6m, OnHand(lLemon));
            object[] lLine = Db.Rows("SELECT Reason, VarianceCost FROM SdlStockTake WHERE ScheduleID = " + lTake + " AND ProductID = " + lGin).Single();
            Assert.Equal("Spilt", lLine[0]);
            // One bottle short at cost 200 gives a variance of -200.
            Assert.Equal(-200m, Math.Round(Convert.ToDecimal(lLine[1]), 2));
            // The stock take time is the record date sent with the counts.
            Assert.Equal(new DateTime(2031, 5, 1, 18, 0, 0), Convert.ToDateTime(Db.Rows("SELECT StockTakenDateTime FROM SdlStockSchedule WHERE ScheduleID = " + lTake)[0][0]));
        }

        [Fact]
        public void UntakenStockTakeIsDeletedWithItsList()
        {
            int lLemon = StockProduct(100151, "Lemon 151", 0, 5, 3);
            int lTake = (int)Post("SaveStockTakeSchedule", "", new JObject() { { "ScheduleID", -1 }, { "StorageAreaID", kBar } });
            Assert.True((bool)Post("AddProductsToStockList", "pScheduleID=" + lTake + "&pActiveUserID=" + kBarman, new JArray(lLemon)));
            // Listing copies the 5 lemons on hand into the stock take line.
            Assert.Equal(5m, Convert.ToDecimal(Db.Rows("SELECT BalanceAvailable FROM SdlStockTake WHERE ScheduleID = " + lTake)[0][0]));
            // A schedule that was never posted can be deleted, and its list lines go with it.
            Assert.True((bool)Post("DeleteStockTakeSchedule", "", new JObject() { { "ScheduleID", lTake } }));
            Assert.Empty(Db.Rows("SELECT ScheduleID FROM SdlStockTake WHERE ScheduleID = " + lTake));
        }

        [Fact]
        public void DisplaySequencesReplaceTheListTheyName()
        {
            JArray lProducts = new JArray(new JObject() { { "PosTerminalID", 100160 }, { "CategoryID", kSpirits }, { "ProductID", 100161 }, { "Sequence", 1 } },
                                          new JObject() { { "PosTerminalID", 100160 }, { "CategoryID", kSpirits }, { "ProductID", 100162 }, { "Sequence", 2 } });
            Assert.True((bool)Post("SaveProductsDisplaySequences", "", lProducts));
            // The second save names only 100161, now at 3, so the row for 100162 is dropped.
            lProducts[0]["Sequence"] = 3;
            lProducts.RemoveAt(1);
            Assert.True((bool)Post("SaveProductsDisplaySequences", "", lProducts));
            Assert.True((bool)Post("SaveCategoryDisplaySequences", "", new JArray(new JObject() { { "PosTerminalID", 100160 }, { "CategoryID", kSpirits }, { "Sequence", 4 } })));
            Assert.True((bool)Post("SaveSubCategoryDisplaySequences", "", new JArray(new JObject() { { "PosTerminalID", 100160 }, { "CategoryID", kSpirits }, { "SubCategoryID", 100163 }, { "Sequence", 5 } })));

            // Ordered by SequenceType. 1 is the category row, with CategoryID 0 and the category
            // as ItemID; 2 is the subcategory under its category; 3 is the product.
            Assert.Equal(new[] { "1/0/" + kSpirits + "/4", "2/" + kSpirits + "/100163/5", "3/" + kSpirits + "/100161/3" },
                         Db.Rows("SELECT SequenceType, CategoryID, ItemID, Sequence FROM SdDisplaySequences WHERE PosTerminalID = 100160 ORDER BY SequenceType").Select(R => R[0] + "/" + R[1] + "/" + R[2] + "/" + R[3]));
        }
    }
}
