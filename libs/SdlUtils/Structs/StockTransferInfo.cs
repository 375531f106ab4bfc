namespace SdlUtils.Structs
{
    /// <summary>Units of a product moved out of a storage area (the list names where to; one moved alone names it in ToStorageAreaID, with the user who moved it).</summary>
    public struct StockTransferInfo
    {
        public int ProductID;
        public int FromStorageAreaID;
        public decimal Quantity;
        public int ToStorageAreaID;
        public int ActiveUserID;
    }
}
