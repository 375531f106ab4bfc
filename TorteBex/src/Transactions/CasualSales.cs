/*
 * Lists casual sales through the shared UserSelected listing. It sets the title and period, and
 * adds a filter that keeps product charges with no reservation, account, levy, expense type or
 * payment type.
 */
using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>The casual (cash) sales: products sold on neither a reservation nor an account.</summary>
    public class CasualSales
    {
        public Report GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
        {
            UserSelected.Listing lListing = new UserSelected.Listing() { Title = "Casual Sales", StartDate = pStartDate, EndDate = pEndDate };
            // The leading " AND " lets this filter be appended after the listing's own conditions.
            lListing.Where = " AND T.ReservationID IS NULL AND T.AccountID IS NULL AND T.ProductID IS NOT NULL AND T.LevyID IS NULL AND T.ExpenseTypeID IS NULL AND T.PaymentTypeID IS NULL";
            lListing.Description.Add("This report generates a list of all recorded Casual Sales (Cash Sales), that do not appear on a reservation or on any accounts, effective within the period selected (both dates inclusive).");
            return UserSelected.List(lListing);
        }
    }
}
