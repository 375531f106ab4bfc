/*
 * Holds one special of a venue on a channel as a plain serializable record. It ties the SpecialID
 * to a rate name, products and room types over a date range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A special (promotion) of a venue on a channel.</summary>
    [Serializable]
    public partial class SdlChannelVenueSpecial
    {
        public int ChannelVenueSpecialID { get; set; }
        public int ChannelID { get; set; }
        public int SpecialID { get; set; }
        public int VenueID { get; set; }
        /// <summary>
        /// Typed object, so any value may be stored here, and readers must cast it and handle null.
        /// </summary>
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public string Voucher { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int RateNameID { get; set; }
        public object Value3 { get; set; }
        public object Value4 { get; set; }
        public object Value5 { get; set; }
        public int ProductID { get; set; }
        public int PMSProductID { get; set; }
        public List<int> RoomTypeIDs { get; set; }
    }
}
