/*
 * Lists the active invoices of a period, chosen by effective or creation date through DateColumn.
 * It writes one row per invoice with its reservation, guest and account details and its charges,
 * expenses, payments and total at sign 1, then converts the sheet into a Report.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Invoices
{
    /// <summary>The invoices of the period (by effective or creation date) with their reservation, guest, account and amounts.</summary>
    public class InvoiceDetails
    {
        public Report GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            ClosedXML lExcelView = new ClosedXML("Invoice Details");
            // Nights is the whole days between the departure and arrival dates with times dropped,
            // e.g. arriving on the 3rd and departing on the 6th gives 3. An invoice whose arrival
            // is not a date gets an empty cell.
            InvoiceData.WriteInvoices(lExcelView, 1, InvoiceData.Lines(pStartDate, pEndDate, InvoiceData.DateColumn(pByDate), false, ""),
                new[] { "Invoice No.", "Effective", "Created", "User", "Folio", "Arrival", "Departure", "Nights", "Guest", "Account" },
                L => new object[] { L["InvoiceID"], SdlData.GetDate(L, "IssueDate"), SdlData.GetDate(L, "DateCreated"), L["UserName"], L["ReservationID"], L["DateArrival"], L["DateDepart"],
                    L["DateArrival"] is DateTime ? (object)(SdlData.GetDate(L, "DateDepart").Date - SdlData.GetDate(L, "DateArrival").Date).Days : "", L["Guest"], L["Account"] }, 1);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Invoice Details", new List<string>()
            {
                "All invoices per reservation within the period, by the invoice's " + (pByDate == (int)InvoiceData.ByDate.CreatedDate ? "creation" : "effective") + " date."
            }, pStartDate, pEndDate);
        }
    }
}
