// Stand-in for the maker's banking and card-payment service (PMS2SHD) that tells the program whether a venue is activated for
// card payments taken on the internet (online) and by mail or telephone order (MOTO). It answers from its own table
// ShdBankingVenues of the program's database (created on first use): one row a venue, OnlineActive and MotoActive; a venue
// without a row is activated for neither. Activating a venue is the maker's work: put its row in that table.
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils.SHD
{
    public static class PMS2SHD
    {
        static bool mReady;
        static readonly object mLock = new object();

        /// <summary>True where the venue is activated for MOTO card payments (pMoto), else for online card payments.</summary>
        public static bool BankingActive(int pVenueID, bool pMoto)
        {
            ensureTable();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT " + (pMoto ? "MotoActive" : "OnlineActive") + " FROM ShdBankingVenues WHERE VenueID = " + pVenueID, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    return lReader.Read() && lDb.SQLGetBoolean(lReader, 0);
                }
            }
        }

        static void ensureTable()
        {
            lock (mLock)
            {
                if (mReady)
                {
                    return;
                }
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE LOWER(TABLE_NAME)='shdbankingvenues') BEGIN " +
                                      "CREATE TABLE ShdBankingVenues (VenueID int NOT NULL PRIMARY KEY, OnlineActive bit NOT NULL DEFAULT 0, MotoActive bit NOT NULL DEFAULT 0) END", null);
                    lDb.ExecuteNonQuery();
                }
                mReady = true;
            }
        }
    }
}
