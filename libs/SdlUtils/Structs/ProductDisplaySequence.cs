namespace SdlUtils.Structs
{
    /// <summary>A product and its place in the order the products are shown in (SdlProducts.DisplaySequence), with its category.</summary>
    public class ProductDisplaySequence
    {
        public int ProductID;
        public string Name = "";
        public int ProductTypeID;
        public string ProductType = "";
        public int DisplaySequence;
    }
}
