using System;
using TorteBex.Reservations;

namespace TorteBex.Revenue
{
    /// <summary>The transactions of a period as TotalRevenueSelected selects them, a part a source (reservations, accounts, POS, casual sales, other).</summary>
    public class TotalRevenueSelectedAltDisp
    {
        /// <summary>
        /// Same selection as TotalRevenueSelected, with one part per source: amounts excluding tax,
        /// tax, and amounts including tax.
        /// </summary>
        public Report TotalRevenueSelectedAltDispReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            return TotalRevenueSelected.Total("Total Revenue for a Selected Period - Alternate Display", pStartDate, pEndDate, pReservationByStruct, true);
        }
    }
}
