namespace SdlUtils.Enums
{
    /// <summary>The application a request comes from, as the business layer names it (the server link has its own, SdlBase.LordaliaWCF.Enums.ShAppTypes).</summary>
    public enum ShAppTypes
    {
        LordaliaWCF,
        POS,
        Conferences,
        picaResortZa
    }
}
