/*
 * Calls the folio and stock endpoints through Post and checks the database with Db and Scalar
 * after the constructor's Seed call. The first test derives cost prices from a goods-received note
 * and stores them on a recipe's products. The second test moves folio transactions between
 * reservations, to the group and onto POS tabs. The third finds, updates and voids invoices, and
 * the fourth allocates a debtor payment across invoices. The expected values are written as
 * id:reservation:other strings, so an empty field stands for a null column.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebSettingsAndImports.Data;

namespace Lordalia.Tests.WebSettingsAndImports
{
    /// <summary>Cost prices and recipes; folio transactions moved between reservations, to a group and to a POS tab; invoices found, changed, voided and paid.</summary>
    [Collection("Program")]
    public class FolioJobTests
    {
        public FolioJobTests()
        {
            Seed();
        }

        [Fact]
        public void CostPricesFollowTheGoodsReceivedAndRecipesTakeThem()
        {
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, StorageAreaID, DateTimeReceived) VALUES ('W3-GRV', 1, GETDATE())");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived) VALUES ('W3-GRV', " + kSoda + ", 6, 10)");
            // Goods received at 6 per unit make the current cost 6, so a quantity of 2 costs 12.
            Assert.Equal(12m, (decimal)Post("GetProductCurrentCostPrice", "pQty=2&pStorageArea=1", new { ProductID = kSoda }));

            Assert.True((bool)Post("SaveAllRecipes", "", new[] { new { RecipeID = kColaLemon, Products = new[] { new { ProductId = kSoda, Units = 1m, CostPrice = 0m }, new { ProductId = kLemon, Units = 2m, CostPrice = 0.4m } } } }));
            // The stored cost prices are not the posted ones: soda's 0 becomes 6, its
            // goods-received unit price, and lemon's 0.4 reads back as 0.5.
            Assert.Equal(new[] { kSoda + ":1:6", kLemon + ":2:0.5" }, Db.Rows("SELECT ProductID, Units, CostPrice FROM SdRecipeProducts WHERE RecipeID = " + kColaLemon + " ORDER BY ProductID")
                                                                      .Select(R => R[0] + ":" + Convert.ToDecimal(R[1]).ToString("0.##") + ":" + Convert.ToDecimal(R[2]).ToString("0.##")).ToArray());
            // Saving a recipe flags its product as a recipe.
            Assert.True(Convert.ToBoolean(Scalar("SELECT IsRecipe FROM SdlProducts WHERE ProductID = " + kColaLemon)));
            // A recipe with no product id and no products is refused.
            Assert.False((bool)Post("SaveAllRecipes", "", new[] { new { RecipeID = -1, Products = new object[0] } }));
        }

        [Fact]
        public void TransactionsMoveToAReservationTheGroupAndAnOpenTab()
        {
            JToken lLines = Post("GetTransactions", "", new[] { 300061, 300062 });
            // The amounts come back in the order of the ids asked for.
            Assert.Equal(new[] { 1000m, 32m }, lLines.Select(T => (decimal)T["Amount"]).ToArray());

            Assert.True((bool)Post("TransferTransactions", "pResID=" + kStay + "&pActiveUserID=" + kDesk, new[] { 300063 }));
            Assert.True((bool)Post("TransferAccommTransToGroup", "pActiveUserID=" + kDesk, new { ReservationID = kMember }));
            // Each string is id, reservation and transferred-from reservation. 300061 moved from
            // kMember to the group, 300062 stayed on kMember untouched, and 300063 went from the
            // group to kStay.
            Assert.Equal(new[] { "300061:" + kGroup + ":" + kMember, "300062:" + kMember + ":", "300063:" + kStay + ":" + kGroup },
                         Db.Rows("SELECT TransactionID, ReservationID, TransferedFrom_ReservationID FROM SdTransactions WHERE TransactionID IN (300061, 300062, 300063) ORDER BY TransactionID").Select(R => R[0] + ":" + R[1] + ":" + R[2]).ToArray());

            Assert.True((bool)Post("TransferTransactionToPOS", "pPosTabID=" + kOpenTab + "&pActiveUserID=" + kDesk, new[] { 300064 }));
            // A closed tab refuses the transfer, so 300065 stays on kStay with no tab.
            Assert.False((bool)Post("TransferTransactionToPOS", "pPosTabID=" + kClosedTab + "&pActiveUserID=" + kDesk, new[] { 300065 }));
            // For 300064 the empty last field shows that its reservation was cleared when it went
            // onto the open tab.
            Assert.Equal(new[] { "300064:" + kOpenTab + ":", "300065::" + kStay }, Db.Rows("SELECT TransactionID, PosTabID, ReservationID FROM SdTransactions WHERE TransactionID IN (300064, 300065) ORDER BY TransactionID")
                                                                                    .Select(R => R[0] + ":" + R[1] + ":" + R[2]).ToArray());
        }

        [Fact]
        public void InvoicesAreFoundChangedAndVoidedWithTheirPOSLines()
        {
            JToken lFound = Post("GetSearchInvoicesStruct", "", new { AccountID = kAcme, Name = "acme" });
            Assert.Equal("W3 Acme", (string)lFound.Single(I => (int)I["InvoiceID"] == kInvoice)["Name"]);
            // Only lines with a product id above zero are counted, and the invoice has two of
            // them.
            Assert.Equal(2, Post("SearchInvoices", "", new { InvoiceID = kInvoice })[0]["Transactions"].Count(T => (int)T["ProductID"] > 0));
            Assert.True((bool)Post("UpdateInvoice", "", new { InvoiceID = kInvoice, Comments = "W3 stay in March", BuyerLPONumber = "PO-300080" }));
            Assert.Equal(new object[] { "W3 stay in March", "PO-300080" }, Db.Rows("SELECT Comments, BuyerLPONumber FROM SdInvoices WHERE InvoiceID = " + kInvoice).Single());

            // With pCancelPosTrans=true, voiding the invoice also cancels its POS transaction
            // 300068, as the next line checks.
            Assert.True((bool)Post("VoidInvoice", "pInvID=" + kPosInvoice + "&pReason=Wrong&pActiveUserID=" + kDesk + "&pCancelPosTrans=true", new { InvoiceID = kPosInvoice }));
            Assert.True(Convert.ToInt32(Scalar("SELECT Cancel_TransactionID FROM SdTransactions WHERE TransactionID = 300068")) > 0);
            // A voided invoice can no longer be updated.
            Assert.False((bool)Post("UpdateInvoice", "", new { InvoiceID = kPosInvoice, Comments = "too late" }));
            // The cancelled 300068 is left out of the list, so only 300067 comes back.
            Assert.Equal(new[] { 300067 }, Post("GetTransactionList", "", new[] { 300067, 300068 }).Select(T => (int)T["TransactionID"]).ToArray());
        }

        [Fact]
        public void ADebtorPaymentIsAllocatedToInvoicesUpToItsAmount()
        {
            // Two allocations to the same invoice, 200 + 100 = 300, fit within the 500 payment.
            // The call also moves the payment onto kStay.
            Assert.True((bool)Post("DoDebtorInvoiceAllocation", "pTransactionID=300069&pTranAmount=500&pResID=" + kStay + "&pActiveUserID=" + kDesk, new[] { new { InvoiceID = kInvoice, Amount = 200m }, new { InvoiceID = kInvoice, Amount = 100m } }));
            // This call is refused: with 300 already allocated, another 250 would exceed the 500.
            // The stored amount stays 300.
            Assert.False((bool)Post("DoDebtorInvoiceAllocation", "pTransactionID=300069&pTranAmount=500&pResID=-1&pActiveUserID=" + kDesk, new[] { new { InvoiceID = kInvoice, Amount = 250m } }));
            Assert.Equal(300m, Convert.ToDecimal(Scalar("SELECT Amount FROM SxInvoiceTransaction WHERE InvoiceID = " + kInvoice + " AND TransactionID = 300069")));
            Assert.Equal(kStay, Convert.ToInt32(Scalar("SELECT ReservationID FROM SdTransactions WHERE TransactionID = 300069")));
        }
    }
}
