/*
 * Holds a room type's data for transport and storage, with no logic of its own. The flat
 * properties carry the venue-level details plus the values of at most one channel property. The
 * nested types carry per-channel rows: policy setups, occupancy, facilities and bed setups. Each
 * of those rows names its ChannelPropertyID and ProductTypeID, so callers can match it to a room
 * type.
 */
using System;
using System.Collections.Generic;

namespace SPMS2CRS
{
    /// <summary>A room type of a venue on the hub (SdRoomTypes), with its per-channel content (SxChannelRoomTypes).</summary>
    [Serializable]
    public partial class SdlRoomType
    {
        /// <summary>A room type × rate plan setup of a channel property (its cancel/meal policy).</summary>
        [Serializable]
        public class PolicySetup
        {
            /// <summary>
            /// Each item pairs one room type and one rate on a channel property with a policy; the
            /// names travel beside the IDs and nothing here keeps them in step.
            /// </summary>
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
            public string ProductTypeName { get; set; }
            public int RateNameID { get; set; }
            public string RateName { get; set; }
            public string PolicyCode { get; set; }
            public string PolicyName { get; set; }
        }

        /// <summary>The occupancy and sync settings of a room type on one channel.</summary>
        [Serializable]
        public struct ChannelRoomType
        {
            /// <summary>
            /// ChannelRoomType is a struct, so reading it from a list or assigning it makes a copy:
            /// setting a property on an element through a List&lt;ChannelRoomType&gt; indexer does
            /// not compile, and a changed copy has to be stored back.
            /// </summary>
            public int ChannelID { get; set; }
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
            public int MaxPax { get; set; }
            public int MaxPaxAdult { get; set; }
            public int MaxPaxChildren { get; set; }
            public int MaxPaxChild1 { get; set; }
            public int MaxPaxChild2 { get; set; }
            public int MaxPaxChild3 { get; set; }
            public bool ChannelFullSync { get; set; }
            public string OnlineRoomType { get; set; }
            public string ChannelName { get; set; }
        }

        /// <summary>A facility of a room type (on a channel property where ChannelID is set).</summary>
        [Serializable]
        public class RoomTypeFacility
        {
            public int FacilityID { get; set; }
            public string Description { get; set; }
            public int ChannelID { get; set; }
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
        }

        /// <summary>A bed setup of a room type on a channel property.</summary>
        [Serializable]
        public class RoomTypeBedSetup
        {
            /// <summary>
            /// One item holds one bed type and its count, so a room type with several bed types
            /// needs one item per type in BedSetups.
            /// </summary>
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
            public string BedType { get; set; }
            public int Quantity { get; set; }
        }

        public int RoomTypeID { get; set; }
        public int VenueID { get; set; }
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
        public string ProductTypeDescription { get; set; }
        public int DisplaySequence { get; set; }
        public string DisplayTime { get; set; }
        public bool AlwaysVisible { get; set; }
        public string VideoLink { get; set; }
        /// <summary>
        /// These flat channel fields, like ChannelRoomType's fields, hold a single channel
        /// property's values; the values of a second channel need another object or ChannelRoomType
        /// items.
        /// </summary>
        public int ChannelPropertyID { get; set; }
        public string ChannelName { get; set; }
        public bool IsDorm { get; set; }
        public int MaxPax { get; set; }
        /// <summary>
        /// This is named MaxPaxAdults here but MaxPaxAdult in ChannelRoomType, so code copying
        /// between them has to map the two by hand.
        /// </summary>
        public int MaxPaxAdults { get; set; }
        public int MaxPaxChildren { get; set; }
        public int MaxPaxChild1 { get; set; }
        public int MaxPaxChild2 { get; set; }
        public int MaxPaxChild3 { get; set; }
        public bool ChannelFullSync { get; set; }
        public string OnlineRoomType { get; set; }
        public string ChildPolicy { get; set; }
        public double FloorSize { get; set; }
        public bool Smoking { get; set; }
        public bool AllowEvents { get; set; }
        public string CheckInOption { get; set; }
        public string CheckInInstruction { get; set; }
        public string DayOfWeekMinNights { get; set; }
        public bool AllowRTBLeadTime { get; set; }
        public bool AllowRTBMaxNights { get; set; }
        public int BookingLeadTime { get; set; }
        /// <summary>
        /// Prices are decimal, which keeps money amounts exact, while FloorSize is double; mixing
        /// the two in arithmetic needs an explicit cast.
        /// </summary>
        public decimal DefaultPrice { get; set; }
        public decimal WeekendPrice { get; set; }
        public decimal PricePerExtraPerson { get; set; }
        public int MaxDaysNotice { get; set; }
        public int MaxNights { get; set; }
        public int MinNights { get; set; }
        public int TurnoverDays { get; set; }
        public int BookingComRoomTypeID { get; set; }
        public string BookingComName { get; set; }
        public string BookingComRoomCode { get; set; }
        public string AirBNBName { get; set; }
        public string AirBNBCategory { get; set; }
        public string AirBNBPropertyGroup { get; set; }
        public string AirBNBPropertyCategory { get; set; }
        /// <summary>
        /// The four lists start as null because no initializer sets them, so code that adds to them
        /// or loops over them must create or null-check them first.
        /// </summary>
        public List<RoomTypeFacility> Facilities { get; set; }
        public List<RoomTypeBedSetup> BedSetups { get; set; }
        public List<RoomTypeDescription> Descriptions { get; set; }
        public List<RoomTypeExpectation> Expectations { get; set; }
    }
}
