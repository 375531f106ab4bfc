using System;

namespace SPMS2CRS
{
    /// <summary>A guest's review of a stay on Booking.com, and the venue's reply to it (one a review).</summary>
    [Serializable]
    public partial class BDCGuestReview
    {
        public String ReviewID { get; set; }
        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }
        public String ReservationNumber { get; set; }
        public decimal Score { get; set; }
        public String Comment { get; set; }
        public String Reply { get; set; }
        public DateTime ReplyDate { get; set; }
    }
}
