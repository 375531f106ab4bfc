/*
 * Checks how the Rooms class links physical rooms to a channel. UploadRoomsToChannel takes one
 * setup row per room with an Uploaded flag, and only flagged rooms then count as linked.
 * RemoveRoomsFromChannel unlinks a channel's rooms again and reports how many it removed.
 */
using System.Collections.Generic;
using System.Linq;
using ChannelManagement;
using SdlUtils.Structs;
using Xunit;
using static Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.Channel
{
    [Collection("Program")]
    public class RoomsTests
    {
        [Fact]
        public void RoomLinkedToTheWebsiteThenListed()
        {
            Basics();
            Rooms lRooms = new Rooms(VenueID, kWebsite, -1);
            // Both rooms go in one call. Room 2 is sent with Uploaded false to check that it stays
            // unlinked while room 1 is linked.
            ResponseStruct lResult = lRooms.UploadRoomsToChannel(new List<ChannelManagementStructs.RoomsSetup>()
            {
                new ChannelManagementStructs.RoomsSetup() { ProductID = kRoom1, ProductTypeID = kRoomType, Uploaded = true },
                new ChannelManagementStructs.RoomsSetup() { ProductID = kRoom2, ProductTypeID = kRoomType, Uploaded = false }
            }, kUser);
            Assert.True(lResult.Result, lResult.MessageText);

            Assert.Equal(kRoom1, Assert.Single(lRooms.GetChannelRoomsLinkedToChannel()).ProductID);
            // Unlike the linked list above, which holds only room 1, GetVenueChannelRooms lists
            // both rooms, each with its Uploaded flag.
            List<ChannelManagementStructs.RoomsSetup> lSetup = lRooms.GetVenueChannelRooms();
            Assert.True(lSetup.Single(R => R.ProductID == kRoom1).Uploaded);
            Assert.False(lSetup.Single(R => R.ProductID == kRoom2).Uploaded);
            // Rooms read back from the web keep their product names.
            Assert.Equal("Room 2", Rooms.GetRoomsFromWeb(VenueID).Single(R => R.ProductID == kRoom2).ProductName);
        }

        [Fact]
        public void RoomsRemovedFromAChannel()
        {
            Basics();
            Rooms lRooms = new Rooms(VenueID, kAirbnb, -1);
            Assert.True(lRooms.UploadRoomsToChannel(new List<ChannelManagementStructs.RoomsSetup>() { new ChannelManagementStructs.RoomsSetup() { ProductID = kRoom2, ProductTypeID = kRoomType, Uploaded = true } }, kUser).Result);
            string lMessage;
            // The message gives the count removed, 1 for the room linked to Airbnb just above, and
            // the linked list is then empty.
            Assert.True(Rooms.RemoveRoomsFromChannel(VenueID, kAirbnb, 0, out lMessage));
            Assert.Equal("1 rooms removed from the channel", lMessage);
            Assert.Empty(lRooms.GetChannelRoomsLinkedToChannel());
        }
    }
}
