namespace SdlUtils.Structs
{
    /// <summary>The supplier of a purchase order as the order prints it: its account, number, e-mail address, telephone, VAT number and postal address.</summary>
    public struct POSupplierDetails
    {
        public int SupplierID;
        public string Name;
        public string AccountNumber;
        public string EmailAddress;
        public string TelNo;
        public string VATRegNumber;
        public string PostalAddress;
    }
}
