using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The gratuities (tips, the lines that name the staff member they are for in Tip_UserID): those still to be paid (not yet
    /// cashed up), or those paid (cashed up) in a period; per staff member with totals.
    /// </summary>
    public class GratuitiesReport
    {
        public Report GetGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            // Outstanding tips start from DateTime.MinValue, so every unpaid tip up to the end
            // date is listed, however old.
            UserSelected.Listing lListing = new UserSelected.Listing() { Title = "Gratuities", StartDate = pPaidGratuities ? pStartDate : DateTime.MinValue, EndDate = pEndDate };
            // Paid tips are selected by when they were cashed up, outstanding ones by their
            // effective date.
            lListing.DateColumn = pPaidGratuities ? "T.DateCashedUp" : "T.DateEffective";
            // A CashUpNumber is what marks a tip as paid.
            lListing.Where = " AND T.Tip_UserID IS NOT NULL AND T.CashUpNumber IS " + (pPaidGratuities ? "NOT NULL" : "NULL");
            // Grouped by staff name; a missing first or last name becomes empty, so the name is
            // never null.
            lListing.GroupBy = "(SELECT ISNULL(U.Firstname, '') + ' ' + ISNULL(U.Lastname, '') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = T.Tip_UserID)";
            lListing.Description.Add(pPaidGratuities ? "This report lists the gratuities paid (cashed up) within the period selected (both dates inclusive), per staff member."
                                                     : "This report lists the gratuities outstanding (not yet cashed up) up to the date selected, per staff member.");
            return UserSelected.List(lListing);
        }
    }
}
