using System;

namespace SdlUtils.Structs
{
    /// <summary>A card payment to verify: its reservation and guest, amount, card reference and whether it was verified.</summary>
    public struct VerifyTransactionsStruct
    {
        public int TransactionID;
        public int ReservationID;
        public string GuestName;
        public decimal Amount;
        public DateTime DateCreated;
        public string CreditCardReference;
        public string PaymentType;
        public bool IsVerified;
    }
}
