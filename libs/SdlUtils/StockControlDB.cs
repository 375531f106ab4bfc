using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The stock control's names for the kinds of product type.</summary>
    public partial class StockControlDB
    {
        public enum ProductTypeTypesEnum
        {
            NormalProduct = (int)ProductTypeTypes.Inventoried
        }
    }
}
