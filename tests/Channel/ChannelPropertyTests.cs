/*
 * Exercises the channel-property layer for the shared test venue. Most tests first create a
 * property through the ChannelData Property helper, which returns the new property's ID. They then
 * save or pull related data through ChannelManagement.ChannelProperty and read it back. All test
 * classes shown share the xUnit "Program" collection, so they run one after another against the
 * same database. Each test therefore uses its own property name and hotel code, and single-item
 * assertions do not pick up rows from other tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ChannelManagement;
using ChannelManagement.Classes;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.Channel
{
    [Collection("Program")]
    public class ChannelPropertyTests
    {
        [Fact]
        public void PropertySavedLoadedAndRemoved()
        {
            int lID = Property("Garden Lodge", "BDC-100");
            ChannelManagement.Classes.ChannelProperty lLoaded = ChannelManagement.ChannelProperty.LoadChannelProperty(lID);
            Assert.Equal("Garden Lodge", lLoaded.PropertyName);
            Assert.Equal(lID, lLoaded.ChannelPropertyID);
            Assert.True(ChannelManagement.ChannelProperty.RemoveChannelProperty(lID, VenueID, "Garden Lodge", kUser));
            // Loading a removed ID still returns an object, but its PropertyName is null, so the
            // test checks the name rather than the object for null.
            Assert.Null(ChannelManagement.ChannelProperty.LoadChannelProperty(lID).PropertyName);
        }

        [Fact]
        public void PulledHotelBringsItsRestaurantAndRoomTypes()
        {
            int lID = Property("River Inn", "BDC-200");
            Assert.True(ChannelManagement.ChannelProperty.SaveVenueRestaurant(new SdlRestaurant() { Name = "The Deck", CuisineType = "Grill" }, VenueID));
            // An empty attraction list is reported as a failure. The next call needs at least one
            // attraction to return true.
            Assert.False(ChannelManagement.ChannelProperty.SaveVenueAttractions(new List<SdlAttractions>()));
            Assert.True(ChannelManagement.ChannelProperty.SaveVenueAttractions(new List<SdlAttractions>() { new SdlAttractions() { VenueID = VenueID, Name = "Knysna Heads", Distance = "5 km" } }));
            string lMessage;
            // The out message is passed as the assertion's failure text, so a refused upload shows
            // the channel's reason.
            Assert.True(ChannelManagement.ChannelProperty.UploadRoomTypeInfo(new WebRoomType() { VenueID = VenueID, ProductTypeID = kRoomType, ProductTypeName = "Double Room", MaxPax = 2 }, kBookingCom, lID, out lMessage), lMessage);

            // The pulled struct gathers several things: the property, the restaurant saved above,
            // the room type just uploaded and the Booking.com channel record. An empty message
            // marks a successful pull.
            ChannelManagementStructs.ChannelsStruct lHotel = ChannelManagement.ChannelProperty.PullBookingComHotel(VenueID, lID, "BDC-200", out lMessage);

            Assert.Equal("", lMessage);
            Assert.Equal("River Inn", lHotel.ChannelProperty.PropertyName);
            Assert.Equal("The Deck", lHotel.Restaurant.Name);
            // Assert.Single checks that exactly one online room type came back and returns it for
            // the ID check.
            Assert.Equal(kRoomType, Assert.Single(lHotel.OnlineRoomTypes).ProductTypeID);
            Assert.Equal("Booking.com", lHotel.Channel.mChannel.Name);
        }

        [Fact]
        public void UnknownHotelCodeGivesTheHubsAnswer()
        {
            string lMessage;
            // With an unknown hotel code and ID -1, the struct has no channel property, and the
            // message repeats the code that was asked for.
            ChannelManagementStructs.ChannelsStruct lHotel = ChannelManagement.ChannelProperty.PullBookingComHotel(VenueID, -1, "NO-SUCH", out lMessage);
            Assert.Null(lHotel.ChannelProperty);
            Assert.Contains("NO-SUCH", lMessage);
        }

        [Fact]
        public void GalleryImagesUploadedThenLoaded()
        {
            int lID = Property("Hill House", "BDC-300");
            // The 3 by 2 bitmap lets the width check after loading confirm the image data itself
            // survived, not just the caption and tag.
            Assert.True(ChannelManagement.ChannelProperty.UploadGalleryImages(new List<SdlImage>() { new SdlImage() { Image = new Bitmap(3, 2), BDCTagID = 7, Caption = "Pool", IsMain = true } }, VenueID, lID));
            SdlImage lImage = Assert.Single(ChannelManagement.ChannelProperty.LoadGalleryImages(VenueID, lID));
            Assert.Equal("Pool", lImage.Caption);
            Assert.Equal(7, lImage.BDCTagID);
            Assert.Equal(3, lImage.Image.Width);
        }

        [Fact]
        public void RoomTypeImageUploadedThenReadBack()
        {
            // The last argument is 2, and the helper below expects the image back in Image2 with
            // Image1 left null.
            Assert.True(ChannelManagement.ChannelProperty.UploadRoomTypeImage(new SdlImage() { Image = new Bitmap(4, 4), BDCTagID = 11, IsMain = true }, VenueID, kAirbnb, kRoomType, 2));
            RoomTypeImageStructAssert(Rooms.GetRoomTypeImages(VenueID, kAirbnb, -1, new List<int>() { kRoomType }));
        }

        static void RoomTypeImageStructAssert(List<SdlUtils.Structs.RoomTypeImageStruct> pImages)
        {
            // First is used rather than Single because the list may hold other room types. Only
            // the test room type's entry is checked.
            SdlUtils.Structs.RoomTypeImageStruct lImages = pImages.First(I => I.ProductTypeID == kRoomType);
            Assert.Null(lImages.Image1);
            Assert.Equal(11, lImages.Image2.BDCTagID);
        }
    }
}
