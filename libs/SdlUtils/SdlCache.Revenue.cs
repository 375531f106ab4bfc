using System.Collections.Generic;

namespace SdlUtils
{
    #region Revenue (daily revenue against budget)

    /// <summary>The programs of the suite as the licence (SdVenue.LicensedApps) names them: the front office and the restaurant work station (point of sale).</summary>
    public enum AppExecutable
    {
        Front = 1,
        RestaurantWorkStation = 2
    }

    /// <summary>
    /// The revenue centres (SdlPOSRevenueCentres.POSRevenueID) that the reports single out: accommodation, and
    /// conference. Their budgets (SdBudgets) are the accommodation and conference budgets of the procedure DailyRevenue.
    /// </summary>
    public enum POSRevType
    {
        Accommodation = 1,
        Conference = 2
    }

    /// <summary>One entry of a lookup list: its ID and name.</summary>
    public partial class SdlLookupElement
    {
        public int ID;
        public string name = "";
    }

    /// <summary>A lookup list (ID and name), read once per cache.</summary>
    public partial class SdlLookupList
    {
        public List<SdlLookupElement> list = new List<SdlLookupElement>();
    }

    public partial class Devices
    {
        public static bool MayExecuteApp(AppExecutable pApp)
        {
            return MayExecuteApp((int)pApp);
        }
    }

    public partial class SdlCache
    {
        /// <summary>The revenue centres (SdlPOSRevenueCentres) by ID.</summary>
        public static SdlLookupList LuLookupPOSRevenueIDs
        {
            get
            {
                return getItem("LuLookupPOSRevenueIDs", () => new SdlLookupList()
                {
                    list = rows("SELECT POSRevenueID, Name FROM SdlPOSRevenueCentres WITH (NOLOCK) ORDER BY POSRevenueID",
                        R => new SdlLookupElement() { ID = SdlData.GetInt(R, "POSRevenueID"), name = SdlData.GetString(R, "Name") })
                });
            }
        }
    }

    #endregion
}
