/*
 * Tests the Venue and VenueChannels classes. It covers uploading the venue profile to the hub and
 * removing it, Google hotel settings, per-channel commission, currency and notification settings,
 * contract acceptance and the channel listings. hubVenue reads back the venue as the hub holds it.
 * uploadProfile sets city and location on the locally saved venue before uploading, so each test
 * that uses it sends a known profile.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ChannelManagement;
using SdlUtils;
using SdlUtils.Structs;
using Xunit;
using static Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.Channel
{
    [Collection("Program")]
    public class VenueTests
    {
        /// <summary>
        /// Returns the venue as the hub holds it, or null when the download reports failure;
        /// VenueTakenOffTheInternet relies on that null after deletion.
        /// </summary>
        static SPMS2CRS.SdlVenue hubVenue()
        {
            byte[] lData;
            if (!SdlCache.PMS2WEB.DownloadVenue(VenueID, out lData))
            {
                return null;
            }
            using (MemoryStream lStream = new MemoryStream(lData))
            {
                // The downloaded bytes are a BinaryFormatter stream of an SdlVenue, and the cast
                // fails on any other object.
                return (SPMS2CRS.SdlVenue)new BinaryFormatter().Deserialize(lStream);
            }
        }

        static ResponseStruct uploadProfile(string pCity)
        {
            // The venue is changed and saved locally first. The upload then reads
            // ActiveVenueFromDB again, so the saved city and location are what gets sent.
            SdlVenueInfo lVenue = SdlCache.ActiveVenueFromDB;
            lVenue.AddressWorkCity = pCity;
            lVenue.Location = new List<string>() { "Garden Route" };
            lVenue.Save();
            return new Venue(VenueID, -1).UploadVenueDetails(SdlCache.ActiveVenueFromDB, kUser);
        }

        [Fact]
        public void VenueProfileUploadedToTheHub()
        {
            ResponseStruct lResult = uploadProfile("Knysna");
            Assert.True(lResult.Result, lResult.MessageText);
            // Each hubVenue call downloads a fresh copy from the hub.
            Assert.Equal("Knysna", hubVenue().PhysicalCity);
            Assert.Equal("Garden Route", hubVenue().Location[0]);
            // A successful upload also marks the local venue as CRS active.
            Assert.True(SdlCache.ActiveVenueFromDB.CRSActive);
        }

        [Fact]
        public void GoogleHotelSettingsSavedLocallyAndOnTheHub()
        {
            uploadProfile("George");
            ResponseStruct lResult = GoogleHotels.UploadLordaliaGoogleHotelSettings(new GoogleHotels.LordaliaGoogleHotelSettings() { GoogleHotelPropertyName = "Test Venue George", GoogleHotelActivated = false, GoogleHotelLinked = true }, kUser);
            Assert.True(lResult.Result, lResult.MessageText);
            Assert.Equal("Test Venue George", SdlCache.ActiveVenueFromDB.GoogleHotelPropertyName);
            // The settings were sent with GoogleHotelLinked true, but the hub copy reads false,
            // while the property name arrives unchanged.
            Assert.False(hubVenue().GoogleHotelLinked);
            Assert.Equal("Test Venue George", hubVenue().GoogleHotelPropertyName);
        }

        [Fact]
        public void VenueTakenOffTheInternet()
        {
            uploadProfile("Sedgefield");
            ResponseStruct lResult = new Venue(VenueID, -1).DeleteVenueInfoFromInternet(kUser);
            Assert.StartsWith("Venue information removed", lResult.MessageText);
            // After deletion the download fails, so hubVenue returns null, and the local venue is
            // no longer CRS active.
            Assert.Null(hubVenue());
            Assert.False(SdlCache.ActiveVenueFromDB.CRSActive);
            // A second deletion has nothing to remove and returns false with a fixed message.
            lResult = new Venue(VenueID, -1).DeleteVenueInfoFromInternet(kUser);
            Assert.False(lResult.Result);
            Assert.Equal("Venue information was not removed from the internet.", lResult.MessageText);
        }

        [Fact]
        public void ChannelCommissionCurrencyAndNotificationsSaved()
        {
            ResponseStruct lResult = new Venue(VenueID, -1).UploadVenueChannels(new List<UploadVenueChannelModel>() { new UploadVenueChannelModel() { ChannelID = kAirbnb, CommPerc = 12.5, CurrencyNumber = 840, SMSGuest = true, MobileNo = "0821234567", Emails = "desk@venue.test" } }, kUser);
            Assert.True(lResult.Result, lResult.MessageText);
            SPMS2CRS.SdlVenueChannel lSaved = VenueChannels.GetVenueChannels(VenueID).First(C => C.mChannel.ChannelID == kAirbnb).mVenueChannel;
            // CommissionPerc is a float, so the double 12.5 sent is compared as 12.5f; 12.5 is
            // exact in both types.
            Assert.Equal(12.5f, lSaved.CommissionPerc);
            // The stored currency symbol is derived from the currency number 840 sent above.
            Assert.Equal("$", lSaved.CurrencySymbol);
            Assert.Equal("0821234567", lSaved.MobileNo);
            Assert.Equal(840, VenueChannels.GetVenueChannelCurrencyNumber(kAirbnb, VenueID));
            // Uploading the channel again as read back keeps the notification email address.
            Assert.True(VenueChannels.UploadVenueChannels(new[] { VenueChannels.GetVenueChannel(VenueID, kAirbnb) }, out string lMessage), lMessage);
            Assert.Equal("desk@venue.test", VenueChannels.GetVenueChannel(VenueID, kAirbnb).mVenueChannel.Emails);
        }

        [Fact]
        public void ChannelsListedWithTheBookingComProperties()
        {
            int lID = Property("List Lodge", "BDC-900");
            ChannelManagementStructs.VenueChannelInfos lInfos = VenueChannels.GetVenueChannelInfos(VenueID);
            // The website channel is the one flagged as the venue's own website channel.
            Assert.Contains(lInfos.Channels, C => C.mChannel.ChannelID == kWebsite && C.mChannel.OwnWebsiteChannel);
            Assert.Contains(lInfos.ChannelProperties, P => P.ChannelPropertyID == lID && P.PropertyName == "List Lodge");
            Assert.True(VenueChannels.GetVenueChannelsIsCurrencyInUse(VenueID, 710));
        }

        [Fact]
        public void ContractAcceptedForAChannelTheVenueHas()
        {
            Assert.Equal("http://localhost:8523/ChannelHub/Contracts/84", VenueChannels.GetChannelContractURL(kBookingCom));
            Assert.True(VenueChannels.SaveContractAgreement(new SPMS2CRS.ChannelContracts.ContractDetailsStruct() { VenueID = VenueID, ChannelID = kBookingCom }, kUser).Result);
            Assert.True(VenueChannels.GetVenueChannel(VenueID, kBookingCom).mVenueChannel.AcceptedContract);
            // Saving a contract for a channel ID the venue does not have (9999) fails with a fixed
            // retry message.
            Assert.Equal("Could not save Contract Agreement, please try again !", VenueChannels.SaveContractAgreement(new SPMS2CRS.ChannelContracts.ContractDetailsStruct() { VenueID = VenueID, ChannelID = 9999 }, kUser).MessageText);
        }

        [Fact]
        public void UploadScreenListsTheRooms()
        {
            Basics();
            // Room 2 comes from Basics(), and it is listed with its room type name for the upload
            // screen.
            List<ChannelManagementStructs.RoomsSetup> lRooms = Venue.GetUploadRoomRoomTypes();
            Assert.Contains(lRooms, R => R.ProductID == kRoom2 && R.ProductTypeName == "Double Room");
        }
    }
}
