using System;
using System.Data;
using System.Linq;
using SdlUtils;

namespace TorteBex.POS_And_Stock
{
    public class BottomMovers
    {
        /// <summary>The pProducts products (all where 0 or less) of a category (all where 0 or less) sold least in the period; those not sold are left out.</summary>
        public Report BottomMoversReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pProducts, int pCategoryID)
        {
            // The sort is ascending by quantity, so Take keeps the least sold. A pProducts of 0 or
            // below keeps every row.
            IOrderedEnumerable<DataRow> lSales = TopTwentyProducts.Sales(pStartDate, pEndDate, pByCreated, pCategoryID).OrderBy(R => SdlData.GetDecimal(R, "Quantity"));
            return TopTwentyProducts.Ranked("Bottom Movers", "This report displays a list of the least sold products within a specific period, ordered by the least sold products first.",
                                            pStartDate, pEndDate, pByCreated, (pProducts > 0 ? lSales.Take(pProducts) : lSales).ToList());
        }
    }
}
