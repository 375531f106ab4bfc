using System;

namespace SPMS2CRS
{
    /// <summary>A guest's review of a stay at a Booking.com property, as Booking.com passes it to the hub: its score (out of 10) and what the guest wrote.</summary>
    [Serializable]
    public partial class BDCGuestReview
    {
        public string ReviewID { get; set; }
        public int ChannelPropertyID { get; set; }
        public string ReservationNumber { get; set; }
        public DateTime ReviewDate { get; set; }
        public decimal Score { get; set; }
        public string Headline { get; set; }
        public string Positive { get; set; }
        public string Negative { get; set; }
    }
}
