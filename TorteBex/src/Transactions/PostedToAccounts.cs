using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>The transactions that the point of sale posted (closed tabs) to accounts, not to a reservation.</summary>
    public class PostedToAccounts
    {
        public Report GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            // Lines that also carry a reservation are left out, so they show only under Posted to
            // Reservations.
            UserSelected.Listing lListing = PostedToReservations.Posted("Posted to Accounts", "accounts", " AND T.AccountID IS NOT NULL AND T.ReservationID IS NULL", pStartDate, pEndDate, pUserID);
            // Grouped by account name, taken from the shared accounts table.
            lListing.GroupBy = "(SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID = T.AccountID)";
            return UserSelected.List(lListing);
        }
    }
}
