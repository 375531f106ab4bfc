using System;

namespace SdlUtils.Structs
{
    /// <summary>A card payment that a guest made on the internet (the caller took it): where it goes, the amount and the card's reference.</summary>
    public struct SHDBankingTransaction
    {
        public int ReservationID;
        public int AccountID;
        public int ContactID;
        public int PaymentTypeID;
        public decimal Amount;
        public string CardReference;
        public string Description;
        public DateTime TransactionDate;
        public int UserID;
    }
}
