namespace SdlUtils.Structs
{
    /// <summary>A revenue centre of the point of sale (SdlPOSRevenueCentres).</summary>
    public class RevenueDetails
    {
        public int POSRevenueID = -1;
        public string Name = "";
        public bool IsActive = true;
    }
}
