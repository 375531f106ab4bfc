namespace SdlUtils.Structs
{
    /// <summary>A reservation's lines to move from one bill-to account to another, by a user.</summary>
    public struct TransferAccTransStruct
    {
        public int ResID;
        public int OldAccountID;
        public int NewAccountID;
        public int ActiveUserID;
    }
}
