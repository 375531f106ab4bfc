using System;

namespace TorteBex.Revenue
{
    /// <summary>The revenue of a day by category (product type), levy, expense and payment type, beside the same day last month and last year (as RevenueByProduct compares them).</summary>
    public class ByProductType
    {
        /// <summary>
        /// pStartDate is the day reported; RevenueByProduct.Compare works out the comparison days.
        /// </summary>
        public Report ByProductTypeReport(DateTime pStartDate)
        {
            return RevenueByProduct.Compare("Revenue by Categories", pStartDate, true);
        }
    }
}
