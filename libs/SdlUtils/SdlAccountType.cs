/*
 * Reads the account types from the SdlAccountTypes table, without taking locks, into plain objects
 * sorted by name.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SdlUtils
{
    /// <summary>A kind of account (SdlAccountTypes): company, patron, supplier, agent, employee.</summary>
    public class SdlAccountType
    {
        /// <summary>
        /// These defaults hold only for an object made outside LoadAll, which sets all three fields
        /// from each row.
        /// </summary>
        public int AccountTypeID = -1;
        public string Name = "";
        public bool IsActive = true;

        /// <summary>The account types by name.</summary>
        public static List<SdlAccountType> LoadAll()
        {
            return SdlData.GetTable("SELECT AccountTypeID, Name, IsActive FROM SdlAccountTypes WITH (NOLOCK) ORDER BY Name").Rows.Cast<DataRow>()
                          .Select(R => new SdlAccountType() { AccountTypeID = SdlData.GetInt(R, "AccountTypeID"), Name = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive") }).ToList();
        }
    }
}
