/*
 * Moves promotion settings between the local BDCPromotion and SPMS2CRS.BDCPromotion, in both
 * directions. The class is a flat set of properties with no logic of its own; the two overloads of
 * Map, told apart only by parameter type, do all the work. Both copy the same 26 properties, which
 * is every property the class declares, so a round trip through both Map calls gives back the same
 * values. Neither method checks or converts anything: dates, times held as strings, discounts and
 * lists are assigned exactly as they come. A new property must be added to both initializers, or
 * it is silently dropped in that direction.
 */
using System;
using System.Collections.Generic;

namespace ChannelManagement.Classes
{
    public class BDCPromotion
    {
        public int ChannelPropertyID { get; set; }
        public int PromotionID { get; set; }

        public string BDCPromoNumber { get; set; }
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string PromoType { get; set; }
        public string Channel { get; set; }
        public bool IsNonRefundable { get; set; }
        public bool RequireCC { get; set; }
        public int MinStayThrough { get; set; }
        public decimal Discount { get; set; }
        public DateTime BookableFrom { get; set; }
        public DateTime BookableTo { get; set; }
        public string BookFromTime { get; set; }
        public string BookToTime { get; set; }
        public DateTime StayFrom { get; set; }
        public DateTime StayTo { get; set; }
        public List<DateTime> ExcludedDates { get; set; }
        public List<DateTime> AddedDates { get; set; }
        public List<int> Rooms { get; set; }
        public List<int> Rates { get; set; }
        public List<string> ActiveWeekdays { get; set; }
        public bool IsActive { get; set; }
        public string LastMinuteUnit { get; set; }
        public int PromoTypeValue { get; set; }
        /// <summary>
        /// Carried across in both directions like every other property; nothing in this class sets
        /// or reads it.
        /// </summary>
        public bool Changed { get; set; }
        /// <summary>
        /// Builds a local promotion from the SPMS2CRS one. The list properties are assigned
        /// straight from the source rather than rebuilt element by element as
        /// AirbnbCancelReason.Map does, so null lists stay null. A null pPromotion throws
        /// NullReferenceException when the first property is read.
        /// </summary>
        public static BDCPromotion Map(SPMS2CRS.BDCPromotion pPromotion)
        {

            return new BDCPromotion
            {
                ActiveWeekdays = pPromotion.ActiveWeekdays,
                AddedDates = pPromotion.AddedDates,
                BDCPromoNumber = pPromotion.BDCPromoNumber,
                BookableFrom = pPromotion.BookableFrom,
                BookableTo = pPromotion.BookableTo,
                BookFromTime = pPromotion.BookFromTime,
                BookToTime = pPromotion.BookToTime,
                Changed = pPromotion.Changed,
                Channel = pPromotion.Channel,
                ChannelPropertyID = pPromotion.ChannelPropertyID,
                Discount = pPromotion.Discount,
                ExcludedDates = pPromotion.ExcludedDates,
                IsActive = pPromotion.IsActive,
                IsNonRefundable = pPromotion.IsNonRefundable,
                LastMinuteUnit = pPromotion.LastMinuteUnit,
                MinStayThrough = pPromotion.MinStayThrough,
                Name = pPromotion.Name,
                PromotionID = pPromotion.PromotionID,
                PromoType = pPromotion.PromoType,
                PromoTypeValue = pPromotion.PromoTypeValue,
                Rates = pPromotion.Rates,
                RequireCC = pPromotion.RequireCC,
                Rooms = pPromotion.Rooms,
                StayFrom = pPromotion.StayFrom,
                StayTo = pPromotion.StayTo,
                VenueID = pPromotion.VenueID
            };
        }

        /// <summary>
        /// Mirror of the overload above, used to send a local promotion back as
        /// SPMS2CRS.BDCPromotion; it assigns the same properties in the same order, so the two
        /// initializers should be edited together.
        /// </summary>
        public static SPMS2CRS.BDCPromotion Map(BDCPromotion pPromotion)
        {

            return new SPMS2CRS.BDCPromotion
            {
                ActiveWeekdays = pPromotion.ActiveWeekdays,
                AddedDates = pPromotion.AddedDates,
                BDCPromoNumber = pPromotion.BDCPromoNumber,
                BookableFrom = pPromotion.BookableFrom,
                BookableTo = pPromotion.BookableTo,
                BookFromTime = pPromotion.BookFromTime,
                BookToTime = pPromotion.BookToTime,
                Changed = pPromotion.Changed,
                Channel = pPromotion.Channel,
                ChannelPropertyID = pPromotion.ChannelPropertyID,
                Discount = pPromotion.Discount,
                ExcludedDates = pPromotion.ExcludedDates,
                IsActive = pPromotion.IsActive,
                IsNonRefundable = pPromotion.IsNonRefundable,
                LastMinuteUnit = pPromotion.LastMinuteUnit,
                MinStayThrough = pPromotion.MinStayThrough,
                Name = pPromotion.Name,
                PromotionID = pPromotion.PromotionID,
                PromoType = pPromotion.PromoType,
                PromoTypeValue = pPromotion.PromoTypeValue,
                Rates = pPromotion.Rates,
                RequireCC = pPromotion.RequireCC,
                Rooms = pPromotion.Rooms,
                StayFrom = pPromotion.StayFrom,
                StayTo = pPromotion.StayTo,
                VenueID = pPromotion.VenueID
            };
        }
    }
}
