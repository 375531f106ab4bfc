/*
 * Checks the venue and channel actions of the web controller: channel guest reviews, whether a
 * room is linked to a channel, registering and backing up the shared database, recipe lookups, and
 * app licensing. Channel data is written straight into ChannelHub.HubStore under a record kind,
 * venue, channel and keys, then removed in finally with the same keys so a failing test leaves no
 * channel record behind. Database flags changed for a test are reset the same way.
 */
using System;
using System.Linq;
using Lordalia.Tests.Channel;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMaintenanceAndSettings.Data;

namespace Lordalia.Tests.WebMaintenanceAndSettings
{
    /// <summary>WEBController.MaintenanceAndSettings's venue and channel jobs: Booking.com reviews, rooms online, the shared-database register and backup, recipes, the apps' licences.</summary>
    [Collection("Program")]
    public class VenueAndChannelTests
    {
        [Fact]
        public void BookingComReviewsComeOntoTheirStaysOnce()
        {
            Seed();
            int lVenue = ChannelData.VenueID;
            // The stored review is expected to land on the seeded web stay kWebRes, using its web
            // reservation number.
            ChannelHub.HubStore.Save("GuestReview", lVenue, ChannelData.kBookingCom, -1, 1100001,
                                     new SPMS2CRS.BDCGuestReview() { WebResNumber = "W19-BDC-1", GuestName = "Sam", Score = 8.5m, Comment = "W19 lovely garden", ReviewDate = new DateTime(2041, 5, 4) });
            try
            {
                JToken lAnswer = Get("RetrieveBDCGuestReviews");
                Assert.True((bool)lAnswer["Result"], (string)lAnswer["MessageText"]);
                // Retrieving twice must still give only one comment row, so fetching again does
                // not duplicate reviews already stored.
                Assert.True((bool)Get("RetrieveBDCGuestReviews")["Result"]);
                Assert.Equal("Booking.com 8.5: W19 lovely garden", Assert.Single(Db.Rows("SELECT Comment FROM SdGuestOnlineComments WHERE ReservationID = " + kWebRes))[0]);
                JToken lSurvey = Assert.Single(Get("GetGuestSurveysList", "pContactID=" + kSam + "&pFrom=2041-05-04&pTo=2041-05-04"));
                // The same review also shows up as a guest survey on the review date, with the
                // channel name, score and comment as its source, score and positive text.
                Assert.Equal("Booking.com/8.5/W19 lovely garden", lSurvey["Source"] + "/" + (decimal)lSurvey["Score"] + "/" + lSurvey["Positive"]);
            }
            finally
            {
                ChannelHub.HubStore.Delete("GuestReview", lVenue, ChannelData.kBookingCom, -1, 1100001);
            }
        }

        [Fact]
        public void ARoomIsOnlineOnceLinkedToAChannel()
        {
            Seed();
            int lVenue = ChannelData.VenueID;
            // Only room 1 gets a channel room record, so it is online and room 2 is not.
            ChannelHub.HubStore.Save("ChannelRoom", lVenue, ChannelData.kBookingCom, 0, 1100001,
                                     new SPMS2CRS.SdlRoom.ChannelRooms() { ChannelID = ChannelData.kBookingCom, RoomID = 1100001, ProductID = kRoom1, ProductTypeID = kRooms });
            try
            {
                Assert.True((bool)Get("IsRoomOnline", "pVenueID=" + lVenue + "&pProductID=" + kRoom1));
                Assert.False((bool)Get("IsRoomOnline", "pVenueID=" + lVenue + "&pProductID=" + kRoom2));
            }
            finally
            {
                ChannelHub.HubStore.Delete("ChannelRoom", lVenue, ChannelData.kBookingCom, 0, 1100001);
            }
            // The channel ID sits inside the serialized mChannel object under the key its
            // serializer uses.
            Assert.Contains(Get("GetVenueChannels", "pVenueID=" + lVenue), C => (int)C["mChannel"]["<ChannelID>k__BackingField"] == ChannelData.kBookingCom);
            Assert.Contains(Get("GetVenueChannelsSaveComms", "pVenueID=" + lVenue), C => (int)C["ChannelID"] == ChannelData.kBookingCom);
        }

        [Fact]
        public void TheDatabaseIsRegisteredAndBackedUpButNotOnAReplicationSlave()
        {
            Seed();
            int lVenue = ChannelData.VenueID;
            Assert.True((bool)Get("SyncDatabaseInfo"));
            // The sync records at least this script ID for the venue in the shared-database
            // register.
            Assert.True(Convert.ToInt32(Scalar("SELECT LastScriptID FROM SdSharedDatabases WHERE VenueID = " + lVenue)) >= 6004);
            Assert.True((bool)Get("DataBaseBackup", "pVenueID=" + lVenue));
            // A venue marked as a replication slave may not be backed up. The flag is reset in
            // finally so other tests can back up again.
            Db.Execute("UPDATE SdVenue SET IsSymDSSlave = 1 WHERE VenueID = " + lVenue);
            try
            {
                Assert.False((bool)Get("DataBaseBackup", "pVenueID=" + lVenue));
            }
            finally
            {
                Db.Execute("UPDATE SdVenue SET IsSymDSSlave = 0 WHERE VenueID = " + lVenue);
            }
        }

        [Fact]
        public void TheRecipesOfAnIngredientAreFound()
        {
            Seed();
            Db.Execute("INSERT INTO SdlSubCategories (SubCategoryID, ProductTypeID, Name, IsActive) VALUES (1100001, " + kEmptyType + ", 'W19 Minibar', 1)");
            // The lime is a stock item in the new subcategory. The mojito is a recipe with no
            // subcategory, and the recipe row uses half a lime.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, SubCategoryID, IsActive, StockItem, IsRecipe, MeasurementTypeID) VALUES (1100003, 'W19 Lime', 'Lime', " + kEmptyType +
                       ", 1100001, 0, 1, 0, 0), (1100004, 'W19 Mojito', 'Mojito', " + kEmptyType + ", NULL, 0, 0, 1, 0)");
            Db.Execute("INSERT INTO SdRecipeProducts (RecipeID, ProductID, Units, CostPrice) VALUES (1100004, 1100003, 0.5, 3)");
            Assert.Equal("W19 Mojito", (string)Assert.Single(Get("LoadRecipeProductsContainingProduct", "pProductID=1100003&pForDate=2041-01-01"))["Name"]);
            // The recipe itself is in no recipe, so asking for it gives an empty list.
            Assert.Empty(Get("LoadRecipeProductsContainingProduct", "pProductID=1100004&pForDate=2041-01-01"));
            Assert.Contains(Get("LoadAllSubCategories"), S => (string)S["Name"] == "W19 Minibar");
        }

        [Fact]
        public void NoAppIsLicensedWithoutTheMakersKey()
        {
            // No Seed is called here. The licence check for this app must answer false.
            Assert.False((bool)Get("MayExecuteApp", "pAppEnumID=2"));
        }
    }
}
