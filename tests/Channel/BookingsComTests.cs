/*
 * Tests of the BookingsCom calls on the channel hub. Most tests first save their own property
 * through ChannelData.Property, with a name and hotel code no other test uses. They then either
 * upload data and read it back, or check that a call is refused and what its message says. All of
 * them share the venue, users, room type, rate and channels that ChannelData.Basics seeds once. A
 * failed upload's out message is passed to Assert.True, so a failure shows the hub's reason.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ChannelManagement;
using ChannelManagement.Channels;
using ChannelManagement.Classes;
using SdlUtils;
using SdlUtils.Structs;
using Xunit;
using static Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.Channel
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, not in parallel, which keeps them from
    /// racing on ChannelData's static ready flag and the shared database rows.
    /// </summary>
    [Collection("Program")]
    public class BookingsComTests
    {
        [Fact]
        public void PromotionsUploadedThenLoadedBack()
        {
            int lID = Property("Promo Lodge", "BDC-400");
            string lMessage;
            Assert.True(BookingsCom.UploadBDCPromotions(new List<BDCPromotion>() { new BDCPromotion() { VenueID = VenueID, ChannelPropertyID = lID, Name = "Early bird", Discount = 15, Rooms = new List<int>() { kRoomType }, StayFrom = new DateTime(2027, 1, 1) } }, out lMessage), lMessage);
            // Assert.Single fails unless exactly one promotion comes back for this property, and
            // it returns that promotion for the field checks.
            BDCPromotion lPromotion = Assert.Single(BookingsCom.GetBDCPromotions(VenueID, lID));
            Assert.Equal("Early bird", lPromotion.Name);
            Assert.Equal(15, lPromotion.Discount);
            // The upload set no PromotionID, so a positive value shows that the loaded promotion
            // carries an ID assigned when it was saved.
            Assert.True(lPromotion.PromotionID > 0);
        }

        [Fact]
        public void OpportunityTheChannelDidNotListIsRefused()
        {
            string lMessage;
            // No opportunity X1 was ever listed for this property, so the upload must fail with a
            // message that names X1.
            Assert.False(BookingsCom.UploadOpportunity(new BDCOpportunity() { VenueID = VenueID, ChannelPropertyID = Property("Opp Lodge", "BDC-410"), OpportunityID = "X1", Action = "ACCEPT" }, out lMessage));
            Assert.Contains("X1", lMessage);
            Assert.Empty(BookingsCom.GetBDCOpportunities(VenueID, -1));
        }

        [Fact]
        public void DiscountsDescriptionsAndExpectationsRoundTrip()
        {
            // The property is saved under kBookingCom, yet the discounts, descriptions and
            // expectations below go to kAirbnb with this property ID. Each read passes the same
            // channel and ID.
            int lID = Property("Airbnb Flat", "ABB-1");
            string lMessage;
            Assert.True(BookingsCom.UploadChannelDiscounts(new List<ChannelDiscount>() { new ChannelDiscount() { Name = "Weekly", Type = "LENGTH_OF_STAY", Amount = 10, Threshold = 7 } }, lID, VenueID, kAirbnb, out lMessage), lMessage);
            Assert.True(BookingsCom.UploadRoomTypeDescriptions(new List<RoomTypeDescription>() { new RoomTypeDescription() { Locale = "en", Summary = "Quiet garden room" } }, VenueID, kRoomType, kAirbnb, out lMessage), lMessage);
            Assert.True(BookingsCom.UploadRoomTypeExpectations(new List<RoomTypeExpectation>() { new RoomTypeExpectation() { Type = "requires_stairs", Details = "Second floor" } }, VenueID, lID, kRoomType, kAirbnb, out lMessage), lMessage);

            // Each read must return exactly one entry, so uploading once must not leave a
            // duplicate.
            Assert.Equal(7, Assert.Single(BookingsCom.GetChannelDiscounts(VenueID, kAirbnb, lID, out lMessage)).Threshold);
            Assert.Equal("Quiet garden room", Assert.Single(BookingsCom.GetRoomTypeDescriptions(VenueID, kAirbnb, kRoomType, out lMessage)).Summary);
            Assert.Equal("Second floor", Assert.Single(BookingsCom.GetRoomTypeExpectations(VenueID, kAirbnb, lID, kRoomType, out lMessage)).Details);
        }

        [Fact]
        public void PropertyStatusAndIdentifiers()
        {
            int lID = Property("Status Lodge", "BDC-500");
            string lMessage;
            Assert.Equal("BDC-500", BookingsCom.GetHotelCode(lID));
            Assert.Contains(BookingsCom.GetChannelProperties(VenueID, kBookingCom), P => P.ChannelPropertyID == lID);
            // A fresh property has had no room types pushed, so the "rooms" check fails, and its
            // message is built from the property name.
            Assert.False(BookingsCom.CheckBookingComVenueStatus(lID, "rooms", out lMessage));
            Assert.Equal("Status Lodge lacks room types", lMessage);
            Assert.False(BookingsCom.GetCAPIAuthorised(VenueID, kBookingCom, lID));
        }

        [Fact]
        public void RoomTypesPushedOnlyWithANamedInterfaceUser()
        {
            int lID = Property("Push Lodge", "BDC-600");
            // Loads the saved property so the push below works on the hub's copy of it.
            ChannelManagement.Classes.ChannelProperty lProperty = ChannelManagement.ChannelProperty.LoadChannelProperty(lID);
            string lMessage;
            // kUserNoSurname is seeded with an empty Lastname, so the push is refused before
            // anything is sent.
            Assert.False(BookingsCom.UploadChannelRoomTypeInfo(lProperty, kUserNoSurname, out lMessage));
            Assert.Contains("Interface user last name not Specified", lMessage);

            // Maps kRoomType to the channel name "Double Garden". After this, the same push made
            // by kUser (surname "Interface") succeeds, and the room type lists under that name.
            ResponseStruct lResult = BookingsCom.UploadChannelRoomTypeFacilities(new List<BookingsCom.BookingComRoomTypeDetails>() { new BookingsCom.BookingComRoomTypeDetails() { ProductTypeID = kRoomType, RoomCount = 2, MaxGuests = 2, ChannelTypeName = "Double Garden", RoomType = 9 } }, VenueID, lID, kBookingCom);
            Assert.True(lResult.Result, lResult.MessageText);
            Assert.True(BookingsCom.UploadChannelRoomTypeInfo(lProperty, kUser, out lMessage), lMessage);
            Assert.Contains(BookingsCom.GetRoomTypes(VenueID, kBookingCom, lID), R => R.ProductTypeID == kRoomType && R.ChannelTypeName == "Double Garden");
        }

        [Fact]
        public void RatePlansPushedAfterPolicySetups()
        {
            int lID = Property("Rate Lodge", "BDC-700");
            string lMessage;
            // With no policy setup linking a room type to a rate, the push has nothing to send and
            // fails.
            Assert.False(BookingsCom.UploadBookingComRateInfo(lID, out lMessage));
            Assert.Equal("The property has no rate plans", lMessage);
            Assert.True(Rooms.UploadPolicySetups(new List<WebRoomType.PolicySetup>() { new WebRoomType.PolicySetup() { ProductTypeID = kRoomType, RateNameID = kRate, PolicyCode = "NR" } }, false, VenueID, lID, out lMessage), lMessage);
            Assert.True(BookingsCom.UploadBookingComRateInfo(lID, out lMessage), lMessage);
            // One setup (kRoomType with kRate) gives the count 1 in the message.
            Assert.Equal("1 rate plans sent", lMessage);
            WebRoomType.PolicySetup lSetup = Assert.Single(BookingsCom.GetPolicySetups(VenueID, lID));
            // The names come from the seeded rows: kRate is "Standard" and kRoomType is "Double
            // Room".
            Assert.Equal("Standard", lSetup.RateName);
            Assert.Equal("Double Room", lSetup.ProductTypeName);
        }

        [Fact]
        public void GalleryUploadedAsBase64ComesBackInSixteenSlots()
        {
            int lID = Property("Gallery Lodge", "BDC-800");
            string lMessage;
            // A blank 2×2 bitmap, encoded as base64, is enough to serve as a gallery image.
            string lPicture = new Bitmap(2, 2).ToBase64String();
            Assert.True(BookingsCom.UploadGalleryImages(new List<ChannelManagementStructs.ImageStruct>() { new ChannelManagementStructs.ImageStruct() { Base64Image = lPicture, BDCTagID = 5, IsMain = true, Caption = "Pool" } }, VenueID, lID, kUser, false, out lMessage), lMessage);
            List<ChannelManagementStructs.ImageStruct> lImages = BookingsCom.GetGalleryImages(VenueID, lID);
            // Only one image was uploaded, yet sixteen come back. The first slot holds the
            // uploaded image, and an unused slot carries BDCTagID -1.
            Assert.Equal(16, lImages.Count);
            Assert.Equal(5, lImages[0].BDCTagID);
            Assert.Equal("Pool", lImages[0].Caption);
            // The slot's ImageID must equal the ID of the single image stored for the property.
            Assert.Equal(ChannelManagement.ChannelProperty.LoadGalleryImages(VenueID, lID).Single().ImageID, lImages[0].ImageID);
            Assert.Equal(-1, lImages[1].BDCTagID);
        }

        [Fact]
        public void ChannelRoomTypeMatchedAndItsImagesUploaded()
        {
            int lID = Property("Match Lodge", "BDC-1100");
            string lMessage;
            // Saves room code RC1 against kRoomType so that the match below can find it.
            Assert.True(ChannelManagement.ChannelProperty.UploadRoomTypeInfo(new WebRoomType() { VenueID = VenueID, ProductTypeID = kRoomType, ProductTypeName = "Double Room", BookingComRoomCode = "RC1" }, kBookingCom, lID, out lMessage), lMessage);
            // Each listed room type is matched by its code: RC1 resolves to kRoomType, and RC2
            // matches nothing, so its ProductTypeID stays 0.
            BookingsCom.BookingComRoomTypeMapping lMapping = BookingsCom.GetRoomTypeMatch(new List<WebRoomType>() { new WebRoomType() { BookingComRoomCode = "RC1" }, new WebRoomType() { BookingComRoomCode = "RC2" } }, VenueID, kBookingCom, lID);
            Assert.Equal(kRoomType, lMapping.ChannelRoomTypes[0].ProductTypeID);
            Assert.Equal(0, lMapping.ChannelRoomTypes[1].ProductTypeID);

            string lPicture = new Bitmap(5, 5).ToBase64String();
            // The second image is empty, yet it still takes a position in the read-back, where it
            // has a null Base64Image.
            Assert.True(BookingsCom.UploadRoomTypeImages(new List<ChannelManagementStructs.ImageStruct>() { new ChannelManagementStructs.ImageStruct() { Base64Image = lPicture, BDCTagID = 3 }, new ChannelManagementStructs.ImageStruct() }, VenueID, kRoomType, kBookingCom).Result);
            List<ChannelManagementStructs.ImageStruct> lImages = Assert.Single(BookingsCom.GetRoomTypeImages(VenueID, kBookingCom, lID, new List<int>() { kRoomType })).Images;
            Assert.Equal(lPicture, lImages[0].Base64Image);
            Assert.Equal(3, lImages[0].BDCTagID);
            Assert.Null(lImages[1].Base64Image);
        }

        [Fact]
        public void ReservationResentThenCancelledOnTheChannel()
        {
            // The reservation row needs the seeded room kRoom1, so the seeding must run before the
            // raw insert.
            Basics();
            Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, DateArrival, DateDepart, IsActive, ReservationStatusID) VALUES (2701, " + kRoom1 + ", '2027-02-01', '2027-02-03', 1, 1)");
            Assert.True(new Venue(VenueID, -1).UploadReservations(kUser).Result);
            // After the upload, the reservation's CRSID holds its own reservation number.
            Assert.Equal("2701", Db.Rows("SELECT CRSID FROM SdReservations WHERE ReservationID=2701")[0][0].ToString());

            Assert.Contains(BookingsCom.GetAirbnbCancelReasons(VenueID, -1, "2701"), R => R.Reason == "GUEST_REQUESTED");
            string lMessage;
            // BORED is not among the cancel reasons listed for this reservation, so the cancel is
            // refused with a message that names it. The listed GUEST_REQUESTED is then accepted.
            Assert.False(BookingsCom.CancelChannelReservation(new CancelChannelRes() { VenueID = VenueID, ChannelID = kAirbnb, WebResNumber = "2701", CancelReason = "BORED" }, out lMessage));
            Assert.Contains("BORED", lMessage);
            Assert.True(BookingsCom.CancelChannelReservation(new CancelChannelRes() { VenueID = VenueID, ChannelID = kAirbnb, WebResNumber = "2701", CancelReason = "GUEST_REQUESTED" }, out lMessage), lMessage);
        }
    }
}
