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
            return PosDb.SaveNamedRow("SdlEmployeeGroups", "EmployeeGroupID", ref EmployeeGroupID, Name, "Description = " + Utils.SQLString(Description ?? "", false) +
                                      ", IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsActive));
        }
    }
}
