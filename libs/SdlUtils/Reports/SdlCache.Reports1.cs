using System;
using System.Linq;

namespace SdlUtils
{
    public partial class SdlCache
    {
        #region Reports I

        /// <summary>True where an amount is nil to the cent.</summary>
        public static bool IsZero(decimal pAmount)
        {
            return Math.Round(pAmount, 2) == 0;
        }

        /// <summary>
        /// The condition (for a WHERE clause) that a transaction of pTable is a deposit: a payment on a reservation that
        /// takes effect before the guest's arrival.
        /// </summary>
        public static string GetIsDepositString(string pTable)
        {
            return "(" + pTable + ".PaymentTypeID IS NOT NULL AND " + pTable + ".ReservationID IS NOT NULL AND " + pTable + ".DateEffective < " +
                   "(SELECT DepR.DateArrival FROM SdReservations DepR WITH (NOLOCK) WHERE DepR.ReservationID = " + pTable + ".ReservationID))";
        }

        /// <summary>The reservation status of the ID (one with an empty description where there is none).</summary>
        public static SdlReservationStatus GetReservationStatus(int pReservationStatusID)
        {
            return ReservationStatuses.FirstOrDefault(S => S.ReservationStatusID == pReservationStatusID)
                   ?? new SdlReservationStatus() { ReservationStatusID = pReservationStatusID };
        }

        #endregion
    }
}
