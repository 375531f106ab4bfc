/*
 * Drives the point-of-sale actions over HTTP through the Get and Post helpers of Pos, then checks
 * what they return and the rows they leave in SdTransactions, SdInvoices, SdPosTabs and other
 * tables. Most tests open a tab with Tab, charge lines to it with Charge (product, quantity,
 * amount) and insert any other rows they need straight into the database. Tests that point the
 * venue at an outside server start a local one first and set the venue columns back to NULL in a
 * finally block, so later tests find no server configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.POS
{
    /// <summary>The POS jobs, each through the program's own action over HTTP.</summary>
    [Collection("Program")]
    public class PosJobTests
    {
        /// <summary>
        /// The venue row is changed directly between two requests; reading 7002 on the second shows
        /// the venue cached by the first request was not reused.
        /// </summary>
        [Fact]
        public void ActionFilterResetsTheCacheOnEachRequest()
        {
            Basics();
            Db.Execute("UPDATE SdVenue SET POSRemoteResIPPort=7001");
            Assert.Equal(7001, (int)Get("GetPOSRemoteReservationsSetup")["IPPort"]);
            Db.Execute("UPDATE SdVenue SET POSRemoteResIPPort=7002");
            Assert.Equal(7002, (int)Get("GetPOSRemoteReservationsSetup")["IPPort"]);
            // Puts the port back to NULL so later tests see no remote reservation server.
            Db.Execute("UPDATE SdVenue SET POSRemoteResIPPort=NULL");
        }


        /// <summary>
        /// Dates go into query strings as yyyy-MM-dd.
        /// </summary>
        static string Today { get { return DateTime.Today.ToString("yyyy-MM-dd"); } }

        [Fact]
        public void RateRuleSpecialIsFoundChargedAndVoided()
        {
            int lTab = Tab("Happy hour");
            Charge(lTab, kCola, 2, 30);
            // A rule for terminal T1 on all seven weekdays, tied to kBurger and the kDrinks type
            // with ReplaceValue1 2; its description says two drinks give a free burger, and the
            // tab already holds the two colas.
            Db.Execute("INSERT INTO SdlPOSRateRules (POSRateRuleLinkID, POSRateRuleID, Description, TerminalNo, WeekDays, ProductID, ProductTypeID, ReplaceValue1, IsActive) " +
                       "VALUES (601, 5, 'Two drinks, free burger', 'T1', '1,1,1,1,1,1,1', " + kBurger + ", " + kDrinks + ", 2, 1)");
            // Reads the rule back through the action and posts it unchanged inside lArgs.
            JToken lRule = Get("LoadAllPOSRateRules", "pInclInActive=false&pTerminalNo=T1").Single(R => (int)R["POSRateRuleLinkID"] == 601);
            JObject lArgs = new JObject() { { "PosRateRules", new JArray(lRule) }, { "TerminalNo", "T1" }, { "PosTabID", lTab }, { "ActiveUserID", kUser } };
            // The tab qualifies once, and charging the rule adds the burger as a line of amount 0.
            Assert.Single(Post("GetValidPOSRateRules", "", lArgs));
            JToken lFree = Post("ChargePosRateRules", "", lArgs).Single();
            Assert.Equal(kBurger, (int)lFree["ProductID"]);
            Assert.Equal(0m, (decimal)lFree["Amount"]);
            JToken lDetails = Post("GetPosRulesTabDetails", "pSelectedPosTabID=" + lTab + "&pChargeDate=" + Today, lRule);
            // The details point at the free line and count 2 charged products.
            Assert.Equal((int)lFree["TransactionID"], (int)lDetails["TransactionID"]);
            Assert.Equal(2, (int)lDetails["CountChargedProducts"]);
            // Once charged, the rule is no longer offered for the same tab.
            Assert.Empty(Post("GetValidPOSRateRules", "", lArgs));
            // Voiding with pQty=0 and supervisor -1 succeeds and marks the free line cancelled
            // through Cancel_TransactionID.
            Assert.True((bool)Post("VoidRateRulesSpecial", "pQty=0&pUpdateStock=false&pPosTabID=" + lTab + "&pSuperVisorUserID=-1&pActiveUserID=" + kUser + "&pPosTerminalID=" + kTerminal,
                                   new JObject() { { "PosRateRule", lRule }, { "Details", lDetails } }));
            Assert.NotNull(Scalar("SELECT Cancel_TransactionID FROM SdTransactions WHERE TransactionID=" + lFree["TransactionID"]));
        }

        [Fact]
        public void TabIsInvoicedForCashAndToADebtor()
        {
            int lTab = Tab("Invoice me");
            int lLine = Charge(lTab, kCola, 1, 30);
            // Invoicing the tab returns the new invoice ID and stamps it on the tab's line.
            int lInvoice = (int)Get("CreateInvoice", "pPosTabID=" + lTab + "&pActiveUserID=" + kUser);
            Assert.True(lInvoice > 0);
            Assert.Equal(lInvoice, Convert.ToInt32(Scalar("SELECT InvoiceID FROM SdTransactions WHERE TransactionID=" + lLine)));
            // A second call on the same tab gets -1 instead of another invoice.
            Assert.Equal(-1, (int)Get("CreateInvoice", "pPosTabID=" + lTab + "&pActiveUserID=" + kUser));

            // A debtor account (IsDebtor 1) for the next tab to be invoiced to.
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, IsDebtor) VALUES (701, 'ACM01', 'Acme Ltd', 1, 1, 1)");
            int lDebtorTab = Tab("Acme lunch");
            Charge(lDebtorTab, kBurger, 2, 160);
            // The debtor invoice carries account 701 and the tab's total of 160, the two burgers
            // charged at 160.
            int lDebtorInvoice = (int)Get("CreateDebtorInvoice", "pPosTabID=" + lDebtorTab + "&pActiveUserID=" + kUser + "&pAccountID=701");
            Assert.Equal(701, Convert.ToInt32(Scalar("SELECT AccountID FROM SdInvoices WHERE InvoiceID=" + lDebtorInvoice)));
            Assert.Equal(160m, Convert.ToDecimal(Scalar("SELECT Amount FROM SdInvoices WHERE InvoiceID=" + lDebtorInvoice)));
        }

        [Fact]
        public void POSAccountsAreSearchedWithTheirAvailableCredit()
        {
            Basics();
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, IsDebtor, HasCreditLimit, CreditLimit) VALUES (711, 'BOL01', 'Bolt Couriers', 1, 1, 1, 1, 1000)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, IsDebtor) VALUES (712, 'EMP01', 'Staff Bob', 7, 1, 1)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, AccountID, Amount) VALUES (90711, 711, 200)");
            // The body is the list of search terms, here one that matches account 711 by name.
            JToken lBolt = Post("GetPOSAccounts", "pAccTypeFilter=-1&pStaffOnly=false", new[] { "Bolt" }).Single();
            Assert.Equal(711, (int)lBolt["AccountID"]);
            // The credit limit of 1000 less the 200 already on the account leaves 800, returned as
            // TotalAvail.
            Assert.Equal(800m, (decimal)lBolt["TotalAvail"]);
            // With pStaffOnly=true and no search terms only account 712, of account type 7, comes
            // back, while 711 of type 1 is left out.
            Assert.Equal(712, (int)Post("GetPOSAccounts", "pAccTypeFilter=-1&pStaffOnly=true", new string[0]).Single()["AccountID"]);
        }

        [Fact]
        public void TabLineIsSwoppedForAReservationsPreChargedProduct()
        {
            int lTab = Tab("Swop");
            int lLine = Charge(lTab, kBurger, 1, 45);
            // A reservation with a pre-charged burger of 50 that is not a cash sale (IsCashSale
            // 0): the line the tab's burger at 45 is swopped for.
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, IsActive, ReservationStatusID) VALUES (801, 831, 1, 3)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ContactID, ProductID, Quantity, Amount, UnitPrice, IsCashSale) VALUES (90801, 801, 831, " + kBurger + ", 1, 50, 50, 0)");
            JToken lSwop = Post("loadPosSwopProducts", "", new[] { new { TransactionID = lLine, ProductID = kBurger, Quantity = 1, UnitPrice = 45m, Amount = 45m } }).Single();
            Assert.Equal("Burger", (string)lSwop["Name"]);
            Assert.True((bool)Post("SwopPosProducts", "pResTransactionsID=90801&pDoAutoAdjust=true&pActiveUserID=" + kUser, new JArray(lSwop)));
            object[] lRow = Db.Rows("SELECT ReservationID, Amount, TerminalID FROM SdTransactions WHERE TransactionID=" + lLine)[0];
            Assert.Equal(801, Convert.ToInt32(lRow[0]));
            Assert.Equal(50m, Convert.ToDecimal(lRow[1]));
            Assert.Equal("Acc", lRow[2]);
            Assert.NotNull(Scalar("SELECT Cancel_TransactionID FROM SdTransactions WHERE TransactionID=90801"));

            // two lines against one reserved line of 50: the 50 is split by their values 45 and 30
            int lBurger = Charge(lTab, kBurger, 1, 45), lCola = Charge(lTab, kCola, 2, 30);
            // A second reserved burger line of 50 for the two new tab lines to take the place of.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ContactID, ProductID, Quantity, Amount, UnitPrice, IsCashSale) VALUES (90800, 801, 831, " + kBurger + ", 1, 50, 50, 0)");
            JToken lBoth = Post("loadPosSwopProducts", "", new[] { new { TransactionID = lBurger, ProductID = kBurger, Quantity = 1, UnitPrice = 45m, Amount = 45m },
                                                                   new { TransactionID = lCola, ProductID = kCola, Quantity = 2, UnitPrice = 15m, Amount = 30m } });
            Assert.Equal(2, lBoth.Count());
            Assert.True((bool)Post("SwopPosProducts", "pResTransactionsID=90800&pDoAutoAdjust=true&pActiveUserID=" + kUser, lBoth));
            // With pDoAutoAdjust the 50 goes 50 × 45 / 75 = 30 to the burger and 50 × 30 / 75 = 20
            // to the colas, whose two units then cost 10 each.
            Assert.Equal(30m, Convert.ToDecimal(Scalar("SELECT Amount FROM SdTransactions WHERE TransactionID=" + lBurger)));
            Assert.Equal(20m, Convert.ToDecimal(Scalar("SELECT Amount FROM SdTransactions WHERE TransactionID=" + lCola)));
            Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT UnitPrice FROM SdTransactions WHERE TransactionID=" + lCola)));
            Assert.Equal(50m, Convert.ToDecimal(Scalar("SELECT SUM(Amount) FROM SdTransactions WHERE TransactionID IN (" + lBurger + ", " + lCola + ")")));
        }

        [Fact]
        public void RefundIsAddedAsAnExpenseLine()
        {
            int lTab = Tab("Refund");
            // A refund of 20 on the tab under expense type 27.
            Assert.True((bool)Post("AddPOSRefund", "", new { ExpenseTypeID = 27, ActiveUserID = kUser, Amount = 20m, PosTabID = lTab, PosTerminalID = "T1", TerminalID = "T1" }));
            object[] lRow = Db.Rows("SELECT Amount, Comments FROM SdTransactions WHERE PosTabID=" + lTab + " AND ExpenseTypeID=27")[0];
            // The refund is kept as a negative line of -20 with the comment "Refund".
            Assert.Equal(-20m, Convert.ToDecimal(lRow[0]));
            Assert.Equal("Refund", lRow[1]);
            // A refund of 0 is refused.
            Assert.False((bool)Post("AddPOSRefund", "", new { ExpenseTypeID = 27, ActiveUserID = kUser, Amount = 0m, PosTabID = lTab }));
        }

        [Fact]
        public void InHouseGuestsRoomNamesAndTheirUnprocessedProducts()
        {
            Basics();
            // A room product with a description, a guest, and an active reservation of status 3 on
            // that room holding one unprocessed line of two colas.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (1601, 'Room 12', 'Sea view', 512, 1)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (821, 'John', 'Guest')");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, ContactID, IsActive, ReservationStatusID) VALUES (811, 1601, 821, 1, 3)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ContactID, ProductID, Quantity, Amount) VALUES (90811, 811, 821, " + kCola + ", 2, 60)");
            JToken lGuest = Get("LoadInHouseReservationsForPOS").Single(R => (int)R["ResID"] == 811);
            // The guest's name is the first and last name joined by a space.
            Assert.Equal("John Guest", (string)lGuest["Name"]);
            // The room's table name joins the product name and its description with " - ".
            Assert.Equal("Room 12 - Sea view", (string)Get("GetPOSTableRoomName", "pReservationID=811"));
            // The reservation's cola line shows both as unprocessed and among its POS products.
            Assert.Equal(90811, (int)Get("GetReservationsUnProcessedProducts", "pReservationID=811&pAccountID=-1&pContactID=821").Single()["TransactionID"]);
            Assert.Equal(kCola, (int)Post("GetPOSReservationProducts", "", new[] { 811 }).Single()["ProductID"]);
        }

        [Fact]
        public void TabIsPostedToTheRemoteLordaliaPMS()
        {
            // lPms listens on a local port and records what is posted to it; its Guests and
            // Accounts lists are what the program reads back.
            using (PosSocketStandIn.RemotePms lPms = new PosSocketStandIn.RemotePms())
            {
                Basics();
                lPms.Guests.Add(new PosSocketStandIn.RemotePms.Guest() { ReservationID = 9001, ContactID = 31, RoomName = "R7", GuestName = "Remote Guest" });
                lPms.Accounts.Add(new PosSocketStandIn.RemotePms.Account() { AccountNumber = "4001", AccountName = "Remote Co", OpeningBalance = 100 });
                // Points the venue's remote reservations at the loopback address and lPms's port.
                Db.Execute("UPDATE SdVenue SET POSRemoteResIPAddress='127.0.0.1', POSRemoteResIPPort=" + lPms.Port);
                try
                {
                    Assert.True((bool)Get("RemoteResIsActive"));
                    Assert.True((bool)Get("RemoteResCanAccessServer"));
                    // System type 0 here, against 1 when the venue is set up for NightsBridge in
                    // the next test.
                    Assert.Equal(0, (int)Get("RemoteResGetSystemType"));
                    Assert.Equal("Remote Guest", (string)Get("RemoteResGetLordaliaInHouseGuests").Single()["GuestName"]);
                    Assert.Equal("Remote Co", (string)Get("RemoteResGetLordaliaAccounts").Single()["AccountName"]);

                    int lTab = Tab("Remote room");
                    Charge(lTab, kCola, 2, 40);
                    // With an empty pAccNumber the tab is posted to remote reservation 9001 and
                    // contact 31.
                    JToken lPosted = Post("RemoteResPostLordaliaTable", "pPosTabID=" + lTab + "&pExternalReservationID=9001&pName=Remote%20room&pReservationID=9001&pAccNumber=&pRemoteResContID=31" +
                                          "&pRemoteResAccID=-1&pActiveUserID=" + kUser, new Dictionary<int, int>());
                    Assert.True((bool)lPosted["Result"], (string)lPosted["ResponseMessage"]);
                    Assert.Equal(9001, (int)lPms.Postings.Single()["ReservationID"]);
                    // A posted tab is closed locally.
                    Assert.True(Convert.ToBoolean(Scalar("SELECT Closed FROM SdPosTabs WHERE PosTabID=" + lTab)));

                    int lAccTab = Tab("Remote account");
                    Charge(lAccTab, kBurger, 1, 25);
                    // With reservation 0 and pAccNumber 4001 the next tab is posted to the remote
                    // account instead.
                    Assert.True((bool)Post("RemoteResPostLordaliaTable", "pPosTabID=" + lAccTab + "&pExternalReservationID=0&pName=Remote%20account&pReservationID=0&pAccNumber=4001" +
                                           "&pRemoteResContID=-1&pRemoteResAccID=-1&pActiveUserID=" + kUser, new Dictionary<int, int>())["Result"]);
                    // The remote balance is the opening 100 plus the 25 just posted.
                    Assert.Equal(125m, (decimal)Get("GetPosRemoteAccountBalance", "pAccID=4001"));

                    // With the server gone and the cache dropped, reinstating the posted tab fails
                    // and it stays closed.
                    lPms.Dispose();
                    SdlUtils.SdlCache.ResetAll();
                    Assert.False(StandalonePOS.Tables.ReinstateClosedTable(lTab, kUser).Result);
                    Assert.True(StandalonePOS.Tables.IsTableClosed(lTab));
                }
                finally
                {
                    // Clears the remote server settings even when an assert fails, so later tests
                    // do not try to reach it.
                    Db.Execute("UPDATE SdVenue SET POSRemoteResIPAddress=NULL, POSRemoteResIPPort=NULL");
                }
            }
        }

        [Fact]
        public void TabIsPostedToANightsBridgeBooking()
        {
            // The NightsBridge object is built with BB77, the same ID the venue is set to below,
            // and serves one in-house room for booking 5551.
            using (NightsBridgeStandIn.NightsBridge lNightsBridge = new NightsBridgeStandIn.NightsBridge("BB77"))
            {
                Basics();
                lNightsBridge.Rooms.Add(new NightsBridgeStandIn.NightsBridge.Room() { BookingID = 5551, RoomName = "Garden", GuestName = "NB Guest" });
                Db.Execute("UPDATE SdVenue SET NightsBridgeBBID='BB77', NightsBridgeAPIUrl='" + lNightsBridge.Url + "'");
                try
                {
                    Assert.Equal(1, (int)Get("RemoteResGetSystemType"));
                    Assert.True((bool)Get("RemoteResCanAccessServer"));
                    // The room read from the in-house list is posted back unchanged as the body.
                    JToken lRoom = Get("RemoteResGetNightsBridgeInHouseGuests").Single();
                    int lTab = Tab("Garden room");
                    Charge(lTab, kCola, 1, 30);
                    string lQuery = "pPosTabID=" + lTab + "&pExternalReservationID=5551&pName=Garden&pActiveUserID=" + kUser;
                    Assert.True((bool)Post("RemoteResPostNightsBridgeTable", lQuery, lRoom)["Result"]);
                    Assert.Equal(lTab, (int)lNightsBridge.Postings.Single()["PosTabID"]);
                    // Posting stamps the booking ID on the tab as ExternalReservationID.
                    Assert.Equal(5551, Convert.ToInt32(Scalar("SELECT ExternalReservationID FROM SdPosTabs WHERE PosTabID=" + lTab)));
                    // A body with BookingID 0 is refused with a message naming the missing
                    // booking.
                    JToken lRefused = Post("RemoteResPostNightsBridgeTable", lQuery, new { BookingID = 0 });
                    Assert.False((bool)lRefused["Result"]);
                    Assert.Equal("There must be a NightsBridge BookingID", (string)lRefused["ResponseMessage"]);
                }
                finally
                {
                    // Clears the NightsBridge settings for later tests, even after a failed
                    // assert.
                    Db.Execute("UPDATE SdVenue SET NightsBridgeBBID=NULL, NightsBridgeAPIUrl=NULL");
                }
            }
        }

        [Fact]
        public void PayoutIsSavedListedAndReversed()
        {
            Basics();
            // An active payout reason that the reasons list must show.
            Db.Execute("INSERT INTO SdlPayoutReasons (PayoutReasonID, Reason, IsActive) VALUES (1, 'Ice delivery', 1)");
            Assert.Contains(Get("GetPayoutReasons"), R => (string)R["Reason"] == "Ice delivery");
            // Saving the payout with PosTabID -1 returns its transaction ID, used to find it in
            // today's list.
            int lPayout = (int)Post("SavePOSPayout", "", new { PosTabID = -1, Amount = 55.5m, Reason = "Ice delivery", TerminalNo = "T1", ActiveUserID = kUser });
            JToken lListed = Get("GetPOSPayouts", "pStartDate=" + Today + "&pEndDate=" + Today).Single(P => (int)P["TransactionID"] == lPayout);
            Assert.Equal(55.5m, (decimal)lListed["Amount"]);
            // The listing carries the user name of kUser.
            Assert.Equal("anna", (string)lListed["UserName"]);
            // Reversing takes the payout out of today's list.
            Assert.True((bool)Post("ReversePOSPayouts", "pActiveUserID=" + kUser, new[] { lPayout }));
            Assert.DoesNotContain(Get("GetPOSPayouts", "pStartDate=" + Today + "&pEndDate=" + Today), P => (int)P["TransactionID"] == lPayout);
            // A payout with an empty reason and no PosTabID gets -1 instead of an ID.
            Assert.Equal(-1, (int)Post("SavePOSPayout", "", new { Amount = 10m, Reason = "", TerminalNo = "T1", ActiveUserID = kUser }));
        }

        [Fact]
        public void UserFloatIsSetAndAFloatOfZeroIsRefused()
        {
            Basics();
            // A float of 250.50 is stored on the user's row, while a float of 0 returns false.
            Assert.True((bool)Get("UpdateUserFloat", "pFloatAmount=250.50&pUserID=" + kUser));
            Assert.Equal(250.50m, Convert.ToDecimal(Scalar("SELECT FloatAmount FROM SdUsers WHERE UserID=" + kUser)));
            Assert.False((bool)Get("UpdateUserFloat", "pFloatAmount=0&pUserID=" + kUser));
        }
    }
}
