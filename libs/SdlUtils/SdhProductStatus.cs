using System.Collections.Generic;

namespace SdlUtils
{
    /// <summary>A status that a product (a room) may be given, such as clean, dirty or out of order (SdlProductStatuses).</summary>
    public class SdhProductStatus
    {
        public int ProductStatusID = -1;
        public string Description = "";
        public int Colour;
        public bool IsActive = true;

        /// <summary>Saves the status (a new one gets its ID).</summary>
        public bool Save()
        {
            ProductStatusID = PosDb.SaveRow("SdlProductStatuses", "ProductStatusID", ProductStatusID, true, new Dictionary<string, object>()
            {
                { "Description", Description ?? "" }, { "Colour", Colour }, { "IsActive", IsActive }
            });
            return ProductStatusID > 0;
        }

        /// <summary>True where the status may be made inactive: no active product (room) has it.</summary>
        public static bool MayDeactivate(int pProductStatusID)
        {
            return SBase.Utils.CountRows("SdlProducts", "WHERE IsActive = 1 AND ProductStatusID = " + pProductStatusID) == 0;
        }
    }
}
