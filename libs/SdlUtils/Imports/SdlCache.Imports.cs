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

namespace SdlUtils
{
    public partial class SdlCache
    {
        /// <summary>True where the expense type refunds the guest (SdlExpenseTypes.ShowRefund).</summary>
        public static bool IsRefund(int pExpenseTypeID)
        {
            System.Data.DataTable lTable = SdlData.GetTable("SELECT ShowRefund FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = " + pExpenseTypeID);
            return lTable.Rows.Count > 0 && SdlData.GetBool(lTable.Rows[0], "ShowRefund");
        }
    }
}
