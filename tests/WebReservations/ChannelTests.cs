/*
 * Drives the channel-management actions over HTTP and checks their effect through the
 * ChannelManagement classes and the hub store. venue() makes sure the active venue has three
 * channels registered before each test. The tests then upload channel settings, a contract, venue
 * details, rooms, rates, room types, images and the online guest form, reading each back from the
 * hub or the database. Changes that other tests could see are not kept: the room upload is undone,
 * the room type is sent with no rooms, and the guest-form columns are restored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ChannelManagement;
using ChannelManagement.Channels;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservations.WebReservationsData;
using ChannelData = Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.WebReservations
{
    /// <summary>the channel actions over HTTP, to the hub stand-in.</summary>
    [Collection("Program")]
    public class ChannelTests
    {
        /// <summary>The venue, with ChannelData's channels on the hub (not its rooms, which would be more of the web's room types for other tests).</summary>
        static int venue()
        {
            // Ready runs first; only after it is the active venue's ID read.
            Ready();
            int lVenue = SdlCache.ActiveVenue.VenueID;
            // Channels are registered only when the venue has none, so however many tests call
            // this, they are uploaded once.
            if (VenueChannels.GetVenueChannels(lVenue).Count == 0)
            {
                string lMessage;
                // Each channel is registered in currency 710 with no rates and no rooms; only the
                // website channel is flagged as the venue's own.
                Assert.True(VenueChannels.UploadVenueChannels(new[] { ChannelData.kBookingCom, ChannelData.kAirbnb, ChannelData.kWebsite }.Select(C => new ChannelManagementStructs.VenueChannelInfo()
                {
                    mChannel = new ChannelManagement.Classes.SdlChannel() { ChannelID = C, Name = "Channel " + C, OwnWebsiteChannel = C == ChannelData.kWebsite },
                    mVenueChannel = new ChannelManagement.Classes.SdlVenueChannel() { ChannelID = C, VenueID = lVenue, CurrencyNumber = 710, Rates = new List<ChannelManagement.Classes.SdlVenueChannel.VenueChannelRatesStruct>() },
                    ProductIDs = new List<int>()
                }).ToArray(), out lMessage), lMessage);
            }
            return lVenue;
        }

        [Fact]
        public void VenueOnboardedWithItsChannelsContractDetailsAndRooms()
        {
            int lVenue = venue();
            JArray lChannels = new JArray(Obj("ChannelID", ChannelData.kAirbnb, "CommPerc", 10.5, "CurrencyNumber", 710, "Emails", "desk210@venue.test"));
            // Uploads the Airbnb channel with a commission and a contact address, then reads the
            // address back from the stored venue channel.
            Assert.True(Bool("UploadVenueChannels", "pVenueID=" + lVenue + "&" + kBy, lChannels));
            Assert.Equal("desk210@venue.test", VenueChannels.GetVenueChannel(lVenue, ChannelData.kAirbnb).mVenueChannel.Emails);

            Assert.True(Bool("SaveContractAgreement", kBy, Obj("VenueID", lVenue, "ChannelID", ChannelData.kBookingCom)));
            // A channel ID the venue does not have gets this exact failure message.
            Assert.Equal("Could not save Contract Agreement, please try again !", (string)Post("SaveContractAgreement", kBy, Obj("VenueID", lVenue, "ChannelID", 9999))["MessageText"]);

            // Venue details go to the hub. Downloading the venue and deserialising it shows
            // AddressWorkCity arriving as PhysicalCity.
            JToken lDetails = Post("UploadVenueDetails", kBy, Obj("VenueID", lVenue, "Name", "Test Venue", "AddressWorkCity", "Wilderness 210"));
            Assert.True((bool)lDetails["Result"], (string)lDetails["MessageText"]);
            byte[] lHeld;
            Assert.True(SdlCache.PMS2WEB.DownloadVenue(lVenue, out lHeld));
            Assert.Equal("Wilderness 210", ((SPMS2CRS.SdlVenue)new BinaryFormatter().Deserialize(new MemoryStream(lHeld))).PhysicalCity);

            // Rooms for the website channel with no channel property (-1). Uploaded true links
            // room 1, and Uploaded false in the next call unlinks it again.
            string lRooms = "pVenueID=" + lVenue + "&pChannelID=" + ChannelData.kWebsite + "&pChannelPropertyID=-1&" + kBy;
            JObject lRoom = Obj("ProductID", Room(1), "ProductTypeID", kRoomType, "Uploaded", true);
            Assert.True(Bool("UploadRoomsToChannel", lRooms, new JArray(lRoom)));
            Assert.Contains(new Rooms(lVenue, ChannelData.kWebsite, -1).GetChannelRoomsLinkedToChannel(), R => R.ProductID == Room(1));
            lRoom["Uploaded"] = false;
            Assert.True(Bool("UploadRoomsToChannel", lRooms, new JArray(lRoom)));
            Assert.DoesNotContain(new Rooms(lVenue, ChannelData.kWebsite, -1).GetChannelRoomsLinkedToChannel(), R => R.ProductID == Room(1));
        }

        [Fact]
        public void RatesRoomTypesImagesAndGuestFormSentToTheHub()
        {
            int lVenue = venue();
            // The rate is sent for the website channel, with the field name PublictRateID posted
            // as written.
            JToken lRates = Post("UploadVenueChannelRates", "pVenueID=" + lVenue + "&pChannelID=" + ChannelData.kWebsite + "&pChannelPropertyID=-1&" + kBy, new JArray(Obj("PublictRateID", kRate)));
            Assert.True((bool)lRates["Result"], (string)lRates["MessageText"]);
            // Exactly one rate record must be held for the venue and rate, and in it the room
            // type's unit at index 9 must be 1000.
            SPMS2CRS.SdhRate lHeld = ChannelHub.HubStore.Values<SPMS2CRS.SdhRate>("RateValues", lVenue, -1, kRate, 204103).Single();
            Assert.Equal(1000, lHeld.mRateVals.Single(V => V.mProductTypeID == kRoomType).mUnit[9]);

            // a category with no rooms for the website keeps its details and is not put on the hub (a web room type more would upset other tests)
            JObject lType = Obj("ProductTypeID", kRoomType, "Name", "Twin 210", "RoomCount", 0, "MaxGuests", 2, "Description", "Twin beds");
            // Besides staying off the hub, the type's description must land in its
            // InternetDescription column.
            Assert.True(Bool("UploadSemperChannelRoomTypes", "pVenueID=" + lVenue + "&pChannelID=" + ChannelData.kWebsite + "&" + kBy, new JArray(lType)));
            Assert.Equal("Twin beds", Scalar("SELECT InternetDescription FROM SdlProductTypes WHERE ProductTypeID = " + kRoomType));

            // A 5 x 5 bitmap serves as the logo, with ImageID -1 marking it as new; the stored
            // logo's Base64 must match exactly.
            string lLogo = new Bitmap(5, 5).ToBase64String();
            JObject lImages = Obj("LogoImage", Obj("Base64Image", lLogo, "ImageID", -1), "GalleryImages", new JArray());
            Assert.True(Bool("UploadSemperChannelImages", "pVenueID=" + lVenue + "&" + kBy, lImages));
            Assert.Equal(lLogo, Semper.GetImages(lVenue).LogoImage.Base64Image);

            // Twenty venue columns: EnforceOnline and ShowOnline for each of seven guest fields,
            // plus six display and SMS settings.
            string[] lColumns = "ModeOfTravel,BusinessSource,TelNo,MobileNo,Address,Nationality,IDPassport".Split(',').SelectMany(F => new[] { "EnforceOnline" + F, "ShowOnline" + F })
                .Concat(new[] { "ShowAvailability", "AllowPayLater", "DisplayUnitsLeft", "SendGuestConfirmationSMS", "SendVenueConfirmationSMS", "SMSConfNumbers" }).ToArray();
            Post("UploadVenueDetails", kBy, Obj("VenueID", lVenue, "Name", "Test Venue"));
            // VenueSettings returns SQL that sets these columns back to their current values. It
            // is run after the new values are read but before any assertion, so a failing
            // assertion does not leave the form changed.
            string lWere = VenueSettings(lColumns);
            JToken lForm = Post("UploadSemperChannelEnforcedFieldSettings", "pVenueID=" + lVenue + "&" + kBy, Obj("EnforceMobileNo", true, "ShowMobileNo", true, "SMSConfNumbers", "0821210210"));
            // The form posted EnforceMobileNo, which must land in the venue's
            // EnforceOnlineMobileNo column.
            bool lEnforced = SdlCache.ActiveVenueFromDB.EnforceOnlineMobileNo;
            string lNumbers = SdlCache.ActiveVenueFromDB.SMSConfNumbers;
            Db.Execute(lWere);
            Assert.True((bool)lForm["Result"], (string)lForm["MessageText"]);
            Assert.True(lEnforced);
            Assert.Equal("0821210210", lNumbers);
        }
    }
}
