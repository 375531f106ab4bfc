namespace TorteBex.Reservations
{
    /// <summary>
    /// The selection of the reservation reports: the date the period is taken on (arrival, departure or the date the reservation
    /// was made; none of them: the reservations staying in the period), and whether cancelled reservations are listed too.
    /// </summary>
    public struct ReservationByStruct
    {
        public bool ByArrival;
        public bool ByDeparture;
        public bool ByCreated;
        /// <summary>
        /// Kept apart from the date flags, so it applies whichever date is chosen.
        /// </summary>
        public bool InclCancelled;
    }
}
