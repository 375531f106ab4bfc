namespace SdlUtils
{
    /// <summary>A reason for a stay (SdlReservationReasons; SdReservations.ReservationReasonID).</summary>
    public class SdlReservationReason
    {
        public int ReservationReasonID = -1;
        public string Name = "";
        public bool IsActive;
    }
}
