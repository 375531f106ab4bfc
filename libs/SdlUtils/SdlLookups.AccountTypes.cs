/*
 * Gives the numeric account kinds stored in SdAccounts.AccountTypeID as an enum nested in
 * EnumHandler.
 */
using System;
using System.Data;
using System.Linq;

namespace SdlUtils
{
    public static partial class EnumHandler
    {
        /// <summary>The kinds of account (SdAccounts.AccountTypeID).</summary>
        public enum SdlAccountTypes
        {
            COMPANY = 1,
            PATRON_ACCOUNT = 2,
            SUPPLIER = 3,
            AGENT = 4,
            /// <summary>
            /// Values 5 and 6 have no member, so a cast from such a stored ID matches no name.
            /// </summary>
            EMPLOYEE_ACCOUNT = 7
        }
    }
}
