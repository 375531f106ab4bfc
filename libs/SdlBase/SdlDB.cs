using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using DatabaseHandlers;
using SdlBase.LordaliaWCF;
using SdlBase.LordaliaWCF.Enums;

namespace SdlBase
{
    /// <summary>The application's link to the server: the legacy WCF service, and the SQL helpers of the data layer.</summary>
    public class SdlDB
    {
        public static bool Active;
        public static ILordaliaServer DBServer;
        public static ShAppTypes AppType;

        /// <summary>Connects to the WCF service at the base address that the config gives the LordaliaServer service.</summary>
        public SdlDB(ShAppTypes pAppType)
        {
            AppType = pAppType;
            ServicesSection lServices = (ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services");
            foreach (ServiceElement lService in lServices.Services)
            {
                if (lService.Host.BaseAddresses.Count > 0)
                {
                    string lAddress = lService.Host.BaseAddresses[0].BaseAddress;
                    DBServer = new ChannelFactory<ILordaliaServer>(new BasicHttpBinding(), new EndpointAddress(lAddress)).CreateChannel();
                    return;
                }
            }
        }

        public static string SQLBoolean(bool pValue)
        {
            return DatabaseHandler.SQLBoolean(pValue);
        }

        /// <summary>An ID written into SQL: NULL where there is none.</summary>
        public static string SQLSetIdStr(int pID)
        {
            return SBase.Utils.SQLSetIdStr(pID);
        }
    }
}
