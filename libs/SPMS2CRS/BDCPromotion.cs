/*
 * Holds one Booking.com promotion of a channel property as a plain serializable record with no
 * logic. It carries the bookable and stay windows, the discount, the dates added or excluded, and
 * the room and rate IDs it covers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A Booking.com promotion of a channel property.</summary>
    [Serializable]
    public partial class BDCPromotion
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
        /// <summary>
        /// These four lists start null, not empty, so a reader must test for null before counting
        /// or walking them.
        /// </summary>
        public List<DateTime> ExcludedDates { get; set; }
        public List<DateTime> AddedDates { get; set; }
        public List<int> Rooms { get; set; }
        public List<int> Rates { get; set; }
        public List<string> ActiveWeekdays { get; set; }
        public bool IsActive { get; set; }
        public string LastMinuteUnit { get; set; }
        public int PromoTypeValue { get; set; }
        /// <summary>
        /// A plain flag: no property here sets it when another one changes.
        /// </summary>
        public bool Changed { get; set; }
    }
}
