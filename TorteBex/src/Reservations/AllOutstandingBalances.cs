/*
 * Lists the reservations that still carry a balance by building a ReservationBy selection with
 * balances only, no date column and an optional status filter.
 */
using System;
using SdlUtils.Enums;

namespace TorteBex.Reservations
{
    public class AllOutstandingBalances
    {
        /// <summary>All reservations (future ones too) of a status (all where 0 or less) whose transactions leave a balance.</summary>
        public Report AllOutstandingBalancesReport(int pReservationStatus)
        {
            // The status filter applies only for a status above 0. Cancelled reservations are
            // included only when Cancelled itself is the chosen status, so status 0 leaves them
            // out.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "All Outstanding Balances", StartDate = DateTime.Today, EndDate = DateTime.Today, DateColumn = null, BalancesOnly = true,
                Where = pReservationStatus > 0 ? " AND R.ReservationStatusID = " + pReservationStatus : "", InclCancelled = pReservationStatus == (int)ResStatus.Cancelled
            };
            lSelection.Description.Add("Display all reservations where a balance exists (including future reservations).");
            return ReservationBy.List(lSelection);
        }
    }
}
