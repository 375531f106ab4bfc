namespace SdlUtils
{
    /// <summary>A guest's review of a stay (from Booking.com: ReviewID is its number there) and the venue's reply to it.</summary>
    public class Survey
    {
        public string ReviewID = "";
        public int ReservationID = -1;
        public int ContactID = -1;
        public string Reply = "";
    }
}
