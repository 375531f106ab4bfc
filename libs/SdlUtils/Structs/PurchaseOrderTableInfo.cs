namespace SdlUtils.Structs
{
    /// <summary>A line of a purchase order as its screens show it: the product, its units, the unit price excl. and incl. tax and the line's total excl. tax.</summary>
    public struct PurchaseOrderTableInfo
    {
        public int ProductID;
        public string ProductName;
        public string Measurement;
        public decimal NumUnits;
        public decimal UnitPrice;
        public decimal TaxPerc;
        public decimal UnitPriceInclTax;
        public decimal LineTotal;
    }
}
