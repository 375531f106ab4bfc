namespace SdlUtils.Structs
{
    /// <summary>A stock product's balance as the stock-on-hand screen lists it: master units and the rest in smaller units, and their cost.</summary>
    public class StockOnHandListItem
    {
        public int ProductID;
        public string ProductName = "";
        public string Description = "";
        public string CategoryName = "";
        public string SubCategoryName = "";
        public decimal Units;
        public decimal SmallerUnits;
        public string SmallerProductName = "";
        public decimal ReOrderLevel;
        public decimal CostValue;
    }
}
