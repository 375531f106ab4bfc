/*
 * Lists checked-in reservations whose transactions leave a balance, with no date period applied.
 */
using System;
using SdlUtils.Enums;

namespace TorteBex.Reservations
{
    public class InHouseGuestBalance
    {
        /// <summary>The reservations in house (checked in) whose transactions leave a balance.</summary>
        public Report InHouseGuestBalanceReport()
        {
            // DateColumn null means no period condition; today's date only reaches the report's
            // heading. BalancesOnly makes List skip reservations whose charges plus payments come
            // to zero.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "In House Guests with Balances", StartDate = DateTime.Today, EndDate = DateTime.Today, DateColumn = null, BalancesOnly = true,
                Where = " AND R.ReservationStatusID = " + (int)ResStatus.CheckedIn
            };
            lSelection.Description.Add("This report generates a list of all reservations where the status of the reservation is in-house and the reservation has a balance.");
            return ReservationBy.List(lSelection);
        }
    }
}
