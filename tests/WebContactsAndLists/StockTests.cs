/*
 * Checks the stock actions: issuing stock and the lists offered for it, then a stock take from
 * schedule to variance. The product helper inserts each W7 drink with its flags and cost, plus an
 * optional balance in the shared bar area. Every expected number traces back to those arguments.
 * The stock-take test makes its calls in the order a take needs: create the schedule, save its
 * list for an area, record counts, then read counts, variances and the latest recordable date.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebContactsAndLists
{
    /// <summary>WEBController.ContactsAndLists's stock jobs: what may be issued and why, and a stock take's list, counts, variances and latest date.</summary>
    [Collection("Program")]
    public class StockTests
    {
        /// <summary>
        /// Makes sure the basics exist, inserts a drinks product, and adds a goods-on-hand batch in
        /// kArea only when pOnHand is positive, so 0 leaves the product with no stock row.
        /// </summary>
        static void product(int pID, string pName, bool pStockItem, bool pRecipe, bool pNeverIssued, decimal pCost, decimal pOnHand)
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, IsRecipe, NeverIssued, MeasurementTypeID, SalesQuantity, CostPrice) VALUES (" + pID + ", '" + pName +
                       "', '" + pName + "', " + Data.kDrinks + ", 1, " + (pStockItem ? 1 : 0) + ", " + (pRecipe ? 1 : 0) + ", " + (pNeverIssued ? 1 : 0) + ", 0, 1, " + pCost + ")");
            if (pOnHand > 0)
            {
                Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + pID + ", " + Data.kArea + ", " + pOnHand + ", GETDATE())");
            }
        }

        [Fact]
        public void IssueListsOfferTheIssuableProductsTheRecipesAndTheReasonsUsedBefore()
        {
            // Cordial (cost 20, 12 on hand) and soda (cost 5, 48 on hand) can be issued; lime soda
            // is a recipe with no stock; staff tea is marked NeverIssued.
            product(700301, "W7 Lime cordial", true, false, false, 20, 12);
            product(700302, "W7 Soda water", true, false, false, 5, 48);
            product(700303, "W7 Lime soda", false, true, false, 0, 0);
            product(700304, "W7 Staff tea", true, false, true, 2, 100);
            Db.Execute("INSERT INTO SdRecipeProducts (RecipeID, ProductID, Units, CostPrice) VALUES (700303, 700301, 0.1, 2), (700303, 700302, 1, 5)");
            // Issues 2 cordials from the bar with the reason 'W7 Spillage'; NoStock is sent empty.
            Assert.True((bool)Post("IssueStock", "pUserID=" + Data.kUser + "&pActiveUserID=" + Data.kUser + "&pReason=W7%20Spillage",
                new JObject() { { "Stock", new JArray(new JObject() { { "ProductID", 700301 }, { "StorageAreaID", Data.kArea }, { "Quantity", 2 } }) }, { "NoStock", new JArray() } }));

            // The reason used by this issue is offered from then on.
            Assert.Contains("W7 Spillage", Get("GetStockIssueReasons").Select(R => (string)R));
            JToken lProducts = Get("GetStockIssueProducts");
            // Cordial shows 12 - 2 = 10 and soda its 48; staff tea and lime soda are not listed.
            Assert.Equal("W7 Lime cordial:10,W7 Soda water:48", String.Join(",", lProducts.Where(P => ((string)P["Name"]).StartsWith("W7")).Select(P => P["Name"] + ":" + ((decimal)P["UnitsOnHand"]).ToString("0.##"))));
            JToken lRecipe = Get("GetStockIssueRecipes").Single(R => (int)R["ProductID"] == 700303);
            // Each ingredient reads as units x name.
            Assert.Equal("0.1 x W7 Lime cordial,1 x W7 Soda water", String.Join(",", lRecipe["Ingredients"].Select(I => (string)I)));
            // 7 = 2 + 5, the recipe rows' CostPrice; here that also equals 0.1 × 20 + 1 × 5 from
            // the products' own costs.
            Assert.Equal(7m, (decimal)lRecipe["CostPrice"]);
        }

        [Fact]
        public void StockTakeListsTheAreasStockThenShowsCountsAndVariances()
        {
            product(700311, "W7 Tonic", true, false, false, 6, 24);
            product(700312, "W7 Bitters", true, false, false, 40, 3);
            // A schedule saved with StorageAreaID -1 gets its area from SaveStockTakeList.
            int lTake = (int)Post("SaveStockTakeSchedule", "", new JObject() { { "StorageAreaID", -1 } });
            Assert.True((bool)Get("SaveStockTakeList", "pScheduleID=" + lTake + "&pActiveUserID=" + Data.kUser + "&pStorageAreaID=" + Data.kArea));
            Assert.Equal(Data.kArea, Convert.ToInt32(Data.Scalar("SELECT StorageAreaID FROM SdlStockSchedule WHERE ScheduleID = " + lTake)));
            // Counts: tonic 26 against 24 on hand, bitters 2 against 3.
            Assert.True(Post("SaveStockTakeRecord", "pScheduleID=" + lTake + "&pStorageAreaID=" + Data.kArea + "&pRecordDate=1973-08-01T08:00:00&pChangeRecordDate=false&pActiveUserID=" + Data.kUser,
                new JArray(new JObject() { { "ProductID", 700311 }, { "Units", 26 } }, new JObject() { { "ProductID", 700312 }, { "Units", 2 } })).Value<bool>());

            JToken lCounted = Get("GetStockTakeProductsList", "pScheduleID=" + lTake);
            Assert.Equal(26m, (decimal)lCounted.Single(P => (int)P["ProductID"] == 700311)["Units"]);
            JToken lBitters = Get("GetStockTakeVarianceProducts", "pScheduleID=" + lTake + "&pStorageAreaID=" + Data.kArea).Single(P => (int)P["ProductID"] == 700312);
            // Bitters: 3 available, a variance of 2 - 3 = -1 unit, and -1 times the cost of 40
            // gives -40.
            Assert.Equal("3/-1/-40", ((decimal)lBitters["UnitsAvailable"]).ToString("0.##") + "/" + ((decimal)lBitters["VarianceUnits"]).ToString("0.##") + "/" + ((decimal)lBitters["VarianceCost"]).ToString("0.##"));

            // With no later schedule, the latest recordable date is recent, within five minutes of
            // now.
            Assert.True((DateTime)Get("GetLatestStockTakeRecordableDate", "pScheduleID=" + lTake) > DateTime.Now.AddMinutes(-5));
            int lNext = (int)Post("SaveStockTakeSchedule", "", new JObject() { { "StorageAreaID", Data.kArea } });
            // Once a later schedule exists, the earlier take's latest recordable date is that
            // schedule's StockListCreatedDateTime, within a second.
            Assert.Equal(Convert.ToDateTime(Data.Scalar("SELECT StockListCreatedDateTime FROM SdlStockSchedule WHERE ScheduleID = " + lNext)), (DateTime)Get("GetLatestStockTakeRecordableDate", "pScheduleID=" + lTake), TimeSpan.FromSeconds(1));
            // An unknown schedule gives DateTime.MinValue here and false from SaveStockTakeList.
            Assert.Equal(DateTime.MinValue, (DateTime)Get("GetLatestStockTakeRecordableDate", "pScheduleID=799999"));
            Assert.False((bool)Get("SaveStockTakeList", "pScheduleID=799999&pActiveUserID=" + Data.kUser + "&pStorageAreaID=" + Data.kArea));
        }
    }
}
