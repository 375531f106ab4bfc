using System;

namespace TorteBex.Reservations
{
    public class CancelledReservations
    {
        /// <summary>The reservations cancelled in the period, with the date, reason and user of the cancellation and the guest's balance.</summary>
        public Report CancelledReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            // InclCancelled must be true. Otherwise List adds a condition that excludes the
            // Cancelled status, and with this Where the report would always be empty.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Cancelled Reservations", StartDate = pStartDate, EndDate = pEndDate, DateColumn = "R.CancelDate", InclCancelled = true,
                Where = " AND R.ReservationStatusID = " + (int)SdlUtils.Enums.ResStatus.Cancelled, Extras = Cancellation
            };
            lSelection.Description.Add("This report generates a list of all cancelled reservations where the reservation cancelation date falls between the user specified time period. Start & End dates are inclusive.");
            return ReservationBy.List(lSelection);
        }

        /// <summary>The columns of a cancellation: its date, reason and user.</summary>
        internal static readonly string[] Cancellation =
        {
            "Cancelled", "R.CancelDate", "Reason", "R.CancelReason", "Cancelled By", "(SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = R.Cancel_UserID)"
        };
    }
}
