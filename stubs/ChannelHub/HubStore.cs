// Stand-in for the storage of the channel hub (the maker's CRS server behind SdlCache.PMS2WEB): what is uploaded to the hub
// is kept in the hub's own table HubRecords of the program's database, created on first use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace ChannelHub
{
    /// <summary>A record the hub holds: what kind it is, whose it is (venue, channel, channel property), its key and contents.</summary>
    public class HubRecord<T>
    {
        public int VenueID;
        public int ChannelID;
        public int PropertyID;
        public int KeyID;
        public T Value;
    }

    /// <summary>The hub's records (HubRecords): one row a record, its contents binary-serialised as the hub's contracts travel.</summary>
    public static class HubStore
    {
        static bool mReady;
        static readonly object mLock = new object();

        static void ensureTable()
        {
            lock (mLock)
            {
                if (mReady)
                {
                    return;
                }
                execute("IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE LOWER(TABLE_NAME)='hubrecords') BEGIN " +
                        "CREATE TABLE HubRecords (RecordID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Kind nvarchar(100) NOT NULL, VenueID int NOT NULL, " +
                        "ChannelID int NOT NULL, PropertyID int NOT NULL, KeyID int NOT NULL, Data varbinary(max) NULL) END", null);
                mReady = true;
            }
        }

        /// <summary>The records of a kind; a filter of -1 (or less) takes all.</summary>
        public static List<HubRecord<T>> Rows<T>(string pKind, int pVenueID = -1, int pChannelID = -1, int pPropertyID = -1, int pKeyID = -1)
        {
            ensureTable();
            List<HubRecord<T>> lRows = new List<HubRecord<T>>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT VenueID, ChannelID, PropertyID, KeyID, Data FROM HubRecords WHERE " + where(pKind, pVenueID, pChannelID, pPropertyID, pKeyID) + " ORDER BY RecordID", null);
                lDb.AddParameter("@Kind", DbType.String, pKind, ParameterDirection.Input);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lRows.Add(new HubRecord<T>()
                        {
                            VenueID = lDb.SQLGetId(lReader, 0),
                            ChannelID = lDb.SQLGetId(lReader, 1),
                            PropertyID = lDb.SQLGetId(lReader, 2),
                            KeyID = lDb.SQLGetId(lReader, 3),
                            Value = lReader.IsDBNull(4) ? default(T) : (T)Deserialize((byte[])lReader.GetValue(4))
                        });
                    }
                }
            }
            return lRows;
        }

        public static List<T> Values<T>(string pKind, int pVenueID = -1, int pChannelID = -1, int pPropertyID = -1, int pKeyID = -1)
        {
            return Rows<T>(pKind, pVenueID, pChannelID, pPropertyID, pKeyID).ConvertAll(R => R.Value);
        }

        /// <summary>Keeps a record: it replaces the record of the same kind, venue and key (and channel and property where pSameOwner).</summary>
        public static void Save(string pKind, int pVenueID, int pChannelID, int pPropertyID, int pKeyID, object pValue, bool pSameOwner = false)
        {
            ensureTable();
            Delete(pKind, pVenueID, pSameOwner ? pChannelID : -1, pSameOwner ? pPropertyID : -1, pKeyID);
            execute("INSERT INTO HubRecords (Kind, VenueID, ChannelID, PropertyID, KeyID, Data) VALUES (@Kind, " + pVenueID + ", " + pChannelID + ", " + pPropertyID + ", " + pKeyID + ", @Data)",
                    pKind, Serialize(pValue));
        }

        /// <summary>Deletes the records of a kind that the filters pick (-1 takes all); returns how many.</summary>
        public static int Delete(string pKind, int pVenueID = -1, int pChannelID = -1, int pPropertyID = -1, int pKeyID = -1)
        {
            ensureTable();
            return execute("DELETE FROM HubRecords WHERE " + where(pKind, pVenueID, pChannelID, pPropertyID, pKeyID), pKind);
        }

        /// <summary>A new key for a record of the kind (one more than the highest held).</summary>
        public static int NextKey(string pKind)
        {
            ensureTable();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT ISNULL(MAX(KeyID), 0) FROM HubRecords WHERE Kind=@Kind", null);
                lDb.AddParameter("@Kind", DbType.String, pKind, ParameterDirection.Input);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    lReader.Read();
                    return lDb.SQLGetId(lReader, 0) + 1;
                }
            }
        }

        public static byte[] Serialize(object pValue)
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(lStream, pValue);
                return lStream.ToArray();
            }
        }

        public static object Deserialize(byte[] pData, SerializationBinder pBinder = null)
        {
            using (MemoryStream lStream = new MemoryStream(pData))
            {
                return new BinaryFormatter() { Binder = pBinder }.Deserialize(lStream);
            }
        }

        static string where(string pKind, int pVenueID, int pChannelID, int pPropertyID, int pKeyID)
        {
            return "Kind=@Kind" + (pVenueID >= 0 ? " AND VenueID=" + pVenueID : "") + (pChannelID >= 0 ? " AND ChannelID=" + pChannelID : "") +
                   (pPropertyID >= 0 ? " AND PropertyID=" + pPropertyID : "") + (pKeyID >= 0 ? " AND KeyID=" + pKeyID : "");
        }

        static int execute(string pSQL, string pKind, byte[] pData = null)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                if (pKind != null)
                {
                    lDb.AddParameter("@Kind", DbType.String, pKind, ParameterDirection.Input);
                }
                if (pData != null)
                {
                    lDb.AddParameter("@Data", DbType.Binary, pData, ParameterDirection.Input);
                }
                return lDb.ExecuteNonQuery();
            }
        }
    }
}
