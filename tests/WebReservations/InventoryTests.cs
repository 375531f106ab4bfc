/*
 * Walks stock through the service: purchase orders, goods received into a storage area, stock on
 * hand, returns, cost prices and transfers between areas. It also covers recipe costing, the
 * rate-table prices that recipe costing sets, and measures and cash denominations. The goods test
 * is one chain on kWine in kStore and kBar: each quantity asserted follows from the receipts,
 * returns and moves before it. onHand reads stock straight from SdlGoodsOnHand to check those
 * results.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservations.WebReservationsData;

namespace Lordalia.Tests.WebReservations
{
    /// <summary>purchase orders, goods received and returned, stock on hand and transfers, recipes, measures and cash denominations.</summary>
    [Collection("Program")]
    public class InventoryTests
    {
        /// <summary>
        /// Sums kWine's available balance in one storage area. ISNULL turns an area with no rows
        /// into 0.
        /// </summary>
        static decimal onHand(int pAreaID)
        {
            return Dec("SELECT ISNULL(SUM(BalanceAvail), 0) FROM SdlGoodsOnHand WHERE ProductID = " + kWine + " AND StorageAreaID = " + pAreaID);
        }

        [Fact]
        public void PurchaseOrderSavedRenamedWithItsLines()
        {
            Ready();
            JObject lOrder = Obj("OrderNumber", "PO-210A", "SupplierID", kAcme, "StorageAreaID", kStore, "SupplierRef", "ACME-77");
            // An empty pOldOrderNumber saves a new header. Passing the old number instead renames
            // the order.
            Assert.True(Bool("SavePurchaseOrderHeader", "pOldOrderNumber=", lOrder));
            Assert.True(Bool("SavePurchaseOrderTableDetails", "", new JArray(Obj("OrderNumber", "PO-210A", "ProductID", kWine, "NumUnits", 12, "UnitPrice", 50))));
            lOrder["OrderNumber"] = "PO-210B";
            Assert.True(Bool("SavePurchaseOrderHeader", "pOldOrderNumber=PO-210A", lOrder));
            // After the rename, the 12 units saved under PO-210A are found under PO-210B, so
            // detail lines follow the header.
            Assert.Equal(12m, Dec("SELECT NumUnits FROM SdlPurchaseOrderDetail WHERE OrderNumber = 'PO-210B'"));
            Assert.False(Bool("SavePurchaseOrderHeader", "pOldOrderNumber=", Obj("OrderNumber", "PO-210C")));
            // A header with only an order number is refused, and lines for that order number are
            // then refused too.
            Assert.False(Bool("SavePurchaseOrderTableDetails", "", new JArray(Obj("OrderNumber", "PO-210C", "ProductID", kWine, "NumUnits", 1))));
        }

        [Fact]
        public void GoodsReceivedIntoStockChangedAndPartlyReturned()
        {
            Ready();
            JObject lHeader = Obj("OrderNumber", "GRV-210", "InvoiceNumber", "INV-55", "InvoiceAmount", 690, "SupplierID", kAcme, "StorageAreaID", kStore);
            Assert.True(Bool("SaveGoodsReceivedHeaderDetails", "pOldGRVNumber=", lHeader));
            Assert.False(Bool("SaveGoodsReceivedHeaderDetails", "pOldGRVNumber=", Obj("OrderNumber", "")));
            JArray lLines = new JArray(Obj("OrderNumber", "GRV-210", "ProductID", kWine, "UnitPrice", 50, "NumUnitsReceived", 12, "TaxPerc", 15));
            // pSaveProdCostPrice=true copies the received UnitPrice of 50 into the product's
            // CostPrice.
            Assert.True(Bool("SaveGoodsReceivedDetails", "pSaveProdCostPrice=true", lLines));
            Assert.Equal(50m, Dec("SELECT CostPrice FROM SdlProducts WHERE ProductID = " + kWine));
            lLines[0]["OrderNumber"] = "GRV-210X";
            // Lines for GRV-210X, which has no header, are refused.
            Assert.False(Bool("SaveGoodsReceivedDetails", "pSaveProdCostPrice=false", lLines));

            JArray lGoods = new JArray(Obj("ProductID", kWine, "StorageAreaID", kStore, "BalanceAvail", 12));
            Assert.False(Bool("SaveGoodsOnHandOnGRVConvert", "pOrderNumber=GRV-210X&" + kBy, lGoods));
            // Converting to stock on hand needs an existing goods-received number: GRV-210X fails,
            // and GRV-210 succeeds.
            Assert.True(Bool("SaveGoodsOnHandOnGRVConvert", "pOrderNumber=GRV-210&" + kBy, lGoods));
            lGoods[0]["BalanceAvail"] = 10;
            // pOldNumUnits=12 gives the balance being replaced, and the area then holds 10.
            Assert.True(Bool("SaveGoodsOnHand", "pOldNumUnits=12", lGoods));
            Assert.Equal(10m, onHand(kStore));

            JToken lStore = Post("GetGRVProductUnitsInAllStorageAreas", "pProductID=" + kWine + "&pOrderNumber=GRV-210", 50).Single(A => (int)A["StorageAreaID"] == kStore);
            Assert.Equal(12m, (decimal)lStore["UnitsReceived"]);
            Assert.Equal(10m, (decimal)lStore["UnitsOnHand"]);
            // Posting 51 instead of 50, the received line's UnitPrice, reports 0 units received
            // for the store.
            Assert.Equal(0m, (decimal)Post("GetGRVProductUnitsInAllStorageAreas", "pProductID=" + kWine + "&pOrderNumber=GRV-210", 51).Single(A => (int)A["StorageAreaID"] == kStore)["UnitsReceived"]);

            JArray lReturn = new JArray(Obj("OrderNumber", "GRV-210", "ProductID", kWine, "NumUnitsReturned", 2, "UnitPrice", 50));
            Assert.True(Bool("SaveGoodsReturnedDetails", kBy, lReturn));
            lReturn[0]["NumUnitsReturned"] = 11;
            // Once 2 are returned, stock is 10 − 2 = 8. Returning 11 is refused, more than both
            // the 8 on hand and the 10 not yet returned.
            Assert.False(Bool("SaveGoodsReturnedDetails", kBy, lReturn));
            Assert.Equal(8m, onHand(kStore));
            Assert.Equal(2m, Dec("SELECT NumUnitsReturned FROM SdlGoodsReceivedDetail WHERE OrderNumber = 'GRV-210'"));
            lLines[0]["OrderNumber"] = "GRV-210";
            Assert.True(Bool("SaveGoodsReceivedDetails", "pSaveProdCostPrice=false", lLines));
            // Saving the received lines again keeps the returned count at 2.
            Assert.Equal(2m, Dec("SELECT NumUnitsReturned FROM SdlGoodsReceivedDetail WHERE OrderNumber = 'GRV-210'"));
            JToken lCost = Post("GetCostPricesForProductInStorageArea", "pStorageAreaID=" + kStore, new[] { kWine })[kWine.ToString()];
            Assert.Equal(50m, (decimal)lCost["AverageCostPrice"]);
            // 8 units on hand at 50 each give a total of 400.
            Assert.Equal(400m, (decimal)lCost["TotalCostPrice"]);

            string lMove = "pToStorageAreaID=" + kBar + "&pEffectiveDate=" + Day(DateTime.Today) + "&" + kBy;
            // Moving 9 from a store holding 8 is refused with a message naming the product.
            // Success is an empty string.
            Assert.StartsWith("No stock was moved: Wine", (string)Post("SaveStockTransferInfoList", lMove, new JArray(Obj("ProductID", kWine, "FromStorageAreaID", kStore, "Quantity", 9))));
            Assert.Equal("", (string)Post("SaveStockTransferInfoList", lMove, new JArray(Obj("ProductID", kWine, "FromStorageAreaID", kStore, "Quantity", 3))));
            Assert.Equal(5m, onHand(kStore));
            Assert.Equal(3m, onHand(kBar));
            // The 3 units moved leave 5 in the store and put 3 in the bar. The transfer carries
            // the cost price of 50.
            Assert.Equal(50m, Dec("SELECT CostPrice FROM SdlStockTransfers WHERE ProductID = " + kWine + " AND ToStorageAreaID = " + kBar));
        }

        [Fact]
        public void RecipeSavedCostedAndItsPriceSetInTheRateTable()
        {
            Ready();
            Db.Execute("UPDATE SdlProducts SET CostPrice = 40 WHERE ProductID = " + kBreakfast);
            JObject lRecipe = Obj("RecipeID", kSangria, "Name", "Sangria", "Products", new JArray(Obj("ProductId", kBreakfast, "Units", 0.5)));
            Assert.True(Bool("SaveRecipe", "", lRecipe));
            lRecipe["Products"][0]["ProductId"] = kSangria;
            // A recipe that lists itself as an ingredient is refused, and the saved ingredient
            // stays at 0.5 units.
            Assert.False(Bool("SaveRecipe", "", lRecipe));
            Assert.Equal(0.5m, Dec("SELECT Units FROM SdRecipeProducts WHERE RecipeID = " + kSangria));

            JToken lCosting = Post("GetRecipeCostingsData", "", new JArray(Obj("RecipeID", kSangria))).Single();
            // 0.5 units of an ingredient costing 40 make a recipe cost price of 20.
            Assert.Equal(20m, (decimal)lCosting["CostPrice"]);
            lCosting["RateNameID"] = kRate;
            lCosting["EffectiveDate"] = M(20);
            lCosting["NewSellingPrice"] = 115;
            // Each item gets its own result. The first updates the rate table, and the second,
            // with RateNameID 0, gets "No rate name" without stopping the first.
            JToken lResult = Post("UpdateRecipesRateTable", "", new JArray(lCosting, Obj("RecipeID", kSangria, "RateNameID", 0, "NewSellingPrice", 1)));
            Assert.True((bool)lResult[0]["Updated"]);
            Assert.Equal("No rate name", (string)lResult[1]["Message"]);
            // The new price of 115 is written as 11 dated rows from M(20) for this rate and
            // recipe.
            Assert.Equal(11, Db.Rows("SELECT RateDate FROM SdRateValues WHERE RateNameID = " + kRate + " AND ProductID = " + kSangria + " AND Unit = 115").Count);
        }

        [Fact]
        public void MeasuresAndCashDenominationsNeedANameAndAnAmount()
        {
            Assert.True(Bool("SaveProductVolume", "", Obj("Name", "Tot 210", "AmountInML", 21)));
            Assert.False(Bool("SaveProductVolume", "", Obj("Name", "", "AmountInML", 21)));
            Assert.True(Bool("SaveProductWeight", "", Obj("Name", "Portion 210", "AmountInMG", 210000)));
            // A weight of 0 is refused, as is an empty name for a volume.
            Assert.False(Bool("SaveProductWeight", "", Obj("Name", "Nothing 210", "AmountInMG", 0)));
            Assert.Equal(21m, Dec("SELECT AmountInML FROM SdlProductVolumes WHERE Name = 'Tot 210'"));

            Assert.True(Bool("SaveCashDenomination", kBy, Obj("Description", "Coin 210", "Value", 2.10)));
            // A second denomination with the same Value is refused even under another description.
            // A value of 0 is refused too.
            Assert.False(Bool("SaveCashDenomination", kBy, Obj("Description", "Same coin 210", "Value", 2.10)));
            Assert.False(Bool("SaveCashDenomination", kBy, Obj("Description", "Nothing 210", "Value", 0)));
            Assert.Single(Db.Rows("SELECT DenominationID FROM SdlCashDenominations WHERE Value = 2.10"));
        }
    }
}
