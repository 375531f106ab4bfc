using System;
using System.Configuration;
using System.Data.Common;

namespace SBase.Database
{
    /// <summary>
    /// Opens connections through the ADO.NET provider and connection string that the program's config names
    /// (connectionStrings entry "Lordalia" unless another name is given).
    /// </summary>
    public static class ConnectionFactory
    {
        public const string DefaultConnectionName = "Lordalia";

        public static DbConnection Open()
        {
            return Open(DefaultConnectionName);
        }

        public static DbConnection Open(string pConnectionName)
        {
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings[pConnectionName];
            if (lSettings == null)
            {
                throw new ConfigurationErrorsException("No connection string named " + pConnectionName + " in the config");
            }
            DbConnection lConnection = DbProviderFactories.GetFactory(lSettings.ProviderName).CreateConnection();
            lConnection.ConnectionString = lSettings.ConnectionString;
            lConnection.Open();
            return lConnection;
        }
    }
}
