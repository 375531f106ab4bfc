namespace SdlUtils.Structs
{
    /// <summary>A line of goods received (SdlGoodsReceivedDetail): a product's units and unit price excl. tax on an order.</summary>
    public struct DetailsStruct
    {
        public string OrderNumber;
        public int ProductID;
        public decimal UnitPrice;
        public decimal NumUnitsReceived;
        public decimal TotUnitsReceived;
        public decimal TaxPerc;
    }
}
