using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SdlUtils
{
    /// <summary>A kind of contact (SdlContactTypes, shared where the venue shares its contacts): guest, booker, supplier's contact …</summary>
    public class SdlContactType
    {
        public int ContactTypeID = -1;
        public string Name = "";
        public bool IsActive = true;

        /// <summary>The contact types by name.</summary>
        public static List<SdlContactType> LoadAll()
        {
            return SdlData.GetTable("SELECT ContactTypeID, Name, IsActive FROM " + SdlCache.GetSharedTableName("SdlContactTypes") + " WITH (NOLOCK) ORDER BY Name").Rows.Cast<DataRow>()
                          .Select(R => new SdlContactType() { ContactTypeID = SdlData.GetInt(R, "ContactTypeID"), Name = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive") }).ToList();
        }
    }
}
