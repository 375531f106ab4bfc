namespace SdlUtils.Structs
{
    /// <summary>An item that the POS setup screens choose from: a revenue centre (SdlPOSRevenueCentres), its ID and name.</summary>
    public class POSItem
    {
        public int ID;
        public string Name = "";
        public bool IsActive;
    }
}
