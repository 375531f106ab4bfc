namespace SdlUtils.Structs
{
    /// <summary>A product's stock in one storage area, and the units of it that an order received there.</summary>
    public struct UnitsInStorageAreaStruct
    {
        public int StorageAreaID;
        public string StorageAreaName;
        public decimal UnitsOnHand;
        public decimal UnitsReceived;
    }
}
