using System;

namespace TorteBex.Cashup
{
    /// <summary>A cash-up with each of its transactions, as CashupSummary writes a cash-up.</summary>
    public class CashupDetailed
    {
        public Report GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            // The lines are passed unmerged, and the history includes pCashUpID itself.
            return CashupSummary.Write("Cash-up Detailed", pCashUpID, SdlUtils.Cashup.LoadCashupTransactions(pUserID, pCashUpID, pExcludeChecked, true, false),
                                       SdlUtils.Cashup.LoadHistoryCashups(true, pCashUpID, pUserID, DateTime.MinValue, DateTime.MinValue), -1);
        }
    }
}
