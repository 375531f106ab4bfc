using System;

namespace TorteBex.Patron_and_Employee_Accounts
{
    /// <summary>All payments received in the period (by bank date, else capture date) on patron and employee accounts.</summary>
    public class PaymentsReceived
    {
        /// <summary>
        /// Same shared routine as AccountDepositsReceived with the boolean set to false. Rows are
        /// placed by bank date, or by capture date when there is no bank date.
        /// </summary>
        public Report PaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // ISNULL(T.BankDate, T.DateCreated) is SQL text that needs the alias T, and it must
            // stay identical to the deposits report for the two to cover the same dates.
            return AccountDepositsApplied.payments(pStartDate, pEndDate, "Payments Received", "ISNULL(T.BankDate, T.DateCreated)", false,
                "All payments received on either patron or employee accounts during the period.");
        }
    }
}
