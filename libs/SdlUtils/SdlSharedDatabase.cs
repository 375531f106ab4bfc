using System.Data.Common;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The register of the venues' databases (SdSharedDatabases) kept in the database that venues share (SdVenue.SharedDatabase;
    /// the venue's own where it shares none): each venue's database, the last of its scripts run and when it was synced.
    /// </summary>
    public class SdlSharedDatabase
    {
        /// <summary>Writes this venue's database into the register; false where the database has no venue yet.</summary>
        public static bool SyncDatabaseInfo()
        {
            SdlVenueInfo lVenue = SdlCache.ActiveVenue;
            if (lVenue.VenueID <= 0)
            {
                return false;
            }
            string lDatabase;
            using (DbConnection lConnection = SBase.Database.ConnectionFactory.Open())
            {
                lDatabase = lConnection.Database;
            }
            int lScriptID = PosDb.Rows("SELECT MAX(ScriptID) FROM SsScriptsRun WITH (NOLOCK)", (D, R) => R.IsDBNull(0) ? 0 : D.SQLGetId(R, 0))[0];
            string lTable = SdlCache.GetSharedTableName("SdSharedDatabases");
            PosDb.Execute("DELETE FROM " + lTable + " WHERE VenueID = " + lVenue.VenueID);
            PosDb.Execute("INSERT INTO " + lTable + " (VenueID, VenueName, DatabaseName, LastScriptID, DateSynced) VALUES (" + lVenue.VenueID + ", " + Utils.SQLString(lVenue.Name, false) + ", " +
                          Utils.SQLString(lDatabase, false) + ", " + lScriptID + ", GETDATE())");
            return true;
        }
    }
}
