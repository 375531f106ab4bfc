/*
 * Summarises the active invoice lines of a period by department. It reads them by effective or
 * creation date, optionally narrowed to guest or account invoices, and writes one row per charge
 * group with summed quantity and amount. It then adds bold totals for charges, expenses and
 * payments and converts the sheet into a Report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Invoices
{
    /// <summary>The invoiced transactions of the period summed by product type (department), with totals of charges, expenses and payments.</summary>
    public class DepartmentalInvoices
    {
        /// <summary>pEntity: 0 all invoices, 1 those of guests, 2 those of accounts; pEffective: 0 by effective date, else by creation date.</summary>
        public Report GetDepartmentalIncomeForAllReport(DateTime pStartDate, DateTime pEndDate, int pEntity, int pEffective)
        {
            ClosedXML lExcelView = new ClosedXML("Departmental Income");
            // pEntity 1 keeps invoices without an account and 2 those with one; any other value
            // adds no filter. pEffective 0 selects by issue date and any other value by creation
            // date.
            List<DataRow> lLines = InvoiceData.Lines(pStartDate, pEndDate, pEffective == 0 ? "I.IssueDate" : "I.DateCreated", false,
                pEntity == 1 ? " AND I.AccountID IS NULL" : pEntity == 2 ? " AND I.AccountID IS NOT NULL" : "");
            int lRow = lExcelView.setColumnHeaders(1, "Department", "Quantity", "Amount");
            // Only charges are grouped. A line with an empty product type is grouped under its
            // item name instead, so charges with no product type appear under their own name.
            foreach (var lType in lLines.Where(L => SdlData.GetString(L, "Kind") == "Charges").GroupBy(L => SdlData.GetString(L, "ProductType") != "" ? SdlData.GetString(L, "ProductType") : SdlData.GetString(L, "Item")).OrderBy(G => G.Key))
            {
                lRow = lExcelView.setRowValues(lRow, lType.Key, lType.Sum(L => SdlData.GetInt(L, "Quantity")), lType.Sum(L => SdlData.GetDecimal(L, "Amount")));
            }
            foreach (string lKind in new[] { "Charges", "Expenses", "Payments" })
            {
                // The return of setRowValues is not used here. The row advances through lRow++ in
                // the bold call, so each total row is bolded before moving on.
                lExcelView.setRowValues(lRow, "Total " + lKind, lLines.Where(L => SdlData.GetString(L, "Kind") == lKind).Sum(L => SdlData.GetInt(L, "Quantity")), InvoiceData.Sum(lLines, lKind));
                lExcelView.setRowFontBold(lRow++);
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Departmental Income for All", new List<string>()
            {
                "All invoiced transactions for the period by product type, with totals for charges (sales), expenses (COS) and payments; the quantity is the units sold or recorded."
            }, pStartDate, pEndDate);
        }
    }
}
