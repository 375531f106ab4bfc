/*
 * Carries one contact's name, contact details, stay count and postal address as plain fields with
 * no defaults, so any string may be null.
 */
namespace SdlUtils.Structs
{
    /// <summary>A contact found by a marketing search.</summary>
    public class MarketingContact
    {
        public string TitleName;
        public string FirstName;
        public string LastName;
        public string EmailAddress;
        public string CellNumber;
        public int NumberOfVisits;
        public string AddressCountryName;
        public string AddressPostalProv;
        public string AddressPostalCity;
        public string AddressPostalCode;
    }
}
