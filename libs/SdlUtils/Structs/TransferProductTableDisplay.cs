namespace SdlUtils.Structs
{
    /// <summary>A stock item of a storage area as the stock transfer screen lists it: its category, measure, master units on hand and average cost.</summary>
    public struct TransferProductTableDisplay
    {
        public int ProductID;
        public string ProductName;
        public string CategoryName;
        public string Measurement;
        public decimal UnitsOnHand;
        public decimal CostPrice;
    }
}
