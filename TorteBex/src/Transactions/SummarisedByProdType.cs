using System;

namespace TorteBex.Transactions
{
    /// <summary>The departmental values of a period summarised by category (product type), as SummarisedByProduct gives them.</summary>
    public class SummarisedByProdType
    {
        public Report GetSummarisedByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pMainCategory)
        {
            // By category, not per day, with inactive products always included.
            return SummarisedByProduct.Departmental("Summarised by Categories", pStartDate, pEndDate, true, pMainCategory, false, true);
        }
    }
}
