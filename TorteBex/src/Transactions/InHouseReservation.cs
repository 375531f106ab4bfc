/*
 * Builds the in-house report by filling a UserSelected.Listing with a title, an open-ended period
 * and a condition that keeps only the transactions of reservations currently checked in, then
 * passing it to UserSelected.List.
 */
using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>The transactions, up to a date, of the reservations checked in (in house).</summary>
    public class InHouseReservation
    {
        public Report InHouseReport(DateTime pStartDate)
        {
            // A StartDate of DateTime.MinValue makes Period add no lower bound, so every
            // transaction effective up to the end of the chosen day is taken. GroupBy stays null,
            // so the lines are grouped by kind, and cancelled lines are left out.
            UserSelected.Listing lListing = new UserSelected.Listing() { Title = "Inhouse Reservations", StartDate = DateTime.MinValue, EndDate = pStartDate };
            // The status is read from the reservation as it is when the report runs, not as it was
            // on the chosen date.
            lListing.Where = " AND T.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID = " + (int)SdlUtils.Enums.ResStatus.CheckedIn + ")";
            lListing.Description.Add("This report lists all transactions effective on or before the date selected of the reservations in house, products, levies, expenses and payments apart with totals under each.");
            return UserSelected.List(lListing);
        }
    }
}
