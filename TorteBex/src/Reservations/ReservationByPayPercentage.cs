/*
 * Builds one reservation report through ReservationBy. The Selection takes the arrivals in the
 * period and adds two SQL columns: the room charges and the percentage of them paid.
 * ReservationBy.List then runs the query and lays out the report.
 */
using System;

namespace TorteBex.Reservations
{
    public class ReservationByPayPercentage
    {
        /// <summary>The reservations arriving in the period (conferences too where pInclConfRes) with their room charges and the part of those paid.</summary>
        public Report ReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate, bool pInclConfRes)
        {
            // A correlated subquery on the outer reservation alias R. It sums the reservation's
            // uncancelled transactions on accommodation products, giving 0 where there are none.
            string lRoomCharges = "ISNULL((SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                                  "INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL AND PT.IsAccommodation = 1), 0)";
            // The summed payment amounts are negated, so payments held as negative amounts read as
            // a positive paid figure; for example, payments of -300 give 300.
            string lPaid = "-ISNULL((SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NOT NULL), 0)";
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Reservations by Payment Percentage", StartDate = pStartDate, EndDate = pEndDate, DateColumn = "R.DateArrival", InclConference = pInclConfRes,
                Extras = new[] { "Room Charges", lRoomCharges, "Paid %", "CASE WHEN " + lRoomCharges + " = 0 THEN 0 ELSE ROUND(" + lPaid + " * 100 / " + lRoomCharges + ", 2) END" }
            };
            lSelection.Description.Add("This report selects all reservations with a total room charge and what is paid to show percentage of what is paid.");
            lSelection.Description.Add("Both dates are inclusive: the reservations arriving on or within the dates selected are listed.");
            return ReservationBy.List(lSelection);
        }
    }
}
