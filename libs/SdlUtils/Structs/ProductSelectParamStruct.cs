using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>Which products a product selection offers: of the categories given (all where none), rooms only, stock items only, the inactive too, those whose name holds SearchText.</summary>
    public class ProductSelectParamStruct
    {
        public List<int> ProductTypeIDs = new List<int>();
        public bool AccommodationOnly;
        public bool StockItemsOnly;
        public bool IncludeInactive;
        public string SearchText = "";
    }
}
