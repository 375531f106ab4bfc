using System;

namespace SdlUtils.Structs
{
    /// <summary>Units of a product received on an order that go back to the supplier, from a storage area.</summary>
    public struct GoodsReturnDetailsStruct
    {
        public string OrderNumber;
        public int ProductID;
        public int StorageAreaID;
        public decimal NumUnitsReturned;
        public decimal UnitPrice;
        public decimal TaxPerc;
        public DateTime DateReturned;
    }
}
