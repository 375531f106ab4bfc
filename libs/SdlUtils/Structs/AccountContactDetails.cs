namespace SdlUtils.Structs
{
    /// <summary>A contact of an account (SdContacts.AccountID) as the account screen lists it.</summary>
    public class AccountContactDetails
    {
        public int AccountID;
        public int ContactID;
        public string Name = "";
        public string EmailAddress = "";
        public string TelNumberWork = "";
        public string TelNumberCell = "";
        public bool IsActive;
    }
}
