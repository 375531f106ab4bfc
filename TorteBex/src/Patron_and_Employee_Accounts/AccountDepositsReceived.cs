using System;

namespace TorteBex.Patron_and_Employee_Accounts
{
    /// <summary>The deposits received in the period (by bank date, else capture date) on patron and employee accounts.</summary>
    public class AccountDepositsReceived
    {
        /// <summary>
        /// Builds the report through the payments routine shared with PaymentsReceived. The two
        /// callers differ only in title, in the boolean (true here, false there) and in the note
        /// text.
        /// </summary>
        public Report AccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // The date expression is SQL inserted as-is and must use the alias T. ISNULL uses
            // BankDate when it is set and falls back to DateCreated, so a deposit with no bank
            // date is placed by its capture date.
            return AccountDepositsApplied.payments(pStartDate, pEndDate, "Deposit Received", "ISNULL(T.BankDate, T.DateCreated)", true,
                "All deposits received during the period that apply to patron or employee accounts.");
        }
    }
}
