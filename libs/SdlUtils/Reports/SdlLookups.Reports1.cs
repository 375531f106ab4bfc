using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A business source (SdlReferals).</summary>
    public partial class SdlReferal
    {
        public int ReferalID;
        public string Name = "";
    }

    /// <summary>A kind of reservation (SdlReservationTypes).</summary>
    public partial class SdlReservationType
    {
        public int ReservationTypeID;
        public string Code = "";
        public bool IsComplimentary;
    }

    /// <summary>A market category (SdlMarketCategories).</summary>
    public partial class SdlMarketCategory
    {
        public int MarketCategoryID;
        public string Name = "";
    }

    /// <summary>A country (SlCountries).</summary>
    public partial class Country
    {
        public int ID;
        public string Name = "";
    }

    public partial class SdlCache
    {
        #region Reports I lookups

        /// <summary>The active business sources.</summary>
        public static List<SdlReferal> Referals
        {
            get
            {
                return getItem("Referals", () => rows("SELECT ReferalID, Name FROM SdlReferals WITH (NOLOCK) WHERE IsActive = 1 ORDER BY Name",
                    R => new SdlReferal() { ReferalID = SdlData.GetInt(R, "ReferalID"), Name = SdlData.GetString(R, "Name") }));
            }
        }

        /// <summary>The active kinds of reservation.</summary>
        public static List<SdlReservationType> ResTypes
        {
            get
            {
                return getItem("ResTypes", () => rows("SELECT ReservationTypeID, Code, Name, IsComplimentary FROM SdlReservationTypes WITH (NOLOCK) WHERE IsActive = 1 ORDER BY ReservationTypeID",
                    R => new SdlReservationType()
                    {
                        ReservationTypeID = SdlData.GetInt(R, "ReservationTypeID"),
                        Code = SdlData.GetString(R, "Code").Length > 0 ? SdlData.GetString(R, "Code") : SdlData.GetString(R, "Name"),
                        IsComplimentary = SdlData.GetBool(R, "IsComplimentary")
                    }));
            }
        }

        /// <summary>The active market categories.</summary>
        public static List<SdlMarketCategory> MarketCategories
        {
            get
            {
                return getItem("MarketCategories", () => rows("SELECT MarketCategoryID, Name FROM SdlMarketCategories WITH (NOLOCK) WHERE IsActive = 1 ORDER BY Name",
                    R => new SdlMarketCategory() { MarketCategoryID = SdlData.GetInt(R, "MarketCategoryID"), Name = SdlData.GetString(R, "Name") }));
            }
        }

        /// <summary>The countries.</summary>
        public static List<Country> Countries
        {
            get
            {
                return getItem("Countries", () => rows("SELECT CountryID, Name FROM " + GetSharedTableName("SlCountries") + " WITH (NOLOCK) ORDER BY Name",
                    R => new Country() { ID = SdlData.GetInt(R, "CountryID"), Name = SdlData.GetString(R, "Name") }));
            }
        }

        /// <summary>True where the product type is let by the hour (SdlProductTypes.Is24Hours).</summary>
        public static bool IsType24Hours(int pProductTypeID)
        {
            SdhProductType lType = GetProductType(pProductTypeID);
            return lType != null && lType.Is24Hours;
        }

        /// <summary>True where the product's type is let by the hour.</summary>
        public static bool Is24Hours(int pProductID)
        {
            return IsType24Hours(GetProductTypeID(pProductID));
        }

        /// <summary>True where the product's type is a conference venue.</summary>
        public static bool IsConference(int pProductID)
        {
            SdhProductType lType = GetProductType(GetProductTypeID(pProductID));
            return lType != null && (lType.ProductTypeType == ProductTypeTypes.Conference || lType.IsConference);
        }

        private static List<T> rows<T>(string pSQL, System.Func<DataRow, T> pMake)
        {
            return SdlData.GetTable(pSQL).Rows.Cast<DataRow>().Select(pMake).ToList();
        }

        #endregion
    }

    public partial class SdhProducts
    {
        #region Reports I

        /// <summary>True where the product's type is a conference venue.</summary>
        public static bool IsConference(int pProductID)
        {
            return SdlCache.IsConference(pProductID);
        }

        /// <summary>True where the product's type is a conference room (SdlProductTypes.IsConferenceRoom).</summary>
        public static bool IsConferenceRoom(int pProductID)
        {
            SdhProductType lType = SdlCache.GetProductType(SdlCache.GetProductTypeID(pProductID));
            return lType != null && lType.IsConferenceRoom;
        }

        #endregion
    }
}
