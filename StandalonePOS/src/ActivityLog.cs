/*
 * Writes POS activity entries to the shared activity log and puts the tab's name in front of the
 * message when a tab is given. The name is read from SdPosTabs with a direct query.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils;
using System.Data.Common;

namespace StandalonePOS
{
    public class ActivityLog
    {
        /// <summary>
        /// A null or empty message is dropped without logging. For a tab named T5 and the message
        /// "Paid", the text stored is "Table : T5 Paid".
        /// </summary>
        public static void AddPosActivity(string pLog, int pPosTabID, int pUserID)
        {
            if (string.IsNullOrEmpty(pLog))
            {
                return;
            }

            string logActivity = "";

            if (pPosTabID > 0)
            {
                logActivity += getPosTabName(pPosTabID);
            }

            logActivity += pLog;

            SdlUtils.SdlActivityLog.AddActivity(logActivity, SdlUtils.Enums.ActivityCategory.POS, pPosTabID, pUserID);
        }

        /// <summary>
        /// Returns "Table : " plus the name and a trailing space, so the message can follow
        /// directly. Returns an empty string when no row matches.
        /// </summary>
        private static string getPosTabName(int pPosTabID)
        {
            string lReturn = "";

            string sql = "SELECT Name FROM SdPosTabs WHERE PosTabID = " + pPosTabID.ToString();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler(""))
            {
                lDb.CreateCommand(sql);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        lReturn += "Table : ";
                        lReturn += lDb.SQLGetString(lReader, 0) + " ";
                    }
                }
            }

            return lReturn;
        }
    }
}
