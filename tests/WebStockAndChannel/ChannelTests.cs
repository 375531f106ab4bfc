/*
 * Exercises the web controller's channel management actions for one venue, then checks what
 * reached the channel side by counting HubRecords rows or by reading back through
 * ChannelManagement and ChannelHub. Most tests first save a channel property through property,
 * which calls venue and so WebData.Basics, then post content for that property and check each
 * answer with ok. ok reports the action's MessageText on failure. Tests that change SdVenue
 * columns read the old value first and write it back in a finally block, so the venue is restored
 * even when an assertion fails.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebStockAndChannel.WebData;

namespace Lordalia.Tests.WebStockAndChannel
{
    /// <summary>WEBController.cs's channel management actions, through channel management to the hub stand-in.</summary>
    [Collection("Program")]
    public class ChannelTests
    {
        /// <summary>
        /// Channel IDs posted in the query strings; 84 also appears inside the
        /// "RoomTypeExpectations:84:" record kind below.
        /// </summary>
        const int kBookingCom = 84, kAirbnb = 545, kWebsite = 3;
        /// <summary>
        /// A 2 × 2 bitmap as base64 for the image uploads.
        /// </summary>
        static readonly string kImage = Convert.ToBase64String(SdlUtils.SdlImage.ToBytes(new System.Drawing.Bitmap(2, 2)));

        /// <summary>
        /// Calls WebData.Basics first so the shared rows exist; the tests use the venue with the
        /// lowest ID.
        /// </summary>
        static int venue()
        {
            WebData.Basics();
            return Convert.ToInt32(Db.Rows("SELECT MIN(VenueID) FROM SdVenue")[0][0]);
        }

        /// <summary>
        /// Saves a property on channel kBookingCom with hotel code "HC-" plus the name, then
        /// returns it with the answer's ID as ChannelPropertyID, ready to post to other actions.
        /// Each test passes its own name, so each gets its own property.
        /// </summary>
        static JObject property(string pName)
        {
            JObject lProperty = new JObject() { { "VenueID", venue() }, { "ChannelID", kBookingCom }, { "PropertyName", pName }, { "HotelCode", "HC-" + pName } };
            JToken lSaved = Post("SaveChannelPropertyInfo", "", lProperty);
            Assert.True((bool)lSaved["Result"], (string)lSaved["MessageText"]);
            lProperty["ChannelPropertyID"] = lSaved["ID"];
            return lProperty;
        }

        /// <summary>
        /// Counts the HubRecords rows of one kind held for one property; pKind is placed into the
        /// SQL as text.
        /// </summary>
        static int held(string pKind, int pPropertyID)
        {
            return Convert.ToInt32(Db.Rows("SELECT COUNT(*) FROM HubRecords WHERE Kind = '" + pKind + "' AND PropertyID = " + pPropertyID)[0][0]);
        }

        /// <summary>
        /// Fails with the action's own message whenever Result is false.
        /// </summary>
        static void ok(JToken pAnswer)
        {
            Assert.True((bool)pAnswer["Result"], (string)pAnswer["MessageText"]);
        }

        [Fact]
        public void RoomTypeContentReachesBookingCom()
        {
            JObject lProperty = property("Room Lodge");
            int lID = (int)lProperty["ChannelPropertyID"], lVenue = venue();
            // A save without a PropertyName is refused with exactly this message.
            Assert.Equal("Property name not specified", (string)Post("SaveChannelPropertyInfo", "", new JObject() { { "VenueID", lVenue }, { "ChannelID", kBookingCom } })["MessageText"]);
            JArray lRoomTypes = new JArray(new JObject() { { "ProductTypeID", kDouble }, { "Name", "Double" }, { "RoomCount", 2 }, { "MaxGuests", 2 },
                                                           { "Facilities", new JArray(new JObject() { { "FacilityID", 3 } }) }, { "BedSetups", new JArray(new JObject() { { "BedType", 1 } }) } });
            string lQuery = "pVenueID=" + lVenue + "&pChannelPropertyID=" + lID + "&pChannelID=" + kBookingCom;
            // Before any room types are uploaded, room type info is refused.
            Assert.Contains("no room types", (string)Post("UploadChannelRoomTypeInfo", "pInterfaceUserID=" + kBarman, lProperty)["MessageText"]);
            // Room types, then their facilities and bed setups, are uploaded before room type info
            // succeeds on the next attempt.
            ok(Post("UploadChannelRoomTypes", lQuery, lRoomTypes));
            ok(Post("UploadChannelRoomTypeFacilities", lQuery, lRoomTypes));
            ok(Post("UploadChannelBedSetups", lQuery, lRoomTypes));
            ok(Post("UploadChannelRoomTypeInfo", "pInterfaceUserID=" + kBarman, lProperty));
            // An interface user of -1 is refused.
            Assert.Contains("Interface user not Specified", (string)Post("UploadChannelRoomTypeInfo", "pInterfaceUserID=-1", lProperty)["MessageText"]);
            // Three "Push" records are expected for the property after these uploads.
            Assert.Equal(3, held("Push", lID));

            string lType = "pVenueID=" + lVenue + "&pProductTypeID=" + kDouble + "&pChannelID=" + kBookingCom;
            // ImageID -1 uploads a new image for the room type; its tag of 5 is read back on the
            // next line.
            ok(Post("UploadChannelRoomTypesImages", lType, new JArray(new JObject() { { "ImageID", -1 }, { "BDCTagID", 5 }, { "Base64Image", kImage }, { "IsMain", true } })));
            Assert.Equal(5, (int)Post("GetChannelRoomTypeImages", lQuery, new JArray(kDouble)).Single()["Images"][0]["BDCTagID"]);
            ok(Post("UploadRoomTypeDescriptions", lType, new JArray(new JObject() { { "LanguageCode", "en" }, { "Description", "Sunny double" } })));
            ok(Post("UploadRoomTypeExpectations", lType + "&pChannelProperty=" + lID, new JArray(new JObject() { { "Type", "Quiet" }, { "Details", "No parties" } })));
            // The expectations record may be held under the property or under -1, so the two
            // counts are added and one record in total is expected.
            Assert.Equal(1, held("RoomTypeExpectations:84:" + lID, lID) + held("RoomTypeExpectations:84:" + lID, -1));
            JToken lMatch = Post("GetBookingComRoomTypeMatch", "pVenueID=" + lVenue + "&pChannelID=" + kBookingCom + "&pChannelPropertyID=" + lID, new JArray(new JObject() { { "ProductTypeName", "Double" } }));
            // Matching by the name "Double" must return kDouble exactly once.
            Assert.Single(lMatch["LordaliaWebRoomTypes"], T => (int)T["ProductTypeID"] == kDouble);
        }

        [Fact]
        public void PromotionsDiscountsAndPoliciesReachTheProperty()
        {
            int lID = (int)property("Promo Lodge")["ChannelPropertyID"], lVenue = venue();
            JObject lPromotion = new JObject() { { "ChannelPropertyID", lID }, { "VenueID", lVenue }, { "Name", "Early bird" }, { "Discount", 15 }, { "Rooms", new JArray(kDouble) } };
            ok(Post("UploadBDCPromotions", "", new JArray(lPromotion)));
            // 199999 names no saved property, so the same promotion is refused.
            lPromotion["ChannelPropertyID"] = 199999;
            Assert.False((bool)Post("UploadBDCPromotions", "", new JArray(lPromotion))["Result"]);
            ok(Post("UploadChannelDiscounts", "pChannelPropertyID=" + lID + "&pVenueID=" + lVenue + "&pChannelID=" + kBookingCom,
                    new JArray(new JObject() { { "Name", "Weekly" }, { "Amount", 10 }, { "Threshold", 7 }, { "IsActive", true } })));
            ok(Post("UploadPolicySetups", "pToBookingCom=true&pVenueID=" + lVenue + "&pChannelPropertyID=" + lID, new JArray(new JObject() { { "PolicyID", -1 }, { "Name", "Flexible" } })));
            // One record of each kind is expected for the property; the refused promotion adds
            // none.
            Assert.Equal("1/1/1", held("BDCPromotion", lID) + "/" + held("ChannelDiscount", lID) + "/" + held("PolicySetups", lID));
        }

        [Fact]
        public void VenueProfileGalleryAndFeePoliciesReachTheProperty()
        {
            JObject lProperty = property("Gallery Lodge");
            int lID = (int)lProperty["ChannelPropertyID"], lVenue = venue();
            // The general contact's first and last names come from the query string.
            ok(Post("UploadChannelVenueInfo", "pGeneralFirstname=Ann&pGeneralLastname=Lee&pActiveUserID=" + kBarman, lProperty));
            Assert.True((bool)Post("SaveVenueAttractions", "", new JArray(new JObject() { { "VenueID", lVenue }, { "Name", "Lighthouse" }, { "Distance", "2 km" } })));
            // An empty list of attractions is refused.
            Assert.False((bool)Post("SaveVenueAttractions", "", new JArray()));
            Assert.True((bool)Post("SaveVenueRestaurant", "pVenueID=" + lVenue, new JObject() { { "Name", "The Deck" }, { "CuisineType", "Grill" } }));

            JObject lFee = new JObject() { { "ChannelPropertyID", lID }, { "Code", "CITY_TAX" }, { "Description", "City tax" }, { "Amount", 12.5 }, { "ChargeFrequency", "PerNight" } };
            // A fee policy that has only a property, with no code or amount, is refused.
            Assert.False((bool)Post("SaveVenueFeePolicies", "", new JArray(new JObject() { { "ChannelPropertyID", lID } })));
            Assert.True((bool)Post("SaveVenueFeePolicies", "", new JArray(lFee)));
            ok(Post("UploadVenueFeePolicies", "pChannelID=" + kBookingCom, new JArray(lFee)));
            string lMessage;
            // Reads the hotel back through channel management so the saved fee policy and
            // restaurant can be compared with what was posted.
            ChannelManagement.ChannelManagementStructs.ChannelsStruct lHotel = ChannelManagement.ChannelProperty.PullBookingComHotel(lVenue, lID, "HC-Gallery Lodge", out lMessage);
            // The format "0.##" prints 12.5 without trailing zeros.
            Assert.Equal("CITY_TAX/12.5/PerNight", string.Join(";", lHotel.FeePolicies.Select(F => F.Code + "/" + F.Amount.ToString("0.##") + "/" + F.ChargeFrequency)));
            Assert.Equal("The Deck", lHotel.Restaurant.Name);

            string lGallery = "pVenueID=" + lVenue + "&pChannelPropertyID=" + lID;
            JObject lImage = new JObject() { { "ImageID", -1 }, { "BDCTagID", 7 }, { "Base64Image", kImage }, { "IsMain", true }, { "Caption", "Pool" } };
            ok(Post("UploadGalleryImage", lGallery, lImage));
            // ISNULL turns a missing interface user into -1 so the finally block can tell it
            // apart.
            int lInterfaceUser = Convert.ToInt32(Db.Rows("SELECT ISNULL(InterfaceUserID, -1) FROM SdVenue WHERE VenueID = " + lVenue)[0][0]);
            try
            {
                Db.Execute("UPDATE SdVenue SET InterfaceUserID = NULL WHERE VenueID = " + lVenue);
                // With no interface user on the venue, pushing the gallery is refused with this
                // message.
                Assert.Contains("Interface user not Specified", (string)Get("UploadGalleryImagesToChannel", lGallery + "&pActiveUserID=" + kBarman)["MessageText"]);
                // kBarman becomes the interface user for the two uploads that follow.
                Db.Execute("UPDATE SdVenue SET InterfaceUserID = " + kBarman + " WHERE VenueID = " + lVenue);
                ok(Post("UploadBookingsComGalleryImages", lGallery + "&pUploadToBookingCom=true&pActiveUserID=" + kBarman, new JArray(lImage)));
                ok(Get("UploadGalleryImagesToChannel", lGallery + "&pActiveUserID=" + kBarman));
            }
            finally
            {
                // Restores the old interface user; -1, or any value not above zero, is written
                // back as NULL.
                Db.Execute("UPDATE SdVenue SET InterfaceUserID = " + (lInterfaceUser > 0 ? lInterfaceUser.ToString() : "NULL") + " WHERE VenueID = " + lVenue);
            }
            // After all the gallery uploads, one GalleryImage record is expected for the property.
            Assert.Equal(1, held("GalleryImage", lID));
        }

        [Fact]
        public void OwnWebsiteGetsAgentsSpecialsAndExtras()
        {
            int lVenue = venue();
            // Creates stock product 100411, which the extras upload below sends as an extra.
            StockProduct(100411, "Lemon 411", 0, 5, 3);
            ok(Post("UploadSemperChannelAgents", "pVenueID=" + lVenue + "&pChannelID=" + kWebsite, new JArray(new JObject() { { "AccountID", kAgent }, { "Name", "Sunny Tours" }, { "RateNameID", kAgentRate } })));
            ok(Post("UploadSemperChannelSpecials", "pVenueID=" + lVenue + "&pChannelID=" + kWebsite + "&pActiveUserID=" + kBarman,
                    new JArray(new JObject() { { "SpecialID", 100412 }, { "Description", "Stay 3 pay 2" }, { "Value1", 3 }, { "RateNameID", kAgentRate }, { "StartDate", "2031-05-01" }, { "EndDate", "2031-05-31" } })));
            ok(Post("UploadSemperChannelExtraProducts", "pVenueID=" + lVenue + "&pActiveUserID=" + kBarman, new JArray(new JObject() { { "ProductID", 100411 }, { "Name", "Lemon" }, { "Price", 5 } })));
            // Special 100412 is expected among the venue's active specials held by the Semper
            // channel.
            Assert.Contains(ChannelManagement.Channels.Semper.GetActiveSpecials(lVenue), S => S.SpecialID == 100412);
        }

        [Fact]
        public void RateRulesAreUploadedAndDeactivatedAndCalendarRatesChosen()
        {
            int lVenue = venue();
            // Keeps the venue's current CalendarDisplay so the finally block can write it back.
            string lCalendar = Convert.ToString(Db.Rows("SELECT CalendarDisplay FROM SdVenue WHERE VenueID = " + lVenue)[0][0]);
            try
            {
                Assert.True((bool)Post("SaveCalendarDisplayRates", "pActiveUserID=" + kBarman, new JArray(kAgentRate)));
                // The chosen rate is stored in CalendarDisplay as the text of the rate ID.
                Assert.Equal(kAgentRate.ToString(), Db.Rows("SELECT CalendarDisplay FROM SdVenue WHERE VenueID = " + lVenue)[0][0]);
            }
            finally
            {
                // Restores the old value as a quoted string, whether or not the assertion passed.
                Db.Execute("UPDATE SdVenue SET CalendarDisplay = '" + lCalendar + "' WHERE VenueID = " + lVenue);
            }
            JObject lOff = new JObject() { { "Active", false } };
            // Every rule starts inactive.
            JObject lRules = new JObject() { { "ProductTypeID", kDouble }, { "CloseRoom", lOff }, { "MinLengthOfStay", lOff }, { "MaxLengthOfStay", lOff }, { "ClosedOnArrival", lOff },
                                             { "ClosedOnDeparture", lOff }, { "MinAdvance", lOff }, { "MaxAdvance", lOff } };
            string lQuery = "pVenueID=" + lVenue + "&pChannelID=" + kAirbnb + "&pChannelPropertyID=-1&pActiveUserID=" + kBarman;
            // With every rule inactive, the upload is refused.
            Assert.False((bool)Post("UploadRateRules", lQuery, lRules));
            // Makes one rule active: RuleType 2 with value 9 from March 1 to 14 on kAgentRate,
            // with no weekdays set.
            lRules["MaxLengthOfStay"] = new JObject() { { "RuleType", 2 }, { "Active", true }, { "Value", 9 }, { "FromDate", "2031-03-01" }, { "ToDate", "2031-03-14" }, { "PublicRateID", kAgentRate }, { "WeekDays", new JObject() } };
            Assert.True((bool)Post("UploadRateRules", lQuery, lRules));
            // Reads the rules held for this venue, channel kAirbnb and rate.
            System.Collections.Generic.List<SPMS2CRS.RateRule.Rule> lHeld = ChannelHub.HubStore.Values<SPMS2CRS.RateRule.Rule>("RateRule", lVenue, kAirbnb, kAgentRate);
            Assert.Contains(lHeld, R => R.IsActive && R.RuleValue == 9);
            // Deactivates every held rule by its RateRuleID.
            Assert.True((bool)Post("DeActivateRateRules", "pPublicRateID=" + kAgentRate + "&pVenueID=" + lVenue + "&pChannelID=" + kAirbnb + "&pActiveUserID=" + kBarman,
                                   new JArray(lHeld.Select(R => R.RateRuleID))));
            // Afterwards, no active rule with value 9 remains for this venue, channel and rate.
            Assert.DoesNotContain(ChannelHub.HubStore.Values<SPMS2CRS.RateRule.Rule>("RateRule", lVenue, kAirbnb, kAgentRate), R => R.RuleValue == 9 && R.IsActive);
        }
    }
}
