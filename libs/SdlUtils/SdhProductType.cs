using System;
using System.Collections.Generic;
using System.Data;

namespace SdlUtils
{
    /// <summary>A product type (category; a room type where ProductTypeType is a room type): one row of SdlProductTypes.</summary>
    public partial class SdhProductType
    {
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProductTypeType { get; set; }
        public int MaxPax { get; set; }
        public bool IsActive { get; set; }
        public bool Is24Hours { get; set; }
        public bool IsGhostRoom { get; set; }
        public bool IsConference { get; set; }
        public bool IsConferenceRoom { get; set; }
        public bool IsMiniBar { get; set; }

        public static SdhProductType FromRow(DataRow pRow)
        {
            return new SdhProductType()
            {
                ProductTypeID = SdlData.GetInt(pRow, "ProductTypeID"),
                Name = SdlData.GetString(pRow, "Name"),
                Description = SdlData.GetString(pRow, "Description"),
                ProductTypeType = SdlData.GetInt(pRow, "ProductTypeType"),
                MaxPax = SdlData.GetInt(pRow, "MaxPax"),
                IsActive = SdlData.GetBool(pRow, "IsActive"),
                Is24Hours = SdlData.GetBool(pRow, "Is24Hours"),
                IsGhostRoom = SdlData.GetBool(pRow, "IsGhostRoom"),
                IsConference = SdlData.GetBool(pRow, "IsConference"),
                IsConferenceRoom = SdlData.GetBool(pRow, "IsConferenceRoom"),
                IsMiniBar = SdlData.GetBool(pRow, "IsMiniBar")
            };
        }

        /// <summary>Every product type, by name.</summary>
        public static List<SdhProductType> LoadAll()
        {
            List<SdhProductType> lTypes = new List<SdhProductType>();
            foreach (DataRow lRow in SdlData.GetTable("SELECT * FROM SdlProductTypes WITH (NOLOCK) ORDER BY Name").Rows)
            {
                lTypes.Add(FromRow(lRow));
            }
            return lTypes;
        }
    }
}
