using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The lists that the set-up screens and the report filters choose from.</summary>
    public partial class TableSetup
    {
        /// <summary>The active room types (accommodation product types) that are let by the night and are no conference rooms; ghost rooms only where pInclGhostRoom.</summary>
        public static List<TypeStruct> LoadRoomTypesExclHourlyConf(bool pInclGhostRoom)
        {
            return SdlCache.ProductTypes.Where(T => T.IsActive && T.IsAccommodation && !T.Is24Hours && !T.IsConference && !T.IsConferenceRoom && T.ProductTypeType != ProductTypeTypes.Conference
                                                    && (pInclGhostRoom || !T.IsGhostRoom))
                                        .OrderBy(T => T.Name).Select(T => new TypeStruct() { TypeID = T.ProductTypeID, Name = T.Name }).ToList();
        }

        /// <summary>
        /// The categories of a kind (accommodation or not, or all), active ones by name, each named with its description
        /// where pIncludeDesc; conference ones left out where pExcludeAllConf.
        /// </summary>
        public static List<TypeStruct> LoadDataTableRoomTypes(typeType pType, bool pIncludeDesc, bool pExcludeAllConf)
        {
            return SdlCache.ProductTypes.Where(T => T.IsActive && (pType == typeType.All || T.IsAccommodation == (pType == typeType.Accommodation)) &&
                                                    !(pExcludeAllConf && (T.IsConference || T.IsConferenceRoom || T.ProductTypeType == ProductTypeTypes.Conference)))
                                        .OrderBy(T => T.Name)
                                        .Select(T => new TypeStruct() { TypeID = T.ProductTypeID, Name = pIncludeDesc && T.Description.Length > 0 ? T.Name + " - " + T.Description : T.Name }).ToList();
        }

        #region Lookup tables

        /// <summary>Where a lookup table keeps its rows: its key, name, active flag (none for the shared country lists) and the column naming its parent.</summary>
        class LookupTable
        {
            public string Table, Key, Name, Active = "IsActive", Parent;
            public bool Shared;
        }

        static readonly Dictionary<TableType, LookupTable> mTables = new Dictionary<TableType, LookupTable>()
        {
            { TableType.Titles, new LookupTable() { Table = "SdlTitles", Key = "TitleID", Name = "Name", Shared = true } },
            { TableType.MarketCategories, new LookupTable() { Table = "SdlMarketCategories", Key = "MarketCategoryID", Name = "Name" } },
            { TableType.BusinessSources, new LookupTable() { Table = "SdlReferals", Key = "ReferalID", Name = "Name" } },
            { TableType.ReservationTypes, new LookupTable() { Table = "SdlReservationTypes", Key = "ReservationTypeID", Name = "Name" } },
            { TableType.ReservationReasons, new LookupTable() { Table = "SdlReservationReasons", Key = "ReservationReasonID", Name = "Name" } },
            { TableType.DiscountReasons, new LookupTable() { Table = "SdlDiscountReasons", Key = "DiscountReasonID", Name = "DiscountReason" } },
            { TableType.PayoutReasons, new LookupTable() { Table = "SdlPayoutReasons", Key = "PayoutReasonID", Name = "Reason" } },
            { TableType.VoidReasons, new LookupTable() { Table = "SdlPOSVoidReasons", Key = "POSVoidReasonID", Name = "POSVoidReason" } },
            { TableType.ContactTypes, new LookupTable() { Table = "SdlContactTypes", Key = "ContactTypeID", Name = "Name", Shared = true } },
            { TableType.Countries, new LookupTable() { Table = "SlCountries", Key = "CountryID", Name = "Name", Active = null, Shared = true } },
            { TableType.Provinces, new LookupTable() { Table = "SlProvinces", Key = "ProvinceID", Name = "Name", Active = null, Parent = "CountryID", Shared = true } },
            { TableType.Rooms, new LookupTable() { Table = "SdlProducts", Key = "ProductID", Name = "Name", Parent = "ProductTypeID" } }
        };

        static string tableName(LookupTable pTable)
        {
            return pTable.Shared ? SdlCache.GetSharedTableName(pTable.Table) : pTable.Table;
        }

        /// <summary>
        /// The rows of a lookup table by name: the active ones only where pIsActive, and where the table has a parent those of
        /// the parent chosen (a room type's rooms, pRoomTypeID; a country's provinces, pSelectedOptionID).
        /// </summary>
        public static List<Structs.TableSetup> DoDataTablesSetup(TableType pTableType, int pSelectedOptionID, bool pIsActive, int pColumns, string pFirstNameText, string pLastNameText, int pRoomTypeID)
        {
            LookupTable lTable = mTables[pTableType];
            string lWhere = "1 = 1" + (pIsActive && lTable.Active != null ? " AND " + lTable.Active + " = 1" : "") +
                            (lTable.Parent != null ? " AND " + lTable.Parent + " = " + (pTableType == TableType.Rooms ? pRoomTypeID : pSelectedOptionID) : "");
            return SdlData.GetTable("SELECT " + lTable.Key + " AS ID, " + lTable.Name + " AS Name" + (lTable.Active != null ? ", " + lTable.Active + " AS IsActive" : "") + " FROM " + tableName(lTable) +
                                    " WITH (NOLOCK) WHERE " + lWhere + " ORDER BY " + lTable.Name).Rows.Cast<DataRow>()
                          .Select(R => new Structs.TableSetup() { ID = SdlData.GetInt(R, "ID"), Name = SdlData.GetString(R, "Name"), IsActive = lTable.Active == null || SdlData.GetBool(R, "IsActive") }).ToList();
        }

        /// <summary>
        /// Saves an entry of a lookup table: pValueStr names the row pItemID, or a new active row (of the parent pSelectedOptionID
        /// where the table has one) where pItemID is 0 or less. Refused without a name, or with the name of another row. ID holds the row's key.
        /// </summary>
        public static ResponseStruct SaveDataTableEntry(TableType pTableType, int pSelectedOptionID, int pItemID, string pValueStr)
        {
            LookupTable lTable = mTables[pTableType];
            string lName = (pValueStr ?? "").Trim();
            string lParent = lTable.Parent != null ? " AND " + lTable.Parent + " = " + pSelectedOptionID : "";
            if (lName.Length == 0 || Utils.CountRows(tableName(lTable), "WHERE " + lTable.Name + " = " + Utils.SQLString(lName, false) + lParent + " AND " + lTable.Key + " <> " + pItemID) > 0)
            {
                return new ResponseStruct() { ID = pItemID, Result = false, CaptionText = "Table setup", MessageText = lName.Length == 0 ? "The entry needs a name." : lName + " is there already." };
            }
            if (pItemID > 0)
            {
                PosDb.Execute("UPDATE " + tableName(lTable) + " SET " + lTable.Name + " = " + Utils.SQLString(lName, false) + " WHERE " + lTable.Key + " = " + pItemID);
            }
            else
            {
                pItemID = PosDb.Rows("SELECT ISNULL(MAX(" + lTable.Key + "), 0) + 1 FROM " + tableName(lTable), (D, R) => D.SQLGetId(R, 0))[0];
                PosDb.Execute("INSERT INTO " + tableName(lTable) + " (" + lTable.Key + ", " + lTable.Name + (lTable.Active != null ? ", " + lTable.Active : "") + (lTable.Parent != null ? ", " + lTable.Parent : "") +
                              ") VALUES (" + pItemID + ", " + Utils.SQLString(lName, false) + (lTable.Active != null ? ", 1" : "") + (lTable.Parent != null ? ", " + pSelectedOptionID : "") + ")");
            }
            return new ResponseStruct() { ID = pItemID, Result = true, CaptionText = "Table setup", MessageText = lName + " saved" };
        }

        /// <summary>Makes a row of a lookup table active or not (pIsActive); a row of a table without an active flag is deleted. Refused for a row there is not.</summary>
        public static ResponseStruct DoDataTablesDelete(TableType pTableType, int pSelectedOptionID, int pRowItemID, bool pIsActive)
        {
            LookupTable lTable = mTables[pTableType];
            bool lDone = PosDb.Execute((lTable.Active != null ? "UPDATE " + tableName(lTable) + " SET " + lTable.Active + " = " + DatabaseHandler.SQLBoolean(pIsActive) : "DELETE FROM " + tableName(lTable)) +
                                       " WHERE " + lTable.Key + " = " + pRowItemID) > 0;
            return new ResponseStruct() { ID = pRowItemID, Result = lDone, CaptionText = "Table setup", MessageText = lDone ? "" : "There is no such entry." };
        }

        #endregion
    }
}
