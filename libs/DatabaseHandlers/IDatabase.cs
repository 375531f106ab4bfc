/*
 * Declares the data-access contract: create a command, optionally set its type, timeout and
 * parameters, execute it, then read columns of a reader row by index through the SQLGet helpers.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DatabaseHandlers.DatabaseInterface
{
    /// <summary>One connection with one current command: create it, add parameters, execute, read.</summary>
    public interface IDatabase : IDisposable
    {
        void CreateCommand(string pSQL);
        /// <summary>
        /// SaveScaleSetup passes null here and creates a fresh command on one connection before
        /// each ExecuteNonQuery.
        /// </summary>
        void CreateCommand(string pSQL, DbTransaction pTransaction);
        void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection);
        void SetCommandTimeout(int pSeconds);
        void SetCommandType(CommandType pType);
        DbDataReader ExecuteReader();
        int ExecuteNonQuery();
        DbDataAdapter CreateAdapter();
        int SQLGetId(DbDataReader pReader, int pIndex);
        string SQLGetString(DbDataReader pReader, int pIndex);
        bool SQLGetBoolean(DbDataReader pReader, int pIndex);
        decimal SQLGetDecimal(DbDataReader pReader, int pIndex);
        DateTime SQLGetDateTime(DbDataReader pReader, int pIndex);
    }
}
