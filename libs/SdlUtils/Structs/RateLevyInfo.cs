namespace SdlUtils.Structs
{
    /// <summary>A levy (SdlLevies) charged with a rate: its percentage, and whether the rate's price holds it already.</summary>
    public struct RateLevyInfo
    {
        public int LevyID;
        public int RateNameID;
        public string Name;
        public decimal Percentage;
        public bool IsInclusive;
    }
}
