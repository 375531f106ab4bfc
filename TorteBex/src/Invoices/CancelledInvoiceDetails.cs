/*
 * Lists the cancelled invoices of the period, showing who cancelled each one and why. The pByDate
 * choice decides which date column selects the invoices and also the wording of the description.
 * InvoiceData.Lines reads the lines and InvoiceData.WriteInvoices writes them from row 1, using
 * the nine headings and the row selector given here.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Invoices
{
    /// <summary>The cancelled invoices of the period (by effective, creation or cancelling date) with who cancelled them and why.</summary>
    public class CancelledInvoiceDetails
    {
        public Report GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            ClosedXML lExcelView = new ClosedXML("Cancelled Invoice Details");
            // The selector must return the nine values in heading order, with the four dates read
            // through SdlData.GetDate.
            InvoiceData.WriteInvoices(lExcelView, 1, InvoiceData.Lines(pStartDate, pEndDate, InvoiceData.DateColumn(pByDate), true, ""),
                new[] { "Invoice No.", "Effective", "Created", "Cancelled", "Folio", "Guest", "Account", "Cancelled By", "Reason" },
                L => new object[] { L["InvoiceID"], SdlData.GetDate(L, "IssueDate"), SdlData.GetDate(L, "DateCreated"), SdlData.GetDate(L, "CancelDate"), L["ReservationID"], L["Guest"], L["Account"], L["CancelUser"], L["CancelReason"] }, 1);
            lExcelView.adjustToContents();
            // CreatedDate gives "creation" and Cancelled gives "cancellation". Any other pByDate
            // value is described as the effective date.
            return Converter.ConvertFromExcel(lExcelView, "Cancelled Invoice Details", new List<string>()
            {
                "All the cancelled invoices for the period, by the " + (pByDate == (int)InvoiceData.ByDate.CreatedDate ? "creation" : pByDate == (int)InvoiceData.ByDate.Cancelled ? "cancellation" : "effective") + " date.",
                "The report displays all detail contained on an invoice including the user that cancelled the invoice and the cancellation reason."
            }, pStartDate, pEndDate);
        }
    }
}
