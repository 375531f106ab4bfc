using System;
using System.Data;
using System.Linq;

namespace SdlUtils
{
    /// <summary>The name of a POS table (tab).</summary>
    public static partial class SdhPosTab
    {
        public static string GetName(int pPosTabID)
        {
            DataTable lTable = SdlData.GetTable("SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID = " + pPosTabID);
            return lTable.Rows.Count == 0 ? "" : SdlData.GetString(lTable.Rows[0], "Name");
        }
    }

    /// <summary>Users' names.</summary>
    public static partial class SdlUsers
    {
        /// <summary>First name and surname of a user; "" for an unknown user.</summary>
        public static string getUserFirstLastName(int pUserID)
        {
            DataTable lTable = SdlData.GetTable("SELECT Firstname, Lastname FROM " + SdlCache.GetSharedTableName("SdUsers") + " WITH (NOLOCK) WHERE UserID = " + pUserID);
            return lTable.Rows.Count == 0 ? "" : (SdlData.GetString(lTable.Rows[0], "Firstname") + " " + SdlData.GetString(lTable.Rows[0], "Lastname")).Trim();
        }
    }

    public static partial class EnumHandler
    {
        /// <summary>The kinds of account (SdAccounts.AccountTypeID).</summary>
        public enum SdlAccountTypes
        {
            COMPANY = 1,
            PATRON_ACCOUNT = 2,
            SUPPLIER = 3,
            AGENT = 4,
            EMPLOYEE_ACCOUNT = 7
        }
    }
}
