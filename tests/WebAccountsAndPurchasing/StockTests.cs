/*
 * Tests stock, recipe and purchasing actions of the running program against Data's seeded
 * products, supplier and storage areas. The simpler tests insert rows directly, call an action
 * with Get and check the JSON. The goods-received and purchase-order tests build documents through
 * Post with the receive helper, which saves a header, its lines and the received stock in that
 * order. They then read, copy, cancel or delete those documents through further actions. onHand
 * reads kStore's balance straight from SdlGoodsOnHand so stock changes can be checked apart from
 * the actions. Most tests remove or restore the rows they change.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebAccountsAndPurchasing.Data;

namespace Lordalia.Tests.WebAccountsAndPurchasing
{
    /// <summary>Stock in storage areas, stock closes, product measures and recipes (WEBController.AccountsAndPurchasing).</summary>
    [Collection("Program")]
    public class StockTests
    {
        /// <summary>
        /// Runs Seed for each test instance; only the first call inserts rows.
        /// </summary>
        public StockTests()
        {
            Seed();
        }

        [Fact]
        public void StorageAreaStockAndStockClose()
        {
            // Puts 12 units of juice in kStore. The Single call checks that no other seeded
            // product has stock there.
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + kJuice + ", " + kStore + ", 12, GETDATE())");
            JToken lJuice = Get("GetStockProductsInStorageArea", "pStorageAreaID=" + kStore).Single(P => (int)P["ProductID"] / 1000 == 900);
            Assert.Equal(kJuice, (int)lJuice["ProductID"]);
            Assert.Equal(12m, (decimal)lJuice["UnitsOnHand"]);
            // CategoryName is the product type's name, W17 Drinks.
            Assert.Equal("W17 Drinks", (string)lJuice["CategoryName"]);
            // The web list also shows kSyrup, even though it has no goods on hand. kCocktail,
            // which is not a stock item, is absent.
            Assert.Equal(new[] { kJuice, kSyrup }, Get("GetStockProductsInWebStorageArea", "pStorageAreaID=" + kStore).Select(P => (int)P["ProductID"]).Where(P => P / 1000 == 900));
            Assert.DoesNotContain(Get("GetStockProductsInStorageArea", "pStorageAreaID=" + kBar), P => (int)P["ProductID"] / 1000 == 900);
            // Removes the row so later tests start with no goods on hand in kStore.
            Db.Execute("DELETE FROM SdlGoodsOnHand WHERE ProductID = " + kJuice + " AND StorageAreaID = " + kStore);

            // Inserts a stock close at the end of a month. A day before it reads as closed and the
            // day after as open. The row is removed before asserting, so a failure doesn't leave
            // it behind.
            Db.Execute("INSERT INTO SdClosingStockList (ClosingStockListID, CloseDate) VALUES (900001, '2041-03-31')");
            bool lClosed = (bool)Get("StockIsClosedForDate", "pDate=2041-03-15"), lOpen = (bool)Get("StockIsClosedForDate", "pDate=2041-04-01");
            Db.Execute("DELETE FROM SdClosingStockList WHERE ClosingStockListID = 900001");
            Assert.True(lClosed);
            Assert.False(lOpen);
        }

        [Fact]
        public void ProductMeasuresAndSubCategories()
        {
            Db.Execute("INSERT INTO SdlProductVolumes (ProductVolumeID, Name, AmountInML) VALUES (900001, 'W17 Jug', 917)");
            Db.Execute("INSERT INTO SdlProductWeights (ProductWeightID, Name, AmountInMG) VALUES (900001, 'W17 Sack', 917000)");
            // Both results are read before the cleanup deletes run.
            bool lVolume = Get("GetProductVolumes").Any(V => (string)V["Name"] == "W17 Jug"), lWeight = Get("GetProductWeights").Any(W => (string)W["Name"] == "W17 Sack");
            Db.Execute("DELETE FROM SdlProductVolumes WHERE ProductVolumeID = 900001");
            Db.Execute("DELETE FROM SdlProductWeights WHERE ProductWeightID = 900001");
            Assert.True(lVolume && lWeight);
            // kJuice is seeded in subcategory 900001; kSyrup has none and reads -1.
            Assert.Equal(900001, (int)Get("GetProductSubCategory", "pProductID=" + kJuice));
            Assert.Equal(-1, (int)Get("GetProductSubCategory", "pProductID=" + kSyrup));
        }

        [Fact]
        public void RecipesListTreeAndDeactivation()
        {
            // The list gives the seeded ingredients, juice and syrup, but not the cocktail itself.
            Assert.Equal(new[] { kJuice, kSyrup }, Get("GetRecipeProductsList").Select(P => (int)P["ProductID"]).Where(P => P / 1000 == 900));
            JToken lTree = Get("GetRecipeTreeView");
            // A recipe is a top node with ParentID -1. Its lines sit under its product ID, each
            // with its Units.
            Assert.Equal(-1, (int)lTree.Single(N => (int)N["ID"] == kCocktail)["ParentID"]);
            Assert.Equal(new[] { 2m, 0.5m }, lTree.Where(N => (int)N["ParentID"] == kCocktail).Select(N => (decimal)N["Units"]));
            Assert.True((bool)Get("RemoveRecipeHeader", "pRecipeID=" + kCocktail));
            Assert.False((bool)Get("RemoveRecipeHeader", "pRecipeID=" + kCocktail));   // no recipe any more
            Assert.DoesNotContain(Get("GetRecipeTreeView"), N => (int)N["ID"] == kCocktail);
            // Sets IsRecipe back to 1 for the tests that run later.
            Db.Execute("UPDATE SdlProducts SET IsRecipe = 1 WHERE ProductID = " + kCocktail);
        }

        /// <summary>
        /// Unboxes the action's reply as bool, so a non-boolean reply throws here instead of
        /// passing.
        /// </summary>
        static bool post(string pAction, string pQuery, object pBody)
        {
            return (bool)Post(pAction, pQuery, pBody);
        }

        static decimal onHand(int pProductID)
        {
            // ISNULL turns an empty sum into 0, so the result is 0 when kStore holds none of the
            // product. The cast needs the value to come back as decimal.
            return (decimal)Db.Rows("SELECT ISNULL(SUM(BalanceAvail), 0) FROM SdlGoodsOnHand WHERE ProductID = " + pProductID + " AND StorageAreaID = " + kStore)[0][0];
        }

        /// <summary>A GRV from the supplier into the store, saved with its lines and stock through the program's actions of WEBController.Reservations.</summary>
        static void receive(string pOrderNumber, decimal pJuice, decimal pSyrup)
        {
            // An empty pOldGRVNumber saves the header as a new GRV under pOrderNumber.
            Assert.True(post("SaveGoodsReceivedHeaderDetails", "pOldGRVNumber=", JObject.FromObject(new { OrderNumber = pOrderNumber, InvoiceNumber = "INV-" + pOrderNumber, SupplierID = kSupplier, StorageAreaID = kStore })));
            // Juice costs 8 a unit and syrup 5, both with 15% tax.
            Assert.True(post("SaveGoodsReceivedDetails", "pSaveProdCostPrice=false", new[] { new { OrderNumber = pOrderNumber, ProductID = kJuice, UnitPrice = 8m, NumUnitsReceived = pJuice, TaxPerc = 15m },
                                                                                            new { OrderNumber = pOrderNumber, ProductID = kSyrup, UnitPrice = 5m, NumUnitsReceived = pSyrup, TaxPerc = 15m } }));
            // Books the received units into kStore for kClerk, after the header and lines exist.
            Assert.True(post("SaveGoodsOnHandOnGRVConvert", "pOrderNumber=" + pOrderNumber + "&pActiveUserID=" + kClerk,
                             new[] { new { ProductID = kJuice, StorageAreaID = kStore, BalanceAvail = pJuice }, new { ProductID = kSyrup, StorageAreaID = kStore, BalanceAvail = pSyrup } }));
        }

        [Fact]
        public void GoodsReceivedListedCopiedAndDeleted()
        {
            // Receives 10 juice and 4 syrup.
            receive("W17-GRV1", 10, 4);
            Assert.True((bool)Get("IsDupplicateGRVRef", "pOrderNumber=W17-GRV1"));
            JToken lLines = Get("GetGoodsReceiveTableDetails", "pOrderNumber=W17-GRV1&pSupplierReturn=false&pCopyGRV=false");
            // Line totals exclude tax: 10 × 8 = 80 and 4 × 5 = 20. The juice tax is 15% of 80,
            // which is 12.
            Assert.Equal(new[] { 80m, 20m }, lLines.Select(L => (decimal)L["LineTotal"]));
            Assert.Equal(12m, (decimal)lLines[0]["LineTax"]);
            // 15 is 12 + 3, the tax on both lines. The stored total is read back from the header.
            Assert.True((bool)Get("UpdateGRVOrderTotals", "pOrderNumber=W17-GRV1&pOrderTotal=100&pOrderTaxTotal=15"));
            Assert.Equal(100m, (decimal)Get("GetGRVHeaderDetails", "pOrderNumber=W17-GRV1&pCopyGRV=false")["OrderTotal"]);
            // A copy clears the order number but keeps the supplier.
            JToken lCopy = Get("GetGRVHeaderDetails", "pOrderNumber=W17-GRV1&pCopyGRV=true");
            Assert.Equal("", (string)lCopy["OrderNumber"]);
            Assert.Equal(kSupplier, (int)lCopy["SupplierID"]);
            // The GRV carries the day it was saved, so the list is requested for today only. The
            // returns list leaves it out.
            string lToday = System.DateTime.Today.ToString("yyyy-MM-dd");
            JToken lListed = Get("GetGoodsReceivedList", "pSupplierID=" + kSupplier + "&pStartDate=" + lToday + "&pEndDate=" + lToday + "&pShowReturns=false").Single(G => (string)G["OrderNumber"] == "W17-GRV1");
            Assert.Equal(100m, (decimal)lListed["Total"]);
            Assert.Equal("W17 Store", (string)lListed["StorageAreaName"]);
            Assert.DoesNotContain(Get("GetGoodsReceivedList", "pSupplierID=" + kSupplier + "&pStartDate=" + lToday + "&pEndDate=" + lToday + "&pShowReturns=true"), G => (string)G["OrderNumber"] == "W17-GRV1");
            // The new-GRV product list carries the tax rate passed in, here 15.
            Assert.Contains(Get("GetNewGRVProducts", "pTaxPercentage=15"), P => (int)P["ProductID"] == kJuice && (decimal)P["TaxPerc"] == 15m);

            // stock: what of the GRV is left, and the balance without it
            Assert.Equal(10m, (decimal)Get("GetRemainingGRVAmmount", "pOrderNumber=W17-GRV1&pProductID=" + kJuice + "&pStorageAreaID=" + kStore));
            // kStore holds only this GRV's juice, so the balance without it is 0.
            Assert.Equal(0m, (decimal)Get("GetGRVProductBalanceInAllStorageAreas", "pProductID=" + kJuice + "&pOrderNumber=W17-GRV1"));
            Assert.False((bool)Get("GRVHasConsumed", "pOrderNumber=W17-GRV1"));
            // Taking 3 juice out of stock counts as consumption: 10 − 3 = 7 remain, and the GRV
            // can no longer be deleted.
            Db.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail = BalanceAvail - 3 WHERE ProductID = " + kJuice + " AND StorageAreaID = " + kStore);
            Assert.True((bool)Get("GRVHasConsumed", "pOrderNumber=W17-GRV1"));
            Assert.Equal(7m, (decimal)Get("GetRemainingGRVAmmount", "pOrderNumber=W17-GRV1&pProductID=" + kJuice + "&pStorageAreaID=" + kStore));
            Assert.False((bool)Get("DeleteGoodsReceived", "pOrderNumber=W17-GRV1&pActiveUserID=" + kClerk));   // some was used
            // Putting the 3 back lets the delete go through; the delete removes the GRV's stock
            // and frees its reference.
            Db.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail = BalanceAvail + 3 WHERE ProductID = " + kJuice + " AND StorageAreaID = " + kStore);
            Assert.True((bool)Get("DeleteGoodsReceived", "pOrderNumber=W17-GRV1&pActiveUserID=" + kClerk));
            Assert.False((bool)Get("IsDupplicateGRVRef", "pOrderNumber=W17-GRV1"));
            Assert.Equal(0m, onHand(kJuice));

            // a copy saved under a number of its own takes its reference; its parts deleted one by one
            receive("W17-TEMP", 2, 1);
            // Renaming from a reference that doesn't exist is refused.
            Assert.False((bool)Get("UpdateCopyGRVReference", "pOldOrderNumber=W17-NONE&pNewOrderNumber=W17-GRV2"));
            Assert.True((bool)Get("UpdateCopyGRVReference", "pOldOrderNumber=W17-TEMP&pNewOrderNumber=W17-GRV2"));
            // Both lines of W17-TEMP are now found under W17-GRV2.
            Assert.Equal(2, Get("GetGoodsReceiveTableDetails", "pOrderNumber=W17-GRV2&pSupplierReturn=false&pCopyGRV=true").Count());
            // The three deletes remove the stock, the lines and the header in turn. The 1 syrup
            // received leaves the store, and a second header delete finds nothing.
            Assert.True((bool)Get("DeleteGoodsOnHand", "pOrderNumber=W17-GRV2"));
            Assert.Equal(0m, onHand(kSyrup));
            Assert.True((bool)Get("DeleteGRVDetails", "pOrderNumber=W17-GRV2"));
            Assert.True((bool)Get("DeleteGRVHeader", "pOrderNumber=W17-GRV2"));
            Assert.False((bool)Get("DeleteGRVHeader", "pOrderNumber=W17-GRV2"));
            // A fresh internal number starts with INT and is not yet used as a GRV reference.
            string lInternal = (string)Get("GenerateNewInternalOrderNumber");
            Assert.StartsWith("INT", lInternal);
            Assert.False((bool)Get("IsDupplicateGRVRef", "pOrderNumber=" + lInternal));
        }

        [Fact]
        public void PurchaseOrdersReadReceivedAndCancelled()
        {
            // Creates two orders with the same supplier reference FS-1, each for 6 juice at 8.
            foreach (string lOrder in new[] { "W17-PO1", "W17-PO2" })
            {
                Assert.True(post("SavePurchaseOrderHeader", "pOldOrderNumber=", JObject.FromObject(new { OrderNumber = lOrder, SupplierID = kSupplier, StorageAreaID = kStore, SupplierRef = "FS-1" })));
                Assert.True(post("SavePurchaseOrderTableDetails", "", new[] { new { OrderNumber = lOrder, ProductID = kJuice, NumUnits = 6m, UnitPrice = 8m, TaxPerc = 15m } }));
            }
            Assert.True((bool)Get("IsInternalRefDupplicate", "pOrderNumber=W17-PO1"));
            Assert.Equal("W17 Fresh Supplies", (string)Get("GetPOSupplierDetails", "pOrderNumber=W17-PO1")["Name"]);
            // The capture date must be today's, compared by date only.
            Assert.Equal(System.DateTime.Today, ((System.DateTime)Get("GetOrderCaptureDate", "pOrderNumber=W17-PO1")).Date);
            Assert.Equal("FS-1", (string)Get("GetExistingPurchaseOrderInfo", "pOrderNo=W17-PO1&pCopyOrder=false")["SupplierRef"]);
            // A copy blanks the order number.
            Assert.Equal("", (string)Get("GetExistingPurchaseOrderInfo", "pOrderNo=W17-PO1&pCopyOrder=true")["OrderNumber"]);
            Assert.Equal("W17 Store", (string)Get("GetGRVPurchaseOrderInfo", "pOrderNo=W17-PO1")["StorageAreaName"]);
            // 48 = 6 × 8, the line total before tax.
            Assert.Equal(48m, (decimal)Get("GetExistingPurchaseOrderTableInfo", "pOrderNumber=W17-PO1&pCopyOrder=false&pTaxPerc=14").Single()["LineTotal"]);
            // For a copy, pTaxPerc sets the tax of its lines to 14.
            Assert.Equal(14m, (decimal)Get("GetExistingPurchaseOrderTableInfo", "pOrderNumber=W17-PO1&pCopyOrder=true&pTaxPerc=14").Single()["TaxPerc"]);
            Assert.Contains(Get("GetNewPOProducts", "pTaxPercentage=15"), P => (int)P["ProductID"] == kJuice);

            Assert.True((bool)Get("CountSupplierRef", "pCurrentPurchaseOrder=W17-PO2"));   // PO1 holds FS-1 too
            // The new reference goes in pNewOrderNumber. Once PO2 holds FS-2, no other order
            // shares its reference.
            Assert.True((bool)Get("UpdatePurchaseOrderSupplierRef", "pOrderNumber=W17-PO2&pNewOrderNumber=FS-2"));
            Assert.False((bool)Get("CountSupplierRef", "pCurrentPurchaseOrder=W17-PO2"));

            receive("W17-PO1", 4, 0);   // goods received on the order
            // 4 of the 6 ordered were received, so 2 are left to receive.
            Assert.Equal(2m, (decimal)Get("GetGRVPurchaseOrderTableInfo", "pOrderNumber=W17-PO1").Single()["NumUnits"]);
            // PO1 has goods received and PO2 does not; ordering by number puts PO1 first.
            Assert.Equal(new[] { true, false }, Get("GetPurchaseOrderList", "pSupplierID=" + kSupplier + "&pCancelled=false").Where(O => ((string)O["OrderNumber"]).StartsWith("W17-PO"))
                                                                                                                        .OrderBy(O => (string)O["OrderNumber"]).Select(O => (bool)O["IsReceived"]));
            Assert.False((bool)Get("CancelPurchaseOrder", "pOrderNo=W17-PO1&pActiveUserID=" + kClerk));   // received
            // PO2 cancels once; a second attempt returns false.
            Assert.True((bool)Get("CancelPurchaseOrder", "pOrderNo=W17-PO2&pActiveUserID=" + kClerk));
            Assert.False((bool)Get("CancelPurchaseOrder", "pOrderNo=W17-PO2&pActiveUserID=" + kClerk));
            // There is no filter here, so the cancelled list for the supplier must hold only PO2.
            Assert.Equal(new[] { "W17-PO2" }, Get("GetPurchaseOrderList", "pSupplierID=" + kSupplier + "&pCancelled=true").Select(O => (string)O["OrderNumber"]));
            // A cancelled order returns a blank order number.
            Assert.Equal("", (string)Get("GetGRVPurchaseOrderInfo", "pOrderNo=W17-PO2")["OrderNumber"]);
            // Removes the 4 juice received on PO1 from stock; the reply is not checked.
            Get("DeleteGoodsOnHand", "pOrderNumber=W17-PO1");
        }
    }
}
