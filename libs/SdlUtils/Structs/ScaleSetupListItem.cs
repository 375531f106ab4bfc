namespace SdlUtils.Structs
{
    /// <summary>A product as the scale setup lists it: whether the label scale sells it, under which PLU, at which price.</summary>
    public class ScaleSetupListItem
    {
        public int ProductID;
        public string ProductName = "";
        public string Description = "";
        public string CategoryName = "";
        public bool SoldViaScale;
        /// <summary>The product's number on the scale (SdlProducts.ScaleProductID), the item code of its barcodes.</summary>
        public int PLU;
        public decimal Price;
    }
}
