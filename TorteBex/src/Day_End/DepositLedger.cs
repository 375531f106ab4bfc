using SdlUtils;

namespace TorteBex.Day_End
{
    /// <summary>The deposit ledger of a day-end as the day-end screen shows it (payments held on stays still to begin), printed as DebtorsLedger prints a ledger.</summary>
    public class DepositLedger
    {
        public Report doDepositLedgerPrint(DayEndAnalysisClass.DepositLedgerPrintingData pDepositLedgerPrintingData)
        {
            // Shares the debtors ledger layout, so deposit lines also appear under the Debtor,
            // Folio and Balance headers.
            return DebtorsLedger.Print("Deposit Ledger", pDepositLedgerPrintingData.ReconID, pDepositLedgerPrintingData.itemData);
        }
    }
}
