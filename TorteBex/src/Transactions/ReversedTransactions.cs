using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>The transactions reversed (cancelled) in a period: the reversing lines, with the user who reversed them and the reason in their comments.</summary>
    public class ReversedTransactions
    {
        public Report GetReversedTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Selected by DateCreated, so the period is when the reversing entry was made.
            UserSelected.Listing lListing = new UserSelected.Listing() { Title = "Reversed Transactions", StartDate = pStartDate, EndDate = pEndDate, DateColumn = "T.DateCreated", Reversals = true };
            lListing.Description.Add("This report lists the transactions reversed within the period selected (both dates inclusive): the reversing entry, the user who reversed it and the reason, products, levies, expenses and payments apart.");
            return UserSelected.List(lListing);
        }
    }
}
