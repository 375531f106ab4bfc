namespace SdlUtils.Structs
{
    /// <summary>A reservation after a change of its status, whether the change was made, and why not.</summary>
    public class ChangeResStatusResponse
    {
        public SdhReservation Reservation;
        public bool Result;
        public string ErrMessage = "";
    }
}
