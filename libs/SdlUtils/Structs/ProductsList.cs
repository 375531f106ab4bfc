namespace SdlUtils.Structs
{
    /// <summary>A product as the product list shows it: names and flags.</summary>
    public struct ProductsList
    {
        public int ProductID;
        public int MasterProductID;
        public string Name;
        public string Description;
        public string CategoryName;
        public string SubCategoryName;
        public bool Sell;
        public bool Purchase;
        public bool Issue;
        public bool Stock;
        public bool Bulk;
        public bool Recipe;
        public bool IsSmallProduct;
        public bool IsActive;
    }
}
