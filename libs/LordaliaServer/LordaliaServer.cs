using System.ServiceModel;
using SdlBase.LordaliaWCF;
using SdlUtils;

namespace LordaliaServer
{
    /// <summary>The legacy WCF service that older clients reach; the program hosts it when old.host exists.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class LordaliaServer : ILordaliaServer
    {
        public void ResetCache()
        {
            SdlCache.ResetAll();
        }
    }
}
