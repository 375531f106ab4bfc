// Stand-in for SQL Server's ADO.NET provider: connections, commands and adapters over Npgsql (PostgreSQL),
// each command's T-SQL turned into PostgreSQL by TSqlTranslator before it runs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Npgsql;

namespace TSqlStandIn
{
    public sealed class TSqlProviderFactory : DbProviderFactory
    {
        public static readonly TSqlProviderFactory Instance = new TSqlProviderFactory();

        public override DbConnection CreateConnection() { return new TSqlConnection(); }
        public override DbCommand CreateCommand() { return new TSqlCommand(); }
        /// <summary>
        /// Parameters are created as NpgsqlParameter here, unlike SqlClientFactory, which creates a
        /// SqlParameter.
        /// </summary>
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new TSqlDataAdapter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new NpgsqlConnectionStringBuilder(); }
    }

    /// <summary>
    /// This adapter only inherits DbDataAdapter, unlike SqlDataAdapter, which also exposes its
    /// commands as SqlCommand and raises typed RowUpdating and RowUpdated events.
    /// </summary>
    public sealed class TSqlDataAdapter : DbDataAdapter
    {
    }

    public sealed class TSqlConnection : DbConnection
    {
        static readonly HashSet<string> mInstalled = new HashSet<string>();
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        protected override DbProviderFactory DbProviderFactory { get { return TSqlProviderFactory.Instance; } }

        public override void ChangeDatabase(string pDatabaseName) { Inner.ChangeDatabase(pDatabaseName); }
        public override void Close() { Inner.Close(); }

        /// <summary>Opens the connection; the first open of a database installs the T-SQL functions and operators.</summary>
        public override void Open()
        {
            // Open also runs an embedded install script the first time each connection string is
            // opened in this process, which SqlConnection.Open never does.
            Inner.Open();
            lock (mInstalled)
            {
                if (mInstalled.Add(Inner.ConnectionString))
                {
                    using (Stream lStream = typeof(TSqlConnection).Assembly.GetManifestResourceStream("TSqlStandIn.install.sql"))
                    using (NpgsqlCommand lCommand = new NpgsqlCommand(new StreamReader(lStream).ReadToEnd(), Inner))
                    {
                        lCommand.ExecuteNonQuery();
                    }
                    Inner.ReloadTypes();
                }
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel pLevel) { return Inner.BeginTransaction(pLevel); }
        protected override DbCommand CreateDbCommand() { return new TSqlCommand { Connection = this }; }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
            {
                Inner.Dispose();
            }
            base.Dispose(pDisposing);
        }
    }

    public sealed class TSqlCommand : DbCommand
    {
        readonly NpgsqlCommand mInner = new NpgsqlCommand();
        TSqlConnection mConnection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return mInner.CommandTimeout; } set { mInner.CommandTimeout = value; } }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get { return mConnection; } set { mConnection = (TSqlConnection)value; mInner.Connection = mConnection == null ? null : mConnection.Inner; } }
        protected override DbParameterCollection DbParameterCollection { get { return mInner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return mInner.Transaction; } set { mInner.Transaction = (NpgsqlTransaction)value; } }

        public override void Cancel() { mInner.Cancel(); }
        /// <summary>
        /// Prepare does nothing in this stub, unlike SqlCommand.Prepare, which creates a prepared
        /// form of the command on the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return mInner.CreateParameter(); }

        /// <summary>The PostgreSQL text for the command's T-SQL (a stored procedure is called as a function).</summary>
        void translate()
        {
            // point of sale: SqlClient takes an enum parameter value as its number; Npgsql wants the number itself
            foreach (NpgsqlParameter lParameter in mInner.Parameters)
            {
                if (lParameter.Value is Enum)
                {
                    lParameter.Value = Convert.ChangeType(lParameter.Value, Enum.GetUnderlyingType(lParameter.Value.GetType()));
                }
                // SqlClient sends a number given as a string parameter (DbType.String) and the server converts it; Npgsql types it by its value
                else if (lParameter.DbType == DbType.String && lParameter.Value is int)
                {
                    lParameter.ResetDbType();
                }
            }
            if (CommandType == CommandType.StoredProcedure)
            {
                List<string> lArguments = new List<string>();
                foreach (NpgsqlParameter lParameter in mInner.Parameters)
                {
                    string lName = lParameter.ParameterName.TrimStart('@');
                    lArguments.Add(lName + " => @" + lName);
                }
                // A stored procedure is run as a SELECT over a function with named arguments,
                // unlike SqlCommand, which executes the procedure itself on the server.
                mInner.CommandText = "SELECT * FROM " + CommandText + "(" + String.Join(", ", lArguments) + ")";
            }
            else
            {
                mInner.CommandText = TSqlTranslator.Translate(CommandText, mInner.Parameters);
            }
            mInner.CommandType = CommandType.Text;
        }

        public override int ExecuteNonQuery()
        {
            System.Text.RegularExpressions.Match lBackup = mBackup.Match(CommandText ?? "");
            if (lBackup.Success)
            {
                // In this stub, BACKUP DATABASE starts pg_dump on the client machine and writes a
                // plain SQL dump to a local path, whereas SQL Server writes its own backup format
                // to a path on the server.
                return backup(lBackup.Groups[1].Value, lBackup.Groups[2].Value.Replace("''", "'"));
            }
            translate();
            int lRows = mInner.ExecuteNonQuery();
            advanceIdentity();
            return lRows;
        }

        // BACKUP DATABASE [name] TO DISK = N'file': the database is dumped into the file by PostgreSQL's pg_dump (its plain SQL form)
        static readonly System.Text.RegularExpressions.Regex mBackup = new System.Text.RegularExpressions.Regex(
            @"^\s*BACKUP\s+DATABASE\s+\[?(\w+)\]?\s+TO\s+DISK\s*=\s*N?'((?:[^']|'')*)'", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        int backup(string pDatabase, string pFile)
        {
            NpgsqlConnectionStringBuilder lServer = new NpgsqlConnectionStringBuilder(mConnection.ConnectionString);
            System.Diagnostics.ProcessStartInfo lStart = new System.Diagnostics.ProcessStartInfo("pg_dump",
                "-h " + lServer.Host + " -p " + lServer.Port + " -U " + lServer.Username + " -f \"" + pFile + "\" " + pDatabase)
            { UseShellExecute = false, RedirectStandardError = true };
            using (System.Diagnostics.Process lDump = System.Diagnostics.Process.Start(lStart))
            {
                string lError = lDump.StandardError.ReadToEnd();
                lDump.WaitForExit();
                if (lDump.ExitCode != 0)
                {
                    throw new InvalidOperationException("BACKUP DATABASE " + pDatabase + " failed: " + lError.Trim());
                }
            }
            return -1;
        }

        // point of sale: SQL Server moves a table's identity past a key inserted explicitly; PostgreSQL's identity sequence is
        // moved here the same way, so that later inserts that take the identity do not meet the explicit keys.
        static readonly System.Text.RegularExpressions.Regex mInsert = new System.Text.RegularExpressions.Regex(
            @"^\s*(?:SET\s+IDENTITY_INSERT\s+\S+\s+ON\s*;?\s*)?INSERT\s+INTO\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*\(([^)]*)\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        void advanceIdentity()
        {
            System.Text.RegularExpressions.Match lMatch = mInsert.Match(CommandText ?? "");
            if (!lMatch.Success)
            {
                return;
            }
            string lTable = lMatch.Groups[1].Value.ToLowerInvariant();
            List<string> lColumns = new List<string>();
            foreach (string lColumn in lMatch.Groups[2].Value.Split(','))
            {
                lColumns.Add(lColumn.Trim().Trim('[', ']').ToLowerInvariant());
            }
            using (NpgsqlCommand lFind = new NpgsqlCommand("SELECT column_name FROM information_schema.columns WHERE table_schema=current_schema() AND table_name=@t AND is_identity='YES'", mInner.Connection, mInner.Transaction))
            {
                lFind.Parameters.AddWithValue("t", lTable);
                string lIdentity = lFind.ExecuteScalar() as string;
                if (lIdentity == null || !lColumns.Contains(lIdentity))
                {
                    return;
                }
                using (NpgsqlCommand lAdvance = new NpgsqlCommand("SELECT setval(pg_get_serial_sequence(@t, @c), GREATEST((SELECT MAX(\"" + lIdentity + "\") FROM \"" + lTable + "\"), 1))", mInner.Connection, mInner.Transaction))
                {
                    lAdvance.Parameters.AddWithValue("t", lTable);
                    lAdvance.Parameters.AddWithValue("c", lIdentity);
                    lAdvance.ExecuteScalar();
                }
            }
        }
        public override object ExecuteScalar() { translate(); return mInner.ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior pBehavior)
        {
            translate();
            NpgsqlDataReader lReader = mInner.ExecuteReader(pBehavior);
            if (lReader.FieldCount != 1 || lReader.GetName(0) != "tsql_results")
            {
                return lReader;
            }
            // a procedure made by CREATE PROCEDURE, or a batch with variables (TSqlTranslator.Procedures): its result sets are in tsql_result_<n>
            int lResults = lReader.Read() ? lReader.GetInt32(0) : 0;
            lReader.Close();
            List<string> lSelects = new List<string>();
            for (int i = 1; i <= lResults; i++)
            {
                lSelects.Add("SELECT * FROM tsql_result_" + i);
            }
            string lText = lResults == 0 ? "SELECT 0 AS tsql_results WHERE FALSE" : String.Join("; ", lSelects);
            return new NpgsqlCommand(lText, mInner.Connection, mInner.Transaction).ExecuteReader(pBehavior);
        }

        protected override void Dispose(bool pDisposing)
        {
            if (pDisposing)
            {
                mInner.Dispose();
            }
            base.Dispose(pDisposing);
        }
    }
}
