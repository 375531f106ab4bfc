using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>The transactions captured in a period (of one account where asked), with the user who captured each; cancelled ones in red.</summary>
    public class TransactionsLog
    {
        public Report GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID)
        {
            // The log is dated on capture and includes cancelled lines, so every entry made in the
            // period shows, reversals too.
            UserSelected.Listing lListing = new UserSelected.Listing() { Title = "Transaction Log", StartDate = pStartDate, EndDate = pEndDate, DateColumn = "T.DateCreated", InclCancelled = true };
            // An account ID of 0 or less keeps the log over all accounts.
            lListing.Where = pAccountID > 0 ? " AND T.AccountID = " + pAccountID : "";
            lListing.Description.Add("This report generates a list of all the transactions that were created in the period selected (both dates inclusive)" + (pAccountID > 0 ? " on " + SdlCache.GetAccountName(pAccountID) : "") +
                                     ", each with the user who created it. Cancelled or reversed transactions are displayed in red.");
            return UserSelected.List(lListing);
        }
    }
}
