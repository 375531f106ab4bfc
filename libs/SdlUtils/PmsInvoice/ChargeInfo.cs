using System;

namespace SdlUtils.PmsInvoice
{
    /// <summary>
    /// What is charged: a product (the reservation's room where none is given) from DateFrom up to DateTo (one day where
    /// DateTo is not later), priced under RateNameID or CustomRateID, unless Amount (a unit's price) is given; to a
    /// reservation, an account or a contact.
    /// </summary>
    public struct ChargeInfo
    {
        public int ReservationID;
        public int AccountID;
        public int ContactID;
        public int ProductID;
        public int RateNameID;
        public int CustomRateID;
        public DateTime DateFrom;
        public DateTime DateTo;
        public short Quantity;
        public short Adults;
        public short Child1;
        public short Child2;
        public short Child3;
        public decimal Amount;
        public string Comments;
        public int ActiveUserID;
    }
}
