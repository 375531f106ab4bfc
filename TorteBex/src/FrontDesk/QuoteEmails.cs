/*
 * Lists each contact with a non-empty e-mail address who has quotes created in the period. The
 * contact's name and address are shown with the number of those quotes and the latest creation
 * date. The query groups by contact, so a contact with several quotes appears once. The rows are
 * sorted by last name, then first name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The contacts with an e-mail address that quotes created in the period are for.</summary>
    public class QuoteEmails
    {
        public Report QuoteEmailsReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("Quote Emails");
            // Counts and the latest date cover only the quotes created in the period, not all of
            // the contact's quotes.
            DataTable lContacts = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT C.Firstname, C.Lastname, C.EmailAddress, COUNT(Q.QuoteID) AS Quotes, MAX(Q.DateCreated) AS LastQuote " +
                "FROM SdQuotes Q WITH (NOLOCK) INNER JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = Q.ContactID " +
                "WHERE Q.DateCreated >= @StartDate AND Q.DateCreated <= @EndDate AND ISNULL(C.EmailAddress, '') <> '' " +
                "GROUP BY C.ContactID, C.Firstname, C.Lastname, C.EmailAddress ORDER BY C.Lastname, C.Firstname", HelperClass.PeriodParams(pStartDate, pEndDate)));
            int lRow = lExcelView.setColumnHeaders(1, "Firstname", "Lastname", "Email", "Quotes", "Last Quote");
            foreach (DataRow lContact in lContacts.Rows)
            {
                // The query's columns match the five headings in order, so each row is copied as
                // is.
                lRow = lExcelView.setRowValues(lRow, lContact.ItemArray);
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Quote Emails", new List<string>() { "All contacts that have e-mail addresses and are linked to quotes created in the period chosen." }, pStartDate, pEndDate);
        }
    }
}
