using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;

namespace SBase
{
    public static partial class Utils
    {
        #region Logging

        public enum LogType
        {
            Both,
            Crs,
            Debug,
            DEBUG,
            Email,
            EmailAdmin,
            E_REMOTESOCKET,
            Error,
            ERROR,
            Exception,
            EXCEPTION,
            ExceptionThrown,
            Fatal,
            File,
            Message,
            RES,
            SDLRUN,
            ServiceLog,
            System,
            SYSTEM,
            WebserviceDetailed
        }

        static readonly object mLogLock = new object();

        /// <summary>The log file beside the program, one line an entry.</summary>
        public static string LogFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lordalia.log"); }
        }

        public static void WriteLog(string pMessage, LogType pLogType)
        {
            string lLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + pLogType.ToString() + "] " + pMessage;
            lock (mLogLock)
            {
                try
                {
                    File.AppendAllText(LogFilePath, lLine + Environment.NewLine);
                }
                catch (Exception)
                {
                    // the console still gets the line
                }
            }
            Console.Error.WriteLine(lLine);
        }

        public static void WriteLog(Exception pException, LogType pLogType)
        {
            WriteLog(pException == null ? "(no exception)" : pException.ToString(), pLogType);
        }

        #endregion

        #region Settings

        /// <summary>True where the program runs on the maker's hosting (appSetting HostedByLordalia).</summary>
        public static bool IsHostedByLordalia()
        {
            return GetSettingBoolean("HostedByLordalia");
        }

        public static bool GetSettingBoolean(string pKey)
        {
            bool lValue;
            return Boolean.TryParse(ConfigurationManager.AppSettings[pKey], out lValue) && lValue;
        }

        #endregion

        #region Machine

        /// <summary>The names of this machine's serial ports (a PABX or other interface is wired to one); none where it has none.</summary>
        public static string[] GetSerialPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        #endregion

        #region Database

        /// <summary>Counts the rows of a table that a WHERE clause (with its keyword) selects.</summary>
        public static int CountRows(string pTable, string pWhere)
        {
            using (DbConnection lConnection = Database.ConnectionFactory.Open())
            using (DbCommand lCommand = lConnection.CreateCommand())
            {
                lCommand.CommandText = "SELECT COUNT(*) FROM " + pTable + " " + pWhere;
                return Convert.ToInt32(lCommand.ExecuteScalar());
            }
        }

        /// <summary>Counts the rows that a WHERE clause selects, with a date given to it as the parameter pParameterName.</summary>
        public static int CountRows(string pTable, DateTime pDate, string pWhere, string pParameterName)
        {
            using (DbConnection lConnection = Database.ConnectionFactory.Open())
            using (DbCommand lCommand = lConnection.CreateCommand())
            {
                lCommand.CommandText = "SELECT COUNT(*) FROM " + pTable + " " + pWhere;
                DbParameter lParameter = lCommand.CreateParameter();
                lParameter.ParameterName = pParameterName;
                lParameter.DbType = System.Data.DbType.DateTime;
                lParameter.Value = pDate;
                lCommand.Parameters.Add(lParameter);
                return Convert.ToInt32(lCommand.ExecuteScalar());
            }
        }

        #endregion

        #region Backups

        /// <summary>
        /// The backups kept of a venue's database: the files of its folder (named after the venue ID) in the backup store that
        /// the setting BackupFolder names (the folder Backups beside the program where it is not set), the newest first.
        /// </summary>
        public static List<string> GetWebBackupList(int pVenueID)
        {
            string lStore = ConfigurationManager.AppSettings["BackupFolder"];
            string lFolder = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, String.IsNullOrEmpty(lStore) ? "Backups" : lStore), pVenueID.ToString());
            return !Directory.Exists(lFolder) ? new List<string>()
                : new DirectoryInfo(lFolder).GetFiles().OrderByDescending(F => F.LastWriteTimeUtc).ThenByDescending(F => F.Name).Select(F => F.Name).ToList();
        }

        #endregion

        #region E-mail

        /// <summary>
        /// Sends an e-mail as system.net/mailSettings/smtp configures (read here, since Mono's SmtpClient does not read it):
        /// through its SMTP server, or into its pickup directory (a relative one lies beside the program).
        /// </summary>
        public static void SendMail(string pTo, string pSubject, string pBody, bool pIsBodyHtml = false)
        {
            SmtpSection lSettings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (SmtpClient lClient = new SmtpClient())
            {
                lClient.DeliveryMethod = lSettings.DeliveryMethod;
                if (lSettings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    lClient.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lSettings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    Directory.CreateDirectory(lClient.PickupDirectoryLocation);
                }
                else
                {
                    lClient.Host = lSettings.Network.Host;
                    lClient.Port = lSettings.Network.Port;
                }
                lClient.Send(new MailMessage(lSettings.From, pTo, pSubject, pBody) { IsBodyHtml = pIsBodyHtml });
            }
        }

        #endregion

        #region Backups

        /// <summary>
        /// Backs up the program's database into the venue's folder of the backup store (the setting BackupFolder; the folder
        /// Backups beside the program where it is not set), a file named after the database and the moment; pSource names the
        /// database. A replication (SymmetricDS) slave is not backed up, its master holds its data: false, and pErrMsg says why.
        /// </summary>
        public static bool DataBaseBackup(int pVenueID, bool pIsSymDSSlave, out string pErrMsg, out string pSource)
        {
            pErrMsg = "";
            pSource = "";
            if (pIsSymDSSlave)
            {
                pErrMsg = "This database is a replication slave: its master is backed up.";
                return false;
            }
            string lStore = ConfigurationManager.AppSettings["BackupFolder"];
            string lFolder = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, String.IsNullOrEmpty(lStore) ? "Backups" : lStore), pVenueID.ToString());
            try
            {
                Directory.CreateDirectory(lFolder);
                using (DbConnection lConnection = Database.ConnectionFactory.Open())
                using (DbCommand lCommand = lConnection.CreateCommand())
                {
                    pSource = lConnection.Database;
                    string lFile = Path.Combine(lFolder, pSource + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bak");
                    lCommand.CommandText = "BACKUP DATABASE [" + pSource + "] TO DISK = N'" + lFile.Replace("'", "''") + "' WITH INIT";
                    lCommand.CommandTimeout = 0;
                    lCommand.ExecuteNonQuery();
                    return File.Exists(lFile);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, LogType.Error);
                pErrMsg = ex.Message;
                return false;
            }
        }

        #endregion

        #region Network

        /// <summary>True where the machine has a network connection that is up (other than its loopback).</summary>
        public static bool IsConnectedToInternet()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        #endregion
    }
}
