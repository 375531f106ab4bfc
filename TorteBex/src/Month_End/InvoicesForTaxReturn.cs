/*
 * Lists the invoices of a period for a tax return. It takes invoice lines from InvoiceData.Lines,
 * drops payment lines, and writes one row per invoice with its amount excluding tax, tax and
 * total, then a grand total row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.Invoices;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>The invoices effective (or created) in the period in order of number, with their amount excluding tax, tax and total.</summary>
    public class InvoicesForTaxReturn
    {
        public Report GenerateInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            ClosedXML lExcelView = new ClosedXML("Invoices for Tax Return");
            // The period is matched on IssueDate unless only pCreated is set. When both flags or
            // neither are set, the effective date is used.
            List<DataRow> lLines = InvoiceData.Lines(pStartDate, pEndDate, pEffective || !pCreated ? "I.IssueDate" : "I.DateCreated", false, "").Where(L => SdlData.GetString(L, "Kind") != "Payments").ToList();
            int lRow = lExcelView.setColumnHeaders(1, "Invoice No.", "Effective", "Created", "Guest", "Account", "Excl. Tax", "Tax", "Total");
            // Each invoice's header fields come from the first of its lines.
            foreach (var lInvoice in lLines.GroupBy(L => SdlData.GetInt(L, "InvoiceID")))
            {
                DataRow lFirst = lInvoice.First();
                // Line amounts include tax, so the excluding-tax figure is total minus tax. For
                // example, 230 with tax 30 gives 200.
                decimal lTotal = lInvoice.Sum(L => SdlData.GetDecimal(L, "Amount"));
                decimal lTax = lInvoice.Sum(L => SdlData.GetDecimal(L, "Tax"));
                lRow = lExcelView.setRowValues(lRow, lInvoice.Key, SdlData.GetDate(lFirst, "IssueDate"), SdlData.GetDate(lFirst, "DateCreated"), lFirst["Guest"], lFirst["Account"], lTotal - lTax, lTax, lTotal);
            }
            // The grand totals are taken over every line, so they equal the sum of the invoice
            // rows.
            decimal lAllTax = lLines.Sum(L => SdlData.GetDecimal(L, "Tax"));
            decimal lAll = lLines.Sum(L => SdlData.GetDecimal(L, "Amount"));
            lExcelView.setRowValues(lRow, "Total", "", "", "", "", lAll - lAllTax, lAllTax, lAll);
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Invoices for Tax Return", new List<string>()
            {
                "All the invoices whose " + (pEffective || !pCreated ? "effective" : "created") + " date falls in the period, in order of invoice number, with their amounts and tax."
            }, pStartDate, pEndDate);
        }
    }
}
