/*
 * Exercises the guest-facing online endpoints, the stock close and the channel hub over HTTP. The
 * first test walks one in-house stay through the guest's steps in order. It loads the guest and
 * sends an activation mail whose body is read from the fixture's mail folder. It then saves a
 * payment, an invoice option and a debug log line, and leaves service messages that staff turn
 * into remarks or remove. Most steps are paired with a repeat or a bad ID that must be refused, so
 * both outcomes of an endpoint are covered. Shared venue and registration rows are put back in
 * finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservationWizard.WebReservationWizardData;

namespace Lordalia.Tests.WebReservationWizard
{
    /// <summary>guests' online accounts and the eGuest app, the stock close, and the channel hub, over HTTP.</summary>
    [Collection("Program")]
    public class GuestStockAndChannelTests
    {
        [Fact]
        public void InHouseGuestIsSentAnActivationThenPaysWritesAndIsAnswered()
        {
            int lRes = Res(kRoom1, "2048-03-01", 2, "Online");
            // Status 3 is set directly so the in-house loader returns this stay.
            Db.Execute("UPDATE SdReservations SET ReservationStatusID=3 WHERE ReservationID=" + lRes);
            int lContact = Convert.ToInt32(Scalar("SELECT ContactID FROM SdReservations WHERE ReservationID=" + lRes));
            JToken lGuest = Assert.Single(Post("GoaLoadAllInHouseGuests", "", new JObject() { { "ResIDs", new JArray(lRes) } }));
            Assert.Equal("online@example.org", (string)lGuest["EmailAddress"]);
            // A payment without a Reference is refused; the same payment with a Reference is
            // accepted further on.
            Assert.False((bool)Post("GOSSavePayment", "pResID=" + lRes + "&pContactID=" + lContact, new JObject() { { "Amount", 250 }, { "PaymentTypeID", 2 } }));

            VenueSetting("EGuestText", "", () =>
            {
                Assert.True((bool)Post("SaveVenueEGuestTextSemper", "pVenueID=" + SdlCache.ActiveVenue.VenueID, "Breakfast is at seven w4"));
                // Saving the text for a venue ID that does not exist is refused.
                Assert.False((bool)Post("SaveVenueEGuestTextSemper", "pVenueID=499999", "x"));
                // Of two guests, one with a contact that does not exist, one mail is sent: ID is 1
                // and Result is false.
                JToken lSent = Post("EGuestSendActivations", "pActiveUserID=" + kAda, new JArray(lGuest, new JObject() { { "ReservationID", lRes }, { "ContactID", 499999 }, { "Name", "No Mail" } }));
                Assert.Equal(new object[] { 1, false }, new object[] { (int)lSent["ID"], (bool)lSent["Result"] });
            });
            // The activation code saved for the stay picks out its mail file; Single fails if no
            // file, or more than one, contains the code.
            string lCode = (string)Scalar("SELECT ActivationCode FROM SdGuestOnlineAccounts WHERE ReservationID=" + lRes);
            string lMail = Directory.GetFiles(Path.Combine(ProgramFixture.Folder, "mail")).Select(File.ReadAllText).Single(M => M.Contains(lCode));
            Assert.Contains("Breakfast is at seven w4", lMail);
            Assert.True((bool)Post("GoaSendActivations", "pActiveUserID=" + kAda, new JArray(lGuest))["Result"]);

            Assert.True((bool)Post("GOSSaveInvoiceOption", "pResID=" + lRes + "&pContactID=" + lContact, "bills@example.org"));
            // With an invoice option saved, a referenced payment of 250 is stored on the stay as a
            // -250 line.
            Assert.True((bool)Post("GOSSavePayment", "pResID=" + lRes + "&pContactID=" + lContact, new JObject() { { "Amount", 250 }, { "PaymentTypeID", 2 }, { "Reference", "AUTH1" } }));
            Assert.Equal(-250m, Convert.ToDecimal(Scalar("SELECT Amount FROM SdTransactions WHERE CreditCardReference='AUTH1' AND ReservationID=" + lRes)));
            // The debug call writes to the program log, and the line carries the component name
            // and reservation ID.
            Assert.True((bool)Post("GOSWriteDebugLog", "pResID=" + lRes + "&pContactID=" + lContact + "&pComponentName=PayPage&pMessage=w4loaded", new JObject() { { "step", 2 } }));
            Assert.Contains("PayPage (reservation " + lRes, ProgramFixture.Log());

            Assert.True((bool)Post("GOSSaveServiceMessage", "pResID=" + lRes + "&pContactID=" + lContact, "Extra towels w4"));
            Assert.True((bool)Post("GOSSaveServiceMessage", "pResID=" + lRes + "&pContactID=" + lContact, "Late checkout w4"));
            // Comment IDs in insert order: the first is turned into remarks and the second
            // removed, and each action fails when repeated on the same comment.
            var lComments = Db.Rows("SELECT CommentID FROM SdGuestOnlineComments WHERE ReservationID=" + lRes + " ORDER BY CommentID").Select(R => Convert.ToInt32(R[0])).ToList();
            Assert.True((bool)Post("ConvertGuestOnlineComment", "pActiveUserID=" + kAda, new JObject() { { "CommentID", lComments[0] } })["Result"]);
            Assert.Contains("Extra towels w4", (string)Scalar("SELECT Remarks FROM SdReservations WHERE ReservationID=" + lRes));
            Assert.False((bool)Post("ConvertGuestOnlineComment", "pActiveUserID=" + kAda, new JObject() { { "CommentID", lComments[0] } })["Result"]);
            Assert.True((bool)Post("ActionRemoveGuestOnlineComments", "pActiveUserID=" + kAda, new JArray(lComments[1])));
            Assert.False((bool)Post("ActionRemoveGuestOnlineComments", "pActiveUserID=" + kAda, new JArray(lComments[1])));
        }

        [Fact]
        public void RegistrationFormIsSavedForThisVenueOnly()
        {
            Seed();
            int lVenueID = SdlCache.ActiveVenue.VenueID;
            try
            {
                // Setup saves for the active venue, and the next venue ID is refused.
                Assert.True((bool)Post("SaveGuestRegistrationSetupInfo", "", new JObject() { { "VenueID", lVenueID }, { "AskIDNumber", true }, { "WelcomeText", "Welcome w4" } }));
                Assert.Equal(new object[] { true, "Welcome w4" }, Db.Rows("SELECT AskIDNumber, WelcomeText FROM SdGuestRegistrationSetup WHERE VenueID=" + lVenueID)[0]);
                Assert.False((bool)Post("SaveGuestRegistrationSetupInfo", "", new JObject() { { "VenueID", lVenueID + 1 } }));
            }
            finally
            {
                // Every registration setup row is deleted afterwards, so other tests start without
                // one.
                Db.Execute("DELETE FROM SdGuestRegistrationSetup");
            }
        }

        [Fact]
        public void StockIsClosedReportedAndAProductsStockCleared()
        {
            Seed();
            // 48 units on hand are received at 12 each, next to a sale of 3 whose StockUpdated is
            // 0.
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + kBeer + ", " + kArea + ", 48, '2048-04-01')");
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, StorageAreaID) VALUES (400700, " + kArea + ")");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, NumUnitsReceived, UnitPrice) VALUES (400700, " + kBeer + ", 48, 12)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, CategoryID, Quantity, Amount, UnitPrice, StockUpdated, IsCashSale, DateCreated) VALUES (400610, " + kBeer + ", " + kBar + ", 3, 90, 30, 0, 0, '2048-04-02')");
            Assert.True((bool)Post("CloseStock", "pActiveUserID=" + kAda, null));
            // An unknown user ID cannot close stock.
            Assert.False((bool)Post("CloseStock", "pActiveUserID=499999", null));
            int lClose = Convert.ToInt32(Scalar("SELECT MAX(ClosingStockListID) FROM SdClosingStockList WHERE UserID=" + kAda));
            // The close records 48 units at a cost of 12, so the sale of 3 that was not
            // stock-updated is not taken off.
            Assert.Equal(new object[] { 48m, 12m }, Db.Rows("SELECT Quantity, CostPrice FROM SdClosingStockOnHand WHERE ClosingStockListID=" + lClose + " AND ProductID=" + kBeer)[0].Select(Convert.ToDecimal).Cast<object>().ToArray());
            Assert.Contains("Beer w4", Post("GetStockClosedReport", "pStockCloseID=" + lClose, null)["Sections"].SelectMany(S => S["Rows"]).SelectMany(R => R["Cells"]).Select(C => (string)C["Value"]));

            // Both close IDs are -1, and the two dates give the period.
            JObject lPeriod = new JObject() { { "FirstStockCloseID", -1 }, { "LastStockCloseID", -1 }, { "FirstStockCloseDate", "2048-04-01" }, { "LastStockCloseDate", "2048-04-03" } };
            Assert.Contains("Beer w4", Post("GetUnProcessedSalesReport", "", lPeriod).ToString());
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)Post("GetUnProcessedSalesReportExcel", "", lPeriod))).Substring(0, 2));

            // Clearing brings the product's stock on hand to 0, and an unknown product is refused.
            Assert.True((bool)Post("ClearProductStock", "pProductID=" + kBeer + "&pActiveUserID=" + kAda, null));
            Assert.Equal(0m, Convert.ToDecimal(Scalar("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WHERE ProductID=" + kBeer)));
            Assert.False((bool)Post("ClearProductStock", "pProductID=499999&pActiveUserID=" + kAda, null));
        }

        [Fact]
        public void ChannelReservationIsCancelledAndGoogleHotelSettingsUploaded()
        {
            int lRes = Res(kRoom1, "2048-05-01", 1, "Channel");
            int lVenueID = SdlCache.ActiveVenue.VenueID;
            // The reservation is stored in the hub under the same number that the cancel request
            // sends as WebResNumber.
            ChannelHub.HubStore.Save("Reservation", lVenueID, -1, -1, lRes, lRes.ToString());
            JObject lCancel = new JObject() { { "ChannelID", 545 }, { "VenueID", lVenueID }, { "WebResNumber", lRes.ToString() }, { "CancelReason", "BORED" } };
            // A cancel reason outside the accepted ones fails, and GUEST_REQUESTED succeeds.
            Assert.False((bool)Post("CancelChannelRes", "", lCancel)["Result"]);
            lCancel["CancelReason"] = "GUEST_REQUESTED";
            Assert.True((bool)Post("CancelChannelRes", "", lCancel)["Result"]);

            // The venue is read from the database before the upload, so the finally block can save
            // it back over whatever the upload wrote.
            SdlVenueInfo lVenue = SdlCache.ActiveVenueFromDB;
            // A hub venue row holding just the venue ID is added when none exists.
            if (ChannelHub.HubStore.Rows<object>("Venue", lVenueID).Count == 0)
            {
                ChannelHub.HubStore.Save("Venue", lVenueID, -1, -1, lVenueID, new SPMS2CRS.SdlVenue() { VenueID = lVenueID });
            }
            try
            {
                // The upload also writes the property name to the venue's own database row.
                Assert.True((bool)Post("UploadSemperChannelGoogleHotelSettings", "pActiveUserID=" + kAda, new JObject() { { "GoogleHotelPropertyName", "Lodge w4" }, { "GoogleHotelActivated", true }, { "GoogleHotelLinked", true } })["Result"]);
                Assert.Equal("Lodge w4", Scalar("SELECT GoogleHotelPropertyName FROM SdVenue WHERE VenueID=" + lVenueID));
            }
            finally
            {
                lVenue.Save();
            }
        }
    }
}
