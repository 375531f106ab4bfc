using System.Data;

namespace DatabaseHandlers
{
    /// <summary>Short forms of the data layer's calls that the point of sale uses.</summary>
    public static class DatabaseExtensions
    {
        /// <summary>Adds an input parameter to the current command.</summary>
        public static void AddParameter(this DatabaseInterface.IDatabase pDb, string pName, DbType pType, object pValue)
        {
            pDb.AddParameter(pName, pType, pValue, ParameterDirection.Input);
        }
    }
}
