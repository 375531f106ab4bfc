using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Transactions
{
    /// <summary>The transactions that the point of sale posted (closed tabs) to reservations.</summary>
    public class PostedToReservations
    {
        public Report GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            return UserSelected.List(Posted("Posted to Reservations", "reservations", " AND T.ReservationID IS NOT NULL", pStartDate, pEndDate, pUserID));
        }

        /// <summary>The point-of-sale lines (of a tab) effective in the period that went where pWhere says, of one user where pUserID is above 0, grouped by what they went to.</summary>
        internal static UserSelected.Listing Posted(string pTitle, string pTo, string pWhere, DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            UserSelected.Listing lListing = new UserSelected.Listing() { Title = pTitle, StartDate = pStartDate, EndDate = pEndDate };
            // A pUserID of 0 or below means all users. pWhere is appended as it stands, so it must
            // begin with " AND".
            lListing.Where = " AND T.PosTabID IS NOT NULL" + pWhere + (pUserID > 0 ? " AND T.UserID = " + pUserID : "");
            lListing.Description.Add("This report shows all the transactions that were posted to " + pTo + " from POS, effective within the period selected (both dates inclusive)" +
                                     (pUserID > 0 ? ", by " + SdlCache.UserDisplayName(pUserID) : "") + ".");
            return lListing;
        }
    }
}
