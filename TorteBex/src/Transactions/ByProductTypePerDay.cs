using System;

namespace TorteBex.Transactions
{
    /// <summary>The departmental values of a period per day by category (product type), as SummarisedByProduct gives them.</summary>
    public class ByProductTypePerDay
    {
        public Report GetPerDayProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
        {
            // By category and per day; inactive products are included only where pIncludeInActive.
            return SummarisedByProduct.Departmental("Per Day by Categories", pStartDate, pEndDate, true, pMainCategory, true, pIncludeInActive);
        }
    }
}
