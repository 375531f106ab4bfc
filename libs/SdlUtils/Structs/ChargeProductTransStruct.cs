using System;

namespace SdlUtils.Structs
{
    /// <summary>A product charged from the charge screen: its quantity and unit price on a day (each day up to DateTo where charges repeat).</summary>
    public struct ChargeProductTransStruct
    {
        public int ProductID;
        public int ReservationID;
        public short Quantity;
        public decimal UnitPrice;
        public DateTime DateEffective;
        public DateTime DateTo;
        public string Comments;
    }
}
