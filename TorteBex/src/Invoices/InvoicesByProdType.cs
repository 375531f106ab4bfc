/*
 * Builds the daily invoice report shared by the product-type and product variants. Active invoice
 * lines are read by issue or creation date and grouped per calendar day. Each day gets its charges
 * summed by the chosen column, followed by bold totals of sales, expenses and payments, with a
 * blank row between days.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Invoices
{
    /// <summary>The invoiced transactions of each day of the period: the charges per product type, and the day's sales, expenses and payments.</summary>
    public class InvoicesByProdType
    {
        public Report GetInvoicesByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            return daily(pStartDate, pEndDate, pByEffective, "ProductType", "Daily Invoices (by Product Type)");
        }

        /// <summary>The daily report with the charges summed by pGroupBy (ProductType or Item).</summary>
        internal static Report daily(DateTime pStartDate, DateTime pEndDate, bool pByEffective, string pGroupBy, string pTitle)
        {
            ClosedXML lExcelView = new ClosedXML(pTitle);
            // lDate names a column of the returned lines as well as the invoice column. The same
            // name therefore drives both the SQL date filter and the day grouping.
            string lDate = pByEffective ? "IssueDate" : "DateCreated";
            List<DataRow> lLines = InvoiceData.Lines(pStartDate, pEndDate, "I." + lDate, false, "");
            int lRow = lExcelView.setColumnHeaders(1, "Date", pGroupBy == "Item" ? "Product" : "Product Type", "Quantity", "Amount");
            // Days appear in the order their first lines arrive, which follows the query's invoice
            // and transaction order rather than date order.
            foreach (var lDay in lLines.GroupBy(L => SdlData.GetDate(L, lDate).Date))
            {
                // Lines with an empty value in the grouping column form one group with an empty
                // name.
                foreach (var lGroup in lDay.Where(L => SdlData.GetString(L, "Kind") == "Charges").GroupBy(L => SdlData.GetString(L, pGroupBy)).OrderBy(G => G.Key))
                {
                    lRow = lExcelView.setRowValues(lRow, lDay.Key, lGroup.Key, lGroup.Sum(L => SdlData.GetInt(L, "Quantity")), lGroup.Sum(L => SdlData.GetDecimal(L, "Amount")));
                }
                foreach (string lKind in new[] { "Charges", "Expenses", "Payments" })
                {
                    lExcelView.setRowValues(lRow, lDay.Key, "Total " + (lKind == "Charges" ? "Sales" : lKind), "", InvoiceData.Sum(lDay, lKind));
                    lExcelView.setRowFontBold(lRow++);
                }
                // The extra increment leaves a blank row before the next day.
                lRow++;
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, new List<string>()
            {
                "All invoiced transactions for the period by the invoice's " + (pByEffective ? "effective" : "creation") + " date.",
                "A total for all sales (charges), expenses and payments of each day is produced."
            }, pStartDate, pEndDate);
        }
    }
}
