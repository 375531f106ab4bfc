using System;

namespace TorteBex.Invoices
{
    /// <summary>The invoiced transactions of each day of the period: the charges per product, and the day's sales, expenses and payments.</summary>
    public class InvoicesByProd
    {
        /// <summary>
        /// The same daily report, with charges grouped by item name instead of product type.
        /// </summary>
        public Report InvoicesByProdReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            return InvoicesByProdType.daily(pStartDate, pEndDate, pByEffective, "Item", "Daily Invoices (by Product)");
        }
    }
}
