using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The statuses of the rooms and products (SdlProducts.ProductStatusID).</summary>
    public class SdhProductStatuses
    {
        /// <summary>
        /// Done daily after the night audit: each product whose status was changed automatically (SdlProducts.Original_ProductStatusID
        /// holds the status it had) gets that status back.
        /// </summary>
        public static void DailyReset()
        {
            int lReset = PosDb.Execute("UPDATE SdlProducts SET ProductStatusID = Original_ProductStatusID, Original_ProductStatusID = NULL WHERE Original_ProductStatusID IS NOT NULL");
            if (lReset > 0)
            {
                SdlActivityLog.AddActivity("Daily reset: " + lReset + " product statuses set back", ActivityCategory.Housekeeping, -1, -1);
            }
        }
    }
}
