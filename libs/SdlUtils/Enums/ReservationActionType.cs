namespace SdlUtils.Enums
{
    /// <summary>What was done to reservations that the interfaces ask after (SdhReservation.GetReservationInfos).</summary>
    public enum ReservationActionType
    {
        CheckIn = 1,
        CheckOut = 2
    }
}
