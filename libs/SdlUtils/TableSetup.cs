using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The lists that the set-up screens and the report filters choose from.</summary>
    public partial class TableSetup
    {
        /// <summary>The active room types (accommodation product types) that are let by the night and are no conference rooms; ghost rooms only where pInclGhostRoom.</summary>
        public static List<TypeStruct> LoadRoomTypesExclHourlyConf(bool pInclGhostRoom)
        {
            return SdlCache.ProductTypes.Where(T => T.IsActive && T.IsAccommodation && !T.Is24Hours && !T.IsConference && !T.IsConferenceRoom && T.ProductTypeType != ProductTypeTypes.Conference
                                                    && (pInclGhostRoom || !T.IsGhostRoom))
                                        .OrderBy(T => T.Name).Select(T => new TypeStruct() { TypeID = T.ProductTypeID, Name = T.Name }).ToList();
        }
    }
}
