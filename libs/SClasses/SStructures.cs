namespace SClasses
{
    /// <summary>The shared constants of the data.</summary>
    public partial class SStructures
    {
        /// <summary>Kinds of account (SdAccounts.AccountTypeID).</summary>
        public enum AccountT
        {
            Debtor = 1,
            Patron = 2,
            Staff = 7
        }

        /// <summary>Expense types the program books itself (SdlExpenseTypes.ExpenseTypeID).</summary>
        public enum ExpenseT
        {
            /// <summary>A credit left on an account when a guest's overpayment is kept for later.</summary>
            RetainedCredit = 30
        }
    }
}
