namespace SdlUtils.Structs
{
    /// <summary>A contact whose details want cleaning, with what is wrong with them (Reason).</summary>
    public struct CleanableContacts
    {
        public int ContactID;
        public string Firstname;
        public string Lastname;
        public string EmailAddress;
        public string Reason;
    }
}
