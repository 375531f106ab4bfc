/*
 * Tests the Semper website channel. Specials, extra products, room types, logo and gallery images,
 * guest form settings and travel agents are each uploaded and then read back through Semper's
 * getters or ChannelHub.HubStore. Images travel as base64 strings of one small bitmap, so equality
 * with mPicture shows an image came back unchanged. Each test first sets up the shared venue with
 * Basics() or Extras().
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ChannelManagement;
using ChannelManagement.Channels;
using SdlUtils;
using SdlUtils.Structs;
using Xunit;
using static Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.Channel
{
    [Collection("Program")]
    public class SemperTests
    {
        /// <summary>
        /// One blank 8 by 6 bitmap, encoded once and reused as every uploaded picture.
        /// </summary>
        static readonly string mPicture = new Bitmap(8, 6).ToBase64String();

        [Fact]
        public void SpecialsUploadedWithTheirExtraThenListed()
        {
            Extras();
            // One special with SpecialID 16 that links the breakfast extra to the standard rate.
            ResponseStruct lResult = Semper.UploadSpecials(new List<ChannelManagementStructs.LordaliaActiveSpecial>()
            {
                new ChannelManagementStructs.LordaliaActiveSpecial() { SpecialID = 16, Description = "Stay 3 get 1 free", Value1 = 3, PMSProductID = kBreakfast, RateNameID = kRate, Voucher = "FREE1", StartDate = new DateTime(2027, 5, 1), EndDate = new DateTime(2027, 5, 31) }
            }, VenueID, kWebsite, kUser);
            Assert.True(lResult.Result, lResult.MessageText);

            ChannelManagementStructs.LordaliaActiveSpecial lSpecial = Assert.Single(Semper.GetActiveSpecials(VenueID));
            // When listed, the voucher code is appended to the description after " - Voucher code:
            // ".
            Assert.Equal("Stay 3 get 1 free - Voucher code: FREE1", lSpecial.Description);
            // The special's ProductID is a web product ID. The web product list maps it back to
            // the breakfast's local PMS product ID.
            Assert.Equal(kBreakfast, Products.LoadProductsFromWeb(VenueID).Single(P => P.ProductID == lSpecial.ProductID).PMSProductID);
            Assert.Contains(Semper.GetAllSpecials(VenueID), S => S.SpecialID == 16);
        }

        [Fact]
        public void ExtraProductsUploadedWithTheirImages()
        {
            Extras();
            ResponseStruct lResult = Semper.UploadExtraProducts(new List<Semper.ExtraProductDetails>() { new Semper.ExtraProductDetails() { ProductID = kBreakfast, Name = "Breakfast", Description = "Buffet breakfast", UnitPrice = 95, MaxQuantity = 2, Image1 = mPicture } }, VenueID, kUser);
            Assert.True(lResult.Result, lResult.MessageText);

            Semper.ExtraProductDetails lExtra = Semper.GetExtraProducts(VenueID).Single(E => E.ProductID == kBreakfast);
            Assert.Equal(95, lExtra.UnitPrice);
            Assert.Equal("Buffet breakfast", lExtra.Description);
            Assert.Equal(mPicture, lExtra.Image1);
            // Only Image1 was sent, so the second image slot comes back null.
            Assert.Null(lExtra.Image2);
        }

        [Fact]
        public void WebsiteRoomTypesUploadedThenRead()
        {
            Basics();
            ResponseStruct lResult = Semper.UploadRoomTypes(new List<Semper.RoomTypeDetails>()
            {
                new Semper.RoomTypeDetails() { ProductTypeID = kRoomType, Name = "Double Room", RoomCount = 1, MaxGuests = 3, MaxAdults = 2, Description = "Garden double", VideoLink = "https://video.test/double", Image1Changed = true, Image1 = mPicture,
                                               Facilities = new List<SPMS2CRS.SdlRoomType.RoomTypeFacility>() { new SPMS2CRS.SdlRoomType.RoomTypeFacility() { FacilityID = 4, Description = "Balcony" } } }
            }, VenueID, kWebsite);
            Assert.True(lResult.Result, lResult.MessageText);

            Semper.RoomTypeDetails lRoomType = Semper.GetRoomTypes(VenueID, kWebsite).Single(R => R.ProductTypeID == kRoomType);
            Assert.Equal(3, lRoomType.MaxGuests);
            Assert.Equal("https://video.test/double", lRoomType.VideoLink);
            // The facility list travels with the room type and returns with its description.
            Assert.Equal("Balcony", Assert.Single(lRoomType.Facilities).Description);
            Assert.NotNull(lRoomType.Image1);
            Assert.Contains(Semper.GetAllRoomTypeFacilities(), F => F.FacilityID == 4);
        }

        [Fact]
        public void LogoAndGalleryUploadedThenRead()
        {
            Basics();
            Semper.SemperChannelImages lImages = new Semper.SemperChannelImages()
            {
                LogoImage = new ChannelManagementStructs.ImageStruct() { Base64Image = mPicture },
                GalleryImages = new List<ChannelManagementStructs.ImageStruct>() { new ChannelManagementStructs.ImageStruct() { Base64Image = mPicture, ImageID = -1 } }
            };
            Assert.True(Semper.UploadImages(lImages, VenueID).Result);

            Semper.SemperChannelImages lRead = Semper.GetImages(VenueID);
            Assert.Equal(mPicture, lRead.LogoImage.Base64Image);
            // One gallery image was uploaded, yet 16 gallery entries are read back, with the
            // uploaded picture first. The hub store holds just one gallery image record for the
            // venue.
            Assert.Equal(16, lRead.GalleryImages.Count);
            Assert.Equal(mPicture, lRead.GalleryImages[0].Base64Image);
            Assert.Single(ChannelHub.HubStore.Values<SPMS2CRS.SdlImage.ImageStruct>("GalleryImage", VenueID, -1, 0));
        }

        [Fact]
        public void GuestFormSettingsSavedAndSentToTheHub()
        {
            Basics();
            Assert.True(new Venue(VenueID, -1).UploadVenueDetails(SdlCache.ActiveVenueFromDB, kUser).Result);
            ResponseStruct lResult = Semper.UploadEnforcedFieldSettings(new Semper.SemperGuestFieldSettings() { ShowTelNo = true, EnforceTelNo = true, AllowPayLater = true, SMSConfNumbers = "0829990000" }, VenueID);
            Assert.True(lResult.Result, lResult.MessageText);
            // The guest field settings are also saved locally, on the venue read from the
            // database.
            Assert.True(SdlCache.ActiveVenueFromDB.EnforceOnlineTelNo);
            Assert.Equal("0829990000", SdlCache.ActiveVenueFromDB.SMSConfNumbers);
        }

        [Fact]
        public void TravelAgentsUploadedWithTheirRate()
        {
            Basics();
            Semper lWebsite = new Semper(VenueID, kWebsite);
            // The Semper instance is bound to the venue and the website channel, so agents go to
            // that channel with their rate name ID.
            Assert.True(lWebsite.UploadAgents(new List<SdlAgent>() { new SdlAgent() { AccountID = 3001, Name = "Sun Travel", RateNameID = kRate } }).Result);
            Assert.Equal("Sun Travel", Assert.Single(lWebsite.GetAgents()).Name);
        }

        [Fact]
        public void LanguagesOfTheHub()
        {
            // The language list comes from the hub and must include English under code "en".
            Assert.Contains(Semper.GetLanguages(), L => L.Alpha2Code == "en" && L.Name == "English");
        }

        [Fact]
        public void ExtrasUploadedAsHubProductsInTheirCategory()
        {
            Extras();
            SPMS2CRS.SdlProduct[] lWeb = Products.LoadProductsFromWeb(VenueID);
            List<int> lIDs;
            // The web product array is passed by ref, and lIDs receives the web IDs of the
            // uploaded products. The updated array holds the new product with its category name,
            // Meals, as its Type.
            Assert.True(new Products(VenueID, kWebsite).UploadProducts(new List<int>() { kBreakfast }, ref lWeb, kWebsite, kWebsite, out lIDs).Result);
            Assert.Equal("Meals", lWeb.Single(P => P.ProductID == lIDs.Single()).Type);
        }
    }
}
