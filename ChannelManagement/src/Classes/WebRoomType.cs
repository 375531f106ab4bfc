/*
 * Converts a room type in both directions between the hub's SPMS2CRS.SdlRoomType and the
 * WebRoomType the channel screens edit. Each class here carries a static Map pair, one overload
 * per direction, and C# overload resolution picks the direction from the argument's type.
 * WebRoomType.Map copies each scalar property into a new object, then builds new Facilities and
 * BedSetups lists by calling the nested types' Map on each element in order. PolicySetup has its
 * own Map pair, which neither WebRoomType.Map overload calls.
 */
using System.Collections.Generic;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A room type as the channel screens edit it: the hub's room type (SPMS2CRS.SdlRoomType) with its facilities, bed setups and
    /// the room-type × rate policy setups of a channel property.
    /// </summary>
    public class WebRoomType
    {
        /// <summary>
        /// RoomTypeID, VenueID and ProductTypeID are copied unchanged in both directions; Map
        /// creates no IDs and looks nothing up.
        /// </summary>
        public int RoomTypeID { get; set; }
        public int VenueID { get; set; }
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
        public string ProductTypeDescription { get; set; }
        public int DisplaySequence { get; set; }
        /// <summary>
        /// The nested facilities and bed setups carry their own ChannelPropertyID and
        /// ProductTypeID; Map neither fills those from this value nor checks that they match it.
        /// </summary>
        public int ChannelPropertyID { get; set; }
        public string ChannelName { get; set; }
        public bool IsDorm { get; set; }
        public int MaxPax { get; set; }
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
        /// Map assigns the prices directly with no rounding step of its own, so a value such as
        /// 120.50 set here reaches the SPMS2CRS object as the same number.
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
        /// A WebRoomType built by Map always has this list set, possibly empty. One built by hand
        /// may leave it null; the reverse Map then skips the copy when
        /// SdlUtils.SdlCache.ListIsNullOrEmpty reports the list null or empty, and the SPMS2CRS
        /// object gets an empty list.
        /// </summary>
        public List<RoomTypeFacility> Facilities { get; set; }
        public List<RoomTypeBedSetup> BedSetups { get; set; }

        /// <summary>
        /// A room type × rate policy row. WebRoomType holds no list of these, so converting one
        /// takes a direct call to one of the two Map overloads below.
        /// </summary>
        public class PolicySetup
        {
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
            public string ProductTypeName { get; set; }
            public int RateNameID { get; set; }
            public string RateName { get; set; }
            public string PolicyCode { get; set; }
            public string PolicyName { get; set; }

            /// <summary>
            /// Hub to screen: builds a new PolicySetup with all seven properties copied; a null
            /// pValue throws NullReferenceException on the first property read.
            /// </summary>
            public static PolicySetup Map(SPMS2CRS.SdlRoomType.PolicySetup pValue)
            {
                return new PolicySetup
                {
                    ChannelPropertyID = pValue.ChannelPropertyID,
                    ProductTypeID = pValue.ProductTypeID,
                    ProductTypeName = pValue.ProductTypeName,
                    RateNameID = pValue.RateNameID,
                    RateName = pValue.RateName,
                    PolicyCode = pValue.PolicyCode,
                    PolicyName = pValue.PolicyName
                };
            }

            /// <summary>
            /// Screen to hub, the mirror of the overload above. A property added to PolicySetup
            /// must be copied in both overloads or it is silently dropped in one direction of the
            /// round trip.
            /// </summary>
            public static SPMS2CRS.SdlRoomType.PolicySetup Map(PolicySetup pValue)
            {
                return new SPMS2CRS.SdlRoomType.PolicySetup
                {
                    ChannelPropertyID = pValue.ChannelPropertyID,
                    ProductTypeID = pValue.ProductTypeID,
                    ProductTypeName = pValue.ProductTypeName,
                    RateNameID = pValue.RateNameID,
                    RateName = pValue.RateName,
                    PolicyCode = pValue.PolicyCode,
                    PolicyName = pValue.PolicyName
                };
            }
        }

        /// <summary>
        /// A facility of a room type on a channel property; each WebRoomType.Map overload converts
        /// every entry of Facilities through this class's Map pair.
        /// </summary>
        public class RoomTypeFacility
        {
            public int FacilityID { get; set; }
            public string Description { get; set; }
            public int ChannelID { get; set; }
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }

            public static RoomTypeFacility Map(SPMS2CRS.SdlRoomType.RoomTypeFacility pValue)
            {
                return new RoomTypeFacility
                {
                    FacilityID = pValue.FacilityID,
                    Description = pValue.Description,
                    ChannelID = pValue.ChannelID,
                    ChannelPropertyID = pValue.ChannelPropertyID,
                    ProductTypeID = pValue.ProductTypeID
                };
            }

            public static SPMS2CRS.SdlRoomType.RoomTypeFacility Map(RoomTypeFacility pValue)
            {
                return new SPMS2CRS.SdlRoomType.RoomTypeFacility
                {
                    FacilityID = pValue.FacilityID,
                    Description = pValue.Description,
                    ChannelID = pValue.ChannelID,
                    ChannelPropertyID = pValue.ChannelPropertyID,
                    ProductTypeID = pValue.ProductTypeID
                };
            }
        }

        /// <summary>
        /// Two entries with the same BedType stay two entries through either Map, and a Quantity of
        /// 0 or below is copied as it is; nothing here merges or validates setups.
        /// </summary>
        public class RoomTypeBedSetup
        {
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
            public string BedType { get; set; }
            public int Quantity { get; set; }

            /// <summary>
            /// Both directions copy the four properties into a new object, so the result can be
            /// changed without touching the source entry.
            /// </summary>
            public static RoomTypeBedSetup Map(SPMS2CRS.SdlRoomType.RoomTypeBedSetup pValue)
            {
                return new RoomTypeBedSetup
                {
                    ChannelPropertyID = pValue.ChannelPropertyID,
                    ProductTypeID = pValue.ProductTypeID,
                    BedType = pValue.BedType,
                    Quantity = pValue.Quantity
                };
            }

            public static SPMS2CRS.SdlRoomType.RoomTypeBedSetup Map(RoomTypeBedSetup pValue)
            {
                return new SPMS2CRS.SdlRoomType.RoomTypeBedSetup
                {
                    ChannelPropertyID = pValue.ChannelPropertyID,
                    ProductTypeID = pValue.ProductTypeID,
                    BedType = pValue.BedType,
                    Quantity = pValue.Quantity
                };
            }
        }

        /// <summary>
        /// Hub to screen. Copies each scalar property, then fills Facilities and BedSetups; a null
        /// pRoomType throws NullReferenceException at the first read, before any object is
        /// returned.
        /// </summary>
        public static WebRoomType Map(SPMS2CRS.SdlRoomType pRoomType)
        {
            WebRoomType lRoomType = new WebRoomType
            {
                RoomTypeID = pRoomType.RoomTypeID,
                VenueID = pRoomType.VenueID,
                ProductTypeID = pRoomType.ProductTypeID,
                ProductTypeName = pRoomType.ProductTypeName,
                ProductTypeDescription = pRoomType.ProductTypeDescription,
                DisplaySequence = pRoomType.DisplaySequence,
                ChannelPropertyID = pRoomType.ChannelPropertyID,
                ChannelName = pRoomType.ChannelName,
                IsDorm = pRoomType.IsDorm,
                MaxPax = pRoomType.MaxPax,
                MaxPaxAdults = pRoomType.MaxPaxAdults,
                MaxPaxChildren = pRoomType.MaxPaxChildren,
                MaxPaxChild1 = pRoomType.MaxPaxChild1,
                MaxPaxChild2 = pRoomType.MaxPaxChild2,
                MaxPaxChild3 = pRoomType.MaxPaxChild3,
                ChannelFullSync = pRoomType.ChannelFullSync,
                OnlineRoomType = pRoomType.OnlineRoomType,
                ChildPolicy = pRoomType.ChildPolicy,
                FloorSize = pRoomType.FloorSize,
                Smoking = pRoomType.Smoking,
                AllowEvents = pRoomType.AllowEvents,
                CheckInOption = pRoomType.CheckInOption,
                CheckInInstruction = pRoomType.CheckInInstruction,
                DayOfWeekMinNights = pRoomType.DayOfWeekMinNights,
                AllowRTBLeadTime = pRoomType.AllowRTBLeadTime,
                AllowRTBMaxNights = pRoomType.AllowRTBMaxNights,
                BookingLeadTime = pRoomType.BookingLeadTime,
                DefaultPrice = pRoomType.DefaultPrice,
                WeekendPrice = pRoomType.WeekendPrice,
                PricePerExtraPerson = pRoomType.PricePerExtraPerson,
                MaxDaysNotice = pRoomType.MaxDaysNotice,
                MaxNights = pRoomType.MaxNights,
                MinNights = pRoomType.MinNights,
                TurnoverDays = pRoomType.TurnoverDays,
                BookingComRoomTypeID = pRoomType.BookingComRoomTypeID,
                BookingComName = pRoomType.BookingComName,
                BookingComRoomCode = pRoomType.BookingComRoomCode,
                AirBNBName = pRoomType.AirBNBName,
                AirBNBCategory = pRoomType.AirBNBCategory,
                AirBNBPropertyGroup = pRoomType.AirBNBPropertyGroup,
                AirBNBPropertyCategory = pRoomType.AirBNBPropertyCategory
            };
            // The list is created before the check so the result never carries a null list. For
            // example, a source with 2 facilities and BedSetups null gives Facilities of 2 entries
            // and BedSetups of 0.
            lRoomType.Facilities = new List<RoomTypeFacility>();
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pRoomType.Facilities))
            {
                // ForEach walks the source in order and Add appends, so the mapped entries keep
                // the source order; a null entry makes RoomTypeFacility.Map throw and abandons the
                // whole conversion.
                pRoomType.Facilities.ForEach(F => lRoomType.Facilities.Add(RoomTypeFacility.Map(F)));
            }
            lRoomType.BedSetups = new List<RoomTypeBedSetup>();
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pRoomType.BedSetups))
            {
                pRoomType.BedSetups.ForEach(B => lRoomType.BedSetups.Add(RoomTypeBedSetup.Map(B)));
            }
            return lRoomType;
        }

        /// <summary>
        /// Screen to hub, the mirror of the overload above; each property added to WebRoomType
        /// needs a line in both initializers or it is lost in one direction.
        /// </summary>
        public static SPMS2CRS.SdlRoomType Map(WebRoomType pRoomType)
        {
            SPMS2CRS.SdlRoomType lRoomType = new SPMS2CRS.SdlRoomType
            {
                RoomTypeID = pRoomType.RoomTypeID,
                VenueID = pRoomType.VenueID,
                ProductTypeID = pRoomType.ProductTypeID,
                ProductTypeName = pRoomType.ProductTypeName,
                ProductTypeDescription = pRoomType.ProductTypeDescription,
                DisplaySequence = pRoomType.DisplaySequence,
                ChannelPropertyID = pRoomType.ChannelPropertyID,
                ChannelName = pRoomType.ChannelName,
                IsDorm = pRoomType.IsDorm,
                MaxPax = pRoomType.MaxPax,
                MaxPaxAdults = pRoomType.MaxPaxAdults,
                MaxPaxChildren = pRoomType.MaxPaxChildren,
                MaxPaxChild1 = pRoomType.MaxPaxChild1,
                MaxPaxChild2 = pRoomType.MaxPaxChild2,
                MaxPaxChild3 = pRoomType.MaxPaxChild3,
                ChannelFullSync = pRoomType.ChannelFullSync,
                OnlineRoomType = pRoomType.OnlineRoomType,
                ChildPolicy = pRoomType.ChildPolicy,
                FloorSize = pRoomType.FloorSize,
                Smoking = pRoomType.Smoking,
                AllowEvents = pRoomType.AllowEvents,
                CheckInOption = pRoomType.CheckInOption,
                CheckInInstruction = pRoomType.CheckInInstruction,
                DayOfWeekMinNights = pRoomType.DayOfWeekMinNights,
                AllowRTBLeadTime = pRoomType.AllowRTBLeadTime,
                AllowRTBMaxNights = pRoomType.AllowRTBMaxNights,
                BookingLeadTime = pRoomType.BookingLeadTime,
                DefaultPrice = pRoomType.DefaultPrice,
                WeekendPrice = pRoomType.WeekendPrice,
                PricePerExtraPerson = pRoomType.PricePerExtraPerson,
                MaxDaysNotice = pRoomType.MaxDaysNotice,
                MaxNights = pRoomType.MaxNights,
                MinNights = pRoomType.MinNights,
                TurnoverDays = pRoomType.TurnoverDays,
                BookingComRoomTypeID = pRoomType.BookingComRoomTypeID,
                BookingComName = pRoomType.BookingComName,
                BookingComRoomCode = pRoomType.BookingComRoomCode,
                AirBNBName = pRoomType.AirBNBName,
                AirBNBCategory = pRoomType.AirBNBCategory,
                AirBNBPropertyGroup = pRoomType.AirBNBPropertyGroup,
                AirBNBPropertyCategory = pRoomType.AirBNBPropertyCategory
            };
            // A new list of the hub's facility type, so the SPMS2CRS object shares no list with
            // the WebRoomType and later adds or removes on either list do not show in the other.
            lRoomType.Facilities = new List<SPMS2CRS.SdlRoomType.RoomTypeFacility>();
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pRoomType.Facilities))
            {
                // F is a WebRoomType.RoomTypeFacility here, so overload resolution picks the Map
                // that returns the hub's type, the reverse of the call at the same step in the
                // other overload.
                pRoomType.Facilities.ForEach(F => lRoomType.Facilities.Add(RoomTypeFacility.Map(F)));
            }
            lRoomType.BedSetups = new List<SPMS2CRS.SdlRoomType.RoomTypeBedSetup>();
            // Same pattern as Facilities: a null or empty BedSetups leaves the hub object with an
            // empty list, and entries keep their order.
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pRoomType.BedSetups))
            {
                pRoomType.BedSetups.ForEach(B => lRoomType.BedSetups.Add(RoomTypeBedSetup.Map(B)));
            }
            return lRoomType;
        }
    }
}
