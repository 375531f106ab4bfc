using System;
using SBase;

namespace SdlUtils
{
    /// <summary>A group of employees (SdlEmployeeGroups), such as housekeeping or the front desk.</summary>
    public class SdlEmployeeGroup
    {
        public int EmployeeGroupID = -1;
        public string Name = "";
        public string Description = "";
        public bool IsActive = true;

        /// <summary>Stores the group (a new one gets its ID); false for a group without a name, with another group's name, or one not stored.</summary>
        public bool Save()
        {
            string lName = (Name ?? "").Trim();
            if (lName.Length == 0 || Utils.CountRows("SdlEmployeeGroups", "WHERE LOWER(Name) = LOWER(" + Utils.SQLString(lName, false) + ") AND EmployeeGroupID <> " + EmployeeGroupID) > 0)
            {
                return false;
            }
            string lValues = Utils.SQLString(lName, false) + ", " + Utils.SQLString(Description ?? "", false) + ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsActive);
            if (EmployeeGroupID > 0)
            {
                return PosDb.Execute("UPDATE SdlEmployeeGroups SET Name = " + Utils.SQLString(lName, false) + ", Description = " + Utils.SQLString(Description ?? "", false) +
                                     ", IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsActive) + " WHERE EmployeeGroupID = " + EmployeeGroupID) > 0;
            }
            EmployeeGroupID = PosDb.InsertIdentity("INSERT INTO SdlEmployeeGroups (Name, Description, IsActive) VALUES (" + lValues + ")", D => { });
            return EmployeeGroupID > 0;
        }
    }
}
