using System.ServiceModel;

namespace SdlBase.LordaliaWCF
{
    /// <summary>The contract of the legacy WCF service (LordaliaServer) that the program hosts when old.host exists.</summary>
    [ServiceContract(Namespace = "http://lordalia/LordaliaServer")]
    public interface ILordaliaServer
    {
        /// <summary>Drops the server's cached data so that the next read loads it again.</summary>
        [OperationContract]
        void ResetCache();
    }
}

namespace SdlBase.LordaliaWCF.Enums
{
    /// <summary>The kind of application that opens the connection to the server.</summary>
    public enum ShAppTypes
    {
        LordaliaWCF,
        POS,
        Conferences,
        picaResortZa
    }
}
