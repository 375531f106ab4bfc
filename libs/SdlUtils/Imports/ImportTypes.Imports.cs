using System.Collections.Generic;

namespace SdlUtils.Enums
{
    /// <summary>The kinds of file that the database import takes.</summary>
    public enum ImportedDocTypes
    {
        Contacts = 1,
        Accounts = 2
    }

    public partial class Enums
    {
        /// <summary>What the "Lordalia Code" of a GL-code mapping names.</summary>
        public enum GlCodeType
        {
            Product = 1,
            Levy = 2,
            PaymentType = 3,
            ExpenseType = 4,
            ProductsByProductType = 5,
            ProductsBySubCategory = 6
        }
    }
}

namespace SdlUtils.Structs
{
    /// <summary>The products a product import added, and those it found already there.</summary>
    public struct ImportedProductsStruct
    {
        public List<SdhProduct> AddedProducts;
        public List<SdhProduct> ExistingProducts;
    }
}
