using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>Housekeeping: the state of each room (SdlProducts.ProductStatusID: clean, dirty, inspected, …) as the housekeepers set it.</summary>
    public partial class Housekeeping
    {
        /// <summary>A room on the housekeeping list.</summary>
        public class HousekeepingItem
        {
            public int ProductID = -1;
            public string Name = "";
            public int ProductStatusID = -1;
        }

        /// <summary>
        /// Sets a room's status, logged with the user (the night audit's daily reset leaves a status so set as it is); false
        /// where the product is not a room.
        /// </summary>
        public static bool UpdateProductStatus(HousekeepingItem pRoom, int pProductStatusID, int pUserID)
        {
            SdhProduct lRoom = SdlCache.GetProduct(pRoom.ProductID);
            if (lRoom == null || !SdlCache.IsAccommodation(lRoom.ProductID))
            {
                return false;
            }
            PosDb.Execute("UPDATE SdlProducts SET ProductStatusID=" + SBase.Utils.SQLSetIdStr(pProductStatusID) + ", Original_ProductStatusID=NULL WHERE ProductID=" + lRoom.ProductID);
            pRoom.ProductStatusID = pProductStatusID;
            SdlActivityLog.AddActivity("Room " + lRoom.Name + " status set to " + pProductStatusID, ActivityCategory.Housekeeping, lRoom.ProductID, pUserID);
            return true;
        }
    }
}
