using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>A product's main category and its further categories (2 to 5) by name, with the sub-categories of each.</summary>
    public class ProductCategories
    {
        public List<Category> Categories = new List<Category>();

        public class Category
        {
            public int ProductTypeID;
            public string Name = "";
            public List<SubCategory> SubCategories = new List<SubCategory>();
        }
    }
}
