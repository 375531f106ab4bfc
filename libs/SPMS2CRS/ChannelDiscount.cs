/*
 * Holds one discount of a channel property as a plain serializable record. The class checks
 * nothing, so an EndDate before StartDate or a negative Amount passes through as set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A discount of a channel property (type, category, amount, period, threshold).</summary>
    [Serializable]
    public partial class ChannelDiscount
    {
        public int ChannelPropertyID { get; set; }
        public int DiscountID { get; set; }
        public int VenueID { get; set; }
        public String Name { get; set; }
        public String Type { get; set; }
        public String Category { get; set; }
        public Boolean Seasonal { get; set; }
        public Boolean IsActive { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Both dates are DateTime.MinValue when left unset.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Threshold { get; set; }
    }
}
