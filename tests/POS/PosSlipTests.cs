/*
 * Drives the POS actions through the program's web calls and checks the slip print queue they
 * fill. The first test fires every slip-producing action on one tab and expects six distinct slip
 * types on the terminal. The second plays the print agent: it fetches slips for named printers,
 * acknowledges one as printed and one as failed, then re-reads the queue. Both share the running
 * program and its database through the "Program" collection, so queue reads are narrowed to this
 * test's terminal or slip IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.POS
{
    /// <summary>The slip print queue: slips queued through the program's actions, fetched and acknowledged by the print agent's polling.</summary>
    [Collection("Program")]
    public class PosSlipTests
    {
        [Fact]
        public void EachKindOfSlipIsQueued()
        {
            int lTab = Tab("Queue");
            int lCola = Charge(lTab, kCola, 1, 30);
            int lBurger = Charge(lTab, kBurger, 1, 80);
            Assert.True((bool)Post("ProcessPOSOrders", "", new
            {
                PosTabId = lTab, PosTerminalID = kTerminal, UserId = kUser, ActiveUserID = kUser, IsVoid = false,
                Trans = new[] { new { TransactionID = lCola, IsPOSPrinted = false }, new { TransactionID = lBurger, IsPOSPrinted = false } },
                PosProductsPerPrinterList = new object[0], TransactionListViewDetails = new object[0]
            }));
            // After ProcessPOSOrders, no transaction on the tab may still be flagged as unprinted.
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SdTransactions WHERE PosTabID=" + lTab + " AND IsPOSPrinted=0")));
            Assert.True((bool)Post("ProcessPOSDocket", "", new { PosTabID = lTab, POSTerminalID = kTerminal, PrintRaw = true, UserID = kUser, UserFirstName = "Anna", UserLastName = "Waiter", ReservationID = -1, InvoiceID = -1, SupervisorID = -1 }));
            Assert.True((bool)Post("ProcessPOSPlateControl", "", new { PosTabID = lTab, PosTerminalID = kTerminal, TransactionsToPlate = new[] { lBurger }, AllTransactions = new[] { lCola, lBurger }, ActiveUserID = kUser }));
            Assert.True((bool)Get("ProcessPOSCashDrawerRequest", "pUserID=" + kUser + "&pPosTerminalID=" + kTerminal));
            // The cash-up slip only finds transactions stamped with its CashupID, so the tab's
            // rows are given 77 before ProcessPOSCashup is called with that ID.
            Db.Execute("UPDATE SdTransactions SET CashUpNumber=77 WHERE PosTabID=" + lTab);
            Assert.True((bool)Post("ProcessPOSCashup", "", new { CashupID = 77, UserID = kUser, POSTerminalID = kTerminal, PrintRaw = true }));
            Assert.True((bool)Post("ProcessPOSPayoutSlip", "pActiveUserID=" + kUser + "&pPOSTerminalID=" + kTerminal, new[] { lCola }));
            Assert.True((bool)Get("UpdatePOSPrinted", "pPOSTabID=" + lTab));
            // The queue is shared with other tests, so only the slips of this terminal are kept.
            List<JToken> lQueued = Get("GetPrintingQueue").Where(Q => (int)Q["POSTerminalID"] == kTerminal).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, lQueued.Select(Q => (int)Q["SlipType"]).Distinct().OrderBy(T => T));
            // Only the burger was sent to plating, so the type 4 slip lists the burger alone and
            // not the cola.
            Assert.Equal(new[] { lBurger }, lQueued.Single(Q => (int)Q["SlipType"] == 4)["TransactionsToPlate"].Select(T => (int)T));
        }

        [Fact]
        public void PrintAgentFetchesTheQueuedSlipsAndAcknowledgesThem()
        {
            int lTab = Tab("Poll");
            int lBurger = Charge(lTab, kBurger, 2, 160);
            Assert.True((bool)Post("ProcessPOSOrders", "", new { PosTabId = lTab, PosTerminalID = kTerminal, UserId = kUser, Trans = new[] { new { TransactionID = lBurger } },
                                                                 PosProductsPerPrinterList = new object[0], TransactionListViewDetails = new object[0] }));
            Assert.True((bool)Get("ProcessPOSCashDrawerRequest", "pUserID=" + kUser + "&pPosTerminalID=" + kTerminal));
            JToken lData = Post("GetPOSPrintingData", "", new[] { "Bar", "Kitchen" });
            // Matching on both the line text and the tab name picks out this test's order, since
            // other tabs may queue the same burger text.
            JToken lOrder = lData["SlipData"].First(S => ((string)S["Text"]).Contains("2 x Beef burger") && ((string)S["Text"]).Contains("Poll"));
            Assert.Equal("Kitchen", (string)lOrder["PrinterName"]);
            // The last drawer slip returned is taken as the one this test just requested, and it
            // is expected to be routed to Bar.
            JToken lDrawer = lData["CashDrawerData"].Last();
            Assert.Equal("Bar", (string)lDrawer["PrinterName"]);
            // A slip acknowledged as printed leaves the queue, while one reported as not printed
            // stays with its FailureReason, as the two checks below expect.
            Assert.True((bool)Post("UpdatePOSPrinterQueue", "", new { QueueID = (int)lOrder["SlipQueueID"], Printed = true }));
            Assert.True((bool)Post("UpdatePOSPrinterQueue", "", new { QueueID = (int)lDrawer["SlipQueueID"], Printed = false, FailureReason = "Drawer jammed" }));
            JToken lQueue = Get("GetPrintingQueue");
            Assert.DoesNotContain(lQueue, Q => (int)Q["QueueID"] == (int)lOrder["SlipQueueID"]);
            Assert.Equal("Drawer jammed", (string)lQueue.Single(Q => (int)Q["QueueID"] == (int)lDrawer["SlipQueueID"])["FailureReason"]);
        }
    }
}
