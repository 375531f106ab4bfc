namespace SdlUtils
{
    /// <summary>Constants of the data.</summary>
    public partial class StructUtils
    {
        /// <summary>Kinds of account (SdAccounts.AccountTypeID), as Enums.AccountTypes numbers them.</summary>
        public enum eAccountType
        {
            /// <summary>
            /// These numbers must stay the same as those of Enums.AccountTypes.
            /// </summary>
            Debtor = 1,
            Patron = 2,
            Staff = 7
        }
    }
}
