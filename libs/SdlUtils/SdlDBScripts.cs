using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Xml;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// Runs the scripts of UpdateDB.xml that SsScripts holds and this database has not run yet (SsScriptsRun keeps
    /// which ran), and refreshes the views after schema changes.
    /// </summary>
    public class SdlDBScripts
    {
        List<DBScriptInfo> mScripts = new List<DBScriptInfo>();

        /// <summary>
        /// A new database has no SsScripts table to save the scripts in: script 1 of the file creates it (and SsScriptsRun).
        /// </summary>
        public static void CreateScriptsTable(string pXmlPath)
        {
            if (Utils.CountRows("INFORMATION_SCHEMA.TABLES", "WHERE LOWER(TABLE_NAME)='ssscripts'") > 0 || !File.Exists(pXmlPath))
            {
                return;
            }
            XmlDocument lDocument = new XmlDocument();
            lDocument.Load(pXmlPath);
            XmlNode lScript = lDocument.SelectSingleNode("//script[@id='1']/sql_script");
            execute(lScript.InnerText);
            execute("INSERT INTO SsScriptsRun (ScriptID, VenueID, RunDate) VALUES (1, 0, GETDATE())");
        }

        /// <summary>Loads the scripts that have not run here, in order; returns how many.</summary>
        public int LoadScripts()
        {
            mScripts.Clear();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT S.ScriptID, S.Name, S.ReplicationOnly, S.Script FROM SsScripts S WITH (NOLOCK) " +
                                  "WHERE S.ReplicationOnly=" + DatabaseHandler.SQLBoolean(false) + " " +
                                  "AND NOT EXISTS (SELECT * FROM SsScriptsRun R WITH (NOLOCK) WHERE R.ScriptID=S.ScriptID) ORDER BY S.ScriptID", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        mScripts.Add(new DBScriptInfo()
                        {
                            mScriptID = lDb.SQLGetId(lReader, 0),
                            mName = lDb.SQLGetString(lReader, 1),
                            mReplicationOnly = lDb.SQLGetBoolean(lReader, 2),
                            mScript = lDb.SQLGetString(lReader, 3)
                        });
                    }
                }
            }
            return mScripts.Count;
        }

        /// <summary>Runs the loaded scripts in order, recording each for the venue; stops at the first that fails.</summary>
        public bool ExecuteScripts(int pVenueID)
        {
            foreach (DBScriptInfo lScript in mScripts)
            {
                try
                {
                    execute(lScript.mScript);
                    execute("INSERT INTO SsScriptsRun (ScriptID, VenueID, RunDate) VALUES (" + lScript.mScriptID + ", " + pVenueID + ", GETDATE())");
                    Utils.WriteLog("Script " + lScript.mScriptID + " (" + lScript.mName + ") applied", Utils.LogType.SYSTEM);
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("Script " + lScript.mScriptID + " (" + lScript.mName + ") failed", Utils.LogType.EXCEPTION);
                    Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                    return false;
                }
            }
            return true;
        }

        /// <summary>Refreshes the metadata of every view, so that views see the columns that scripts changed.</summary>
        public void DoMetaUpdate()
        {
            List<string> lViews = new List<string>();
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_SCHEMA=SCHEMA_NAME()", null);
                    using (DbDataReader lReader = lDb.ExecuteReader())
                    {
                        while (lReader.Read())
                        {
                            lViews.Add(lDb.SQLGetString(lReader, 0));
                        }
                    }
                }
                foreach (string lView in lViews)
                {
                    execute("EXEC sp_refreshview '" + lView.Replace("'", "''") + "'");
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
            }
        }

        static void execute(string pSQL)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                lDb.SetCommandTimeout(0);
                lDb.ExecuteNonQuery();
            }
        }
    }
}
