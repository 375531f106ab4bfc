/*
 * Calls the POS library directly, without HTTP, to test tab jobs. It covers paying, closing and
 * reinstating a tab; refusing to reinstate an invoiced tab; card payment through a local payment
 * device object; voiding a line so its stock comes back; and splitting a line off to a new tab and
 * combining the tabs again. Each test opens its own tab through Pos.Tab, which also makes sure the
 * shared rows from Pos.Basics exist, and charges it through Pos.Charge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using StandalonePOS;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.POS
{
    /// <summary>The library's tab jobs that the web host's other files call: tab lifecycle, payment, void, split, combine.</summary>
    [Collection("Program")]
    public class PosLibraryTests
    {
        [Fact]
        public void TabIsPaidClosedAndReinstated()
        {
            int lTab = Tab("Pay and close");
            Charge(lTab, kCola, 2, 60);
            // A tab with an unpaid balance of 60 cannot be closed, so CloseTable answers false.
            Assert.False(StandalonePOS.Tables.CloseTable(StandalonePOS.Tables.Load(lTab), kUser, "Closed"));
            // Tendered 100 with change 40 pays exactly the 60 charged, leaving a balance of 0, so
            // the close below succeeds.
            POSResponseStruct lPaid = Transactions.AddPOSPayment(new POSPaymentStruct() { PosTabID = lTab, PosTabUserID = kUser, PosTerminalID = "T1", PaymentTypeID = 1, Tendered = 100, Change = 40 }, kUser);
            Assert.True(lPaid.Result);
            Assert.Equal(0m, StandalonePOS.Tables.GetTabBalanceFromDatabase(lTab));
            Assert.True(StandalonePOS.Tables.CloseTable(StandalonePOS.Tables.Load(lTab), kUser, "Closed"));
            Assert.True(StandalonePOS.Tables.IsTableClosed(lTab));
            Assert.True(StandalonePOS.Tables.ReinstateClosedTable(lTab, kUser).Result);
            Assert.False(StandalonePOS.Tables.IsTableClosed(lTab));

            // A charge saved after reinstatement shows that the tab takes lines again. The
            // category is given directly here rather than read from the product.
            Assert.True(Transactions.ChargePOSTransactionProduct(new Transactions.POSProductChargeStruct()
            {
                PosTabID = lTab, ProductID = kCola, CategoryID = kDrinks, Product = SdlCache.GetProduct(kCola), Qty = 1, Price = 30, ActiveUserID = kUser, StorageAreaID = 1,
                TranComment = "", Terminal = new Terminal.POSTerminal() { RateNameID = -1, TerminalNo = "T1" }
            }).Saved);
        }

        [Fact]
        public void InvoicedTabWithReservationLinesIsNotReinstated()
        {
            int lTab = Tab("Invoiced to room");
            int lLine = Charge(lTab, kCola, 1, 30);
            // The line is tied to reservation 811 by a direct update before invoicing.
            Db.Execute("UPDATE SdTransactions SET ReservationID=811 WHERE TransactionID=" + lLine);
            int lInvoice = Invoice.CreateInvoice(lTab, kUser);
            // The refusal message names the invoice ID that CreateInvoice returned; for example,
            // invoice 42 gives 'invoice #42.Please cancel the invoice first !'.
            POSResponseStruct lAnswer = StandalonePOS.Tables.ReinstateClosedTable(lTab, kUser + 1);
            Assert.False(lAnswer.Result);
            Assert.Equal("This table has been invoiced on invoice #" + lInvoice + ".Please cancel the invoice first !", lAnswer.ResponseMessage);
        }

        [Fact]
        public void CardPaymentRunsOnThePayBayDevice()
        {
            using (PayBayStandIn.PayBayDevice lDevice = new PayBayStandIn.PayBayDevice())
            {
                int lTab = Tab("Card");
                Charge(lTab, kBurger, 1, 95);
                // The device ID is 900 plus the port modulo 50, so it falls between 900 and 949;
                // the same formula is repeated for each payment.
                Db.Execute("INSERT INTO SdlPaymentDevices (PaymentDeviceID, Name, DeviceType, IPAddress, IPPort, IsActive) VALUES (" + (900 + lDevice.Port % 50) + ", 'Till PayBay', 1, '127.0.0.1', " + lDevice.Port + ", 1)");
                SdlCache.ResetAll();
                Assert.True(Transactions.AddPOSPayment(new POSPaymentStruct() { PosTabID = lTab, PosTabUserID = kUser, PosTerminalID = "T1", PaymentTypeID = 2, PaymentDeviceID = 900 + lDevice.Port % 50, Tendered = 95 }, kUser).Result);
                // An approved card payment is stored as a line of -95 carrying the device's
                // reference 'PB000001'.
                Assert.Equal("PB000001", Scalar("SELECT CreditCardReference FROM SdTransactions WHERE PosTabID=" + lTab + " AND Amount=-95"));
                // A card limit of 10 makes the second 95 payment fail, and the library answers
                // with its card failure message.
                lDevice.CardLimit = 10;
                int lSecond = Tab("Card declined");
                Charge(lSecond, kBurger, 1, 95);
                POSResponseStruct lDeclined = Transactions.AddPOSPayment(new POSPaymentStruct() { PosTabID = lSecond, PosTabUserID = kUser, PosTerminalID = "T1", PaymentTypeID = 2, PaymentDeviceID = 900 + lDevice.Port % 50, Tendered = 95 }, kUser);
                Assert.Equal("Could not process credit card transaction !", lDeclined.ResponseMessage);
            }
        }

        [Fact]
        public void VoidedLineLeavesTheTabAndItsStockComesBack()
        {
            int lTab = Tab("Void");
            int lLine = Charge(lTab, kCola, 3, 90);
            SdhTransaction lTran = new SdhTransaction();
            lTran.Load(lLine);
            POSVoidResponseStruct lVoided = Transactions.VoidPOSTransactions(new List<SdhTransaction>() { lTran }, "", "Spilt", true, lTab, kUser, kTerminal, kUser, -1);
            // The void log names the product by its description, and afterwards the tab has no
            // transactions left.
            Assert.Contains("Cola 330ml", lVoided.VoidLog);
            Assert.False(StandalonePOS.Tables.HasTransactions(lTab));
            // The available cola balance in storage area 1 sums to 3, the quantity of the voided
            // line.
            Assert.Equal(3m, Convert.ToDecimal(Scalar("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WHERE ProductID=" + kCola + " AND StorageAreaID=1")));
        }

        [Fact]
        public void LineIsSplitOffToANewTabAndTheTabsAreCombined()
        {
            int lTab = Tab("Split");
            Charge(lTab, kCola, 1, 30);
            int lLine = Charge(lTab, kBurger, 1, 80);
            SdhTransaction lTran = new SdhTransaction();
            lTran.Load(lLine);
            // Only the burger line moves: ToTrans lists it with SplitQty 1, FromTrans is empty,
            // and the new tab is named 'Split off' with one cover.
            Assert.True(StandalonePOS.Tables.SplitPosTable(new StandalonePOS.Tables.SplitTableStruct()
            {
                TransList = new List<SdhTransaction>() { lTran }, NewName = "Split off", NewCovers = 1, ActiveUserID = kUser,
                FromTrans = new List<StandalonePOS.Tables.SplitTableTransStruct>(),
                ToTrans = new List<StandalonePOS.Tables.SplitTableTransStruct>() { new StandalonePOS.Tables.SplitTableTransStruct() { TransactionID = lLine, SplitQty = 1 } }
            }));
            // The new tab is found by its name, since SplitPosTable returns only a bool.
            int lNewTab = Convert.ToInt32(Scalar("SELECT PosTabID FROM SdPosTabs WHERE Name='Split off'"));
            // The balances split as 30 for the cola on the old tab and 80 for the burger on the
            // new one.
            Assert.Equal(30m, StandalonePOS.Tables.GetTabBalanceFromDatabase(lTab));
            Assert.Equal(80m, StandalonePOS.Tables.GetTabBalanceFromDatabase(lNewTab));
            // Combining the new tab into the old one closes the new tab and brings the old one
            // back to 30 + 80 = 110.
            Assert.True(StandalonePOS.Tables.CombineTables(lNewTab, lTab, "Split", kUser));
            Assert.True(StandalonePOS.Tables.IsTableClosed(lNewTab));
            Assert.Equal(110m, StandalonePOS.Tables.GetTabBalanceFromDatabase(lTab));
        }
    }
}
