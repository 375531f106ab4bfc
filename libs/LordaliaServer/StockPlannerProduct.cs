namespace LordaliaServer.Services
{
    /// <summary>
    /// A stock product as the stock planner shows it (the fields of TorteBex's StockPlannerProductList, which the planner's
    /// Excel export takes back): where it is kept, what is on hand, its re-order level and what to order.
    /// </summary>
    public class StockPlannerProduct
    {
        public int ProductID;
        public string ProductTypeName = "";
        public string SubCategory = "";
        public string ProductName = "";
        public string ProductDescription = "";
        public int ReOrderLevel;
        public decimal OrderQty;
        public string StorageAreaIDs = "";
        public string StorageAreas = "";
        /// <summary>What is on hand as shown: master units, and the rest in smaller units.</summary>
        public string StockOnHand = "";
        /// <summary>What is on hand in master units.</summary>
        public string Stock = "";
        public bool Visible = true;
        public bool NegativeStock;
        public bool ReOrderedStock;
    }
}
