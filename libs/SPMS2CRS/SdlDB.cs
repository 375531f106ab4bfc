using System;
using System.Collections;
using System.Collections.Generic;

namespace SPMS2CRS
{
    /// <summary>The hub's packages of several contracts sent in one call, and its helpers.</summary>
    public partial class SdlDB
    {
        /// <summary>The kinds of rate rule (restriction) that the hub applies to a channel.</summary>
        [Serializable]
        public enum RateRuleType
        {
            CloseRoom = 0,
            MinLengthOfStay = 1,
            MaxLengthOfStay = 2,
            ClosedOnArrival = 3,
            ClosedOnDeparture = 4,
            MinAdvance = 5,
            MaxAdvance = 6
        }

        /// <summary>A channel property with what belongs to it: room-rate setups, room types, restaurant and fee policies.</summary>
        [Serializable]
        public struct PropertyInfoStruct
        {
            public ChannelProperty ChannelProperty;
            public List<SdlRoomType.PolicySetup> RoomRateSetups;
            public List<SdlRoomType> Rooms;
            public SdlRestaurant Restaurant;
            public List<SdlFeePolicy> FeePolicies;
        }

        /// <summary>What is sent to push a property to Booking.com: the contact, payment types, property and rate setups.</summary>
        [Serializable]
        public struct BDCUploadStruct
        {
            public int VenueID;
            public string GeneralFirstname;
            public string GeneralLastname;
            public List<string> PaymentTypes;
            public ChannelProperty ChannelProperty;
            public bool UploadInfoToBookingCom;
            public List<SdlRoomType.PolicySetup> RoomTypeRateSetup;
        }

        /// <summary>True where the list is null or holds nothing.</summary>
        public static bool ListIsNullOrEmpty(ICollection pList)
        {
            return pList == null || pList.Count == 0;
        }
    }
}
