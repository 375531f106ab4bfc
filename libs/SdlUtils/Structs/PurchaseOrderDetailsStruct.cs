namespace SdlUtils.Structs
{
    /// <summary>A line of a purchase order (SdlPurchaseOrderDetail): the units of a product ordered and their price excl. tax.</summary>
    public struct PurchaseOrderDetailsStruct
    {
        public string OrderNumber;
        public int ProductID;
        public decimal NumUnits;
        public decimal UnitPrice;
        public decimal TaxPerc;
    }
}
