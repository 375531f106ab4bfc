using System;

namespace SdlUtils.Structs
{
    /// <summary>A purchase order as the list shows it: number, supplier, dates, the supplier's reference, its total excl. tax and whether goods were received on it.</summary>
    public struct PurchaseOrdersStruct
    {
        public string OrderNumber;
        public int SupplierID;
        public string SupplierName;
        public DateTime OrderDate;
        public DateTime DeliveryDate;
        public string SupplierRef;
        public decimal Total;
        public bool IsCancelled;
        public bool IsReceived;
    }
}
