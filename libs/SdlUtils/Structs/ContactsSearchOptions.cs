using System;

namespace SdlUtils.Structs
{
    /// <summary>
    /// The filters of a marketing search of guests: a stay between the dates (where given), a least number of stays,
    /// a nationality (CountryID), a province or city, only those with an e-mail address, only those who consented to be contacted.
    /// </summary>
    public class ContactsSearchOptions
    {
        public DateTime StayFrom;
        public DateTime StayTo;
        public int MinNumberOfVisits;
        public int CountryID = -1;
        public string Province = "";
        public string City = "";
        public bool OnlyWithEmail;
        public bool OnlyConsented;
    }
}
