namespace SdlUtils.Structs
{
    /// <summary>An account that a line of the POS or telephone interface may be posted to: its number, name and balance.</summary>
    public class InterfaceAccountsPostStruct
    {
        public int AccountID;
        public string AccountNumber = "";
        public string Name = "";
        public decimal Balance;
    }
}
