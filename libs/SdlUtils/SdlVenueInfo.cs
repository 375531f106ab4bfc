using System;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils
{
    /// <summary>The venue (property) that the database belongs to: one row of SdVenue.</summary>
    public partial class SdlVenueInfo
    {
        public int VenueID;
        public string Name;

        /// <summary>The venue row of this database, or an empty venue where there is none yet.</summary>
        public static SdlVenueInfo LoadActiveVenue()
        {
            SdlVenueInfo lVenue = new SdlVenueInfo() { Name = "" };
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT TOP 1 VenueID, Name FROM SdVenue WITH (NOLOCK) ORDER BY VenueID", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        lVenue.VenueID = lDb.SQLGetId(lReader, 0);
                        lVenue.Name = lDb.SQLGetString(lReader, 1);
                    }
                }
            }
            return lVenue;
        }

        /// <summary>Keeps the text the eGuest app shows the venue's guests (SdVenue.EGuestText); false where there is no such venue.</summary>
        public static bool SaveEGuestTextSemper(int pVenueID, string pText)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("UPDATE SdVenue SET EGuestText = @EGuestText WHERE VenueID = " + pVenueID, null);
                lDb.AddParameter("@EGuestText", System.Data.DbType.String, pText ?? "", System.Data.ParameterDirection.Input);
                return lDb.ExecuteNonQuery() > 0;
            }
        }
    }
}
