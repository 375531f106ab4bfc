namespace SdlUtils
{
    /// <summary>A product as a product selection lists it: its names and its category.</summary>
    public class ProductInfo
    {
        public int ProductID;
        public string Name = "";
        public string Description = "";
        public int ProductTypeID;
        public string ProductTypeName = "";
        public bool IsActive;
    }
}
