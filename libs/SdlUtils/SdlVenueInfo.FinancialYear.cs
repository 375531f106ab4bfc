using System;
using System.Data;

namespace SdlUtils
{
    public partial class SdlVenueInfo
    {
        /// <summary>The last month (1-12) of the venue's financial year (SdVenue.YearEnd); December where it is not set.</summary>
        public int YearEnd
        {
            get
            {
                DataTable lTable = SdlData.GetTable("SELECT * FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + VenueID);
                int lMonth = lTable.Rows.Count == 0 ? 0 : SdlData.GetInt(lTable.Rows[0], "YearEnd");
                // No venue row gives 0, and any month outside 1-12 (0, 13 or a negative one) falls
                // back to 12, December.
                return lMonth >= 1 && lMonth <= 12 ? lMonth : 12;
            }
        }
    }
}
