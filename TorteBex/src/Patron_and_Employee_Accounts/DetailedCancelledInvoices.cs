/*
 * Lists cancelled invoices of patron and employee accounts line by line, reusing the account
 * filter from the active-invoices report. It picks one of three date columns from the flags and
 * passes true where that report passes false.
 */
using System;
using System.Collections.Generic;
using TorteBex.Invoices;
using TorteBex.ReportConverter;

namespace TorteBex.Patron_and_Employee_Accounts
{
    /// <summary>The cancelled invoices of patron and employee accounts effective, created or cancelled in the period, line by line.</summary>
    public class DetailedCancelledInvoices
    {
        public Report DetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated, bool pCancelled)
        {
            ClosedXML lExcelView = new ClosedXML("Detailed Cancelled Invoices");
            // The cancel date takes priority. Next comes the created date, but only when effective
            // is not also set. Otherwise the issue date is used, so setting both effective and
            // created gives the issue date.
            string lDate = pCancelled ? "I.CancelDate" : pCreated && !pEffective ? "I.DateCreated" : "I.IssueDate";
            InvoiceData.WriteDetailed(lExcelView, 1, InvoiceData.Lines(pStartDate, pEndDate, lDate, true, DetailedActiveInvoices.kAccounts), "TransactionID", true);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Detailed Cancelled Invoices", new List<string>()
            {
                "All cancelled invoices whose " + (lDate == "I.CancelDate" ? "cancelled" : lDate == "I.DateCreated" ? "created" : "effective") + " date falls in the period, for patron and employee accounts only."
            }, pStartDate, pEndDate);
        }
    }
}
