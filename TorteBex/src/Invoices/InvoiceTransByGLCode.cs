/*
 * Summarises the active invoice lines of a period by GL code. For each of charges, expenses and
 * payments it writes a bold section title, a header, one row per GL code and item pair with summed
 * quantity and amount, and a bold section total. It then converts the sheet into a Report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Invoices
{
    /// <summary>The invoiced transactions of the period summed by the GL code their items are mapped to: sales, expenses (COS) and receipts.</summary>
    public class InvoiceTransByGLCode
    {
        public Report GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            ClosedXML lExcelView = new ClosedXML("Invoiced by GL Codes");
            List<DataRow> lLines = InvoiceData.Lines(pStartDate, pEndDate, InvoiceData.DateColumn(pByDate), false, "");
            int lRow = 1;
            // Each pair maps the value stored in the Kind column to the heading shown in the
            // sheet.
            foreach (string[] lKind in new[] { new[] { "Charges", "Sales" }, new[] { "Expenses", "Expenses (COS)" }, new[] { "Payments", "Receipts" } })
            {
                lExcelView.setCellValue(lRow, 1, lKind[1]);
                lExcelView.setRowFontBold(lRow);
                lRow = lExcelView.setColumnHeaders(lRow + 1, "GL Code", "Item", "Quantity", "Amount");
                List<DataRow> lOfKind = lLines.Where(L => SdlData.GetString(L, "Kind") == lKind[0]).ToList();
                // Grouping by GL code and item together keeps different items that share a code on
                // separate rows. Groups sort by code, then by item.
                foreach (var lCode in lOfKind.GroupBy(L => new { GL = SdlData.GetString(L, "GLAccount"), Item = SdlData.GetString(L, "Item") }).OrderBy(G => G.Key.GL).ThenBy(G => G.Key.Item))
                {
                    // Lines whose item has no GL mapping carry an empty code and are shown as
                    // (none).
                    lRow = lExcelView.setRowValues(lRow, lCode.Key.GL == "" ? "(none)" : lCode.Key.GL, lCode.Key.Item, lCode.Sum(L => SdlData.GetInt(L, "Quantity")), lCode.Sum(L => SdlData.GetDecimal(L, "Amount")));
                }
                lExcelView.setRowValues(lRow, "Total " + lKind[1], "", "", InvoiceData.Sum(lOfKind, lKind[0]));
                lExcelView.setRowFontBold(lRow);
                // Skipping one row leaves a blank line between sections.
                lRow += 2;
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Invoiced Transactions by GL Codes", new List<string>()
            {
                "All invoiced transactions for the period, summarised as the GL code mapping specifies, with totals for sales (charges), expenses (COS) and receipts (payments)."
            }, pStartDate, pEndDate);
        }
    }
}
