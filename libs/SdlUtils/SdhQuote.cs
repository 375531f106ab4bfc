using System.Collections.Generic;
using System.Linq;

namespace SdlUtils
{
    /// <summary>A quote for a stay.</summary>
    public class SdhQuote
    {
        /// <summary>A room that a quote may offer.</summary>
        public class SdhQuoteAccommRoom
        {
            public int ProductID;
            public string Name = "";
            public int ProductTypeID;
            public string ProductTypeName = "";
            public int MaxPax;
        }

        /// <summary>
        /// The active rooms that are not hidden of the active room types that are not ghost rooms, let by the night (24 hours)
        /// where p24HourRooms, else by the hour; by type and name.
        /// </summary>
        public static List<SdhQuoteAccommRoom> GetQuoteAccommodationRooms(bool p24HourRooms)
        {
            return (from T in SdlCache.ProductTypes
                    where T.IsActive && T.IsAccommodation && !T.IsGhostRoom && T.Is24Hours == p24HourRooms
                    from P in SdlCache.Products
                    where P.ProductTypeID == T.ProductTypeID && P.IsActive && !P.IsHidden
                    orderby T.Name, P.Name
                    select new SdhQuoteAccommRoom() { ProductID = P.ProductID, Name = P.Name, ProductTypeID = T.ProductTypeID, ProductTypeName = T.Name, MaxPax = T.MaxPax }).ToList();
        }
    }
}
