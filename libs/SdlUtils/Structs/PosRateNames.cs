namespace SdlUtils.Structs
{
    /// <summary>A rate name that may be charged for a product.</summary>
    public class PosRateNames
    {
        public int RateNameID;
        public string Name = "";
        public string Description = "";
        public bool IsPackage;
    }
}
