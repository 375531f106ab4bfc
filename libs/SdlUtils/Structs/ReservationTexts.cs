namespace SdlUtils.Structs
{
    /// <summary>The venue's captions of the free texts of a reservation (SdVenue.ReservationText1 … ReservationText4).</summary>
    public class ReservationTexts
    {
        public string ReservationText1 = "";
        public string ReservationText2 = "";
        public string ReservationText3 = "";
        public string ReservationText4 = "";
    }
}
