using System;
using System.Data;
using System.Linq;
using SdlUtils;

namespace TorteBex.POS_And_Stock
{
    public class HighestProfitItems
    {
        /// <summary>The pProducts products (all where 0 or less) with the highest gross profit in the period: (amount excl. tax) less (average cost price x quantity sold).</summary>
        public Report HighestProfitItemsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pProducts)
        {
            // Profit per row is Amount less Tax less Cost. A row with 115, 15 and 60 (profit 40)
            // ranks above one with profit 30.
            IOrderedEnumerable<DataRow> lSales = TopTwentyProducts.Sales(pStartDate, pEndDate, pByCreated, 0)
                .OrderByDescending(R => SdlData.GetDecimal(R, "Amount") - SdlData.GetDecimal(R, "Tax") - SdlData.GetDecimal(R, "Cost"));
            // A count of zero or less keeps every ranked row.
            return TopTwentyProducts.Ranked("Highest Profit Items", "This report displays a list of the highest profit generating products within a user specified period; ordered by the products with the highest profit first.",
                                            pStartDate, pEndDate, pByCreated, (pProducts > 0 ? lSales.Take(pProducts) : lSales).ToList());
        }
    }
}
