namespace SdlUtils
{
    /// <summary>A choice of the venue's third free reservation text (SdlReservationText3s), captioned by SdVenue.ReservationText3.</summary>
    public class SdlReservationTextThree
    {
        public int ReservationTextThreeID;
        public string Name = "";
        public bool IsActive;
    }
}
