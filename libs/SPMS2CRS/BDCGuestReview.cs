using System;

namespace SPMS2CRS
{
    /// <summary>
    /// A guest's review of a stay that Booking.com sends the hub: the channel reservation it is of, its score and its text,
    /// and the venue's reply to it (one a review).
    /// </summary>
    [Serializable]
    public class BDCGuestReview
    {
        public String ReviewID { get; set; }
        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }
        public String WebResNumber { get; set; }
        public String GuestName { get; set; }
        public DateTime ReviewDate { get; set; }
        public Decimal Score { get; set; }
        public String Comment { get; set; }
        public String Reply { get; set; }
        public DateTime ReplyDate { get; set; }
    }
}
