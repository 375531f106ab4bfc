using System;
using System.Collections.Generic;
using System.Linq;

namespace TorteBex.Cashup
{
    /// <summary>A consolidated cash-up: the items of all the cash-ups joined in it added together, and the cash control of each, as CashupSummary writes a cash-up.</summary>
    public class CashupConsolidated
    {
        public Report GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            // Transactions of every joined cash-up are merged by Kind and Description. Quantity
            // and amount are summed; for example, "Coffee" lines with 2 and 3 become one line with
            // 5.
            List<SdlUtils.Cashup.TransactionModel> lLines = SdlUtils.Cashup.GetConsolidatedCashUpIDs(pCashUpID)
                .SelectMany(C => SdlUtils.Cashup.LoadCashupTransactions(pUserID, C, pExcludeChecked, false, true))
                .GroupBy(L => L.Kind + "|" + L.Description)
                .Select(G => new SdlUtils.Cashup.TransactionModel() { Kind = G.First().Kind, Description = G.First().Description, Quantity = G.Sum(L => L.Quantity), Amount = G.Sum(L => L.Amount) }).ToList();
            // The history leaves out the consolidated cash-up itself, so only the joined cash-ups
            // get a cash control.
            return CashupSummary.Write("Cash-up Consolidated", pCashUpID, lLines,
                                       SdlUtils.Cashup.LoadHistoryCashups(true, pCashUpID, pUserID, DateTime.MinValue, DateTime.MinValue).Where(C => C.CashUpID != pCashUpID).ToList(), -1);
        }
    }
}
