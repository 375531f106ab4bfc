namespace SdlUtils.Structs
{
    /// <summary>An account as the merge tool lists it: its number, name, type, whether active and how many transactions it holds.</summary>
    public struct MergableAccounts
    {
        public int AccountID;
        public string AccountNumber;
        public string Name;
        public string AccountType;
        public bool IsActive;
        public int Transactions;
    }
}
