/*
 * Lists the quotes created in the period, ordered by quote number, and ends with a bold total row.
 * By default only active quotes are listed. The query resolves the guest, company and user names,
 * blanking any that are missing, and turns the active flag into an "Active" or "Inactive" label.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The quotations added in the period (the inactive ones too where asked), with their stay and amount.</summary>
    public class Quotes
    {
        public Report QuotesReport(DateTime pStartDate, DateTime pEndDate, bool pInactive)
        {
            ClosedXML lExcelView = new ClosedXML("Quotes");
            // When pInactive is set no status condition is added, so both active and inactive
            // quotes appear. The user name subquery gives an empty string when the quote has no
            // matching user.
            DataTable lQuotes = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT Q.QuoteID, Q.DateCreated, LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, " +
                "ISNULL(A.Name, '') AS Company, Q.DateArrival, Q.DateDepart, Q.Adults, Q.Amount, CASE WHEN Q.IsActive = 1 THEN 'Active' ELSE 'Inactive' END AS Status, " +
                "ISNULL((SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = Q.UserID), '') AS UserName, ISNULL(Q.Description, '') AS Description " +
                "FROM SdQuotes Q WITH (NOLOCK) LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = Q.ContactID LEFT JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = Q.AccountID " +
                "WHERE Q.DateCreated >= @StartDate AND Q.DateCreated <= @EndDate" + (pInactive ? "" : " AND Q.IsActive = 1") + " ORDER BY Q.QuoteID", HelperClass.PeriodParams(pStartDate, pEndDate)));
            int lRow = lExcelView.setColumnHeaders(1, "Quote", "Created", "Guest", "Company", "Arrival", "Departure", "Adults", "Amount", "Status", "User", "Description");
            foreach (DataRow lQuote in lQuotes.Rows)
            {
                // The eleven query columns line up with the eleven headings, so each row is copied
                // in order.
                lRow = lExcelView.setRowValues(lRow, lQuote.ItemArray);
            }
            // The quote count goes in the second column. Five blanks place the summed amount under
            // Amount, the eighth column.
            lExcelView.setRowValues(lRow, "Total", lQuotes.Rows.Count, "", "", "", "", "", lQuotes.Rows.Cast<DataRow>().Sum(Q => SdlData.GetDecimal(Q, "Amount")));
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Quotes", new List<string>() { "All quotations added to the system in the period chosen." }, pStartDate, pEndDate);
        }
    }
}
