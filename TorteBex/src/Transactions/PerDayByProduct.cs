using System;

namespace TorteBex.Transactions
{
    /// <summary>The departmental values of a period per day by product, as SummarisedByProduct gives them.</summary>
    public class PerDayByProduct
    {
        public Report PerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
        {
            // By product and per day; inactive products are included only where pIncInActive.
            return SummarisedByProduct.Departmental("Per Day by Product", pStartDate, pEndDate, false, false, true, pIncInActive);
        }
    }
}
