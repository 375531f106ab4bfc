namespace SdlUtils.Structs
{
    /// <summary>A folio line split in two: SplitAmount of it moves to the billing account (AccountID or ContactID) of its reservation.</summary>
    public struct SplitTransData
    {
        public int TransactionID;
        public decimal SplitAmount;
        public int AccountID;
        public int ContactID;
    }
}
