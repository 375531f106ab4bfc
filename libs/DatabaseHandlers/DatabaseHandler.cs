/*
 * Opens one connection when built and keeps one current command on it. Callers run CreateCommand
 * first, then optionally AddParameter, SetCommandTimeout or SetCommandType, then ExecuteReader,
 * ExecuteNonQuery or CreateAdapter. Each new CreateCommand disposes the previous command along
 * with its parameters. The SQLGet readers turn a NULL column into 0, "", false or
 * DateTime.MinValue, and Dispose releases the command and the connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using SBase.Database;

namespace DatabaseHandlers
{
    /// <summary>
    /// The data layer's entry: a handler over the provider and connection string that the program's config names.
    /// </summary>
    public class DatabaseHandler : IDatabase
    {
        /// <summary>
        /// Opened by the constructor, owned by this handler and released only in Dispose.
        /// </summary>
        DbConnection mConnection;
        /// <summary>
        /// Null until the first CreateCommand, so calling AddParameter, SetCommandTimeout,
        /// SetCommandType or an Execute method before it throws a NullReferenceException.
        /// </summary>
        DbCommand mCommand;

        public static IDatabase GetDatabaseHandler()
        {
            return GetDatabaseHandler("");
        }

        /// <summary>A handler on the named database of the same server; empty for the program's own database.</summary>
        public static IDatabase GetDatabaseHandler(string pDatabaseName)
        {
            return new DatabaseHandler(pDatabaseName);
        }

        public static string SQLBoolean(bool pValue)
        {
            return pValue ? "1" : "0";
        }

        /// <summary>A date and time as a SQL literal ('yyyyMMdd HH:mm:ss', which SQL Server reads alike under every language and date format).</summary>
        public static string SQLDate(DateTime pDate)
        {
            // The invariant culture keeps digits and colons fixed whatever the thread's culture
            // is.
            return "'" + pDate.ToString("yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
        }

        DatabaseHandler(string pDatabaseName)
        {
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings[ConnectionFactory.DefaultConnectionName];
            // With no name given, or no entry under the default connection name, the handler falls
            // back to ConnectionFactory.Open.
            if (String.IsNullOrEmpty(pDatabaseName) || lSettings == null)
            {
                mConnection = ConnectionFactory.Open();
                return;
            }
            DbProviderFactory lFactory = DbProviderFactories.GetFactory(lSettings.ProviderName);
            // Falls back to the generic builder where the provider supplies none.
            DbConnectionStringBuilder lBuilder = lFactory.CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
            lBuilder.ConnectionString = lSettings.ConnectionString;
            // Only the Database key changes, so the server and credentials stay those of the
            // default entry.
            lBuilder["Database"] = pDatabaseName;
            mConnection = lFactory.CreateConnection();
            mConnection.ConnectionString = lBuilder.ConnectionString;
            mConnection.Open();
        }

        public void CreateCommand(string pSQL)
        {
            CreateCommand(pSQL, null);
        }

        public void CreateCommand(string pSQL, DbTransaction pTransaction)
        {
            // Disposing here means a reader or adapter still using the old command loses it.
            if (mCommand != null)
            {
                mCommand.Dispose();
            }
            mCommand = mConnection.CreateCommand();
            mCommand.CommandText = pSQL;
            mCommand.Transaction = pTransaction;
        }

        public void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection)
        {
            DbParameter lParameter = mCommand.CreateParameter();
            lParameter.ParameterName = pName;
            lParameter.DbType = pType;
            // Null becomes DBNull.Value, so a missing value is sent as SQL NULL.
            lParameter.Value = pValue ?? DBNull.Value;
            lParameter.Direction = pDirection;
            mCommand.Parameters.Add(lParameter);
        }

        public void SetCommandTimeout(int pSeconds)
        {
            mCommand.CommandTimeout = pSeconds;
        }

        public void SetCommandType(CommandType pType)
        {
            mCommand.CommandType = pType;
        }

        public DbDataReader ExecuteReader()
        {
            return mCommand.ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            return mCommand.ExecuteNonQuery();
        }

        public DbDataAdapter CreateAdapter()
        {
            // The factory is taken from the open connection so the adapter matches its provider.
            // The adapter shares the current command, which the next CreateCommand disposes.
            DbDataAdapter lAdapter = DbProviderFactories.GetFactory(mConnection).CreateDataAdapter();
            lAdapter.SelectCommand = mCommand;
            return lAdapter;
        }

        #region Readers

        public int SQLGetId(DbDataReader pReader, int pIndex)
        {
            // NULL reads as 0, the same as a stored 0.
            return pReader.IsDBNull(pIndex) ? 0 : Convert.ToInt32(pReader.GetValue(pIndex));
        }

        public string SQLGetString(DbDataReader pReader, int pIndex)
        {
            // TrimEnd drops trailing padding, such as that of fixed-width char columns, so "AB   "
            // reads as "AB". NULL reads as "".
            return pReader.IsDBNull(pIndex) ? "" : Convert.ToString(pReader.GetValue(pIndex)).TrimEnd();
        }

        public bool SQLGetBoolean(DbDataReader pReader, int pIndex)
        {
            // NULL reads as false.
            return !pReader.IsDBNull(pIndex) && Convert.ToBoolean(pReader.GetValue(pIndex));
        }

        public decimal SQLGetDecimal(DbDataReader pReader, int pIndex)
        {
            return pReader.IsDBNull(pIndex) ? 0 : Convert.ToDecimal(pReader.GetValue(pIndex));
        }

        public DateTime SQLGetDateTime(DbDataReader pReader, int pIndex)
        {
            // NULL reads as DateTime.MinValue, which callers must test for.
            return pReader.IsDBNull(pIndex) ? DateTime.MinValue : Convert.ToDateTime(pReader.GetValue(pIndex));
        }

        #endregion

        public void Dispose()
        {
            if (mCommand != null)
            {
                mCommand.Dispose();
            }
            // The command is disposed before the connection it belongs to.
            mConnection.Dispose();
        }
    }
}
