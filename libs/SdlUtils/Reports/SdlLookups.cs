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
        public bool IsActive = true;

        /// <summary>Stores the business source (a new one gets its ID); false for one without a name or with another's name.</summary>
        public bool Save()
        {
            // ReferalID goes by reference, so saving a new source writes its ID back here. The
            // extra columns go as a ready SQL assignment list.
            return PosDb.SaveNamedRow("SdlReferals", "ReferalID", ref ReferalID, Name, "IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsActive));
        }
    }

    /// <summary>A kind of reservation (SdlReservationTypes).</summary>
    public partial class SdlReservationType
    {
        public int ReservationTypeID;
        public string Code = "";
        public string Name = "";
        public bool IsComplimentary;
        public bool IsActive = true;

        /// <summary>Stores the kind of reservation (a new one gets its ID); false for one without a name or with another's name.</summary>
        public bool Save()
        {
            // A null code is stored as an empty string. Each extra column is one "Column = value"
            // pair, and the pairs are joined by commas into a single assignment list.
            return PosDb.SaveNamedRow("SdlReservationTypes", "ReservationTypeID", ref ReservationTypeID, Name, "Code = " + SBase.Utils.SQLString(Code ?? "", false) +
                                      ", IsComplimentary = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsComplimentary) + ", IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsActive));
        }
    }

    /// <summary>A market category (SdlMarketCategories).</summary>
    public partial class SdlMarketCategory
    {
        public int MarketCategoryID;
        public string Name = "";
        public bool IsActive;
    }

    /// <summary>A country (SlCountries).</summary>
    public partial class SdlCountry
    {
        public int ID;
        public string Name = "";
    }

    public partial class SdlCache
    {
        #region Lookups

        /// <summary>The active business sources.</summary>
        public static List<SdlReferal> Referals
        {
            get
            {
                // Only active sources are read, so looking up an inactive source's ID here finds
                // nothing. IsActive is not read; it keeps its default of true, which matches the
                // filter.
                return getItem("Referals", () => rows("SELECT ReferalID, Name FROM SdlReferals WITH (NOLOCK) WHERE IsActive = 1 ORDER BY Name",
                    R => new SdlReferal() { ReferalID = SdlData.GetInt(R, "ReferalID"), Name = SdlData.GetString(R, "Name") }));
            }
        }

        /// <summary>The active kinds of reservation.</summary>
        public static List<SdlReservationType> ResTypes
        {
            get
            {
                // An empty code falls back to the name, so every kind shows a label. Saving one of
                // these cached items would therefore store the name as its code. The list is
                // ordered by ID, not by name.
                return getItem("ResTypes", () => rows("SELECT ReservationTypeID, Code, Name, IsComplimentary FROM SdlReservationTypes WITH (NOLOCK) WHERE IsActive = 1 ORDER BY ReservationTypeID",
                    R => new SdlReservationType()
                    {
                        ReservationTypeID = SdlData.GetInt(R, "ReservationTypeID"),
                        Code = SdlData.GetString(R, "Code").Length > 0 ? SdlData.GetString(R, "Code") : SdlData.GetString(R, "Name"),
                        Name = SdlData.GetString(R, "Name"),
                        IsComplimentary = SdlData.GetBool(R, "IsComplimentary")
                    }));
            }
        }

        /// <summary>The market categories, the inactive ones too.</summary>
        public static List<SdlMarketCategory> MarketCategories
        {
            get
            {
                // All rows are read, so a lookup by ID also finds retired categories. A caller
                // that offers only live choices must filter on IsActive itself.
                return getItem("MarketCategories", () => rows("SELECT MarketCategoryID, Name, IsActive FROM SdlMarketCategories WITH (NOLOCK) ORDER BY Name",
                    R => new SdlMarketCategory() { MarketCategoryID = SdlData.GetInt(R, "MarketCategoryID"), Name = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive") }));
            }
        }

        /// <summary>The countries.</summary>
        public static List<SdlCountry> Countries
        {
            get
            {
                // The table name is resolved through GetSharedTableName, while the key stays
                // "Countries" whatever database that names.
                return getItem("Countries", () => rows("SELECT CountryID, Name FROM " + GetSharedTableName("SlCountries") + " WITH (NOLOCK) ORDER BY Name",
                    R => new SdlCountry() { ID = SdlData.GetInt(R, "CountryID"), Name = SdlData.GetString(R, "Name") }));
            }
        }

        /// <summary>True where the product type is let by the hour (SdlProductTypes.Is24Hours).</summary>
        public static bool IsType24Hours(int pProductTypeID)
        {
            SdhProductType lType = GetProductType(pProductTypeID);
            // An unknown product type gives null and so reads as false, not as an error.
            return lType != null && lType.Is24Hours;
        }

        /// <summary>True where the product's type is let by the hour.</summary>
        public static bool Is24Hours(int pProductID)
        {
            // A product whose type ID does not resolve counts as not hourly.
            return IsType24Hours(GetProductTypeID(pProductID));
        }

        /// <summary>True where the product's type is a conference venue.</summary>
        public static bool IsConference(int pProductID)
        {
            SdhProductType lType = GetProductType(GetProductTypeID(pProductID));
            // Either the type's ProductTypeType or its IsConference flag is enough; an unknown
            // type gives false.
            return lType != null && (lType.ProductTypeType == ProductTypeTypes.Conference || lType.IsConference);
        }

        #endregion

        #region Front desk lookups

        /// <summary>The active titles of contacts (SdlTitles).</summary>
        public static SdlLookupList LuLookupTitles
        {
            get
            {
                // The titles live in the shared table and are held under their own key, apart from
                // the lists read through lookupElements.
                return getItem("LuLookupTitles", () => new SdlLookupList()
                {
                    list = rows("SELECT TitleID, Name FROM " + GetSharedTableName("SdlTitles") + " WITH (NOLOCK) WHERE IsActive = 1 ORDER BY Name",
                        R => new SdlLookupElement() { ID = SdlData.GetInt(R, "TitleID"), name = SdlData.GetString(R, "Name") })
                });
            }
        }

        /// <summary>The kinds of relationship between contacts (SlLookupElements of the list RelationshipTypes).</summary>
        public static SdlLookupList LuLookupRelationshipTypes
        {
            // Each of these lists is held under "LuLookup" plus its list name; for example,
            // "RelationshipTypes" gives "LuLookupRelationshipTypes".
            get { return lookupElements("RelationshipTypes"); }
        }

        /// <summary>The statuses of a contact (SlLookupElements of the list Statuses).</summary>
        public static SdlLookupList LuLookupStatus
        {
            get { return lookupElements("Statuses"); }
        }

        /// <summary>The ethnicities of a contact (SlLookupElements of the list Ethnicities).</summary>
        public static SdlLookupList LuLookupEthnicities
        {
            get { return lookupElements("Ethnicities"); }
        }

        /// <summary>The religions of a contact (SlLookupElements of the list Religions).</summary>
        public static SdlLookupList LuLookupReligions
        {
            get { return lookupElements("Religions"); }
        }

        /// <summary>The languages of a contact (SlLookupElements of the list Languages).</summary>
        public static SdlLookupList LuLookupLanguages
        {
            get { return lookupElements("Languages"); }
        }

        /// <summary>The kinds of bank account (SlLookupElements of the list BankAccountTypes).</summary>
        public static SdlLookupList LuLookupBankAccountTypes
        {
            get { return lookupElements("BankAccountTypes"); }
        }

        /// <summary>The choices of the venue's first free contact text.</summary>
        public static List<SdlContactText1> ContactText1s
        {
            get
            {
                // No IsActive filter applies; every choice is offered.
                return getItem("ContactText1s", () => rows("SELECT ContactText1ID, Name FROM SdlContactText1s WITH (NOLOCK) ORDER BY Name",
                    R => new SdlContactText1() { ContactText1ID = SdlData.GetInt(R, "ContactText1ID"), Name = SdlData.GetString(R, "Name") }));
            }
        }

        /// <summary>The choices of the venue's second free contact text.</summary>
        public static List<SdlContactText2> ContactText2s
        {
            get
            {
                return getItem("ContactText2s", () => rows("SELECT ContactText2ID, Name FROM SdlContactText2s WITH (NOLOCK) ORDER BY Name",
                    R => new SdlContactText2() { ContactText2ID = SdlData.GetInt(R, "ContactText2ID"), Name = SdlData.GetString(R, "Name") }));
            }
        }

        /// <summary>The choices of the venue's third free reservation text, the inactive ones too.</summary>
        public static List<SdlReservationTextThree> ReservationText3s
        {
            get
            {
                return getItem("ReservationText3s", () => rows("SELECT ReservationTextThreeID, Name, IsActive FROM SdlReservationText3s WITH (NOLOCK) ORDER BY Name",
                    R => new SdlReservationTextThree() { ReservationTextThreeID = SdlData.GetInt(R, "ReservationTextThreeID"), Name = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive") }));
            }
        }

        /// <summary>The reasons for a stay, the inactive ones too.</summary>
        public static List<SdlReservationReason> ReservationReasons
        {
            get
            {
                return getItem("ReservationReasons", () => rows("SELECT ReservationReasonID, Name, IsActive FROM SdlReservationReasons WITH (NOLOCK) ORDER BY Name",
                    R => new SdlReservationReason() { ReservationReasonID = SdlData.GetInt(R, "ReservationReasonID"), Name = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive") }));
            }
        }

        /// <summary>The reasons that stock was issued for so far (SdlIssuedStock.Reason), offered when stock is issued again.</summary>
        public static List<string> IssueReasons
        {
            get
            {
                // Null and blank reasons are left out, and DISTINCT lists each reason once,
                // whichever stock issues used it.
                return getItem("IssueReasons", () => rows("SELECT DISTINCT Reason FROM SdlIssuedStock WITH (NOLOCK) WHERE Reason IS NOT NULL AND Reason <> '' ORDER BY Reason",
                    R => SdlData.GetString(R, "Reason")));
            }
        }

        /// <summary>A list of the shared lookup elements (SlLookupElements) by name.</summary>
        private static SdlLookupList lookupElements(string pLookupName)
        {
            // The key is "LuLookup" plus the list name. A list named "Titles" would share the key
            // of LuLookupTitles and get that list instead, so no shared list may use that name.
            return getItem("LuLookup" + pLookupName, () => new SdlLookupList()
            {
                list = rows("SELECT ElementID, Name FROM " + GetSharedTableName("SlLookupElements") + " WITH (NOLOCK) WHERE LookupName = '" + pLookupName + "' ORDER BY Name",
                    R => new SdlLookupElement() { ID = SdlData.GetInt(R, "ElementID"), name = SdlData.GetString(R, "Name") })
            });
        }

        /// <summary>
        /// Maps every row of the result in table order. An empty result gives an empty list, never
        /// null.
        /// </summary>
        private static List<T> rows<T>(string pSQL, System.Func<DataRow, T> pMake)
        {
            // ToList fixes the rows when the list is built, so the list no longer depends on the
            // table it came from.
            return SdlData.GetTable(pSQL).Rows.Cast<DataRow>().Select(pMake).ToList();
        }

        #endregion
    }

    public partial class SdhProducts
    {
        #region Conference products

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
