using System.Data;

namespace SdlUtils
{
    public partial class SdhProduct
    {
        /// <summary>The venue that sells the product (SdlProducts.VenueID); the database's own venue where none is named.</summary>
        public int VenueID
        {
            get
            {
                DataTable lTable = SdlData.GetTable("SELECT VenueID FROM SdlProducts WITH (NOLOCK) WHERE ProductID = " + ProductID);
                int lVenueID = lTable.Rows.Count == 0 ? 0 : SdlData.GetInt(lTable.Rows[0], "VenueID");
                // A product with no row, or with a VenueID of 0 or below, is taken to belong to
                // the active venue.
                return lVenueID > 0 ? lVenueID : SdlCache.ActiveVenue.VenueID;
            }
        }
    }
}
