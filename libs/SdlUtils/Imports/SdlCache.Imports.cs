namespace SdlUtils
{
    /// <summary>The cache lookups of the database imports.</summary>
    public partial class SdlCache
    {
        /// <summary>True where the product type is not accommodation (its products are not rooms).</summary>
        public static bool IsTypeNonAccommodation(int pProductTypeID)
        {
            SdhProductType lType = GetProductType(pProductTypeID);
            return lType == null || !lType.IsAccommodation;
        }
    }
}

namespace SdlUtils
{
    public partial class SdlCache
    {
        /// <summary>The ID of the product of that name (case aside); -1 where there is none.</summary>
        public static int GetProductID(string pName)
        {
            SdhProduct lProduct = Products.Find(P => string.Compare((P.Name ?? "").Trim(), (pName ?? "").Trim(), true) == 0);
            return lProduct == null ? -1 : lProduct.ProductID;
        }
    }
}
