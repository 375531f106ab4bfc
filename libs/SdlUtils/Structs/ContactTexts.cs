namespace SdlUtils.Structs
{
    /// <summary>The venue's captions of the free texts of a contact (SdVenue.ContactText1, ContactText2).</summary>
    public class ContactTexts
    {
        public string ContactText1 = "";
        public string ContactText2 = "";
    }
}
