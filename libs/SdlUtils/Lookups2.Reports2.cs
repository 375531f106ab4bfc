using System;
using System.Data;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Names and descriptions of levies (SdlLevies).</summary>
    public static partial class SdhLevies
    {
        public static string GetLevyDescription(int pLevyID)
        {
            DataTable lTable = SdlData.GetTable("SELECT Description FROM SdlLevies WITH (NOLOCK) WHERE LevyID = " + pLevyID);
            return lTable.Rows.Count == 0 ? "" : SdlData.GetString(lTable.Rows[0], "Description");
        }
    }

    /// <summary>Names and descriptions of payment types (the cache's SdlPaymentTypes).</summary>
    public static partial class SdlPaymentTypes
    {
        public static string GetPaymentTypeName(int pPaymentTypeID)
        {
            return SdlCache.GetPaymentTypeName(pPaymentTypeID);
        }

        public static string GetPaymentTypeDescription(int pPaymentTypeID)
        {
            return SdlCache.GetPaymentTypeDescription(pPaymentTypeID);
        }
    }

    public partial class SdlCache
    {
        /// <summary>The name of a levy; "" for an unknown levy.</summary>
        public static string GetLevyName(int pLevyID)
        {
            LevyInfo lLevy = Levies.FirstOrDefault(L => L.mLevyID == pLevyID);
            return lLevy.mLevyID == pLevyID ? lLevy.mName : "";
        }
    }
}
