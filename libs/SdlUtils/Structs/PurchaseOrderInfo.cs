using System;

namespace SdlUtils.Structs
{
    /// <summary>A purchase order's header as its screens load it, with the supplier's and storage area's names.</summary>
    public struct PurchaseOrderInfo
    {
        public string OrderNumber;
        public int SupplierID;
        public string SupplierName;
        public int StorageAreaID;
        public string StorageAreaName;
        public DateTime OrderDate;
        public DateTime DeliveryDate;
        public string SupplierRef;
        public string Comments;
        public bool IsCancelled;
    }
}
