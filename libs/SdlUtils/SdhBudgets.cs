using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The budgets of the revenue centres (SdBudgets), one a centre a month.</summary>
    public partial class SdhBudgets
    {
        /// <summary>
        /// Saves budgets: each replaces the budget of its centre and month (a stored one keeps its BudgetID). False, with
        /// nothing saved, where one has no revenue centre or month.
        /// </summary>
        public static bool SaveAll(List<SdhBudget> pBudgets, int pActiveUserID)
        {
            List<SdhBudget> lBudgets = pBudgets ?? new List<SdhBudget>();
            if (lBudgets.Any(B => B.POSRevenueID <= 0 || B.BudgetMonth < 1 || B.BudgetMonth > 12 || B.BudgetYear < 1))
            {
                return false;
            }
            foreach (SdhBudget lBudget in lBudgets)
            {
                string lWhere = " WHERE POSRevenueID=" + lBudget.POSRevenueID + " AND BudgetYear=" + lBudget.BudgetYear + " AND BudgetMonth=" + lBudget.BudgetMonth;
                string lAmount = lBudget.Amount.ToString(CultureInfo.InvariantCulture);
                if (PosDb.Execute("UPDATE SdBudgets SET Amount=" + lAmount + lWhere) <= 0)
                {
                    PosDb.Execute("INSERT INTO SdBudgets (POSRevenueID, BudgetYear, BudgetMonth, Amount) VALUES (" + lBudget.POSRevenueID + ", " + lBudget.BudgetYear + ", " + lBudget.BudgetMonth + ", " + lAmount + ")");
                }
                lBudget.BudgetID = PosDb.Rows("SELECT BudgetID FROM SdBudgets" + lWhere, (D, R) => D.SQLGetId(R, 0)).First();
            }
            SdlActivityLog.AddActivity(lBudgets.Count + " budgets saved", ActivityCategory.Admin, -1, pActiveUserID);
            return true;
        }
    }
}
