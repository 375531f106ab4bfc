using System;

namespace SdlUtils
{
    /// <summary>A night of a stay and the price it is charged (at a rate, where one is named).</summary>
    public class ReservationRates
    {
        public DateTime RateDate;
        public decimal Amount;
        public int RateNameID = -1;
    }
}
