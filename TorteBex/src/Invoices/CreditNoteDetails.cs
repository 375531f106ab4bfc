/*
 * Builds the credit-note report. It reads the cancelled invoices whose cancelling date falls in
 * the period and writes one row per invoice with its amounts negated. It then converts the sheet
 * into a Report.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Invoices
{
    /// <summary>The credit notes of the period: each invoice cancelled in it credits the invoice's amounts on its cancelling date.</summary>
    public class CreditNoteDetails
    {
        public Report GetCreditNotesDetailsReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("Credit Notes");
            // Passing true selects only cancelled invoices, and sign -1 turns each invoice's
            // charges, expenses, payments and total into credits. The first line of each invoice
            // supplies the descriptive columns.
            InvoiceData.WriteInvoices(lExcelView, 1, InvoiceData.Lines(pStartDate, pEndDate, "I.CancelDate", true, ""),
                new[] { "Credit Note Date", "Invoice No.", "Invoice Date", "Folio", "Guest", "Account", "By", "Reason" },
                L => new object[] { SdlData.GetDate(L, "CancelDate"), L["InvoiceID"], SdlData.GetDate(L, "IssueDate"), L["ReservationID"], L["Guest"], L["Account"], L["CancelUser"], L["CancelReason"] }, -1);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Credit Notes", new List<string>() { "All credit notes for the period: the invoices cancelled in it, credited on the date of cancelling." }, pStartDate, pEndDate);
        }
    }
}
