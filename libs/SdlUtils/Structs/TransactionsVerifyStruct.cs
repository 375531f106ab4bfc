using System;

namespace SdlUtils.Structs
{
    /// <summary>Which card payments are listed for verifying: made in the period, of a payment type (all where it is not set).</summary>
    public struct TransactionsVerifyStruct
    {
        public DateTime DateFrom;
        public DateTime DateTo;
        public int PaymentTypeID;
    }
}
