/*
 * Brings the SsScripts table up to date from UpdateDB.xml in the application folder, then has the
 * script loader run the stored scripts for a venue. UpdateDBScripts first migrates an older column
 * layout of SsScripts and empties the table unless a row with ScriptID 0 exists. readXml then
 * walks the XML and hands each complete script to saveToDB, which inserts it only when its ID is
 * not yet stored. Only when at least one script was handed over does paintScripts load and execute
 * the scripts. The result is kept in the static mResponse, which UpdateDBScripts resets on each
 * call and paintScripts writes into, so the two must run in that order.
 */
using System;
using System.IO;
using System.Xml;
using System.Data.SqlTypes;
using SBase;
using SBase.Database;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;


namespace WEBHOST
{
    public class DBScripts
    {
        // Fields...
        static Response mResponse;
        /// <summary>
        /// Outcome of UpdateDBScripts; both flags start as false, which is also what a caller gets
        /// when UpdateDB.xml is missing.
        /// </summary>
        public struct Response
        {
            public bool Success;
            /// <summary>
            /// Set true when LoadScripts reported a positive count and ExecuteScripts succeeded,
            /// set false when nothing was loaded, and left as it was when execution failed.
            /// </summary>
            public bool Restart;
        }

        /// <summary>
        /// pVenueID is only passed on to ExecuteScripts. Exceptions from the column migration are
        /// logged and ignored, but the later steps have no handler here, so an exception rethrown
        /// by saveToDB leaves this method.
        /// </summary>
        public static Response UpdateDBScripts(int pVenueID)
        {
            mResponse = new Response();
            SdlUtils.SdlDBScripts.CreateScriptsTable(AppDomain.CurrentDomain.BaseDirectory + "UpdateDB.xml");
            
            // remove columns that were removed in later versions
            try
            {
                using (IDatabase database = DatabaseHandler.GetDatabaseHandler())
                {
                    // Runs only on a table without ReplicationOnly: the old StopOnError column is
                    // renamed to it, and the default constraints are dropped before their columns,
                    // since SQL Server refuses to drop a column that a default is still bound to.
                    string cmd =
                    @"IF COL_LENGTH('SsScripts','ReplicationOnly') IS NULL BEGIN   
                    EXEC SP_RENAME 'SsScripts.StopOnError', 'ReplicationOnly', 'COLUMN';
                    ALTER TABLE SsScripts DROP DF_SsScripts_RunMetaUpdate;
                    ALTER TABLE SsScripts DROP DF_SsScripts_TransactionIdent;
                    ALTER TABLE SsScripts DROP COLUMN RunMetaUpdate;
                    ALTER TABLE SsScripts DROP COLUMN ProgramVersion;
                    ALTER TABLE SsScripts DROP COLUMN TransactionIdent;
                    END";

                    database.CreateCommand(cmd, null);
                    database.SetCommandTimeout(0);     // wait indefinetly
                    database.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
            }
            // should not be any - unnecessary amount of time if it is running in a loop
            if (Utils.CountRows("SsScripts", @"WHERE ScriptID=0") <= 0)
            {
                // With no row of ScriptID 0 the whole table is emptied, so every script in the XML
                // is inserted afresh below; when such a row exists, stored scripts are kept and
                // only new IDs are added.
                using (IDatabase database = DatabaseHandler.GetDatabaseHandler())
                {
                    string cmd = "DELETE FROM SsScripts";
                    database.CreateCommand(cmd, null);
                    database.SetCommandTimeout(0);     // wait indefinetly
                    database.ExecuteNonQuery();
                }
            }
            string xmlFilePath = AppDomain.CurrentDomain.BaseDirectory + "UpdateDB.xml";
            if (File.Exists(xmlFilePath) == false)
            {
                Utils.WriteLog("Error executing scripts", Utils.LogType.EXCEPTION);
                return mResponse;
            }
            // Success means at least one sql_script element reached saveToDB, not that a row was
            // actually inserted.
            mResponse.Success = readXml(xmlFilePath);
            if (mResponse.Success == true)
                paintScripts(pVenueID);
            return mResponse;
        }

        /*******************************************************************************
	    METHOD		: readXml
	    PURPOSE		: Will parse the updateDB.xml and extract the scripts
                    ,  The scripts are in the form
                        <script id="1">
                        <script_name>ServerSentScripts</script_name>
                        <replication_only>false</replication_only>
                        <sql_script>
                        CREATE TABLE [dbo].[SsScripts](
	                        [ScriptID] [int] NOT NULL,
	                        [Name] [nchar](45) NOT NULL,
	                        [ReplicationOnly] [bit] NOT NULL,
	                        [Script] [ntext] NOT NULL
                        ) ON [PRIMARY]
                        </sql_script>
                        </script>
        */
        static bool readXml(string pPath)
        {
            int qty = 0;
            // Any node carrying attributes starts a new script and takes its ID from the id
            // attribute. The name, flag and SQL then fill in as their elements arrive, and the
            // sql_script element saves the script, so script_name and replication_only must come
            // before it.
            XmlReader xmlReader = XmlReader.Create(pPath);
            SdlUtils.Structs.DBScriptInfo scriptInfo; 
			scriptInfo = new SdlUtils.Structs.DBScriptInfo();				
            while (xmlReader.Read())
            {
                if (xmlReader.HasAttributes == true)
                {
					scriptInfo = new SdlUtils.Structs.DBScriptInfo();					
                    scriptInfo.mScriptID = Convert.ToInt32(xmlReader.GetAttribute("id"));
                }
                if (xmlReader.NodeType != XmlNodeType.Element)
                    continue;
                switch (xmlReader.Name)
                {

                    case "script_name":
                        scriptInfo.mName = xmlReader.ReadString();
                        continue;
                    case "replication_only":
                        scriptInfo.mReplicationOnly = Convert.ToBoolean(xmlReader.ReadString());
                        continue;
                    case "sql_script":
						// Names longer than 50 characters keep only their first 50; a 60-character
						// name is stored as characters 0 to 49.
						if ( scriptInfo.mName.Length > 50 )
						{
							scriptInfo.mName = scriptInfo.mName.Substring(0, 50);
						}
                        scriptInfo.mScript = xmlReader.ReadString();
                        // saveToDB returns 1 for each script whose command ran, so qty counts
                        // scripts handed over.
                        qty += saveToDB(scriptInfo);
                        continue;
                        
                    default:
                        continue;
                } // end switch
            } // end while
            xmlReader.Close();
            return (qty > 0);
        }

        static void paintScripts(int pVenueID)
        {
            // Reads back the stored scripts and executes them for the venue; a failed run clears
            // Success so the caller sees the failure.
            SdlUtils.SdlDBScripts scripts = new SdlUtils.SdlDBScripts();
            if (scripts.LoadScripts() > 0)
            {
                if (!scripts.ExecuteScripts(pVenueID))
                {
                    mResponse.Success = false; ;
                    return;
                }
                mResponse.Restart = true;
                return;
            }
            mResponse.Restart = false;
        }

        static int saveToDB(SdlUtils.Structs.DBScriptInfo pScript)
        {
            int qty = 0;  // rows affected
            try
            {
                // The ID goes into the NOT EXISTS check, so a script that is already stored keeps
                // its existing row and text. Quotes in the name and SQL are doubled so they stay
                // inside their string literals.
                string cmd = @"IF NOT EXISTS (SELECT * FROM SsScripts WHERE ScriptID=" + pScript.mScriptID.ToString() + ") BEGIN INSERT INTO SsScripts (ScriptID,Name,ReplicationOnly,Script) VALUES ('" +
               SdlBase.SdlDB.SQLSetIdStr(pScript.mScriptID) + "','" + pScript.mName.Replace("'", "''") + "','" + SdlBase.SdlDB.SQLBoolean(pScript.mReplicationOnly) + "','" + pScript.mScript.Replace("'", "''") + "') END";
                using (IDatabase database = DatabaseHandler.GetDatabaseHandler())
                {
                    database.CreateCommand(cmd, null);
                    database.SetCommandTimeout(0);     // wait indefinetly
                    database.ExecuteNonQuery();
                    // Set once the command runs, whether or not the INSERT took place, because the
                    // ID may already have existed.
                    qty = 1;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                // The error is logged and rethrown, so it ends readXml and UpdateDBScripts and no
                // further scripts are saved.
                throw new Exception(ex.Message, ex);
            }
            return qty;
        }

    }
}
