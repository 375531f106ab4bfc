/*
 * Drives the channel actions of MastersAndBilling for one channel on the lowest venue. It first
 * saves a channel property, then puts that property's ID into every later query. With it, the test
 * uploads promotions and length-of-stay discounts and reads them back, and it checks that the
 * remaining reads come back empty or report success.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMastersAndBilling.Data;

namespace Lordalia.Tests.WebMastersAndBilling
{
    /// <summary>WEBController.MastersAndBilling's channel management reads, through channel management to the hub stand-in.</summary>
    [Collection("Program")]
    public class ChannelJobTests
    {
        const int kBookingCom = 84;

        [Fact]
        public void PromotionsDiscountsAndLanguagesComeBackFromTheHub()
        {
            Ready();
            // The lowest VenueID is the same venue that Data's rows are written to.
            int lVenue = Convert.ToInt32(Scalar("SELECT MIN(VenueID) FROM SdVenue"));
            JToken lSaved = Post("SaveChannelPropertyInfo", "", new JObject() { { "VenueID", lVenue }, { "ChannelID", kBookingCom }, { "PropertyName", "W12 Lodge" }, { "HotelCode", "HC-W12" } });
            int lProperty = (int)lSaved["ID"];
            string lQuery = "pVenueID=" + lVenue + "&pChannelPropertyID=" + lProperty;

            // The new property starts with no promotions, so after one upload exactly one comes
            // back.
            Assert.Empty(Get("GetBDCPromotions", lQuery));
            Assert.True((bool)Post("UploadBDCPromotions", "", new JArray(new JObject() { { "VenueID", lVenue }, { "ChannelPropertyID", lProperty }, { "Name", "W12 Early bird" }, { "Discount", 15 },
                                                                                          { "Rooms", new JArray(kSuites) }, { "StayFrom", "2030-01-01" } }))["Result"]);
            Assert.Equal("W12 Early bird", (string)Assert.Single(Get("GetBDCPromotions", lQuery))["Name"]);
            // Discounts are keyed by channel as well as by property; reading back the threshold of
            // 7 shows that the uploaded discount was stored.
            Assert.True((bool)Post("UploadChannelDiscounts", lQuery + "&pChannelID=" + kBookingCom, new JArray(new JObject() { { "Name", "W12 Weekly" }, { "Type", "LENGTH_OF_STAY" }, { "Amount", 10 }, { "Threshold", 7 } }))["Result"]);
            Assert.Equal(7, (int)Assert.Single(Get("GetChannelDiscounts", lQuery + "&pChannelID=" + kBookingCom))["Threshold"]);
            Assert.Empty(Get("GetBDCOpportunities", lQuery));
            Assert.Empty(Get("GetRoomTypeExpectations", lQuery + "&pChannelID=" + kBookingCom + "&pProductTypeID=" + kSuites));
            Assert.True((bool)Get("DeleteGalleryImages", lQuery)["Result"]);
            Assert.Contains(Get("GetLanguages"), L => (string)L["Alpha2Code"] == "en");
        }
    }
}
