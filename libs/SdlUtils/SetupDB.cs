using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// Installs a venue in its database: the venue row (SdVenue, under the venue's ID), a standard rate, and each room type as an
    /// accommodation category with its rooms, priced at the standard rate for a year.
    /// </summary>
    public partial class SetupDB
    {
        /// <summary>A room type to install: its name, how many rooms and guests a room, and the price of a night.</summary>
        public class RoomType
        {
            public string Name = "";
            public int NumberOfRooms;
            public int MaxPax;
            public decimal Price;
        }

        /// <summary>Installs the venue; false where it has no ID or name, or a room type has no name or rooms.</summary>
        public bool Install(int pVenueID, string pVenueName, List<RoomType> pRoomTypes)
        {
            List<RoomType> lTypes = pRoomTypes ?? new List<RoomType>();
            if (pVenueID <= 0 || String.IsNullOrEmpty(pVenueName) || lTypes.Any(T => String.IsNullOrEmpty(T.Name) || T.NumberOfRooms <= 0))
            {
                return false;
            }
            string lName = Utils.SQLString(pVenueName, false);
            if (PosDb.Execute("UPDATE SdVenue SET Name = " + lName + " WHERE VenueID = " + pVenueID) <= 0)
            {
                PosDb.Execute("SET IDENTITY_INSERT SdVenue ON; INSERT INTO SdVenue (VenueID, Name) VALUES (" + pVenueID + ", " + lName + "); SET IDENTITY_INSERT SdVenue OFF");
            }
            int lRateNameID = PosDb.Rows("SELECT RateNameID FROM SdlRateNames WITH (NOLOCK) WHERE Name = 'Standard Rate'", (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
            lRateNameID = PosDb.SaveRow("SdlRateNames", "RateNameID", lRateNameID, false, new Dictionary<string, object>() { { "Name", "Standard Rate" }, { "Description", "Standard Rate" }, { "IsActive", true } });
            foreach (RoomType lType in lTypes)
            {
                int lTypeID = PosDb.SaveRow("SdlProductTypes", "ProductTypeID", -1, true, new Dictionary<string, object>()
                {
                    { "Name", lType.Name }, { "Description", lType.Name }, { "IsActive", true }, { "IsAccommodation", true }, { "ProductTypeType", (int)ProductTypeTypes.Room },
                    { "MaxPax", lType.MaxPax }, { "VenueID", pVenueID }
                });
                for (int lRoom = 1; lRoom <= lType.NumberOfRooms; lRoom++)
                {
                    PosDb.SaveRow("SdlProducts", "ProductID", -1, true, new Dictionary<string, object>()
                    {
                        { "Name", lType.Name + " " + lRoom }, { "Description", lType.Name + " " + lRoom }, { "ProductTypeID", lTypeID }, { "IsActive", true }, { "VenueID", pVenueID }
                    });
                }
                new SdhMonthRates().AddNewProductRates(-1, lTypeID, lRateNameID, 12, lType.Price);
            }
            SdlActivityLog.AddActivity("Venue " + pVenueName + " installed with " + lTypes.Count + " room types", ActivityCategory.Admin, pVenueID, -1);
            return true;
        }
    }
}
