using System;

namespace SPMS2CRS
{
    /// <summary>A guest's review of a stay that Booking.com sends the hub: the channel reservation it is of, its score and its text.</summary>
    [Serializable]
    public class BDCGuestReview
    {
        public int ChannelPropertyID { get; set; }
        public String WebResNumber { get; set; }
        public String GuestName { get; set; }
        public DateTime ReviewDate { get; set; }
        public Decimal Score { get; set; }
        public String Comment { get; set; }
    }
}
