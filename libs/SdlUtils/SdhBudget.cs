namespace SdlUtils
{
    /// <summary>The budgeted revenue of a revenue centre for a month (SdBudgets).</summary>
    public partial class SdhBudget
    {
        public int BudgetID = -1;
        public int POSRevenueID = -1;
        public int BudgetYear;
        public int BudgetMonth;
        public decimal Amount;
    }
}
