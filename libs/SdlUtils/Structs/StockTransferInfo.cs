namespace SdlUtils.Structs
{
    /// <summary>Units of a product moved out of a storage area (the list names where to).</summary>
    public struct StockTransferInfo
    {
        public int ProductID;
        public int FromStorageAreaID;
        public decimal Quantity;
    }
}
