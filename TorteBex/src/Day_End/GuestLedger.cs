using SdlUtils;

namespace TorteBex.Day_End
{
    /// <summary>The guest ledger of a day-end as the day-end screen shows it (guests in house or to arrive, and the accounts billed on their stays), printed as DebtorsLedger prints a ledger.</summary>
    public class GuestLedger
    {
        /// <summary>
        /// Prints under the title Guest Ledger, with the day-end number and items exactly as the
        /// screen supplied them.
        /// </summary>
        public Report doGuestLedgerPrint(DayEndAnalysisClass.GuestLedgerPrintingData pGuestLedgerPrintingData)
        {
            return DebtorsLedger.Print("Guest Ledger", pGuestLedgerPrintingData.ReconID, pGuestLedgerPrintingData.itemData);
        }
    }
}
