namespace SBase.Security.RSA
{
    /// <summary>
    /// The base library's RSA helpers (namespace SBase.Security.RSA). The web host's report actions (WEBController.FrontDeskReports.cs)
    /// import the namespace and call none of its members, so the class holds none.
    /// </summary>
    public static class RSAEncryption
    {
    }
}
